/*
 * Async UI property over a struct. For enums with a member named undefined, it installs a
 * validator that refuses writes of that member; the instance constructor then runs Initialize
 * itself.
 */
using Dental.Utils.Core.Async;
using Dental.Utils.TestAutomation;
using Nito.AsyncEx;

namespace Dental.Utils.MVVM.ManagedProperties
{
    public sealed class AsyncUIPropertyS<T> : AsyncUIPropertyBase<T> where T : struct
    {
        private static readonly PropertyBase<T>.Validator EnumValidator;

        static AsyncUIPropertyS()
        {
            EnumValidator = null;
            if (IsEnum)
            {
                var undefined = Conversions.AsEnum<T>("undefined");
                // With a null result, EnumValidator stays null and writes are not filtered.
                // Otherwise, writing the undefined member keeps the current ReadonlyValue, and any
                // other value passes through.
                if (undefined != null)
                    EnumValidator = (newValue, self) => PropertyBase<T>.Comparator(newValue, undefined.Value)
                                                        ? self.ReadonlyValue
                                                        : newValue;
            }
        }


        public AsyncUIPropertyS(UniqueID uniqueID, AsyncUIPropertyCA<T> args)
            : base(uniqueID, args, EnumValidator, true)
        { Initialize(false); }
    }
}
