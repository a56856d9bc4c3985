/*
 * Array-valued property compared element by element. Comparator is a static field of
 * PropertyBase<T[]>, so this static constructor makes every T[] property use ArraysEqual once it
 * has run.
 */
using Dental.Utils.MVVM.LazyEvents;
using System.Diagnostics;

namespace Dental.Utils.MVVM.ManagedProperties
{
    [DebuggerDisplay("Values: {Value}")]
    public class PropertyA<T> : Property<T[]>
    {
        static PropertyA()
        {
            Comparator = PropertyExtensions.ArraysEqual;
        }

        public PropertyA(PropertyCA<T[]>? ca = null)
            : base(ca, true)
        {
            Initialize(false);
        }
        
    }
}
