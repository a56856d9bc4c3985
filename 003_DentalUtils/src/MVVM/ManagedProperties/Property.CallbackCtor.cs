namespace Dental.Utils.MVVM.ManagedProperties
{
    public partial class Property<T>
    {
        /// <summary>
        /// Callback and start value given side by side, as in new(null, 1.0f).
        /// </summary>
        public Property(OnChanged? callback, T defaultValue)
            : this(new PropertyCA<T>(callback, null, defaultValue))
        {
        }
    }
}
