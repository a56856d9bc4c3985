using System;

namespace Dental.Utils.Core
{
    /// <summary>
    /// Marks a class as intended to shared data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SharedDataAttribute : Attribute
    {
    }
}
