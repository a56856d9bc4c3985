/*
 * An abstract intermediate class closes TypedUserControl over ExternalSoftwareViewModelBase, and
 * the sealed XAML-backed control derives from it, exposing the bound data's Entity as the model
 * that IContentBoxControl asks for.
 */
using Dental.Utils.Controls;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Popups;
using Dental.Utils.ViewModels;
using Microsoft.UI.Xaml;

namespace Dental.Utils.UserControls;

public abstract class CAMSelectionControlT : TypedUserControl<ExternalSoftwareViewModelBase>
{
    protected CAMSelectionControlT() : base(false, false)
    {
    }
}


public sealed partial class CAMSelectionControl : CAMSelectionControlT, IContentBoxControl
{
    public ContentBoxViewModelBase Model => Data.Entity;
    
    /// <summary>
    /// Overrides the base hook so the XAML-generated InitializeComponent builds the visual tree.
    /// </summary>
    protected override void InitComponents()
    {
        InitializeComponent();
    }
}
