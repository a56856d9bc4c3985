/*
 * Links two properties through conversion functions: a present convert copies prop1 to prop2, and
 * a present convertBack copies prop2 to prop1. The cast registers itself in the TypeCasts block of
 * each side it listens to; that block's SideEffect hands it the changed property. Dispose removes
 * it from both blocks.
 */
namespace Dental.Utils.MVVM.ManagedProperties
{
    public class TypeCast<T1, T2> : ITypeCast
    {
        private readonly ISyncPropertyByType<T1> _prop1;
        private readonly ISyncPropertyByType<T2> _prop2;
        private readonly Func<T1, T2>? _convert;
        private readonly Func<T2, T1>? _convertBack;
        private int _stackLevel;

        /// <summary>
        /// At construction prop2 takes prop1's converted value; prop1 is not overwritten here, even
        /// for a two-way cast.
        /// </summary>
        public TypeCast(ISyncPropertyByType<T1> prop1, ISyncPropertyByType<T2> prop2, Func<T1, T2>? convert, Func<T2, T1>? convertBack)
        {
            _convert = convert;
            _convertBack = convertBack;
            _prop1 = prop1;
            _prop2 = prop2;
            if (_convert != null)
                _prop1.TypeCasts.Add(this);
            if (_convertBack != null)
                _prop2.TypeCasts.Add(this);
            /*below we make the initial property setup*/
            if (_convert != null)
                _prop2.Set(_convert(_prop1.ReadonlyValue), false, true);
        }
        
        public void Execute(IProperty src)
        {
            var stackLevelThis = Interlocked.Increment(ref _stackLevel);
            try
            {
            // Only the outermost call converts. Writing the other side makes that side propagate
            // back into this cast, which sees level 2 and stops, so values do not bounce between
            // the two properties.
            if (1 == stackLevelThis)
            {
                if (src == _prop1)
                {
                    if (_convert != null)
                        _prop2.Set(_convert(_prop1.ReadonlyValue), false, true);

                }
                else if (src == _prop2)
                {
                    if (_convertBack != null)
                        _prop1.Set(_convertBack(_prop2.ReadonlyValue!), false, true);
                }
                else
                {
                    // Thrown when src is neither linked property; the finally block still restores
                    // the counter.
                    throw new ArgumentException("Wrong attempt to execute the type-cast. No property was matched!");
                }
            }
            }
            finally
            {
                Interlocked.Decrement(ref _stackLevel);
            }
        }
        
        public void ExecuteForward()
        {
            Execute(_prop1);
        }

        public void ExecuteBackward()
        {
            Execute(_prop2);
        }
        
        public void Dispose()
        {
            _prop1.TypeCasts.Remove(this);
            _prop2.TypeCasts.Remove(this);
        }

    }
}
