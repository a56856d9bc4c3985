/*
 * Lets each ApplyType enum member carry a resource name key, which an extension method reads back
 * by reflection on the enum field.
 */
using System;
using System.Reflection;

namespace Dental.Utils.WorkTypes.Xml
{
    public class ApplyTypeInfoAttribute : Attribute
    {
        public string NameKey { get; set; } = string.Empty;
    }

    public static class ApplyTypeExtensions
    {
        public static string GetNameKey(this ApplyType applyType)
        {
            string nameKey = string.Empty;
            ApplyTypeInfoAttribute info = applyType.GetType().GetField(applyType.ToString()).GetCustomAttribute<ApplyTypeInfoAttribute>();
            // Members without the attribute give an empty string rather than null.
            if (info != null)
            {
                nameKey = info.NameKey;
            }
            return nameKey;
        }
    }
}
