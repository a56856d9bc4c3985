/*
 * Marker attribute for classes, with no data of its own.
 */
using System;

namespace Dental.Utils.Core
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PrivateDataAttribute : Attribute
    {
    }
}
