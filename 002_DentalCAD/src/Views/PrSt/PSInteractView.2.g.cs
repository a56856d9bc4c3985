#pragma warning disable 1591

namespace Dental.CAD.Views.PrSt
{
    /// <summary>
    /// PSInteractView.
    /// </summary>
    public sealed partial class PSInteractView : global::Dental.CAD.Views.PrSt.PSInteractViewT, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private partial class PSInteractView_obj1_Bindings : global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::Dental.CAD.Views.PrSt.PSInteractView.IPSInteractView_Bindings
        {
            // Update methods for each path node used in binding steps.
            private void Update_Data(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.PrSt.PSInteractVM> obj, int phase)
            {
                bindingsTracking.UpdateChildListeners_Data(obj);
                if (obj != null)
                {
                    if ((phase & ((1 << 0) | (1 << 30) | 0x80000000)) != 0)
                    {
                        Update_Data_Entity(obj.Entity, phase);
                        Update_Data_SourceType(obj.SourceType, phase);
                    }
                }
            }
            private void Update_Data_Entity(global::Dental.CAD.ViewModels.PrSt.PSInteractVM obj, int phase)
            {
                bindingsTracking.UpdateChildListeners_Data_Entity(obj);
                if (obj != null)
                {
                    if ((phase & ((1 << 0) | (1 << 30) | 0x80000000)) != 0)
                    {
                        Update_Data_Entity_WizardWidth(obj.WizardWidth, phase);
                        Update_Data_Entity_PlatformUsageVisible(obj.PlatformUsageVisible, phase);
                        Update_Data_Entity_PlungerUsageVisible(obj.PlungerUsageVisible, phase);
                        Update_Data_Entity_Platform1Imbalanced(obj.Platform1Imbalanced, phase);
                        Update_Data_Entity_Platform2Imbalanced(obj.Platform2Imbalanced, phase);
                        Update_Data_Entity_Rectangular(obj.Rectangular, phase);
                        Update_Data_Entity_ShowAdvancedInteraction(obj.ShowAdvancedInteraction, phase);
                        Update_Data_Entity_ExpertMode(obj.ExpertMode, phase);
                        Update_Data_Entity_ShowRingsParameters(obj.ShowRingsParameters, phase);
                        Update_Data_Entity_CoreChanges(obj.CoreChanges, phase);
                        Update_Data_Entity_DoubleLoadOnPlatforms(obj.DoubleLoadOnPlatforms, phase);
                        Update_Data_Entity_IsSeamLineCrossed(obj.IsSeamLineCrossed, phase);
                        Update_Data_Entity_TripleOrMoreLoadOnPlatforms(obj.TripleOrMoreLoadOnPlatforms, phase);
                        Update_Data_Entity_RingsParameters(obj.RingsParameters, phase);
                        Update_Data_Entity_OverhangsBrush(obj.OverhangsBrush, phase);
                        Update_Data_Entity_CollisionBrush(obj.CollisionBrush, phase);
                        Update_Data_Entity_AirTrapsBrush(obj.AirTrapsBrush, phase);
                        Update_Data_Entity_PreparationAreaBackground(obj.PreparationAreaBackground, phase);
                        Update_Data_Entity_PreparationAreaBrush(obj.PreparationAreaBrush, phase);
                        Update_Data_Entity_FilteredItems(obj.FilteredItems, phase);
                        Update_Data_Entity_Opacity(obj.Opacity, phase);
                        Update_Data_Entity_SelectedIndication(obj.SelectedIndication, phase);
                        Update_Data_Entity_Constraint(obj.Constraint, phase);
                        Update_Data_Entity_DuplicateItemsCmd(obj.DuplicateItemsCmd, phase);
                        Update_Data_Entity_DeleteItemsCmd(obj.DeleteItemsCmd, phase);
                        Update_Data_Entity_AvoidSeamLineVisible(obj.AvoidSeamLineVisible, phase);
                        Update_Data_Entity_AvoidSeamLine(obj.AvoidSeamLine, phase);
                        Update_Data_Entity_IsAdvancedLayoutEnabled(obj.IsAdvancedLayoutEnabled, phase);
                        Update_Data_Entity_ItemsPlusInteractionMode(obj.ItemsPlusInteractionMode, phase);
                        Update_Data_Entity_AtRoot(obj.AtRoot, phase);
                        Update_Data_Entity_ToggleConstraints(obj.ToggleConstraints, phase);
                        Update_Data_Entity_ItemsInteractionMode(obj.ItemsInteractionMode, phase);
                        Update_Data_Entity_CanAddPlunger(obj.CanAddPlunger, phase);
                        Update_Data_Entity_BalanceCmd(obj.BalanceCmd, phase);
                        Update_Data_Entity_AddPlungerCmd(obj.AddPlungerCmd, phase);
                        Update_Data_Entity_ConstrainedMode(obj.ConstrainedMode, phase);
                        Update_Data_Entity_SaveCmd(obj.SaveCmd, phase);
                    }
                    if ((phase & ((1 << 0) | 0x80000000)) != 0)
                    {
                        Update_Data_Entity_LayoutCmd(obj.LayoutCmd, phase);
                    }
                    if ((phase & ((1 << 0) | (1 << 30) | 0x80000000)) != 0)
                    {
                        Update_Data_Entity_DuplicatePlatformCmd(obj.DuplicatePlatformCmd, phase);
                        Update_Data_Entity_CenterLayoutCmd(obj.CenterLayoutCmd, phase);
                        Update_Data_Entity_AlignLeftCmd(obj.AlignLeftCmd, phase);
                        Update_Data_Entity_AlignMiddleCmd(obj.AlignMiddleCmd, phase);
                        Update_Data_Entity_AlignRightCmd(obj.AlignRightCmd, phase);
                        Update_Data_Entity_AlignTopCmd(obj.AlignTopCmd, phase);
                        Update_Data_Entity_AlignCenterCmd(obj.AlignCenterCmd, phase);
                        Update_Data_Entity_AlignBottomCmd(obj.AlignBottomCmd, phase);
                        Update_Data_Entity_SpreadHorizontallyCmd(obj.SpreadHorizontallyCmd, phase);
                        Update_Data_Entity_SpreadVerticallyCmd(obj.SpreadVerticallyCmd, phase);
                    }
                    if ((phase & ((1 << 0) | 0x80000000)) != 0)
                    {
                        Update_Data_Entity_TightLayoutCmd(obj.TightLayoutCmd, phase);
                    }
                    if ((phase & ((1 << 0) | (1 << 30) | 0x80000000)) != 0)
                    {
                        Update_Data_Entity_MultiTeethItemsInteractionMode(obj.MultiTeethItemsInteractionMode, phase);
                        Update_Data_Entity_ConnectorsInteractionMode(obj.ConnectorsInteractionMode, phase);
                        Update_Data_Entity_ExpertSingleToothItemsInteractionMode(obj.ExpertSingleToothItemsInteractionMode, phase);
                        Update_Data_Entity_ItemFreeModificationMode(obj.ItemFreeModificationMode, phase);
                        Update_Data_Entity_LowerPointHelp(obj.LowerPointHelp, phase);
                        Update_Data_Entity_LowerPointIcon(obj.LowerPointIcon, phase);
                        Update_Data_Entity_LowerPointText(obj.LowerPointText, phase);
                        Update_Data_Entity_ItemsOrientationTitleKey(obj.ItemsOrientationTitleKey, phase);
                        Update_Data_Entity_ShowOrientationPerItems(obj.ShowOrientationPerItems, phase);
                        Update_Data_Entity_SwitchToMetadataCmd(obj.SwitchToMetadataCmd, phase);
                        Update_Data_Entity_SwitchToFileCmd(obj.SwitchToFileCmd, phase);
                        Update_Data_Entity_SwitchToAutomaticCmd(obj.SwitchToAutomaticCmd, phase);
                        Update_Data_Entity_SelectedOrientation(obj.SelectedOrientation, phase);
                        Update_Data_Entity_ItemsPlacementTitleKey(obj.ItemsPlacementTitleKey, phase);
                        Update_Data_Entity_Placement(obj.Placement, phase);
                        Update_Data_Entity_InDirectInteraction(obj.InDirectInteraction, phase);
                        Update_Data_Entity_RevertChangesCmd(obj.RevertChangesCmd, phase);
                        Update_Data_Entity_CommitChangesCmd(obj.CommitChangesCmd, phase);
                        Update_Data_Entity_TranslationX(obj.TranslationX, phase);
                        Update_Data_Entity_TranslationY(obj.TranslationY, phase);
                        Update_Data_Entity_TranslationZ(obj.TranslationZ, phase);
                        Update_Data_Entity_RotationX(obj.RotationX, phase);
                        Update_Data_Entity_RotationY(obj.RotationY, phase);
                        Update_Data_Entity_RotationZ(obj.RotationZ, phase);
                        Update_Data_Entity_ScalingX(obj.ScalingX, phase);
                        Update_Data_Entity_ScalingY(obj.ScalingY, phase);
                        Update_Data_Entity_ScalingZ(obj.ScalingZ, phase);
                        Update_Data_Entity_CanPan(obj.CanPan, phase);
                        Update_Data_Entity_CanAdjustRadiusAndAngle(obj.CanAdjustRadiusAndAngle, phase);
                        Update_Data_Entity_CanAdjustHeight(obj.CanAdjustHeight, phase);
                        Update_Data_Entity_CanRotateAroundAxis(obj.CanRotateAroundAxis, phase);
                        Update_Data_Entity_RadiusButtonTooltip(obj.RadiusButtonTooltip, phase);
                        Update_Data_Entity_RadiusButtonIcon(obj.RadiusButtonIcon, phase);
                        Update_Data_Entity_RadiusButtonText(obj.RadiusButtonText, phase);
                        Update_Data_Entity_PlungerUsageState(obj.PlungerUsageState, phase);
                        Update_Data_Entity_PlungerCapacity(obj.PlungerCapacity, phase);
                        Update_Data_Entity_PlungerUsage(obj.PlungerUsage, phase);
                        Update_Data_Entity_PlungerUsageHelp(obj.PlungerUsageHelp, phase);
                        Update_Data_Entity_PlungerUsageText(obj.PlungerUsageText, phase);
                        Update_Data_Entity_PlatformUsageState(obj.PlatformUsageState, phase);
                        Update_Data_Entity_PlatformCapacity(obj.PlatformCapacity, phase);
                        Update_Data_Entity_PlatformUsage(obj.PlatformUsage, phase);
                        Update_Data_Entity_PlatformUsageHelp(obj.PlatformUsageHelp, phase);
                        Update_Data_Entity_PlatformUsageText(obj.PlatformUsageText, phase);
                    }
                }
                if ((phase & ((1 << 0) | (1 << 30) | 0x80000000)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj67, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "G", null));
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj72, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "T", null));
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj73, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "G", null));
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj106, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "G", null));
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj116, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "G", null));
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj130, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "G", null));
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj136, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "G", null));
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj137, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "tb", null));
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj138, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "TG", null));
                }
            }
            private void Update_Data_Entity_WizardWidth(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<double> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 0) | (1 << 30) | 0x80000000)) != 0)
                    {
                        Update_Data_Entity_WizardWidth_Value(obj.Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_WizardWidth_Value(double obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | 0x80000000)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Width(obj2, obj);
                }
            }
        };
    }
}
