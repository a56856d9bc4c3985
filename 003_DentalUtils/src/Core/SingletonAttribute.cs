using System;

namespace Dental.Utils.Core
{
    /// <summary>
    /// Marks a class as intended to be used in a singleton style.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SingletonAttribute : Attribute
    {
    }
}
