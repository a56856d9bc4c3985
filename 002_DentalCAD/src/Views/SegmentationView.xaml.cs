/*
 * Code-behind for SegmentationView whose component hook runs the XAML-generated
 * InitializeComponent.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.CAD.Views;

public sealed partial class SegmentationView : SegmentationViewT
{
    protected override void InitComponents() => InitializeComponent();
}
