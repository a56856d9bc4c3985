namespace Dental.Utils.MVVM.ManagedProperties
{
    public sealed partial class UIPropertyS<T>
    {
        /// <summary>
        /// Made from its start value alone, as in a field initializer (new(false)): the ID has no
        /// owner, so only its name (empty) is used.
        /// </summary>
        public UIPropertyS(T defaultValue = default)
            : this(new UniqueID(null!), new UIPropertyCA<T>(defaultValue: defaultValue))
        {
        }
    }
}
