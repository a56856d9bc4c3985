#pragma warning disable 1591

namespace Dental.CAD.Views.Expands
{
    public sealed partial class ArticulatorExpandView : 
        ArticulatorExpandViewT, 
        global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {

        private partial class ArticulatorExpandView_obj1_Bindings :
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            IArticulatorExpandView_Bindings
        {
            private void Update_Data_Entity(global::Dental.CAD.ViewModels.Expands.ArticulatorExpand obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_Data_Entity(obj);
                if (obj != null)
                {
                    if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                    {
                        this.Update_Data_Entity_WizardWidth(obj.WizardWidth, phase);
                        this.Update_Data_Entity_IsOcclusionDynamic(obj.IsOcclusionDynamic, phase);
                        this.Update_Data_Entity_CastedArticulationParameters(obj.CastedArticulationParameters, phase);
                        this.Update_Data_Entity_StaticPreviewInDynamic(obj.StaticPreviewInDynamic, phase);
                        this.Update_Data_Entity_ShowOnlyRanges(obj.ShowOnlyRanges, phase);
                        this.Update_Data_Entity_ShowRangesAndValues(obj.ShowRangesAndValues, phase);
                        this.Update_Data_Entity_ShowDynamicOutOfRangeWarning(obj.ShowDynamicOutOfRangeWarning, phase);
                        this.Update_Data_Entity_BlendingParameters(obj.BlendingParameters, phase);
                        this.Update_Data_Entity_OpacityParameters1(obj.OpacityParameters1, phase);
                        this.Update_Data_Entity_NoAntagonist(obj.NoAntagonist, phase);
                        this.Update_Data_Entity_ManuallyRemoveCollisions(obj.ManuallyRemoveCollisions, phase);
                        this.Update_Data_Entity_ShowUpperJaw(obj.ShowUpperJaw, phase);
                        this.Update_Data_Entity_TooltipUpperPremanufactured(obj.TooltipUpperPremanufactured, phase);
                        this.Update_Data_Entity_ShowLowerJaw(obj.ShowLowerJaw, phase);
                        this.Update_Data_Entity_TooltipLowerPremanufactured(obj.TooltipLowerPremanufactured, phase);
                        this.Update_Data_Entity_BadLowerConfiguration(obj.BadLowerConfiguration, phase);
                        this.Update_Data_Entity_LowerPremanufacturedKey(obj.LowerPremanufacturedKey, phase);
                        this.Update_Data_Entity_ActiveTag(obj.ActiveTag, phase);
                        this.Update_Data_Entity_BadUpperConfiguration(obj.BadUpperConfiguration, phase);
                        this.Update_Data_Entity_UpperPremanufacturedKey(obj.UpperPremanufacturedKey, phase);
                        this.Update_Data_Entity_OpacityIsThreeState(obj.OpacityIsThreeState, phase);
                        this.Update_Data_Entity_OpacityThreeState(obj.OpacityThreeState, phase);
                        this.Update_Data_Entity_RemoveOcclusionFromLowerOverride(obj.RemoveOcclusionFromLowerOverride, phase);
                        this.Update_Data_Entity_LowerIcon(obj.LowerIcon, phase);
                        this.Update_Data_Entity_UpperIcon(obj.UpperIcon, phase);
                        this.Update_Data_Entity_InPreviewMode(obj.InPreviewMode, phase);
                        this.Update_Data_Entity_RemoveOcclusionCollision(obj.RemoveOcclusionCollision, phase);
                        this.Update_Data_Entity_CollisionsVisualization(obj.CollisionsVisualization, phase);
                        this.Update_Data_Entity_IsDynamicOcclusionEnabled(obj.IsDynamicOcclusionEnabled, phase);
                    }
                }
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj3, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "G", null));
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj4, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "b", null));
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj5, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "b", null));
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj6, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "b", null));
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj7, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "b", null));
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj8, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "tb", null));
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj9, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "G", null));
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj12, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "tb", null));
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj13, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "G", null));
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj14, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "G", null));
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj15, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "tb", null));
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj32, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "tb", null));
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj36, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "tb", null));
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj44, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "GBB", null));
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj45, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "tB", null));
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj46, (global::Microsoft.UI.Xaml.Thickness)LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "G", null));
                }
            }
            private void Update_Data_Entity_WizardWidth(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<double> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                    {
                        this.Update_Data_Entity_WizardWidth_Value(obj.Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_WizardWidth_Value(double obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Width(obj2, obj);
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Width(obj6, obj);
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Width(obj7, obj);
                }
            }
            private void Update_Data_Entity_IsOcclusionDynamic(global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyS<bool> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                    {
                        this.Update_Data_Entity_IsOcclusionDynamic_Value(obj.Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_IsOcclusionDynamic_Value(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj4, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "!", null));
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj5, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj66, obj);
                    ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj67, (bool)LookupConverter("InvertBoolConverter").Convert(obj, typeof(bool), null, null));
                }
            }
            private void Update_Data_Entity_CastedArticulationParameters(global::Dental.Utils.MVVM.ManagedCollections.CastedObservableCollection<global::Dental.VisLib.Articulator.ArticulatorSingleMinMaxRangeParameter, global::Dental.Utils.Parameters.IValueParameter> obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_Data_Entity_CastedArticulationParameters(obj);
                if (obj != null)
                {
                    if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                    {
                        this.Update_Data_Entity_CastedArticulationParameters_Result(obj.Result, phase);
                    }
                }
            }
            private void Update_Data_Entity_CastedArticulationParameters_Result(global::Dental.Utils.MVVM.ManagedCollections.ObservableCollectionSafe<global::Dental.Utils.Parameters.IValueParameter> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                    {
                        this.Update_Data_Entity_CastedArticulationParameters_Result_UI(obj.UI, phase);
                    }
                }
            }
            private void Update_Data_Entity_CastedArticulationParameters_Result_UI(global::System.Collections.ObjectModel.ObservableCollection<global::Dental.Utils.Parameters.IValueParameter> obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_Data_Entity_CastedArticulationParameters_Result_UI(obj);
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_ParameterList_Parameters(obj4, obj, null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(obj6, obj, null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(obj7, obj, null);
                }
            }
            private void Update_Data_Entity_StaticPreviewInDynamic(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                    {
                        this.Update_Data_Entity_StaticPreviewInDynamic_Value(obj.Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_StaticPreviewInDynamic_Value(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(obj5, obj, null);
                }
            }
            private void Update_Data_SourceType(global::System.Type obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj5, LookupConverter("RC").Convert(obj, typeof(object), "ArticulatorExpand_Info_StaticPreviewInDynamic", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_UserControls_WarningLabel_Text(obj8, (string)LookupConverter("RC").Convert(obj, typeof(string), "ArticulatorExpand_Warning_DynamicOutOfRange", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_UserControls_InfoLabel_Text(obj12, (string)LookupConverter("RC").Convert(obj, typeof(string), "ArticulatorExpand_Label_NoAntagonist", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_UserControls_InfoLabel_Text(obj15, (string)LookupConverter("RC").Convert(obj, typeof(string), "ArticulatorExpand_Label_ManuallyRemoveCollisions", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj16, (string)LookupConverter("RC").Convert(obj, typeof(string), "SolbenorSettingsExpand_UpperJaw", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj20, (string)LookupConverter("RC").Convert(obj, typeof(string), "TeethConfiguration_Printed", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj21, (string)LookupConverter("RC").Convert(obj, typeof(string), "TeethConfiguration_Milled", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj22, (string)LookupConverter("RC").Convert(obj, typeof(string), "TeethConfiguration_Premanufactured", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj24, (string)LookupConverter("RC").Convert(obj, typeof(string), "SolbenorSettingsExpand_LowerJaw", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj28, (string)LookupConverter("RC").Convert(obj, typeof(string), "TeethConfiguration_Printed", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj29, (string)LookupConverter("RC").Convert(obj, typeof(string), "TeethConfiguration_Milled", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj30, (string)LookupConverter("RC").Convert(obj, typeof(string), "TeethConfiguration_Premanufactured", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_UserControls_InfoLabel_Text(obj32, (string)LookupConverter("RC").Convert(obj, typeof(string), "TransformTeeth_Label_BadLowerConfiguration", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_UserControls_InfoLabel_Text(obj36, (string)LookupConverter("RC").Convert(obj, typeof(string), "TransformTeeth_Label_BadUpperConfiguration", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Text(obj40, (string)LookupConverter("RC").Convert(obj, typeof(string), "Articulator_Simple_Visibility", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj41, (string)LookupConverter("RC").Convert(obj, typeof(string), "ArticulatorExpand_Extra", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Text(obj42, (string)LookupConverter("RC").Convert(obj, typeof(string), "ArticulatorExpand_RemoveOcclusionFromLowerOverride_Lower", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Text(obj43, (string)LookupConverter("RC").Convert(obj, typeof(string), "ArticulatorExpand_RemoveOcclusionFromLowerOverride_Upper", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_UserControls_InfoLabel_Text(obj45, (string)LookupConverter("RC").Convert(obj, typeof(string), "ArticulatorExpand_Label_InPreviewMode", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Text(obj47, (string)LookupConverter("RC").Convert(obj, typeof(string), "ArticulatorExpand_OcclusionCollisionOperation_Remove", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Text(obj48, (string)LookupConverter("RC").Convert(obj, typeof(string), "ArticulatorExpand_OcclusionCollisionOperation_Keep", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj49, (string)LookupConverter("RC").Convert(obj, typeof(string), "ArticulatorExpand_OcclusionCollisionOperation", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj53, (string)LookupConverter("RC").Convert(obj, typeof(string), "ArticulatorExpand_ResultPreview", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Text(obj54, (string)LookupConverter("RC").Convert(obj, typeof(string), "ArticulatorExpand_VisualizationType_Full", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Text(obj55, (string)LookupConverter("RC").Convert(obj, typeof(string), "ArticulatorExpand_VisualizationType_OnlyCollisions", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Text(obj56, (string)LookupConverter("RC").Convert(obj, typeof(string), "ArticulatorExpand_VisualizationType_None", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj57, (string)LookupConverter("RC").Convert(obj, typeof(string), "ArticulatorExpand_VisualizationType", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Text(obj66, (string)LookupConverter("RC").Convert(obj, typeof(string), "ArticulatorExpand_OcclusionType_Dynamic", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Text(obj67, (string)LookupConverter("RC").Convert(obj, typeof(string), "ArticulatorExpand_OcclusionType_Static", null), null);
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj68, (string)LookupConverter("RC").Convert(obj, typeof(string), "ArticulatorExpand_OcclusionType", null), null);
                }
            }
            private void Update_Data_Entity_ShowOnlyRanges(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                    {
                        this.Update_Data_Entity_ShowOnlyRanges_Value(obj.Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_ShowOnlyRanges_Value(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj6, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_Data_Entity_ShowRangesAndValues(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                    {
                        this.Update_Data_Entity_ShowRangesAndValues_Value(obj.Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_ShowRangesAndValues_Value(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj7, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_Data_Entity_ShowDynamicOutOfRangeWarning(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                    {
                        this.Update_Data_Entity_ShowDynamicOutOfRangeWarning_Value(obj.Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_ShowDynamicOutOfRangeWarning_Value(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_UserControls_WarningLabel_Show(obj8, obj);
                }
            }
            private void Update_Data_Entity_BlendingParameters(global::System.Collections.ObjectModel.ObservableCollection<global::Dental.Utils.Parameters.SingleRangeParameter> obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_Data_Entity_BlendingParameters(obj);
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(obj10, obj, null);
                }
            }
            private void Update_Data_Entity_OpacityParameters1(global::System.Collections.ObjectModel.ObservableCollection<global::Dental.Utils.Parameters.SingleRangeParameter> obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_Data_Entity_OpacityParameters1(obj);
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_ParameterList_Parameters(obj11, obj, null);
                }
            }
            private void Update_Data_Entity_NoAntagonist(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                    {
                        this.Update_Data_Entity_NoAntagonist_Value(obj.Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_NoAntagonist_Value(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_UserControls_InfoLabel_Show(obj12, obj);
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj13, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_Data_Entity_ManuallyRemoveCollisions(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                    {
                        this.Update_Data_Entity_ManuallyRemoveCollisions_Value(obj.Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_ManuallyRemoveCollisions_Value(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_UserControls_InfoLabel_Show(obj15, obj);
                }
            }
            private void Update_Data_Entity_ShowUpperJaw(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                    {
                        this.Update_Data_Entity_ShowUpperJaw_Value(obj.Value, phase);
                    }
                }
            }
        }
    }
}

#pragma warning restore 1591
