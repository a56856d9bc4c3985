/*
 * Reads the resource keys attached to ProjectStatus members through StatusEnumAttribute. Each
 * extension finds the enum member's field by name through reflection and returns the requested
 * key, or an empty string when the member has no attribute.
 */
using System;
using System.Reflection;
using Dental.Utils;

namespace Dental.Utils.Core;

public class StatusEnumAttribute : Attribute
{
    public string DisplayTextKey { get; set; } = string.Empty;
    public string ImageKey { get; set; } = string.Empty;

    public StatusEnumAttribute()
    {
    }
}

public static class ProjectStatusExtensions
{
    public static string GetDisplayTextKey(this ProjectStatus status)
    {
        string result = string.Empty;
        // For a value with no named member, ToString yields digits such as "42", GetField returns
        // null, and the null-conditional lets that case fall through to the empty result.
        StatusEnumAttribute? statusEnum =
            status.GetType().GetField(status.ToString())?.GetCustomAttribute<StatusEnumAttribute>();

        if (statusEnum != null)
        {
            result = statusEnum.DisplayTextKey;
        }

        return result;
    }

    public static string GetImageKey(this ProjectStatus status)
    {
        string result = string.Empty;
        StatusEnumAttribute? statusEnum =
            status.GetType().GetField(status.ToString())?.GetCustomAttribute<StatusEnumAttribute>();

        if (statusEnum != null)
        {
            result = statusEnum.ImageKey;
        }

        return result;
    }
}
