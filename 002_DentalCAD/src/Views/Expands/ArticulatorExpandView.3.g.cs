#pragma warning disable 1591

#pragma warning disable 169

#pragma warning disable 219

namespace Dental.CAD.Views.Expands {
    public sealed partial class ArticulatorExpandView : 
        global::Dental.CAD.Views.Expands.ArticulatorExpandViewT, 
        global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private partial class ArticulatorExpandView_obj1_Bindings :
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            IArticulatorExpandView_Bindings
        {
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            private partial class ArticulatorExpandView_obj1_BindingsTracking
            {
                global::System.WeakReference<ArticulatorExpandView.ArticulatorExpandView_obj1_Bindings> weakRefToBindingObj; 

                public ArticulatorExpandView_obj1_BindingsTracking(ArticulatorExpandView.ArticulatorExpandView_obj1_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<ArticulatorExpandView.ArticulatorExpandView_obj1_Bindings>(obj);
                }

                public ArticulatorExpandView.ArticulatorExpandView_obj1_Bindings? TryGetBindingObject()
                {
                    ArticulatorExpandView.ArticulatorExpandView_obj1_Bindings? bindingObject = null;
                    if (weakRefToBindingObj != null)
                    {
                        weakRefToBindingObj.TryGetTarget(out bindingObject);
                        if (bindingObject == null)
                        {
                            weakRefToBindingObj = null;
                            ReleaseAllListeners();
                        }
                    }
                    return bindingObject;
                }

                global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Expands.ArticulatorExpand> cache_Data;
                global::Dental.CAD.ViewModels.Expands.ArticulatorExpand cache_Data_Entity;
                global::Dental.Utils.MVVM.ManagedCollections.CastedObservableCollection<global::Dental.VisLib.Articulator.ArticulatorSingleMinMaxRangeParameter, global::Dental.Utils.Parameters.IValueParameter> cache_Data_Entity_CastedArticulationParameters;
                global::System.Collections.ObjectModel.ObservableCollection<global::Dental.Utils.Parameters.IValueParameter> cache_Data_Entity_CastedArticulationParameters_Result_UI;
                global::System.Collections.ObjectModel.ObservableCollection<global::Dental.Utils.Parameters.SingleRangeParameter> cache_Data_Entity_BlendingParameters;
                global::System.Collections.ObjectModel.ObservableCollection<global::Dental.Utils.Parameters.SingleRangeParameter> cache_Data_Entity_OpacityParameters1;
            }

            // Helper to update Visibility
            private void Update_Data_Entity_ShowUpperJaw_Value(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                        ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj16, (Microsoft.UI.Xaml.Visibility) LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                        ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj17, (Microsoft.UI.Xaml.Visibility) LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                        ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj18, (Microsoft.UI.Xaml.Visibility) LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                        ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj19, (Microsoft.UI.Xaml.Visibility) LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                        ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj20, (Microsoft.UI.Xaml.Visibility) LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                        ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj21, (Microsoft.UI.Xaml.Visibility) LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                        ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj22, (Microsoft.UI.Xaml.Visibility) LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                        ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj23, (Microsoft.UI.Xaml.Visibility) LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_Data_Entity_TooltipUpperPremanufactured(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<string> obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj19, obj, null);
                }
            }
            private void Update_Data_Entity_ShowLowerJaw(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
                if(obj != null)
                {
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        Update_Data_Entity_ShowLowerJaw_Value(obj.Value, phase);
                    }
                }
            }
            // Helper to update Visibility
            private void Update_Data_Entity_ShowLowerJaw_Value(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                        ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj24, (Microsoft.UI.Xaml.Visibility) LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                        ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj25, (Microsoft.UI.Xaml.Visibility) LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                        ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj26, (Microsoft.UI.Xaml.Visibility) LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                        ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj27, (Microsoft.UI.Xaml.Visibility) LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                        ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj28, (Microsoft.UI.Xaml.Visibility) LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                        ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj29, (Microsoft.UI.Xaml.Visibility) LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                        ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj30, (Microsoft.UI.Xaml.Visibility) LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                        ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj31, (Microsoft.UI.Xaml.Visibility) LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_Data_Entity_TooltipLowerPremanufactured(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<string> obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj27, obj, null);
                }
            }
            private void Update_Data_Entity_BadLowerConfiguration(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
                if(obj != null)
                {
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        Update_Data_Entity_BadLowerConfiguration_Value(obj.Value, phase);
                    }
                }
            }
            // Helper to update Show
            private void Update_Data_Entity_BadLowerConfiguration_Value(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                        ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_UserControls_InfoLabel_Show(obj32, obj);
                }
            }
            private void Update_Data_Entity_LowerPremanufacturedKey(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<string> obj, int phase)
            {
                if(obj != null)
                {
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        Update_Data_Entity_LowerPremanufacturedKey_Value(obj.Value, phase);
                    }
                }
            }
            // Helper to update PathColor
            private void Update_Data_Entity_LowerPremanufacturedKey_Value(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                        ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_ImageLoader_PathColor(obj33, (Microsoft.UI.Xaml.Media.Brush) LookupConverter("TC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.Brush), null, null), null);
                }
            }
            private void Update_Data_Entity_ActiveTag(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                        ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_ImageLoader_PathColor(obj34, (Microsoft.UI.Xaml.Media.Brush) LookupConverter("TC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.Brush), null, null), null);
                        ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_ImageLoader_PathColor(obj35, (Microsoft.UI.Xaml.Media.Brush) LookupConverter("TC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.Brush), null, null), null);
                        ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_ImageLoader_PathColor(obj38, (Microsoft.UI.Xaml.Media.Brush) LookupConverter("TC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.Brush), null, null), null);
                        ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_ImageLoader_PathColor(obj39, (Microsoft.UI.Xaml.Media.Brush) LookupConverter("TC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.Brush), null, null), null);
                }
            }
            private void Update_Data_Entity_BadUpperConfiguration(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
                if(obj != null)
                {
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        Update_Data_Entity_BadUpperConfiguration_Value(obj.Value, phase);
                    }
                }
            }
            // Helper to update Show
            private void Update_Data_Entity_BadUpperConfiguration_Value(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                        ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_UserControls_InfoLabel_Show(obj36, obj);
                }
            }
            private void Update_Data_Entity_UpperPremanufacturedKey(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<string> obj, int phase)
            {
                if(obj != null)
                {
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        Update_Data_Entity_UpperPremanufacturedKey_Value(obj.Value, phase);
                    }
                }
            }
            // Helper to update PathColor
            private void Update_Data_Entity_UpperPremanufacturedKey_Value(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                        ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_ImageLoader_PathColor(obj37, (Microsoft.UI.Xaml.Media.Brush) LookupConverter("TC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.Brush), null, null), null);
                }
            }
            private void Update_Data_Entity_OpacityIsThreeState(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
                if(obj != null)
                {
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        Update_Data_Entity_OpacityIsThreeState_Value(obj.Value, phase);
                    }
                }
            }
            // Helper to update IsThreeState
            private void Update_Data_Entity_OpacityIsThreeState_Value(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                        ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_IconPressButton3_IsThreeState(obj40, obj);
                }
            }
            private void Update_Data_Entity_OpacityThreeState(global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyN<bool> obj, int phase)
            {
                if(obj != null)
                {
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        Update_Data_Entity_OpacityThreeState_Value(obj.Value, phase);
                    }
                }
            }
            // Helper to update IsChecked
            private void Update_Data_Entity_OpacityThreeState_Value(bool? obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                        ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_IconPressButton3_IsChecked(obj40, obj, null);
                }
            }
            private void Update_Data_Entity_RemoveOcclusionFromLowerOverride(global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyS<bool> obj, int phase)
            {
                if(obj != null)
                {
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        Update_Data_Entity_RemoveOcclusionFromLowerOverride_Value(obj.Value, phase);
                    }
                }
            }
            // Helper to update IsChecked
            private void Update_Data_Entity_RemoveOcclusionFromLowerOverride_Value(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                        ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj42, obj);
                        ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj43, (System.Boolean) LookupConverter("InvertBoolConverter").Convert(obj, typeof(global::System.Boolean), null, null));
                }
            }
            private void Update_Data_Entity_LowerIcon(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<string> obj, int phase)
            {
                if(obj != null)
                {
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        Update_Data_Entity_LowerIcon_Value(obj.Value, phase);
                    }
                }
            }
            // Helper to update Icon
            private void Update_Data_Entity_LowerIcon_Value(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                        ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Icon(obj42, obj, null);
                }
            }
            private void Update_Data_Entity_UpperIcon(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<string> obj, int phase)
            {
                if(obj != null)
                {
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        Update_Data_Entity_UpperIcon_Value(obj.Value, phase);
                    }
                }
            }
            // Helper to update Icon
            private void Update_Data_Entity_UpperIcon_Value(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                        ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Icon(obj43, obj, null);
                }
            }
            private void Update_Data_Entity_InPreviewMode(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
                if(obj != null)
                {
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        Update_Data_Entity_InPreviewMode_Value(obj.Value, phase);
                    }
                }
            }
            // Helper to update Visibility
            private void Update_Data_Entity_InPreviewMode_Value(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                        ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj44, (Microsoft.UI.Xaml.Visibility) LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                        ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_UserControls_InfoLabel_Show(obj45, obj);
                }
            }
            private void Update_Data_Entity_RemoveOcclusionCollision(global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyS<bool> obj, int phase)
            {
                if(obj != null)
                {
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        Update_Data_Entity_RemoveOcclusionCollision_Value(obj.Value, phase);
                    }
                }
            }
            // Helper to update IsChecked
            private void Update_Data_Entity_RemoveOcclusionCollision_Value(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                        ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj47, obj);
                        ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj48, (System.Boolean) LookupConverter("InvertBoolConverter").Convert(obj, typeof(global::System.Boolean), null, null));
                }
            }
            private void Update_Data_Entity_CollisionsVisualization(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<global::Dental.VisLib.Articulator.Articulator.ECollisionVisualization> obj, int phase)
            {
                if(obj != null)
                {
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        Update_Data_Entity_CollisionsVisualization_Value(obj.Value, phase);
                    }
                }
            }
            // Helper to update IsChecked
            private void Update_Data_Entity_CollisionsVisualization_Value(global::Dental.VisLib.Articulator.Articulator.ECollisionVisualization obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                        ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj54, (System.Boolean) LookupConverter("DEEC").Convert(obj, typeof(global::System.Boolean), "Full", null));
                        ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj55, (System.Boolean) LookupConverter("DEEC").Convert(obj, typeof(global::System.Boolean), "OnlyCollisions", null));
                        ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj56, (System.Boolean) LookupConverter("DEEC").Convert(obj, typeof(global::System.Boolean), "None", null));
                }
            }
            private void Update_Data_Entity_IsDynamicOcclusionEnabled(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
                if(obj != null)
                {
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        Update_Data_Entity_IsDynamicOcclusionEnabled_Value(obj.Value, phase);
                    }
                }
            }
            // Helper to update IsEnabled
            private void Update_Data_Entity_IsDynamicOcclusionEnabled_Value(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                        ArticulatorExpandView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj65, obj);
                }
            }
            private void UpdateTwoWay_5_IsChecked()
            {
                if (initialized)
                {
                    if (this.dataRoot is not null)
                    {
                        if ((this.dataRoot.Data is not null) && (this.dataRoot.Data.Entity is not null) && (this.dataRoot.Data.Entity.StaticPreviewInDynamic is not null))
                        {
                            (this.dataRoot.Data.Entity.StaticPreviewInDynamic).Value = ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.obj5).IsChecked.Value;
                        }
                    }
                }
            }
            private void UpdateTwoWay_40_IsChecked()
            {
                if (initialized)
                {
                    if (this.dataRoot is not null)
                    {
                        if ((this.dataRoot.Data is not null) && (this.dataRoot.Data.Entity is not null) && (this.dataRoot.Data.Entity.OpacityThreeState is not null))
                        {
                            (this.dataRoot.Data.Entity.OpacityThreeState).Value = this.obj40.IsChecked;
                        }
                    }
                }
            }
            private void UpdateTwoWay_42_IsChecked()
            {
                if (initialized)
                {
                    if (this.dataRoot is not null)
                    {
                        if ((this.dataRoot.Data is not null) && (this.dataRoot.Data.Entity is not null) && (this.dataRoot.Data.Entity.RemoveOcclusionFromLowerOverride is not null))
                        {
                            (this.dataRoot.Data.Entity.RemoveOcclusionFromLowerOverride).Value = this.obj42.IsChecked == true;
                        }
                    }
                }
            }
            private void UpdateTwoWay_43_IsChecked()
            {
                if (initialized)
                {
                    if (this.dataRoot is not null)
                    {
                        if ((this.dataRoot.Data is not null) && (this.dataRoot.Data.Entity is not null) && (this.dataRoot.Data.Entity.RemoveOcclusionFromLowerOverride is not null))
                        {
                            (this.dataRoot.Data.Entity.RemoveOcclusionFromLowerOverride).Value = (System.Boolean) LookupConverter("InvertBoolConverter").ConvertBack(this.obj43.IsChecked, typeof(global::System.Boolean), null, null);
                        }
                    }
                }
            }
            private void UpdateTwoWay_47_IsChecked()
            {
                if (initialized)
                {
                    if (this.dataRoot is not null)
                    {
                        if ((this.dataRoot.Data is not null) && (this.dataRoot.Data.Entity is not null) && (this.dataRoot.Data.Entity.RemoveOcclusionCollision is not null))
                        {
                            (this.dataRoot.Data.Entity.RemoveOcclusionCollision).Value = this.obj47.IsChecked == true;
                        }
                    }
                }
            }
            private void UpdateTwoWay_48_IsChecked()
            {
                if (initialized)
                {
                    if (this.dataRoot is not null)
                    {
                        if ((this.dataRoot.Data is not null) && (this.dataRoot.Data.Entity is not null) && (this.dataRoot.Data.Entity.RemoveOcclusionCollision is not null))
                        {
                            (this.dataRoot.Data.Entity.RemoveOcclusionCollision).Value = (System.Boolean) LookupConverter("InvertBoolConverter").ConvertBack(this.obj48.IsChecked, typeof(global::System.Boolean), null, null);
                        }
                    }
                }
            }
            private void UpdateTwoWay_54_IsChecked()
            {
                if (initialized)
                {
                    if (this.dataRoot is not null)
                    {
                        if ((this.dataRoot.Data is not null) && (this.dataRoot.Data.Entity is not null) && (this.dataRoot.Data.Entity.CollisionsVisualization is not null))
                        {
                            (this.dataRoot.Data.Entity.CollisionsVisualization).Value = (global::Dental.VisLib.Articulator.Articulator.ECollisionVisualization) LookupConverter("DEEC").ConvertBack(this.obj54.IsChecked, typeof(global::Dental.VisLib.Articulator.Articulator.ECollisionVisualization), "Full", null);
                        }
                    }
                }
            }
            private void UpdateTwoWay_55_IsChecked()
            {
                if (initialized)
                {
                    if (this.dataRoot is not null)
                    {
                        if ((this.dataRoot.Data is not null) && (this.dataRoot.Data.Entity is not null) && (this.dataRoot.Data.Entity.CollisionsVisualization is not null))
                        {
                            (this.dataRoot.Data.Entity.CollisionsVisualization).Value = (global::Dental.VisLib.Articulator.Articulator.ECollisionVisualization) LookupConverter("DEEC").ConvertBack(this.obj55.IsChecked, typeof(global::Dental.VisLib.Articulator.Articulator.ECollisionVisualization), "OnlyCollisions", null);
                        }
                    }
                }
            }
            private void UpdateTwoWay_56_IsChecked()
            {
                if (initialized)
                {
                    if (this.dataRoot is not null)
                    {
                        if ((this.dataRoot.Data is not null) && (this.dataRoot.Data.Entity is not null) && (this.dataRoot.Data.Entity.CollisionsVisualization is not null))
                        {
                            (this.dataRoot.Data.Entity.CollisionsVisualization).Value = (global::Dental.VisLib.Articulator.Articulator.ECollisionVisualization) LookupConverter("DEEC").ConvertBack(this.obj56.IsChecked, typeof(global::Dental.VisLib.Articulator.Articulator.ECollisionVisualization), "None", null);
                        }
                    }
                }
            }
            private void UpdateTwoWay_66_IsChecked()
            {
                if (initialized)
                {
                    if (this.dataRoot is not null)
                    {
                        if ((this.dataRoot.Data is not null) && (this.dataRoot.Data.Entity is not null) && (this.dataRoot.Data.Entity.IsOcclusionDynamic is not null))
                        {
                            (this.dataRoot.Data.Entity.IsOcclusionDynamic).Value = this.obj66.IsChecked == true;
                        }
                    }
                }
            }
            private void UpdateTwoWay_67_IsChecked()
            {
                if (initialized)
                {
                    if (this.dataRoot is not null)
                    {
                        if ((this.dataRoot.Data is not null) && (this.dataRoot.Data.Entity is not null) && (this.dataRoot.Data.Entity.IsOcclusionDynamic is not null))
                        {
                            (this.dataRoot.Data.Entity.IsOcclusionDynamic).Value = (System.Boolean) LookupConverter("InvertBoolConverter").ConvertBack(this.obj67.IsChecked, typeof(global::System.Boolean), null, null);
                        }
                    }
                }
            }
        }
    }
}

#pragma warning restore 1591
