/*
 * Gives a view a non-generic abstract base that fixes its typed user control's view model to
 * LoadsLoadingVM.
 */
using Dental.CAD.ViewModels.LibEd;

using Microsoft.UI.Xaml;

using Dental.Utils.Controls;

namespace Dental.CAD.Views.LibEd;

/// <summary>
/// See <see cref="LoadsLoadingView"/>.
/// </summary>
public abstract class LoadsLoadingViewT : TypedUserControl<LoadsLoadingVM>
    {
    /// <summary>
    /// Only derived classes can call this constructor, and every instance passes false for both
    /// base arguments.
    /// </summary>
    protected LoadsLoadingViewT() : base(false, false)
        {
        }
    }
