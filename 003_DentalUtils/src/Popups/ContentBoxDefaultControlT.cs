/*
 * Typed user-control base for ContentBoxViewModelBase that passes false for both base constructor
 * flags.
 */
namespace Dental.Utils.Popups
{
    public abstract class ContentBoxDefaultControlT : Controls.TypedUserControl<ContentBoxViewModelBase>
    {
        protected ContentBoxDefaultControlT() : base(false, false)
        {
        }
    }
}
