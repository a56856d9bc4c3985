/*
 * Fixes the typed content dialog to the missing-teeth detections view model, giving dialogs a
 * non-generic base class.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml.Controls;

namespace Dental.CAD.UserControls
{
    public abstract class EncodeMissingTeethDetectiosMessageDialogT : TypedContentDialog<EncodeMissingTeethDetectionsDialogViewModel>
    {
        /// <summary>
        /// Both base flags are always false, and derived dialogs can't override them here.
        /// </summary>
        protected EncodeMissingTeethDetectiosMessageDialogT() : base(false, false)
        { }
    }
}
