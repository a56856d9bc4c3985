#pragma warning disable 1591

namespace Dental.CAD.Views.PrSt
{
    partial class PSInteractView : global::Dental.CAD.Views.PrSt.PSInteractViewT, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {

        /// <summary>
        /// PSInteractView_obj1_Bindings
        /// </summary>
        private partial class PSInteractView_obj1_Bindings: global::Microsoft.UI.Xaml.Markup.IComponentConnector, IPSInteractView_Bindings
        {
            private void Update_Data_Entity_LowerPointHelp_Value(string obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_ToolTip(this.obj113, (string)(global::System.Object)LookupConverter("RC").Convert((global::System.Object)(obj), typeof(string), null, null), null);
                }
            }
            private void Update_Data_Entity_LowerPointIcon(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<global::System.String> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_LowerPointIcon_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.String>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_LowerPointIcon_Value(string obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Icon(this.obj113, obj, null);
                }
            }
            private void Update_Data_Entity_LowerPointText(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<global::System.String> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_LowerPointText_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.String>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_LowerPointText_Value(string obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Text(this.obj113, (string)(global::System.Object)LookupConverter("RC").Convert((global::System.Object)(obj), typeof(string), null, null), null);
                }
            }
            private void Update_Data_Entity_ItemsOrientationTitleKey(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<global::System.String> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_ItemsOrientationTitleKey_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.String>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_ItemsOrientationTitleKey_Value(string obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj115, (string)(global::System.Object)LookupConverter("RC").Convert((global::System.Object)(obj), typeof(string), null, null), null);
                }
            }
            private void Update_Data_Entity_ShowOrientationPerItems(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<global::System.Boolean> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_ShowOrientationPerItems_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Boolean>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_ShowOrientationPerItems_Value(bool obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj117, (global::Microsoft.UI.Xaml.Visibility)(global::System.Object)(LookupConverter("SetVisibilityConverter").Convert((global::System.Object)(obj), typeof(global::Microsoft.UI.Xaml.Visibility), (global::System.Object)("!S"), null)));
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj118, (global::Microsoft.UI.Xaml.Visibility)(global::System.Object)(LookupConverter("SetVisibilityConverter").Convert((global::System.Object)(obj), typeof(global::Microsoft.UI.Xaml.Visibility), (global::System.Object)("!S"), null)));
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj119, (global::Microsoft.UI.Xaml.Visibility)(global::System.Object)(LookupConverter("SetVisibilityConverter").Convert((global::System.Object)(obj), typeof(global::Microsoft.UI.Xaml.Visibility), (global::System.Object)("!S"), null)));
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj120, (global::Microsoft.UI.Xaml.Visibility)(global::System.Object)(LookupConverter("SetVisibilityConverter").Convert((global::System.Object)(obj), typeof(global::Microsoft.UI.Xaml.Visibility), null, null)));
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj121, (global::Microsoft.UI.Xaml.Visibility)(global::System.Object)(LookupConverter("SetVisibilityConverter").Convert((global::System.Object)(obj), typeof(global::Microsoft.UI.Xaml.Visibility), null, null)));
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj122, (global::Microsoft.UI.Xaml.Visibility)(global::System.Object)(LookupConverter("SetVisibilityConverter").Convert((global::System.Object)(obj), typeof(global::Microsoft.UI.Xaml.Visibility), null, null)));
                }
            }
            private void Update_Data_Entity_SwitchToMetadataCmd(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Command(this.obj123, obj, null);
                }
            }
            private void Update_Data_Entity_SwitchToFileCmd(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Command(this.obj124, obj, null);
                }
            }
            private void Update_Data_Entity_SwitchToAutomaticCmd(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Command(this.obj125, obj, null);
                }
            }
            private void Update_Data_Entity_SelectedOrientation(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<global::Dental.CAD.Logic.PrSt.PrintStudioItem.EOrientation> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_SelectedOrientation_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<Dental.CAD.Logic.PrSt.PrintStudioItem.EOrientation>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_SelectedOrientation_Value(global::Dental.CAD.Logic.PrSt.PrintStudioItem.EOrientation obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(this.obj126, (bool)(global::System.Object)LookupConverter("DEEC").Convert((global::System.Object)(obj), typeof(bool), (global::System.Object)("FromMetadata"), null));
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(this.obj127, (bool)(global::System.Object)LookupConverter("DEEC").Convert((global::System.Object)(obj), typeof(bool), (global::System.Object)("FromFile"), null));
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(this.obj128, (bool)(global::System.Object)LookupConverter("DEEC").Convert((global::System.Object)(obj), typeof(bool), (global::System.Object)("Automatic"), null));
                }
            }
            private void Update_Data_Entity_ItemsPlacementTitleKey(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<global::System.String> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_ItemsPlacementTitleKey_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.String>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_ItemsPlacementTitleKey_Value(string obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj129, (string)(global::System.Object)LookupConverter("RC").Convert((global::System.Object)(obj), typeof(string), null, null), null);
                }
            }
            private void Update_Data_Entity_Placement(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<global::Dental.CAD.ViewModels.PrSt.PSInteractVM.EVerticalPlacement> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_Placement_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<Dental.CAD.ViewModels.PrSt.PSInteractVM.EVerticalPlacement>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_Placement_Value(global::Dental.CAD.ViewModels.PrSt.PSInteractVM.EVerticalPlacement obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(this.obj132, (bool)(global::System.Object)LookupConverter("DEEC").Convert((global::System.Object)(obj), typeof(bool), (global::System.Object)("Free"), null));
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(this.obj133, (bool)(global::System.Object)LookupConverter("DEEC").Convert((global::System.Object)(obj), typeof(bool), (global::System.Object)("OnGround"), null));
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(this.obj134, (bool)(global::System.Object)LookupConverter("DEEC").Convert((global::System.Object)(obj), typeof(bool), (global::System.Object)("Supported"), null));
                }
            }
            private void Update_Data_Entity_InDirectInteraction(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<global::System.Boolean> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_InDirectInteraction_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Boolean>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_InDirectInteraction_Value(bool obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj137, (global::Microsoft.UI.Xaml.Visibility)(global::System.Object)(LookupConverter("SetVisibilityConverter").Convert((global::System.Object)(obj), typeof(global::Microsoft.UI.Xaml.Visibility), null, null)));
                }
            }
            private void Update_Data_Entity_RevertChangesCmd(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Command(this.obj139, obj, null);
                }
            }
            private void Update_Data_Entity_CommitChangesCmd(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Command(this.obj140, obj, null);
                }
            }
            private void Update_Data_Entity_TranslationX(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyN<global::System.Double> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_TranslationX_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Nullable<System.Double>>)obj).Value, phase);
                    }
                }
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_EventCommandAdapter_EnterSetsProperty(this.obj143, obj, null);
                }
            }
            private void Update_Data_Entity_TranslationX_Value(global::System.Double? obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Text(this.obj143, (string)(global::System.Object)LookupConverter("DNSC").Convert((global::System.Object)(obj), typeof(string), null, null), null);
                }
            }
            private void Update_Data_Entity_TranslationY(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyN<global::System.Double> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_TranslationY_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Nullable<System.Double>>)obj).Value, phase);
                    }
                }
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_EventCommandAdapter_EnterSetsProperty(this.obj145, obj, null);
                }
            }
            private void Update_Data_Entity_TranslationY_Value(global::System.Double? obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Text(this.obj145, (string)(global::System.Object)LookupConverter("DNSC").Convert((global::System.Object)(obj), typeof(string), null, null), null);
                }
            }
            private void Update_Data_Entity_TranslationZ(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyN<global::System.Double> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_TranslationZ_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Nullable<System.Double>>)obj).Value, phase);
                    }
                }
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_EventCommandAdapter_EnterSetsProperty(this.obj147, obj, null);
                }
            }
            private void Update_Data_Entity_TranslationZ_Value(global::System.Double? obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Text(this.obj147, (string)(global::System.Object)LookupConverter("DNSC").Convert((global::System.Object)(obj), typeof(string), null, null), null);
                }
            }
            private void Update_Data_Entity_RotationX(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyN<global::System.Double> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_RotationX_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Nullable<System.Double>>)obj).Value, phase);
                    }
                }
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_EventCommandAdapter_EnterSetsProperty(this.obj150, obj, null);
                }
            }
            private void Update_Data_Entity_RotationX_Value(global::System.Double? obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Text(this.obj150, (string)(global::System.Object)LookupConverter("DNSC").Convert((global::System.Object)(obj), typeof(string), null, null), null);
                }
            }
            private void Update_Data_Entity_RotationY(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyN<global::System.Double> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_RotationY_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Nullable<System.Double>>)obj).Value, phase);
                    }
                }
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_EventCommandAdapter_EnterSetsProperty(this.obj152, obj, null);
                }
            }
            private void Update_Data_Entity_RotationY_Value(global::System.Double? obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Text(this.obj152, (string)(global::System.Object)LookupConverter("DNSC").Convert((global::System.Object)(obj), typeof(string), null, null), null);
                }
            }
            private void Update_Data_Entity_RotationZ(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyN<global::System.Double> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_RotationZ_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Nullable<System.Double>>)obj).Value, phase);
                    }
                }
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_EventCommandAdapter_EnterSetsProperty(this.obj154, obj, null);
                }
            }
            private void Update_Data_Entity_RotationZ_Value(global::System.Double? obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Text(this.obj154, (string)(global::System.Object)LookupConverter("DNSC").Convert((global::System.Object)(obj), typeof(string), null, null), null);
                }
            }
            private void Update_Data_Entity_ScalingX(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyN<global::System.Double> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_ScalingX_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Nullable<System.Double>>)obj).Value, phase);
                    }
                }
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_EventCommandAdapter_EnterSetsProperty(this.obj157, obj, null);
                }
            }
            private void Update_Data_Entity_ScalingX_Value(global::System.Double? obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Text(this.obj157, (string)(global::System.Object)LookupConverter("DNSC").Convert((global::System.Object)(obj), typeof(string), null, null), null);
                }
            }
            private void Update_Data_Entity_ScalingY(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyN<global::System.Double> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_ScalingY_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Nullable<System.Double>>)obj).Value, phase);
                    }
                }
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_EventCommandAdapter_EnterSetsProperty(this.obj159, obj, null);
                }
            }
            private void Update_Data_Entity_ScalingY_Value(global::System.Double? obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Text(this.obj159, (string)(global::System.Object)LookupConverter("DNSC").Convert((global::System.Object)(obj), typeof(string), null, null), null);
                }
            }
            private void Update_Data_Entity_ScalingZ(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyN<global::System.Double> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_ScalingZ_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Nullable<System.Double>>)obj).Value, phase);
                    }
                }
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_EventCommandAdapter_EnterSetsProperty(this.obj161, obj, null);
                }
            }
            private void Update_Data_Entity_ScalingZ_Value(global::System.Double? obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Text(this.obj161, (string)(global::System.Object)LookupConverter("DNSC").Convert((global::System.Object)(obj), typeof(string), null, null), null);
                }
            }
            private void Update_Data_Entity_CanPan(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<global::System.Boolean> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_CanPan_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Boolean>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_CanPan_Value(bool obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj164, (global::Microsoft.UI.Xaml.Visibility)(global::System.Object)(LookupConverter("SetVisibilityConverter").Convert((global::System.Object)(obj), typeof(global::Microsoft.UI.Xaml.Visibility), null, null)));
                }
            }
            private void Update_Data_Entity_CanAdjustRadiusAndAngle(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<global::System.Boolean> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_CanAdjustRadiusAndAngle_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Boolean>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_CanAdjustRadiusAndAngle_Value(bool obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj165, (global::Microsoft.UI.Xaml.Visibility)(global::System.Object)(LookupConverter("SetVisibilityConverter").Convert((global::System.Object)(obj), typeof(global::Microsoft.UI.Xaml.Visibility), null, null)));
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj167, (global::Microsoft.UI.Xaml.Visibility)(global::System.Object)(LookupConverter("SetVisibilityConverter").Convert((global::System.Object)(obj), typeof(global::Microsoft.UI.Xaml.Visibility), null, null)));
                }
            }
            private void Update_Data_Entity_CanAdjustHeight(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<global::System.Boolean> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_CanAdjustHeight_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Boolean>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_CanAdjustHeight_Value(bool obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj169, (global::Microsoft.UI.Xaml.Visibility)(global::System.Object)(LookupConverter("SetVisibilityConverter").Convert((global::System.Object)(obj), typeof(global::Microsoft.UI.Xaml.Visibility), null, null)));
                }
            }
            private void Update_Data_Entity_CanRotateAroundAxis(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<global::System.Boolean> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_CanRotateAroundAxis_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Boolean>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_CanRotateAroundAxis_Value(bool obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj173, (global::Microsoft.UI.Xaml.Visibility)(global::System.Object)(LookupConverter("SetVisibilityConverter").Convert((global::System.Object)(obj), typeof(global::Microsoft.UI.Xaml.Visibility), null, null)));
                }
            }
            private void Update_Data_Entity_RadiusButtonTooltip(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<global::System.String> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_RadiusButtonTooltip_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.String>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_RadiusButtonTooltip_Value(string obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_ToolTip(this.obj180, obj, null);
                }
            }
            private void Update_Data_Entity_RadiusButtonIcon(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<global::System.String> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_RadiusButtonIcon_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.String>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_RadiusButtonIcon_Value(string obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Icon(this.obj180, obj, null);
                }
            }
            private void Update_Data_Entity_RadiusButtonText(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<global::System.String> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_RadiusButtonText_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.String>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_RadiusButtonText_Value(string obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Text(this.obj180, obj, null);
                }
            }
            private void Update_Data_Entity_PlungerUsageState(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<global::Dental.Utils.Controls.EState> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_PlungerUsageState_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<Dental.Utils.Controls.EState>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_PlungerUsageState_Value(global::Dental.Utils.Controls.EState obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(this.obj186, (global::Microsoft.UI.Xaml.Media.Brush)(global::System.Object)(LookupConverter("StateIconConverter").Convert((global::System.Object)(obj), typeof(global::Microsoft.UI.Xaml.Media.Brush), null, null)), null);
                }
            }
            private void Update_Data_Entity_PlungerCapacity(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<global::System.Single> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_PlungerCapacity_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Single>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_PlungerCapacity_Value(float obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Maximum(this.obj186, obj);
                }
            }
            private void Update_Data_Entity_PlungerUsage(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<global::System.Single> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_PlungerUsage_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Single>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_PlungerUsage_Value(float obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj186, obj);
                }
            }
            private void Update_Data_Entity_PlungerUsageHelp(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<global::System.String> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_PlungerUsageHelp_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.String>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_PlungerUsageHelp_Value(string obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj186, obj, null);
                }
            }
            private void Update_Data_Entity_PlungerUsageText(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<global::System.String> obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                    {
                        Update_Data_Entity_PlungerUsageText_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.String>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_PlungerUsageText_Value(string obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | 1)) != 0)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj187, obj, null);
                }
            }
        };
    }
}

#pragma warning restore 1591
