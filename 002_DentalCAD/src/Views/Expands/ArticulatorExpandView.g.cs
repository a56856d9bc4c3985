#pragma warning disable 1591

using WinRT;

namespace Dental.CAD.Views.Expands
{
    public sealed partial class ArticulatorExpandView : 
        ArticulatorExpandViewT, 
        global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private partial class ArticulatorExpandView_obj59_Bindings :
                global::Microsoft.UI.Xaml.IDataTemplateExtension,
                global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent,
                global::Microsoft.UI.Xaml.Markup.IComponentConnector,
                IArticulatorExpandView_Bindings
        {
            private partial class ArticulatorExpandView_obj59_BindingsTracking
            {
                public void PropertyChanged_(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    ArticulatorExpandView_obj59_Bindings bindingObject = TryGetBindingObject();
                    if (bindingObject != null)
                    {
                        string propName = e.PropertyName;
                        global::Dental.VisLib.Articulator.ArticulatorSingleMinMaxRangeParameter element = sender as global::Dental.VisLib.Articulator.ArticulatorSingleMinMaxRangeParameter;
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (element != null)
                            {
                                bindingObject.Update_Min(element.Min, DATA_CHANGED);
                                bindingObject.Update_Max(element.Max, DATA_CHANGED);
                                bindingObject.Update_Step(element.Step, DATA_CHANGED);
                                bindingObject.Update_RangeMinAsTextField(element.RangeMinAsTextField, DATA_CHANGED);
                                bindingObject.Update_RangeMaxAsTextField(element.RangeMaxAsTextField, DATA_CHANGED);
                                bindingObject.Update_RangeMin(element.RangeMin, DATA_CHANGED);
                                bindingObject.Update_RangeMax(element.RangeMax, DATA_CHANGED);
                                bindingObject.Update_Hold(element.Hold, DATA_CHANGED);
                                bindingObject.Update_Unit(element.Unit, DATA_CHANGED);
                                bindingObject.Update_HasError(element.HasError, DATA_CHANGED);
                                bindingObject.Update_AsTextField(element.AsTextField, DATA_CHANGED);
                                bindingObject.Update_Value(element.Value, DATA_CHANGED);
                                bindingObject.Update_Priority(element.Priority, DATA_CHANGED);
                            }
                        }
                        else
                        {
                            switch(propName)
                            {                                                             case "Min":
                                if (element != null)
                                {
                                    bindingObject.Update_Min(element.Min, DATA_CHANGED);
                                }
                                break;                            case "Max":
                                if (element != null)
                                {
                                    bindingObject.Update_Max(element.Max, DATA_CHANGED);
                                }
                                break;                            case "Step":
                                if (element != null)
                                {
                                    bindingObject.Update_Step(element.Step, DATA_CHANGED);
                                }
                                break;                            case "RangeMinAsTextField":
                                if (element != null)
                                {
                                    bindingObject.Update_RangeMinAsTextField(element.RangeMinAsTextField, DATA_CHANGED);
                                }
                                break;                            case "RangeMaxAsTextField":
                                if (element != null)
                                {
                                    bindingObject.Update_RangeMaxAsTextField(element.RangeMaxAsTextField, DATA_CHANGED);
                                }
                                break;                            case "RangeMin":
                                if (element != null)
                                {
                                    bindingObject.Update_RangeMin(element.RangeMin, DATA_CHANGED);
                                }
                                break;                            case "RangeMax":
                                if (element != null)
                                {
                                    bindingObject.Update_RangeMax(element.RangeMax, DATA_CHANGED);
                                }
                                break;                            case "Hold":
                                if (element != null)
                                {
                                    bindingObject.Update_Hold(element.Hold, DATA_CHANGED);
                                }
                                break;                            case "Unit":
                                if (element != null)
                                {
                                    bindingObject.Update_Unit(element.Unit, DATA_CHANGED);
                                }
                                break;                            case "HasError":
                                if (element != null)
                                {
                                    bindingObject.Update_HasError(element.HasError, DATA_CHANGED);
                                }
                                break;                            case "AsTextField":
                                if (element != null)
                                {
                                    bindingObject.Update_AsTextField(element.AsTextField, DATA_CHANGED);
                                }
                                break;                            case "Value":
                                if (element != null)
                                {
                                    bindingObject.Update_Value(element.Value, DATA_CHANGED);
                                }
                                break;                            case "Priority":
                                if (element != null)
                                {
                                    bindingObject.Update_Priority(element.Priority, DATA_CHANGED);
                                }
                                break;
                            default: break;
                            }
                        }
                    }
                }

                public void UpdateChildListeners_(global::Dental.VisLib.Articulator.ArticulatorSingleMinMaxRangeParameter obj)
                {
                    ArticulatorExpandView_obj59_Bindings bindingObject = TryGetBindingObject();
                    if (bindingObject != null)
                    {
                        if (bindingObject.dataRoot != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged) bindingObject.dataRoot).PropertyChanged -= PropertyChanged_;
                        }

                        if (obj != null)
                        {
                           bindingObject.dataRoot = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged) obj).PropertyChanged += PropertyChanged_;
                        }
                    }
                }

                                public void RegisterTwoWayListener_60(global::Dental.Utils.Controls.AdvancedRangeSlider sourceObject)
                {
                        sourceObject.RegisterPropertyChangedCallback(global::Dental.Utils.Controls.AdvancedRangeSlider.RangeMinTextFieldProperty, (sender, prop) =>
                        {
                            ArticulatorExpandView_obj59_Bindings bindingObject = TryGetBindingObject();
                            if (bindingObject != null)
                            {
                                bindingObject.UpdateTwoWay_60_RangeMinTextField();
                            }
                        });
                        sourceObject.RegisterPropertyChangedCallback(global::Dental.Utils.Controls.AdvancedRangeSlider.RangeMaxTextFieldProperty, (sender, prop) =>
                        {
                            ArticulatorExpandView_obj59_Bindings bindingObject = TryGetBindingObject();
                            if (bindingObject != null)
                            {
                                bindingObject.UpdateTwoWay_60_RangeMaxTextField();
                            }
                        });
                        sourceObject.RegisterPropertyChangedCallback(global::Dental.Utils.Controls.AdvancedRangeSlider.RangeMinValueProperty, (sender, prop) =>
                        {
                            ArticulatorExpandView_obj59_Bindings bindingObject = TryGetBindingObject();
                            if (bindingObject != null)
                            {
                                bindingObject.UpdateTwoWay_60_RangeMinValue();
                            }
                        });
                        sourceObject.RegisterPropertyChangedCallback(global::Dental.Utils.Controls.AdvancedRangeSlider.RangeMaxValueProperty, (sender, prop) =>
                        {
                            ArticulatorExpandView_obj59_Bindings bindingObject = TryGetBindingObject();
                            if (bindingObject != null)
                            {
                                bindingObject.UpdateTwoWay_60_RangeMaxValue();
                            }
                        });
                        sourceObject.RegisterPropertyChangedCallback(global::Dental.Utils.Controls.AdvancedControlBase.HoldProperty, (sender, prop) =>
                        {
                            ArticulatorExpandView_obj59_Bindings bindingObject = TryGetBindingObject();
                            if (bindingObject != null)
                            {
                                bindingObject.UpdateTwoWay_60_Hold();
                            }
                        });
                        sourceObject.RegisterPropertyChangedCallback(global::Dental.Utils.Controls.AdvancedRangeSlider.HasErrorProperty, (sender, prop) =>
                        {
                            ArticulatorExpandView_obj59_Bindings bindingObject = TryGetBindingObject();
                            if (bindingObject != null)
                            {
                                bindingObject.UpdateTwoWay_60_HasError();
                            }
                        });
                }                public void RegisterTwoWayListener_61(global::Dental.Utils.Controls.AdvancedTextSlider sourceObject)
                {
                        sourceObject.RegisterPropertyChangedCallback(global::Dental.Utils.Controls.AdvancedTextSlider.TextFieldProperty, (sender, prop) =>
                        {
                            ArticulatorExpandView_obj59_Bindings bindingObject = TryGetBindingObject();
                            if (bindingObject != null)
                            {
                                bindingObject.UpdateTwoWay_61_TextField();
                            }
                        });
                        sourceObject.RegisterPropertyChangedCallback(global::Dental.Utils.Controls.AdvancedTextSlider.ValueProperty, (sender, prop) =>
                        {
                            ArticulatorExpandView_obj59_Bindings bindingObject = TryGetBindingObject();
                            if (bindingObject != null)
                            {
                                bindingObject.UpdateTwoWay_61_Value();
                            }
                        });
                        sourceObject.RegisterPropertyChangedCallback(global::Dental.Utils.Controls.AdvancedControlBase.HoldProperty, (sender, prop) =>
                        {
                            ArticulatorExpandView_obj59_Bindings bindingObject = TryGetBindingObject();
                            if (bindingObject != null)
                            {
                                bindingObject.UpdateTwoWay_61_Hold();
                            }
                        });
                        sourceObject.RegisterPropertyChangedCallback(global::Dental.Utils.Controls.AdvancedTextSlider.HasErrorProperty, (sender, prop) =>
                        {
                            ArticulatorExpandView_obj59_Bindings bindingObject = TryGetBindingObject();
                            if (bindingObject != null)
                            {
                                bindingObject.UpdateTwoWay_61_HasError();
                            }
                        });
                }            }
        }
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.IDataTemplateExtension")]
        [global::WinRT.WinRTExposedType(typeof(global::WinRT.Dental_CADVtableClasses.Dental_CAD_Views_Expands_SupportStructurePresetEditingExpandView_SupportStructurePresetEditingExpandView_obj17_BindingsWinRTTypeDetails))]
        private partial class ArticulatorExpandView_obj63_Bindings :
                global::Microsoft.UI.Xaml.IDataTemplateExtension,
                global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent,
                global::Microsoft.UI.Xaml.Markup.IComponentConnector,
                IArticulatorExpandView_Bindings
        {
            private global::Dental.VisLib.Articulator.ArticulatorSingleMinMaxRangeParameter dataRoot;
            private const int NOT_PHASED = unchecked((int)0x80000000);
            private const int DATA_CHANGED = (int)0x40000000;
            private global::System.WeakReference obj63;
            private global::Dental.Utils.Controls.AdvancedRangeSlider obj64;
            private bool initialized = false;
            private bool removedDataContextHandler = false;
            private ArticulatorExpandView_obj63_BindingsTracking bindingsTracking;
            public ArticulatorExpandView_obj63_Bindings()
            {
                bindingsTracking = new ArticulatorExpandView_obj63_BindingsTracking(this);
            }
            public void Connect(int connectionId, global::System.Object target)
            {
                switch(connectionId)
                {
                    case 63:
                    {
                        obj63 = new global::System.WeakReference(target.As<global::Microsoft.UI.Xaml.Controls.Grid>());
                        break;
                    }
                    case 64:
                    {
                        obj64 = target.As<global::Dental.Utils.Controls.AdvancedRangeSlider>();
                        bindingsTracking.RegisterTwoWayListener_64(obj64);
                        break;
                    }
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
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
            public bool ProcessBinding(uint phase)
            {
                throw new global::System.NotSupportedException();
            }
            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int nextPhase = -1;
                ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out nextPhase);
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
                        global::Microsoft.UI.Xaml.Controls.Grid element63 = obj63.Target as global::Microsoft.UI.Xaml.Controls.Grid;
                        if (element63 != null)
                        {
                            element63.DataContextChanged -= DataContextChangedHandler;
                        }
                    }
                    initialized = true;
                    break;
                }
                Update_(item.As<global::Dental.VisLib.Articulator.ArticulatorSingleMinMaxRangeParameter>(), 1 << phase);
            }
            public void Recycle()
            {
                bindingsTracking.ReleaseAllListeners();
            }
            /// <summary>
            /// Initial set of data using bindings that don't have a phase associated with them.
            /// </summary>
            public void Initialize()
            {
                if (!initialized)
                {
                    Update();
                }
            }
            /// <summary>
            /// Update all bindings (called by implementor when the source changes)
            /// </summary>
            public void Update()
            {
                Update_(dataRoot, NOT_PHASED);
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
                    dataRoot = newDataRoot.As<global::Dental.VisLib.Articulator.ArticulatorSingleMinMaxRangeParameter>();
                    return true;
                }
                return false;
            }
            private void Update_(global::Dental.VisLib.Articulator.ArticulatorSingleMinMaxRangeParameter obj, int phase)
            {
                bindingsTracking.UpdateChildListeners_(obj);
                if(obj != null)
                {
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        Update_Min(obj.Min, phase);
                        Update_Max(obj.Max, phase);
                        Update_Step(obj.Step, phase);
                        Update_RangeMinAsTextField(obj.RangeMinAsTextField, phase);
                        Update_RangeMaxAsTextField(obj.RangeMaxAsTextField, phase);
                        Update_RangeMin(obj.RangeMin, phase);
                        Update_RangeMax(obj.RangeMax, phase);
                    }
                    if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                    {
                        Update_DisplayName(obj.DisplayName, phase);
                    }
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        Update_Hold(obj.Hold, phase);
                        Update_Unit(obj.Unit, phase);
                        Update_HasError(obj.HasError, phase);
                    }
                }
            }
            // Update_ methods for each path node used in binding steps.
            private void Update_Min(float obj, int phase)
            {
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        global::Dental.CAD.Views.Expands.ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_AdvancedRangeSlider_MinValue(obj64, obj );
                    }
                }
            }
            private void Update_Max(float obj, int phase)
            {
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        global::Dental.CAD.Views.Expands.ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_AdvancedRangeSlider_MaxValue(obj64, obj );
                    }
                }
            }
            private void Update_Step(float obj, int phase)
            {
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        global::Dental.CAD.Views.Expands.ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_AdvancedRangeSlider_StepSize(obj64, obj );
                    }
                }
            }
            private void Update_RangeMinAsTextField(string obj, int phase)
            {
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        global::Dental.CAD.Views.Expands.ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_AdvancedRangeSlider_RangeMinTextField(obj64, obj , null);
                    }
                }
            }
            private void Update_RangeMaxAsTextField(string obj, int phase)
            {
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        global::Dental.CAD.Views.Expands.ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_AdvancedRangeSlider_RangeMaxTextField(obj64, obj , null);
                    }
                }
            }
            private void Update_RangeMin(float obj, int phase)
            {
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        global::Dental.CAD.Views.Expands.ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_AdvancedRangeSlider_RangeMinValue(obj64, obj );
                    }
                }
            }
            private void Update_RangeMax(float obj, int phase)
            {
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        global::Dental.CAD.Views.Expands.ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_AdvancedRangeSlider_RangeMaxValue(obj64, obj );
                    }
                }
            }
            private void Update_DisplayName(string obj, int phase)
            {
                {
                    if((phase & (NOT_PHASED | (1 << 0))) != 0)
                    {
                        global::Dental.CAD.Views.Expands.ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_AdvancedRangeSlider_Prefix(obj64, obj , null);
                    }
                }
            }
            private void Update_Hold(bool obj, int phase)
            {
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        global::Dental.CAD.Views.Expands.ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_AdvancedControlBase_Hold(obj64, obj );
                    }
                }
            }
            private void Update_Unit(string obj, int phase)
            {
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        global::Dental.CAD.Views.Expands.ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_AdvancedRangeSlider_Unit(obj64, obj , null);
                    }
                }
            }
            private void Update_HasError(bool obj, int phase)
            {
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        global::Dental.CAD.Views.Expands.ArticulatorExpandView.XamlBindingSetters.Set_Dental_Utils_Controls_AdvancedRangeSlider_HasError(obj64, obj );
                    }
                }
            }
            private void UpdateTwoWay_64_RangeMinTextField()
            {
                if (initialized)
                {
                    if(dataRoot != null)
                    {
                        dataRoot.RangeMinAsTextField = obj64.RangeMinTextField;
                    }
                }
            }
            private void UpdateTwoWay_64_RangeMaxTextField()
            {
                if (initialized)
                {
                    if(dataRoot != null)
                    {
                        dataRoot.RangeMaxAsTextField = obj64.RangeMaxTextField;
                    }
                }
            }
            private void UpdateTwoWay_64_RangeMinValue()
            {
                if (initialized)
                {
                    if(dataRoot != null)
                    {
                        dataRoot.RangeMin = (float) obj64.RangeMinValue;
                    }
                }
            }
            private void UpdateTwoWay_64_RangeMaxValue()
            {
                if (initialized)
                {
                    if(dataRoot != null)
                    {
                        dataRoot.RangeMax = (float) obj64.RangeMaxValue;
                    }
                }
            }
            private void UpdateTwoWay_64_Hold()
            {
                if (initialized)
                {
                    if(dataRoot != null)
                    {
                        dataRoot.Hold = obj64.Hold;
                    }
                }
            }
            private void UpdateTwoWay_64_HasError()
            {
                if (initialized)
                {
                    if(dataRoot != null)
                    {
                        dataRoot.HasError = obj64.HasError;
                    }
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private partial class ArticulatorExpandView_obj63_BindingsTracking
            {
                global::System.WeakReference<ArticulatorExpandView_obj63_Bindings> weakRefToBindingObj;
                public ArticulatorExpandView_obj63_BindingsTracking(ArticulatorExpandView_obj63_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<ArticulatorExpandView_obj63_Bindings>(obj);
                }
                public ArticulatorExpandView_obj63_Bindings TryGetBindingObject()
                {
                    ArticulatorExpandView_obj63_Bindings bindingObject = null;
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
                    UpdateChildListeners_(null);
                }
            }
        }
    }
}

#pragma warning restore 1591
