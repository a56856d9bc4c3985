/*
 * A UI property for a non-nullable value type. For enum types it can give the base a validator
 * that refuses the enum's undefined member.
 */
using System;
using System.Diagnostics;
using static Dental.Utils.Conversions;

namespace Dental.Utils.MVVM.ManagedProperties
{
    [DebuggerDisplay("Value: {Value}")]
    public sealed partial class UIPropertyS<T> : UIPropertyBase<T>, ISyncUIPropertyByType<T> where T : struct
    {
        public UIPropertyS(UniqueID uniqueID, UIPropertyCA<T>? args = null)
            : base(uniqueID, args ?? new UIPropertyCA<T>(), EnumValidator, true)
        {
            Initialize(false);
        }

        private static readonly Validator EnumValidator;

        /// <summary>
        /// Runs once per T. EnumValidator stays null unless T is an enum whose text "undefined"
        /// converts through AsEnum. In that case, a new value that Comparator matches to that
        /// member is replaced by the current ReadonlyValue, so the old value is kept.
        /// </summary>
        static UIPropertyS()
        {
            EnumValidator = null;
            if (IsEnum)
            {
                const string Undef = "undefined"; // This is assumed to correspond to the "undefined" member of the enum
                var undef = Conversions.AsEnum<T>(Undef); //Ensure that there is an undefined member of this enum (hack)
                if (undef != null) EnumValidator = (newValue, self) => Comparator(newValue, (T)undef) ? self.ReadonlyValue : newValue;
            }
        }

        public bool Set(T value, bool enforce = false, bool callCallback = true, bool fromCode = true) => SetCore(value, enforce, callCallback, fromCode);
        public void SetFromAutomation(string s) => InternalSetFromAutomation(s);
    }
}
