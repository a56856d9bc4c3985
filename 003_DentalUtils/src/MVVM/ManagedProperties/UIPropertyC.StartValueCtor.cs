namespace Dental.Utils.MVVM.ManagedProperties
{
    public partial class UIPropertyC<T>
    {
        /// <summary>
        /// Made from its start value alone, as in a field initializer (new("")): the ID has no
        /// owner, so only its name (empty) is used.
        /// </summary>
        public UIPropertyC(T? defaultValue = null)
            : this(new UniqueID(null!), new UIPropertyCA<T>(defaultValue: defaultValue))
        {
        }
    }
}
