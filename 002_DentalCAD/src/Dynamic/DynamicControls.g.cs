using WinRT;

namespace Dental.CAD.Dynamic
{
    partial class DynamicControls : global::Microsoft.UI.Xaml.ResourceDictionary, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {

        private partial class DynamicControls_obj28_Bindings: global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, IDynamicControls_Bindings
        {
        
            private void Update_(global::Dental.CAD.Logic.LibEd.TeethmasterItem obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_(obj);
                if (obj != null)
                {
                    if ((phase & (-1073741823)) != 0)
                    {
                        this.Update_ImagePath(obj.ImagePath, phase);
                        this.Update_ToggleSelection(obj.ToggleSelection, phase);
                        this.Update_IsSelected(obj.IsSelected, phase);
                        this.Update_Project(obj.Project, phase);
                        this.Update_TranslationHook(obj.TranslationHook, phase);
                        this.Update_AssignCmd(obj.AssignCmd, phase);
                    }
                }
            }

            private void Update_ImagePath(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<string> obj, int phase)
            {
            
                if (obj != null)
                {
                    if ((phase & (-1073741823)) != 0)
                    {
                        this.Update_ImagePath_Value(obj.Value, phase);
                    }
                }
            }
                private void Update_ImagePath_Value(string obj, int phase)
                {
                    if ((phase & (-1073741823)) != 0)
                    {
                    XamlBindingSetters.Set_Dental_Utils_Controls_Base64Image_Source(this.obj29, obj, null);
                    }
                }
            private void Update_ToggleSelection(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
            {
            
                    if ((phase & (-1073741823)) != 0)
                    {
                    XamlBindingSetters.Set_Dental_Utils_Controls_EventCommandAdapter_TappedCommand(this.obj29, obj, null);
                    }
            }
            private void Update_IsSelected(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
            
                if (obj != null)
                {
                    if ((phase & (-1073741823)) != 0)
                    {
                        this.Update_IsSelected_Value(obj.Value, phase);
                    }
                }
            }
                private void Update_IsSelected_Value(bool obj, int phase)
                {
                    if ((phase & (-1073741823)) != 0)
                    {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(this.obj30, obj, null);
                    }
                }
            private void UpdateTwoWay_30_IsChecked()
            {
                if (this.initialized)
                {
                    if (this.dataRoot != null)
                    {
                        if (this.dataRoot.IsSelected != null)
                        {
                            this.dataRoot.IsSelected.Value = ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.obj30).IsChecked.Value;
                        }
                    }
                }
            }
            private void Update_Project(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<string> obj, int phase)
            {
            
                if (obj != null)
                {
                    if ((phase & (-1073741823)) != 0)
                    {
                        this.Update_Project_Value(obj.Value, phase);
                    }
                }
            }
                private void Update_Project_Value(string obj, int phase)
                {
                    if ((phase & (-1073741823)) != 0)
                    {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj31, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj31, this.LookupConverter("NSC").Convert(obj, typeof(global::System.Object), null, null), null);
                    }
                }
            private void Update_TranslationHook(bool obj, int phase)
            {
            
                    if ((phase & (-1073741823)) != 0)
                    {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj32, this.LookupConverter("RC").Convert(obj, typeof(global::System.Object), "LibraryEditor_AssignTooltip", null), null);
                    }
                    if ((phase & (-1073741823)) != 0)
                    {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj32, this.LookupConverter("RC").Convert(obj, typeof(global::System.Object), "LibraryEditor_Assign", null), null);
                    }
            }
            private void Update_AssignCmd(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
            {
            
                    if ((phase & (-1073741823)) != 0)
                    {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj32, obj, null);
                    }
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            private class DynamicControls_obj28_BindingsTracking
            {
                private global::System.WeakReference<DynamicControls_obj28_Bindings> weakRefToBindingObj;

                public DynamicControls_obj28_BindingsTracking(DynamicControls_obj28_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<DynamicControls_obj28_Bindings>(obj);
                }

                public DynamicControls_obj28_Bindings TryGetBindingObject()
                {
                    DynamicControls_obj28_Bindings bindingObj = null;
                    if (weakRefToBindingObj != null)
                    {
                        weakRefToBindingObj.TryGetTarget(out bindingObj);
                        if (bindingObj == null)
                        {
                            weakRefToBindingObj = null;
                            ReleaseAllListeners();
                        }
                    }
                    return bindingObj;
                }

                public void ReleaseAllListeners()
                {
                    UpdateChildListeners_(null);
                }

                public void PropertyChanged_(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                   DynamicControls_obj28_Bindings bindings = TryGetBindingObject();
                   if(bindings != null)
                   {
                        string propName = e.PropertyName;
                        global::Dental.CAD.Logic.LibEd.TeethmasterItem sourceObj = sender as global::Dental.CAD.Logic.LibEd.TeethmasterItem;

                        if (string.IsNullOrEmpty(propName))
                        {
                            if( sourceObj != null)
                            {
                                bindings.Update_ImagePath(sourceObj.ImagePath, DATA_CHANGED);
                                bindings.Update_ToggleSelection(sourceObj.ToggleSelection, DATA_CHANGED);
                                bindings.Update_IsSelected(sourceObj.IsSelected, DATA_CHANGED);
                                bindings.Update_Project(sourceObj.Project, DATA_CHANGED);
                                bindings.Update_TranslationHook(sourceObj.TranslationHook, DATA_CHANGED);
                                bindings.Update_AssignCmd(sourceObj.AssignCmd, DATA_CHANGED);
                            }
                        }
                        else
                        {
                           switch (propName)
                            {
                                case "ImagePath" :
                                    {
                                        if( sourceObj != null)
                                        {
                                            bindings.Update_ImagePath(sourceObj.ImagePath, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "ToggleSelection" :
                                    {
                                        if( sourceObj != null)
                                        {
                                            bindings.Update_ToggleSelection(sourceObj.ToggleSelection, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "IsSelected" :
                                    {
                                        if( sourceObj != null)
                                        {
                                            bindings.Update_IsSelected(sourceObj.IsSelected, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "Project" :
                                    {
                                        if( sourceObj != null)
                                        {
                                            bindings.Update_Project(sourceObj.Project, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "TranslationHook" :
                                    {
                                        if( sourceObj != null)
                                        {
                                            bindings.Update_TranslationHook(sourceObj.TranslationHook, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "AssignCmd" :
                                    {
                                        if( sourceObj != null)
                                        {
                                            bindings.Update_AssignCmd(sourceObj.AssignCmd, DATA_CHANGED);
                                        }
                                    }
                                    break;
                            }
                        }
                   }
                }

                public void UpdateChildListeners_(global::Dental.CAD.Logic.LibEd.TeethmasterItem obj)
                {
                    DynamicControls_obj28_Bindings bindings = TryGetBindingObject();
                    if(bindings != null)
                    {
                        if (bindings.dataRoot != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged) bindings.dataRoot).PropertyChanged -= PropertyChanged_;    
                        }
                        if(obj != null)
                        {
                            bindings.dataRoot = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged) obj).PropertyChanged += PropertyChanged_;
                        }
                    }
                }

                public void RegisterTwoWayListener_30(global::Microsoft.UI.Xaml.Controls.CheckBox sourceObject)
                {
                    ((global::Microsoft.UI.Xaml.DependencyObject) sourceObject).RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton.IsCheckedProperty, (global::Microsoft.UI.Xaml.DependencyObject sender, global::Microsoft.UI.Xaml.DependencyProperty prop) =>
                    {
                        DynamicControls_obj28_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                            bindings.UpdateTwoWay_30_IsChecked();
                        }
                    });
                }
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.Dental_CADVtableClasses.Dental_CAD_Views_Expands_SupportStructurePresetEditingExpandView_SupportStructurePresetEditingExpandView_obj17_BindingsWinRTTypeDetails))]
        [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.IDataTemplateExtension")]
        private class DynamicControls_obj34_Bindings: global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, IDynamicControls_Bindings
        {
            private global::Dental.CAD.Logic.LibEd.ToothItem dataRoot;

            private const int NOT_PHASED = unchecked((int)0x80000000);
            private const int DATA_CHANGED = 0x40000000;

            private global::Microsoft.UI.Xaml.ResourceDictionary localResources;

            private global::System.WeakReference obj34;
            private global::Dental.Utils.Controls.Base64Image obj35;
            private global::Microsoft.UI.Xaml.Controls.CheckBox obj36;
            private global::Microsoft.UI.Xaml.Controls.Border obj37;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj38;
            private global::Dental.Utils.Controls.IconButton obj39;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj40;

            private DynamicControls_obj34_BindingsTracking bindingsTracking;

            private bool initialized = false;
            private bool removedDataContextHandler = false;

            public DynamicControls_obj34_Bindings()
            {
                this.bindingsTracking = new DynamicControls_obj34_BindingsTracking(this);
            }

            // IComponentConnector

            public void Connect(int connectionId, object target)
            {
                switch(connectionId)
                {

                    case 34:
                        this.obj34 = new global::System.WeakReference(target.As<global::Microsoft.UI.Xaml.Controls.Grid>());
                        break;
                    case 35:
                        this.obj35 = target.As<global::Dental.Utils.Controls.Base64Image>();
                        break;
                    case 36:
                        this.obj36 = target.As<global::Microsoft.UI.Xaml.Controls.CheckBox>();
                        this.bindingsTracking.RegisterTwoWayListener_36(this.obj36);
                        break;
                    case 37:
                        this.obj37 = target.As<global::Microsoft.UI.Xaml.Controls.Border>();
                        break;
                    case 38:
                        this.obj38 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                        break;
                    case 39:
                        this.obj39 = target.As<global::Dental.Utils.Controls.IconButton>();
                        break;
                    case 40:
                        this.obj40 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                        break;
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
               global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
               return returnValue;
            }
            
            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if (SetDataRoot(args.NewValue))
                {
                    Update();
                }
            }

            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int ctr = -1;
                ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out ctr);
                return ctr;
            }

            public void ResetTemplate()
            {
                Recycle();
            }

            public void ProcessBindings(object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                switch(phase)
                {
                    case 0:
                        nextPhase = -1;
                        SetDataRoot(item);
                        if (!this.removedDataContextHandler)
                        {
                            this.removedDataContextHandler = true;
                            if(this.obj34.Target is global::Microsoft.UI.Xaml.Controls.Grid element34)
                            {
                                element34.DataContextChanged -= this.DataContextChangedHandler;
                            }
                        }
                        this.initialized = true;
                        break;
                }
                Update_(item.As<global::Dental.CAD.Logic.LibEd.ToothItem>(), 1 << phase);
            }

            public void Recycle()
            {
                bindingsTracking.ReleaseAllListeners();
            }

            // IDynamicControls_Bindings

            public void Initialize()
            {
                if (!this.initialized)
                {
                    this.Update();
                }
            }
            
            public void Update()
            {
                this.Update_(this.dataRoot, NOT_PHASED);
                this.initialized = true;
            }

            public void StopTracking()
            {
                this.bindingsTracking.ReleaseAllListeners();
                this.initialized = false;
            }

            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            public bool SetDataRoot(object newDataRoot)
            {
                this.bindingsTracking.ReleaseAllListeners();
                if (newDataRoot != null)
                {
                    this.dataRoot = newDataRoot.As<global::Dental.CAD.Logic.LibEd.ToothItem>();
                    return true;
                }
                return false;
            }

            public void SetConverterLookupRoot(global::Microsoft.UI.Xaml.ResourceDictionary resources)
            {
                this.localResources = resources;
            }

            public global::Microsoft.UI.Xaml.Data.IValueConverter LookupConverter(string key)
            {
                return (global::Microsoft.UI.Xaml.Data.IValueConverter)(this.localResources.ContainsKey(key) ? this.localResources[key] : global::Microsoft.UI.Xaml.Application.Current.Resources[key]);
            }

        
            private void Update_(global::Dental.CAD.Logic.LibEd.ToothItem obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_(obj);
                if (obj != null)
                {
                    if ((phase & (-1073741823)) != 0)
                    {
                        this.Update_ImagePath(obj.ImagePath, phase);
                        this.Update_Active(obj.Active, phase);
                        this.Update_ToggleSelection(obj.ToggleSelection, phase);
                        this.Update_IsSelected(obj.IsSelected, phase);
                        this.Update_ColorHex(obj.ColorHex, phase);
                        this.Update_TranslationHook(obj.TranslationHook, phase);
                        this.Update_MissingData(obj.MissingData, phase);
                        this.Update_AssignCmd(obj.AssignCmd, phase);
                        this.Update_Type(obj.Type, phase);
                    }
                }
            }

            private void Update_ImagePath(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<string> obj, int phase)
            {
            
                if (obj != null)
                {
                    if ((phase & (-1073741823)) != 0)
                    {
                        this.Update_ImagePath_Value(obj.Value, phase);
                    }
                }
            }
                private void Update_ImagePath_Value(string obj, int phase)
                {
                    if ((phase & (-1073741823)) != 0)
                    {
                    XamlBindingSetters.Set_Dental_Utils_Controls_Base64Image_Source(this.obj35, obj, null);
                    }
                }
            private void Update_Active(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
            
                if (obj != null)
                {
                    if ((phase & (-1073741823)) != 0)
                    {
                        this.Update_Active_Value(obj.Value, phase);
                    }
                }
            }
                private void Update_Active_Value(bool obj, int phase)
                {
                    if ((phase & (-1073741823)) != 0)
                    {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj35, obj);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj36, obj);
                    }
                }
            private void Update_ToggleSelection(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
            {
            
                    if ((phase & (-1073741823)) != 0)
                    {
                    XamlBindingSetters.Set_Dental_Utils_Controls_EventCommandAdapter_TappedCommand(this.obj35, obj, null);
                    }
            }
            private void Update_IsSelected(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
            
                if (obj != null)
                {
                    if ((phase & (-1073741823)) != 0)
                    {
                        this.Update_IsSelected_Value(obj.Value, phase);
                    }
                }
            }
                private void Update_IsSelected_Value(bool obj, int phase)
                {
                    if ((phase & (-1073741823)) != 0)
                    {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(this.obj36, obj, null);
                    }
                }
            private void Update_ColorHex(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<string> obj, int phase)
            {
            
                if (obj != null)
                {
                    if ((phase & (-1073741823)) != 0)
                    {
                        this.Update_ColorHex_Value(obj.Value, phase);
                    }
                }
            }
                private void Update_ColorHex_Value(string obj, int phase)
                {
                    if ((phase & (-1073741823)) != 0)
                    {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Border_Background(this.obj37, (global::Microsoft.UI.Xaml.Media.Brush)this.LookupConverter("SCC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.Brush), null, null), null);
                    }
                }
            private void Update_TranslationHook(bool obj, int phase)
            {
            
                    if ((phase & (-1073741823)) != 0)
                    {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj38, this.LookupConverter("RC").Convert(obj, typeof(global::System.Object), "SetupEditor_MissingData", null), null);
                    }
                    if ((phase & (-1073741823)) != 0)
                    {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj39, this.LookupConverter("RC").Convert(obj, typeof(global::System.Object), "SetupEditor_AssignTooltip", null), null);
                    }
                    if ((phase & (-1073741823)) != 0)
                    {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj39, this.LookupConverter("RC").Convert(obj, typeof(global::System.Object), "SetupEditor_Assign", null), null);
                    }
            }
            private void Update_MissingData(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
            
                if (obj != null)
                {
                    if ((phase & (-1073741823)) != 0)
                    {
                        this.Update_MissingData_Value(obj.Value, phase);
                    }
                }
            }
                private void Update_MissingData_Value(bool obj, int phase)
                {
                    if ((phase & (-1073741823)) != 0)
                    {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj38, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    }
                    if ((phase & (-1073741823)) != 0)
                    {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj39, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "!", null));
                    }
                }
            private void Update_AssignCmd(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
            {
            
                    if ((phase & (-1073741823)) != 0)
                    {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj39, obj, null);
                    }
            }
            private void Update_Type(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<string> obj, int phase)
            {
            
                if (obj != null)
                {
                    if ((phase & (-1073741823)) != 0)
                    {
                        this.Update_Type_Value(obj.Value, phase);
                    }
                }
            }
                private void Update_Type_Value(string obj, int phase)
                {
                    if ((phase & (-1073741823)) != 0)
                    {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj40, obj, null);
                    }
                    if ((phase & (-1073741823)) != 0)
                    {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj40, this.LookupConverter("NSC").Convert(obj, typeof(global::System.Object), null, null), null);
                    }
                }
            private void UpdateTwoWay_36_IsChecked()
            {
                if (this.initialized)
                {
                    if (this.dataRoot != null)
                    {
                        if (this.dataRoot.IsSelected != null)
                        {
                            this.dataRoot.IsSelected.Value = ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.obj36).IsChecked.Value;
                        }
                    }
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            private class DynamicControls_obj34_BindingsTracking
            {
                private global::System.WeakReference<DynamicControls_obj34_Bindings> weakRefToBindingObj;

                public DynamicControls_obj34_BindingsTracking(DynamicControls_obj34_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<DynamicControls_obj34_Bindings>(obj);
                }

                public DynamicControls_obj34_Bindings TryGetBindingObject()
                {
                    DynamicControls_obj34_Bindings bindingObj = null;
                    if (weakRefToBindingObj != null)
                    {
                        weakRefToBindingObj.TryGetTarget(out bindingObj);
                        if (bindingObj == null)
                        {
                            weakRefToBindingObj = null;
                            ReleaseAllListeners();
                        }
                    }
                    return bindingObj;
                }

                public void ReleaseAllListeners()
                {
                    UpdateChildListeners_(null);
                }

                public void PropertyChanged_(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                   DynamicControls_obj34_Bindings bindings = TryGetBindingObject();
                   if(bindings != null)
                   {
                        string propName = e.PropertyName;
                        global::Dental.CAD.Logic.LibEd.ToothItem sourceObj = sender as global::Dental.CAD.Logic.LibEd.ToothItem;

                        if (string.IsNullOrEmpty(propName))
                        {
                            if( sourceObj != null)
                            {
                                bindings.Update_ImagePath(sourceObj.ImagePath, DATA_CHANGED);
                                bindings.Update_Active(sourceObj.Active, DATA_CHANGED);
                                bindings.Update_ToggleSelection(sourceObj.ToggleSelection, DATA_CHANGED);
                                bindings.Update_IsSelected(sourceObj.IsSelected, DATA_CHANGED);
                                bindings.Update_ColorHex(sourceObj.ColorHex, DATA_CHANGED);
                                bindings.Update_TranslationHook(sourceObj.TranslationHook, DATA_CHANGED);
                                bindings.Update_MissingData(sourceObj.MissingData, DATA_CHANGED);
                                bindings.Update_AssignCmd(sourceObj.AssignCmd, DATA_CHANGED);
                                bindings.Update_Type(sourceObj.Type, DATA_CHANGED);
                            }
                        }
                        else
                        {
                           switch (propName)
                            {
                                case "ImagePath" :
                                    {
                                        if( sourceObj != null)
                                        {
                                            bindings.Update_ImagePath(sourceObj.ImagePath, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "Active" :
                                    {
                                        if( sourceObj != null)
                                        {
                                            bindings.Update_Active(sourceObj.Active, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "ToggleSelection" :
                                    {
                                        if( sourceObj != null)
                                        {
                                            bindings.Update_ToggleSelection(sourceObj.ToggleSelection, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "IsSelected" :
                                    {
                                        if( sourceObj != null)
                                        {
                                            bindings.Update_IsSelected(sourceObj.IsSelected, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "ColorHex" :
                                    {
                                        if( sourceObj != null)
                                        {
                                            bindings.Update_ColorHex(sourceObj.ColorHex, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "TranslationHook" :
                                    {
                                        if( sourceObj != null)
                                        {
                                            bindings.Update_TranslationHook(sourceObj.TranslationHook, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "MissingData" :
                                    {
                                        if( sourceObj != null)
                                        {
                                            bindings.Update_MissingData(sourceObj.MissingData, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "AssignCmd" :
                                    {
                                        if( sourceObj != null)
                                        {
                                            bindings.Update_AssignCmd(sourceObj.AssignCmd, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "Type" :
                                    {
                                        if( sourceObj != null)
                                        {
                                            bindings.Update_Type(sourceObj.Type, DATA_CHANGED);
                                        }
                                    }
                                    break;
                            }
                        }
                   }
                }

                public void UpdateChildListeners_(global::Dental.CAD.Logic.LibEd.ToothItem obj)
                {
                    DynamicControls_obj34_Bindings bindings = TryGetBindingObject();
                    if(bindings != null)
                    {
                        if (bindings.dataRoot != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged) bindings.dataRoot).PropertyChanged -= PropertyChanged_;    
                        }
                        if(obj != null)
                        {
                            bindings.dataRoot = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged) obj).PropertyChanged += PropertyChanged_;
                        }
                    }
                }

                public void RegisterTwoWayListener_36(global::Microsoft.UI.Xaml.Controls.CheckBox sourceObject)
                {
                    ((global::Microsoft.UI.Xaml.DependencyObject) sourceObject).RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton.IsCheckedProperty, (global::Microsoft.UI.Xaml.DependencyObject sender, global::Microsoft.UI.Xaml.DependencyProperty prop) =>
                    {
                        DynamicControls_obj34_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                            bindings.UpdateTwoWay_36_IsChecked();
                        }
                    });
                }
            }
        }
    }
}
