/*
 * Non-generic base for views typed to SMFaceViewModel, passing two false flags to its base.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.Views;

public abstract class SMFaceViewT : TypedUserControl<SMFaceViewModel>
{
    protected SMFaceViewT() : base(false, false) { }
}
