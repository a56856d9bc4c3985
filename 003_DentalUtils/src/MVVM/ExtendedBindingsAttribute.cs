using System;

namespace Dental.Utils.MVVM
{
    /// <summary>
    /// Marks a collection class whose items are bound through the extended binding helpers rather
    /// than plain XAML bindings. Marker with no members; it applies only to classes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ExtendedBindingsAttribute : Attribute
    {
    }
}
