#pragma warning disable 1591

namespace Dental.CAD.Views.PrSt
{
    [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.IUIElementOverrides")]
    [global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.Dental_CADVtableClasses.Dental_CAD_Views_LibEd_SolbenorSelectionSideControlWinRTTypeDetails))]
    public sealed partial class PSInteractView : PSInteractViewT, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.IDataTemplateExtension")]
        [global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.Dental_CADVtableClasses.Dental_CAD_Views_Expands_SupportStructurePresetEditingExpandView_SupportStructurePresetEditingExpandView_obj17_BindingsWinRTTypeDetails))]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        private class PSInteractView_obj65_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, IPSInteractView_Bindings
        {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
            private class PSInteractView_obj65_BindingsTracking
            {
                global::System.WeakReference<PSInteractView_obj65_Bindings> weakRefToBindingObj; 

                public PSInteractView_obj65_BindingsTracking(PSInteractView_obj65_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<PSInteractView_obj65_Bindings>(obj);
                }

                public PSInteractView_obj65_Bindings TryGetBindingObject()
                {
                    PSInteractView_obj65_Bindings bindingObject = null;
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

                public void ReleaseAllListeners()
                {
                }

            }
            private global::System.WeakReference obj65;

            private string dataRoot;

            private PSInteractView.PSInteractView_obj65_Bindings.PSInteractView_obj65_BindingsTracking bindingsTracking;

            private bool initialized = false;

            private bool removedDataContextHandler = false;

            private const int NOT_PHASED = (int)(1 << 31);

            private const int DATA_CHANGED = (int)(1 << 30);

            private global::Microsoft.UI.Xaml.ResourceDictionary localResources;

            private global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement> converterLookupRoot;

            public PSInteractView_obj65_Bindings()
            {
                bindingsTracking = new PSInteractView.PSInteractView_obj65_Bindings.PSInteractView_obj65_BindingsTracking(this);
            }

            public void Connect(int connectionId, global::System.Object target)
            {
                switch(connectionId)
                {
                case 65: 
                    {
                        obj65 = new global::System.WeakReference(global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target));
                    }
                    break;

                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, global::System.Object target)
            {
                return null;
            }

            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if (SetDataRoot(args.NewValue))
                {
                    Update();
                }
            }

            public bool ProcessBinding(uint phase)
            {
                throw new global::System.NotSupportedException();
            }

            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int nextPhase = -1;
                ProcessBindings(args.Item, args.ItemIndex, (int) args.Phase, out nextPhase);
                return nextPhase;
            }

            public void ResetTemplate()
            {
                Recycle();
            }

            public void ProcessBindings(global::System.Object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                switch(phase)
                {
                case 0: 
                    nextPhase = -1;
                        SetDataRoot(item);
                        if (!removedDataContextHandler)
                        {
                            removedDataContextHandler = true;
                            if (this.obj65.Target is global::Microsoft.UI.Xaml.Controls.TextBlock element65)
                            {
                                element65.DataContextChanged -= this.DataContextChangedHandler;
                            }
 
                        }
                    initialized = true;
                    break;
                }
                Update_(global::WinRT.CastExtensions.As<global::System.String>(item), 1 << (int)phase);
            }

            public void Recycle()
            {
                bindingsTracking.ReleaseAllListeners();
            }

            // IPSInteractView_Bindings

            public void Initialize()
            {
                if (!initialized)
                {
                    Update();
                }
            }
            
            public void Update()
            {
                this.Update_(dataRoot, NOT_PHASED);
                initialized = true;
            }

            public void StopTracking()
            {
                bindingsTracking.ReleaseAllListeners();
                initialized = false;
            }

            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            public bool SetDataRoot(global::System.Object newDataRoot)
            {
                bindingsTracking.ReleaseAllListeners();
                if (newDataRoot != null)
                {
                    dataRoot = global::WinRT.CastExtensions.As<global::System.String>(newDataRoot);
                    return true;
                }
                return false;
            }

            public void SetConverterLookupRoot(global::Microsoft.UI.Xaml.FrameworkElement rootElement)
            {
                converterLookupRoot = new global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement>(rootElement);
            }

            public global::Microsoft.UI.Xaml.Data.IValueConverter LookupConverter(string key)
            {
                if (localResources == null)
                {
                    converterLookupRoot.TryGetTarget(out var rootElement);
                    localResources = rootElement.Resources;
                    converterLookupRoot = null;
                }
                return localResources.ContainsKey(key) ? (global::Microsoft.UI.Xaml.Data.IValueConverter) localResources[key] : (global::Microsoft.UI.Xaml.Data.IValueConverter) global::Microsoft.UI.Xaml.Application.Current.Resources[key];
            }

            // Update methods for each path node used in binding steps.
            private void Update_(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    if (this.obj65.Target is global::Microsoft.UI.Xaml.Controls.TextBlock element65Text)
                    PSInteractView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(element65Text, (global::System.String) LookupConverter("RC").Convert(obj, typeof(global::System.String), null, null), null);
                }
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.Markup.IComponentConnector")]
        [global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.Dental_CADVtableClasses.Dental_CAD_Views_BalticExportView_BalticExportView_obj1_BindingsWinRTTypeDetails))]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        private partial class PSInteractView_obj1_Bindings : global::Microsoft.UI.Xaml.Markup.IComponentConnector, IPSInteractView_Bindings
        {
            // Fields for each control that has bindings.
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj2;
            private global::Microsoft.UI.Xaml.Controls.Grid obj3;
            private global::Microsoft.UI.Xaml.Controls.Grid obj4;
            private global::Dental.Utils.UserControls.WarningLabel obj5;
            private global::Dental.Utils.UserControls.WarningLabel obj6;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj7;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj8;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj9;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj10;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj11;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj12;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj13;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj14;
            private global::Dental.Utils.UserControls.InfoLabel obj15;
            private global::Dental.Utils.UserControls.InfoLabel obj16;
            private global::Dental.Utils.UserControls.InfoLabel obj17;
            private global::Dental.Utils.UserControls.ErrorLabel obj18;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj19;
            private global::Microsoft.UI.Xaml.Controls.Grid obj20;
            private global::Dental.Utils.Controls.ParameterList obj21;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj22;
            private global::Microsoft.UI.Xaml.Controls.Grid obj23;
            private global::Microsoft.UI.Xaml.Shapes.Rectangle obj24;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj25;
            private global::Microsoft.UI.Xaml.Shapes.Rectangle obj26;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj27;
            private global::Microsoft.UI.Xaml.Shapes.Rectangle obj28;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj29;
            private global::Microsoft.UI.Xaml.Shapes.Path obj30;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj31;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj32;
            private global::Dental.Utils.Controls.XDataGrid obj33;
            private global::Dental.Utils.Controls.XDataGridTemplateColumn obj34;
            private global::Dental.Utils.Controls.XDataGridTemplateColumn obj35;
            private global::Dental.Utils.Controls.XDataGridTemplateColumn obj36;
            private global::Dental.Utils.Controls.XDataGridTemplateColumn obj37;
            private global::Dental.Utils.Controls.XDataGridTemplateColumn obj38;
            private global::Dental.Utils.Controls.XDataGridTemplateColumn obj39;
            private global::Dental.Utils.Controls.XDataGridTemplateColumn obj40;
            private global::Dental.Utils.Controls.XDataGridTemplateColumn obj41;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj58;
            private global::Microsoft.UI.Xaml.Controls.Slider obj59;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj60;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj61;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj62;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj63;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj66;
            private global::Microsoft.UI.Xaml.Controls.GridView obj67;
            private global::Dental.Utils.Controls.IconToggleButton obj68;
            private global::Dental.Utils.Controls.IconTextButton obj69;
            private global::Dental.Utils.Controls.IconTextButton obj70;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj71;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj72;
            private global::Microsoft.UI.Xaml.Controls.GridView obj73;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj74;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj75;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj76;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj77;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj78;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj79;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj80;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj81;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj82;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj83;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj84;
            private global::Dental.Utils.Controls.IconTextButton obj85;
            private global::Dental.Utils.Controls.IconTextButton obj86;
            private global::Dental.Utils.Controls.IconPressButton obj87;
            private global::Dental.Utils.Controls.IconTextButton obj88;
            private global::Dental.Utils.Controls.IconTextButton obj89;
            private global::Dental.Utils.Controls.IconTextButton obj90;
            private global::Dental.Utils.Controls.IconTextButton obj91;
            private global::Dental.Utils.Controls.IconTextButton obj92;
            private global::Dental.Utils.Controls.IconTextButton obj93;
            private global::Dental.Utils.Controls.IconFlyoutButton obj94;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem obj95;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem obj96;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem obj97;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem obj98;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem obj99;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem obj100;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem obj101;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem obj102;
            private global::Dental.Utils.Controls.IconTextButton obj103;
            private global::Dental.Utils.Controls.IconTextButton obj104;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj105;
            private global::Microsoft.UI.Xaml.Controls.GridView obj106;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj107;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj108;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj109;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj110;
            private global::Dental.Utils.Controls.IconToggleButton obj111;
            private global::Dental.Utils.Controls.IconToggleButton obj112;
            private global::Dental.Utils.Controls.IconToggleButton obj113;
            private global::Dental.Utils.Controls.IconToggleButton obj114;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj115;
            private global::Microsoft.UI.Xaml.Controls.GridView obj116;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj117;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj118;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj119;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj120;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj121;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj122;
            private global::Dental.Utils.Controls.IconTextButton obj123;
            private global::Dental.Utils.Controls.IconTextButton obj124;
            private global::Dental.Utils.Controls.IconTextButton obj125;
            private global::Dental.Utils.Controls.IconToggleButton obj126;
            private global::Dental.Utils.Controls.IconToggleButton obj127;
            private global::Dental.Utils.Controls.IconToggleButton obj128;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj129;
            private global::Microsoft.UI.Xaml.Controls.GridView obj130;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj131;
            private global::Dental.Utils.Controls.IconToggleButton obj132;
            private global::Dental.Utils.Controls.IconToggleButton obj133;
            private global::Dental.Utils.Controls.IconToggleButton obj134;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj135;
            private global::Microsoft.UI.Xaml.Controls.GridView obj136;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj137;
            private global::Microsoft.UI.Xaml.Controls.GridView obj138;
            private global::Dental.Utils.Controls.IconTextButton obj139;
            private global::Dental.Utils.Controls.IconTextButton obj140;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj141;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj142;
            private global::Dental.Utils.Controls.NumericBoxWithUnits obj143;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj144;
            private global::Dental.Utils.Controls.NumericBoxWithUnits obj145;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj146;
            private global::Dental.Utils.Controls.NumericBoxWithUnits obj147;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj148;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj149;
            private global::Dental.Utils.Controls.NumericBoxWithUnits obj150;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj151;
            private global::Dental.Utils.Controls.NumericBoxWithUnits obj152;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj153;
            private global::Dental.Utils.Controls.NumericBoxWithUnits obj154;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj155;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj156;
            private global::Dental.Utils.Controls.NumericBoxWithUnits obj157;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj158;
            private global::Dental.Utils.Controls.NumericBoxWithUnits obj159;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj160;
            private global::Dental.Utils.Controls.NumericBoxWithUnits obj161;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj162;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj163;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj164;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj165;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj166;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj167;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj168;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj169;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj170;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj171;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj172;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj173;
            private global::Dental.Utils.Controls.IconToggleButton obj174;
            private global::Dental.Utils.Controls.IconToggleButton obj175;
            private global::Dental.Utils.Controls.IconToggleButton obj176;
            private global::Dental.Utils.Controls.IconToggleButton obj177;
            private global::Dental.Utils.Controls.IconToggleButton obj178;
            private global::Dental.Utils.Controls.IconToggleButton obj179;
            private global::Dental.Utils.Controls.IconToggleButton obj180;
            private global::Dental.Utils.Controls.IconToggleButton obj181;
            private global::Dental.Utils.Controls.IconToggleButton obj182;
            private global::Dental.Utils.Controls.IconToggleButton obj183;
            private global::Dental.Utils.Controls.IconToggleButton obj184;
            private global::Dental.Utils.Controls.IconToggleButton obj185;
            private global::Microsoft.UI.Xaml.Controls.ProgressBar obj186;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj187;
            private global::Microsoft.UI.Xaml.Controls.ProgressBar obj188;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj189;
            private PSInteractView.PSInteractView_obj1_Bindings.PSInteractView_obj1_BindingsTracking bindingsTracking;

            private global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement> converterLookupRoot;

            private PSInteractView dataRoot;

            private bool initialized = false;

            private const int NOT_PHASED = (int)(1 << 31);

            private const int DATA_CHANGED = (int)(1 << 30);

            private global::Microsoft.UI.Xaml.ResourceDictionary localResources;

            public PSInteractView_obj1_Bindings()
            {
                bindingsTracking = new PSInteractView.PSInteractView_obj1_Bindings.PSInteractView_obj1_BindingsTracking(this);
            }
        }
    }
}

#pragma warning restore 1591
