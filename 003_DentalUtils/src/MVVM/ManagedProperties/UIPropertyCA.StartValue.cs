namespace Dental.Utils.MVVM.ManagedProperties
{
    public partial class UIPropertyCA<T>
    {
        /// <summary>
        /// A UI property can be made from its start value alone, as with PropertyCA.
        /// </summary>
        public static implicit operator UIPropertyCA<T>(T defaultValue) => new(defaultValue: defaultValue);
    }
}
