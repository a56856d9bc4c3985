/*
 * Assembly-level attribute that holds a build date as a plain string, unparsed, set through its
 * constructor.
 */
using System;

namespace Dental.Utils
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class BuildDateTimeAttribute : Attribute
    {
        public string Date { get; set; }

        public BuildDateTimeAttribute(string date)
        {
            Date = date;
        }
    }
}
