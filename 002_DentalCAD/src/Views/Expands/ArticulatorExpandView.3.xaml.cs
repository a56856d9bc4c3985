/*
 * Keeps the controls of the articulator expand view in sync with its data. The obj63 tracking part
 * listens to PropertyChanged on an ArticulatorSingleMinMaxRangeParameter and forwards each changed
 * value to the matching Update_ method. It also registers dependency-property callbacks on an
 * AdvancedRangeSlider, so edits made on the slider flow back through the UpdateTwoWay_64 methods.
 * The obj1 bindings class receives element references through Connect, keyed by connection id, and
 * hooks two-way listeners for several of them. After a data root is set, Initialize or Update
 * walks from the view's Data wrapper down into Entity and SourceType. The dataRoot, the
 * initialized flag and the tracking object are shared state, and StopTracking and SetDataRoot both
 * release the tracking object's listeners.
 */
#pragma warning disable 1591, CS0169, CS1591, CS1573
namespace Dental.CAD.Views.Expands
{
    public sealed partial class ArticulatorExpandView : global::Dental.CAD.Views.Expands.ArticulatorExpandViewT, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private partial class ArticulatorExpandView_obj63_Bindings: global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::Dental.CAD.Views.Expands.ArticulatorExpandView.IArticulatorExpandView_Bindings
        {
            private partial class ArticulatorExpandView_obj63_BindingsTracking
            {
                /// <summary>
                /// Handles PropertyChanged from the tracked range parameter. It fetches its owning
                /// bindings object at the moment the event fires, so an event that arrives after
                /// that object is gone does nothing. A null or empty property name refreshes all
                /// ten bound values; a named property refreshes only its own value.
                /// </summary>
                public void PropertyChanged_(global::System.Object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    // A null result means the bindings object is no longer reachable, and the
                    // whole event is dropped.
                    global::Dental.CAD.Views.Expands.ArticulatorExpandView.ArticulatorExpandView_obj63_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        string propertyName = e.PropertyName;
                        // The sender is cast with "as", so a sender of any other type gives null,
                        // and every branch below then skips its update.
                        global::Dental.VisLib.Articulator.ArticulatorSingleMinMaxRangeParameter obj = sender as global::Dental.VisLib.Articulator.ArticulatorSingleMinMaxRangeParameter;
                        // By the INotifyPropertyChanged convention, a null or empty name means
                        // every property may have changed, so each value is re-read below.
                        if (string.IsNullOrEmpty(propertyName))
                        {
                            if (obj != null)
                            {
                                // DATA_CHANGED (bit 30, 1073741824) is passed as the phase, so
                                // phase checks whose mask includes bit 30 let the update through,
                                // as the mask in Update_ further down does.
                                bindings.Update_Min(obj.Min, DATA_CHANGED);
                                bindings.Update_Max(obj.Max, DATA_CHANGED);
                                bindings.Update_Step(obj.Step, DATA_CHANGED);
                                bindings.Update_RangeMinAsTextField(obj.RangeMinAsTextField, DATA_CHANGED);
                                bindings.Update_RangeMaxAsTextField(obj.RangeMaxAsTextField, DATA_CHANGED);
                                bindings.Update_RangeMin(obj.RangeMin, DATA_CHANGED);
                                bindings.Update_RangeMax(obj.RangeMax, DATA_CHANGED);
                                bindings.Update_Hold(obj.Hold, DATA_CHANGED);
                                bindings.Update_Unit(obj.Unit, DATA_CHANGED);
                                bindings.Update_HasError(obj.HasError, DATA_CHANGED);
                            }
                        }
                        else
                        {
                            // The property name is matched exactly and is case-sensitive. A name
                            // that matches no case, for example "Label" or "min", triggers no
                            // update at all.
                            switch (propertyName)
                            {
                                case "Min":
                                    if (obj != null)
                                    {
                                        bindings.Update_Min(obj.Min, DATA_CHANGED);
                                    }
                                    break;
                                case "Max":
                                    if (obj != null)
                                    {
                                        bindings.Update_Max(obj.Max, DATA_CHANGED);
                                    }
                                    break;
                                case "Step":
                                    if (obj != null)
                                    {
                                        bindings.Update_Step(obj.Step, DATA_CHANGED);
                                    }
                                    break;
                                case "RangeMinAsTextField":
                                    if (obj != null)
                                    {
                                        bindings.Update_RangeMinAsTextField(obj.RangeMinAsTextField, DATA_CHANGED);
                                    }
                                    break;
                                case "RangeMaxAsTextField":
                                    if (obj != null)
                                    {
                                        bindings.Update_RangeMaxAsTextField(obj.RangeMaxAsTextField, DATA_CHANGED);
                                    }
                                    break;
                                case "RangeMin":
                                    if (obj != null)
                                    {
                                        bindings.Update_RangeMin(obj.RangeMin, DATA_CHANGED);
                                    }
                                    break;
                                case "RangeMax":
                                    if (obj != null)
                                    {
                                        bindings.Update_RangeMax(obj.RangeMax, DATA_CHANGED);
                                    }
                                    break;
                                case "Hold":
                                    if (obj != null)
                                    {
                                        bindings.Update_Hold(obj.Hold, DATA_CHANGED);
                                    }
                                    break;
                                case "Unit":
                                    if (obj != null)
                                    {
                                        bindings.Update_Unit(obj.Unit, DATA_CHANGED);
                                    }
                                    break;
                                case "HasError":
                                    if (obj != null)
                                    {
                                        bindings.Update_HasError(obj.HasError, DATA_CHANGED);
                                    }
                                    break;
                            }
                        }
                    }
                }
                /// <summary>
                /// Moves the PropertyChanged subscription to a new parameter object. The handler is
                /// detached from the previous dataRoot first, so the old object stops pushing
                /// values and the handler is never attached twice to the same root.
                /// </summary>
                public void UpdateChildListeners_(global::Dental.VisLib.Articulator.ArticulatorSingleMinMaxRangeParameter obj)
                {
                    global::Dental.CAD.Views.Expands.ArticulatorExpandView.ArticulatorExpandView_obj63_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        // Detaching runs before the null check on obj, so a null obj only
                        // detaches; dataRoot is not reassigned in that case.
                        if (bindings.dataRoot != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)bindings.dataRoot).PropertyChanged -= PropertyChanged_;
                        }
                        if (obj != null)
                        {
                            // dataRoot is stored before the handler is attached, so the next call
                            // to this method can find the object it must detach from.
                            bindings.dataRoot = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_;
                        }
                    }
                }
                /// <summary>
                /// Registers one dependency-property callback per slider property that writes back
                /// to the data. Each callback looks up the bindings object when it fires, so
                /// callbacks that outlive their bindings object do nothing. This method registers
                /// no callback for Min, Max, Step or Unit.
                /// </summary>
                public void RegisterTwoWayListener_64(global::Dental.Utils.Controls.AdvancedRangeSlider sourceObject)
                {
                    // A change to the slider's RangeMinTextField pushes its value back through
                    // UpdateTwoWay_64_RangeMinTextField.
                    sourceObject.RegisterPropertyChangedCallback(global::Dental.Utils.Controls.AdvancedRangeSlider.RangeMinTextFieldProperty, (sender, prop) => {
                        global::Dental.CAD.Views.Expands.ArticulatorExpandView.ArticulatorExpandView_obj63_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                            bindings.UpdateTwoWay_64_RangeMinTextField();
                        }
                    });
                    sourceObject.RegisterPropertyChangedCallback(global::Dental.Utils.Controls.AdvancedRangeSlider.RangeMaxTextFieldProperty, (sender, prop) => {
                        global::Dental.CAD.Views.Expands.ArticulatorExpandView.ArticulatorExpandView_obj63_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                            bindings.UpdateTwoWay_64_RangeMaxTextField();
                        }
                    });
                    // The numeric RangeMinValue has its own callback, separate from the text-field
                    // callback above, so the text path and the value path write back
                    // independently.
                    sourceObject.RegisterPropertyChangedCallback(global::Dental.Utils.Controls.AdvancedRangeSlider.RangeMinValueProperty, (sender, prop) => {
                        global::Dental.CAD.Views.Expands.ArticulatorExpandView.ArticulatorExpandView_obj63_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                            bindings.UpdateTwoWay_64_RangeMinValue();
                        }
                    });
                    sourceObject.RegisterPropertyChangedCallback(global::Dental.Utils.Controls.AdvancedRangeSlider.RangeMaxValueProperty, (sender, prop) => {
                        global::Dental.CAD.Views.Expands.ArticulatorExpandView.ArticulatorExpandView_obj63_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                            bindings.UpdateTwoWay_64_RangeMaxValue();
                        }
                    });
                    // HoldProperty is taken from AdvancedControlBase rather than
                    // AdvancedRangeSlider, so the Hold value that is watched is the one declared
                    // on that base type.
                    sourceObject.RegisterPropertyChangedCallback(global::Dental.Utils.Controls.AdvancedControlBase.HoldProperty, (sender, prop) => {
                        global::Dental.CAD.Views.Expands.ArticulatorExpandView.ArticulatorExpandView_obj63_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                            bindings.UpdateTwoWay_64_Hold();
                        }
                    });
                    // HasError is also written back, so an error state the slider sets itself
                    // reaches the bound data.
                    sourceObject.RegisterPropertyChangedCallback(global::Dental.Utils.Controls.AdvancedRangeSlider.HasErrorProperty, (sender, prop) => {
                        global::Dental.CAD.Views.Expands.ArticulatorExpandView.ArticulatorExpandView_obj63_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                            bindings.UpdateTwoWay_64_HasError();
                        }
                    });
                }
            }
        }
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification="Generated code.")]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::WinRT.WinRTExposedType(typeof(global::WinRT.Dental_CADVtableClasses.Dental_CAD_Views_BalticExportView_BalticExportView_obj1_BindingsWinRTTypeDetails))]
        private partial class ArticulatorExpandView_obj1_Bindings: global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::Dental.CAD.Views.Expands.ArticulatorExpandView.IArticulatorExpandView_Bindings
        {
            /// <summary>
            /// The root of every binding path is the view itself; Update_ starts from it and reads
            /// its Data property.
            /// </summary>
            private global::Dental.CAD.Views.Expands.ArticulatorExpandView dataRoot;
            /// <summary>
            /// Bit 31 marks a full update that ignores phasing; as an int, 1 &lt;&lt; 31 equals
            /// int.MinValue (-2147483648), and it still passes every mask that includes it.
            /// </summary>
            private const int NOT_PHASED = (1 << 31);
            /// <summary>
            /// Bit 30 marks an update triggered by a data change, so it is distinct from NOT_PHASED
            /// and from the low phase bits such as 1 &lt;&lt; 0.
            /// </summary>
            private const int DATA_CHANGED = (1 << 30);
            /// <summary>
            /// Holds the root element's resource dictionary once LookupConverter has run for the
            /// first time; until then it is null.
            /// </summary>
            private global::Microsoft.UI.Xaml.ResourceDictionary localResources;
            /// <summary>
            /// A weak reference, so these bindings do not keep the root element alive.
            /// LookupConverter sets it to null once the resources are cached.
            /// </summary>
            private global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement> converterLookupRoot;
            /// <summary>
            /// The objN element fields are filled in by Connect, where N equals the connection id.
            /// Ids without a field here, such as 50 or 63, reach Connect's default branch and are
            /// ignored.
            /// </summary>
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj2;
            private global::Microsoft.UI.Xaml.Controls.GridView obj3;
            private global::Dental.Utils.Controls.ParameterList obj4;
            private global::Microsoft.UI.Xaml.Controls.CheckBox obj5; 
            private global::Microsoft.UI.Xaml.Controls.ListView obj6; 
            private global::Microsoft.UI.Xaml.Controls.ListView obj7;
            private global::Dental.Utils.UserControls.WarningLabel obj8;
            private global::Microsoft.UI.Xaml.Controls.GridView obj9;
            private global::Microsoft.UI.Xaml.Controls.ListView obj10;
            private global::Dental.Utils.Controls.ParameterList obj11;
            private global::Dental.Utils.UserControls.InfoLabel obj12;
            private global::Microsoft.UI.Xaml.Controls.GridView obj13;
            private global::Microsoft.UI.Xaml.Controls.GridView obj14;
            private global::Dental.Utils.UserControls.InfoLabel obj15;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj16;
            private global::Microsoft.UI.Xaml.Controls.Viewbox obj17;
            private global::Microsoft.UI.Xaml.Controls.Viewbox obj18;
            private global::Microsoft.UI.Xaml.Controls.Viewbox obj19;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj20;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj21;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj22;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj23;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj24;
            private global::Microsoft.UI.Xaml.Controls.Viewbox obj25;
            private global::Microsoft.UI.Xaml.Controls.Viewbox obj26;
            private global::Microsoft.UI.Xaml.Controls.Viewbox obj27;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj28;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj29;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj30;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj31;
            private global::Dental.Utils.UserControls.InfoLabel obj32;
            private global::Dental.Utils.Controls.ImageLoader obj33;
            private global::Dental.Utils.Controls.ImageLoader obj34;
            private global::Dental.Utils.Controls.ImageLoader obj35;
            private global::Dental.Utils.UserControls.InfoLabel obj36;
            private global::Dental.Utils.Controls.ImageLoader obj37;
            private global::Dental.Utils.Controls.ImageLoader obj38;
            private global::Dental.Utils.Controls.ImageLoader obj39;
            private global::Dental.Utils.Controls.IconPressButton3 obj40;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj41;
            private global::Dental.Utils.Controls.IconToggleButton obj42;
            private global::Dental.Utils.Controls.IconToggleButton obj43;
            private global::Microsoft.UI.Xaml.Shapes.Rectangle obj44;
            private global::Dental.Utils.UserControls.InfoLabel obj45;
            private global::Microsoft.UI.Xaml.Controls.GridView obj46;
            private global::Dental.Utils.Controls.IconToggleButton obj47;
            private global::Dental.Utils.Controls.IconToggleButton obj48;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj49;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj53;
            private global::Dental.Utils.Controls.IconToggleButton obj54;
            private global::Dental.Utils.Controls.IconToggleButton obj55;
            private global::Dental.Utils.Controls.IconToggleButton obj56;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj57;
            private global::Microsoft.UI.Xaml.Controls.GridViewItem obj65;
            private global::Dental.Utils.Controls.IconToggleButton obj66;
            private global::Dental.Utils.Controls.IconToggleButton obj67;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj68;
            /// <summary>
            /// Owns every event subscription and property callback that these bindings register; it
            /// is created in the constructor with a reference back to this object.
            /// </summary>
            private ArticulatorExpandView.ArticulatorExpandView_obj1_Bindings.ArticulatorExpandView_obj1_BindingsTracking bindingsTracking;
            
            /// <summary>
            /// Initialize runs a full Update only while this is false. Update sets it to true and
            /// StopTracking sets it back to false.
            /// </summary>
            private bool initialized = false;
            
            /// <summary>
            /// Creates the tracking helper first, because Connect calls its RegisterTwoWayListener
            /// methods as soon as elements arrive.
            /// </summary>
            public ArticulatorExpandView_obj1_Bindings()
            {
                bindingsTracking = new global::Dental.CAD.Views.Expands.ArticulatorExpandView.ArticulatorExpandView_obj1_Bindings.ArticulatorExpandView_obj1_BindingsTracking(this); 
            }
            
            /// <summary>
            /// Stores each connected element in its field, cast to the type it must have. For ids
            /// that carry two-way bindings, the field is assigned before the listener is
            /// registered, since the registration call passes that field.
            /// </summary>
            public void Connect(int connectionId, global::System.Object target)
            {
                switch(connectionId)
                {
                    case 2:
                        // CastExtensions.As performs the WinRT-aware cast, so an object supplied
                        // through WinRT interop becomes the projected StackPanel type.
                        this.obj2 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        break;
                    case 3:
                        this.obj3 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.GridView>(target);
                        break;
                    case 4:
                        this.obj4 = global::WinRT.CastExtensions.As<global::Dental.Utils.Controls.ParameterList>(target);
                        break;
                    case 5:
                        this.obj5 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                        // The checkbox is one of the elements whose changes are written back, so a
                        // listener is registered as soon as it is connected.
                        this.bindingsTracking.RegisterTwoWayListener_5(this.obj5);
                        break;
                    case 6:
                        this.obj6 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                        break;
                    case 7:
                        this.obj7 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                        break;
                    case 8:
                        this.obj8 = global::WinRT.CastExtensions.As<global::Dental.Utils.UserControls.WarningLabel>(target);
                        break;
                    case 9:
                        this.obj9 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.GridView>(target);
                        break;
                    case 10:
                        this.obj10 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                        break;
                    case 11:
                        this.obj11 = global::WinRT.CastExtensions.As<global::Dental.Utils.Controls.ParameterList>(target);
                        break;
                    case 12:
                        this.obj12 = global::WinRT.CastExtensions.As<global::Dental.Utils.UserControls.InfoLabel>(target);
                        break;
                    case 13:
                        this.obj13 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.GridView>(target);
                        break;
                    case 14:
                        this.obj14 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.GridView>(target);
                        break;
                    case 15:
                        this.obj15 = global::WinRT.CastExtensions.As<global::Dental.Utils.UserControls.InfoLabel>(target);
                        break;
                    case 16:
                        this.obj16 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 17:
                        this.obj17 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Viewbox>(target);
                        break;
                    case 18:
                        this.obj18 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Viewbox>(target);
                        break;
                    case 19:
                        this.obj19 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Viewbox>(target);
                        break;
                    case 20:
                        this.obj20 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 21:
                        this.obj21 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 22:
                        this.obj22 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 23:
                        this.obj23 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        break;
                    case 24:
                        this.obj24 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 25:
                        this.obj25 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Viewbox>(target);
                        break;
                    case 26:
                        this.obj26 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Viewbox>(target);
                        break;
                    case 27:
                        this.obj27 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Viewbox>(target);
                        break;
                    case 28:
                        this.obj28 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 29:
                        this.obj29 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 30:
                        this.obj30 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 31:
                        this.obj31 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        break;
                    case 32:
                        this.obj32 = global::WinRT.CastExtensions.As<global::Dental.Utils.UserControls.InfoLabel>(target);
                        break;
                    case 33:
                        this.obj33 = global::WinRT.CastExtensions.As<global::Dental.Utils.Controls.ImageLoader>(target);
                        break;
                    case 34:
                        this.obj34 = global::WinRT.CastExtensions.As<global::Dental.Utils.Controls.ImageLoader>(target);
                        break;
                    case 35:
                        this.obj35 = global::WinRT.CastExtensions.As<global::Dental.Utils.Controls.ImageLoader>(target);
                        break;
                    case 36:
                        this.obj36 = global::WinRT.CastExtensions.As<global::Dental.Utils.UserControls.InfoLabel>(target);
                        break;
                    case 37:
                        this.obj37 = global::WinRT.CastExtensions.As<global::Dental.Utils.Controls.ImageLoader>(target);
                        break;
                    case 38:
                        this.obj38 = global::WinRT.CastExtensions.As<global::Dental.Utils.Controls.ImageLoader>(target);
                        break;
                    case 39:
                        this.obj39 = global::WinRT.CastExtensions.As<global::Dental.Utils.Controls.ImageLoader>(target);
                        break;
                    case 40:
                        this.obj40 = global::WinRT.CastExtensions.As<global::Dental.Utils.Controls.IconPressButton3>(target);
                        // obj40, an IconPressButton3, is also bound two-way, so its listener is
                        // registered here in the same way.
                        this.bindingsTracking.RegisterTwoWayListener_40(this.obj40);
                        break;
                    case 41:
                        this.obj41 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 42:
                        this.obj42 = global::WinRT.CastExtensions.As<global::Dental.Utils.Controls.IconToggleButton>(target);
                        // Each IconToggleButton connected from here on (42, 43, 47, 48, 54 to 56,
                        // 66, 67) gets its own numbered two-way listener.
                        this.bindingsTracking.RegisterTwoWayListener_42(this.obj42);
                        break;
                    case 43:
                        this.obj43 = global::WinRT.CastExtensions.As<global::Dental.Utils.Controls.IconToggleButton>(target);
                        this.bindingsTracking.RegisterTwoWayListener_43(this.obj43);
                        break;
                    case 44:
                        this.obj44 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Shapes.Rectangle>(target);
                        break;
                    case 45:
                        this.obj45 = global::WinRT.CastExtensions.As<global::Dental.Utils.UserControls.InfoLabel>(target);
                        break;
                    case 46:
                        this.obj46 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.GridView>(target);
                        break;
                    case 47:
                        this.obj47 = global::WinRT.CastExtensions.As<global::Dental.Utils.Controls.IconToggleButton>(target);
                        this.bindingsTracking.RegisterTwoWayListener_47(this.obj47);
                        break;
                    case 48:
                        this.obj48 = global::WinRT.CastExtensions.As<global::Dental.Utils.Controls.IconToggleButton>(target);
                        this.bindingsTracking.RegisterTwoWayListener_48(this.obj48);
                        break;
                    case 49:
                        this.obj49 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 53:
                        this.obj53 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 54:
                        this.obj54 = global::WinRT.CastExtensions.As<global::Dental.Utils.Controls.IconToggleButton>(target);
                        this.bindingsTracking.RegisterTwoWayListener_54(this.obj54);
                        break;
                    case 55:
                        this.obj55 = global::WinRT.CastExtensions.As<global::Dental.Utils.Controls.IconToggleButton>(target);
                        this.bindingsTracking.RegisterTwoWayListener_55(this.obj55);
                        break;
                    case 56:
                        this.obj56 = global::WinRT.CastExtensions.As<global::Dental.Utils.Controls.IconToggleButton>(target);
                        this.bindingsTracking.RegisterTwoWayListener_56(this.obj56);
                        break;
                    case 57:
                        this.obj57 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 65:
                        this.obj65 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.GridViewItem>(target);
                        break;
                    case 66:
                        this.obj66 = global::WinRT.CastExtensions.As<global::Dental.Utils.Controls.IconToggleButton>(target);
                        this.bindingsTracking.RegisterTwoWayListener_66(this.obj66);
                        break;
                    case 67:
                        this.obj67 = global::WinRT.CastExtensions.As<global::Dental.Utils.Controls.IconToggleButton>(target);
                        this.bindingsTracking.RegisterTwoWayListener_67(this.obj67);
                        break;
                    case 68:
                        this.obj68 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    // Unknown ids, and ids with no field in this scope, are ignored without error.
                    default:
                        break;
                }
            }
            
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification="Generated code.")]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, global::System.Object target)
            {
                global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
                return returnValue;
            }
            
            /// <summary>
            /// Guarded by initialized, so repeated calls from Activated and Loading do the full
            /// update only once until StopTracking resets the flag.
            /// </summary>
            public void Initialize()
            {
                if (!this.initialized)
                {
                    this.Update();
                }
            }
            
            /// <summary>
            /// Runs the whole binding walk with NOT_PHASED, so every phase check passes, and only
            /// then marks the bindings initialized.
            /// </summary>
            public void Update()
            {
                this.Update_(this.dataRoot, NOT_PHASED);
                this.initialized = true;
            }
            
            /// <summary>
            /// Releases every listener held by the tracking object and clears initialized, so a
            /// later Initialize performs a full Update again.
            /// </summary>
            public void StopTracking()
            {
                this.bindingsTracking.ReleaseAllListeners();
                this.initialized = false;
            }
                        
            /// <summary>
            /// Throws ArgumentException for every connection id, because this scope has nothing
            /// that can be unloaded.
            /// </summary>
            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }
            
            /// <summary>
            /// Releases all listeners before swapping the root, so handlers attached to the old
            /// root's data do not stay subscribed. It does not refresh any values itself;
            /// Initialize or Update must follow for the new root to reach the controls.
            /// </summary>
            public bool SetDataRoot(global::System.Object newDataRoot)
            {
                this.bindingsTracking.ReleaseAllListeners();
                // A null root returns false and leaves the previous dataRoot in place, although
                // its listeners have already been released.
                if (newDataRoot != null)
                {
                    // The new root is cast to the view type, since Update_ reads its Data
                    // property.
                    this.dataRoot = global::WinRT.CastExtensions.As<global::Dental.CAD.Views.Expands.ArticulatorExpandView>(newDataRoot);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Window activation only triggers Initialize, which does nothing once the bindings are
            /// initialized.
            /// </summary>
            public void Activated(global::System.Object obj, global::Microsoft.UI.Xaml.WindowActivatedEventArgs data)
            {
                this.Initialize();
            }

            /// <summary>
            /// The Loading event follows the same route as Activated, so whichever of the two fires
            /// first performs the initial update.
            /// </summary>
            public void Loading(global::Microsoft.UI.Xaml.FrameworkElement src, object data)
            {
                this.Initialize();
            }
            
            /// <summary>
            /// Must be called before the first LookupConverter call, because that method reads its
            /// resources from this root. Only a weak reference to the root is kept.
            /// </summary>
            public void SetConverterLookupRoot(global::Microsoft.UI.Xaml.FrameworkElement rootElement)
            {
                this.converterLookupRoot = new global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement>(rootElement);
            }

            /// <summary>
            /// Resolves a converter by key. The first call copies the root's Resources into
            /// localResources and drops the weak reference; later calls use that cache. A key
            /// missing locally is looked up in Application.Current.Resources, so a key present only
            /// at application level still resolves, and the result is cast to IValueConverter.
            /// </summary>
            public global::Microsoft.UI.Xaml.Data.IValueConverter LookupConverter(string key)
            {
                if (this.localResources == null)
                {
                    // Receives the root element from the weak reference, which stays reachable
                    // only while something else still holds the element.
                    global::Microsoft.UI.Xaml.FrameworkElement root;
                    ((global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement>)this.converterLookupRoot).TryGetTarget(out root);
                    // From here on the cached dictionary is used and the root element is no longer
                    // consulted.
                    this.localResources = (global::Microsoft.UI.Xaml.ResourceDictionary)root.Resources;
                    this.converterLookupRoot = null;
                }
                // A local entry takes precedence over an application-level entry with the same
                // key.
                return (global::Microsoft.UI.Xaml.Data.IValueConverter)(this.localResources.ContainsKey(key) ? this.localResources[key] : global::Microsoft.UI.Xaml.Application.Current.Resources[key]);
            }
            
            // Update methods for each path node used in binding steps.
            private void Update_(global::Dental.CAD.Views.Expands.ArticulatorExpandView obj, int phase)
            {
                // A null view skips the whole walk, so no child value is read and no listener
                // changes.
                if (obj != null)
                {
                    // The mask combines NOT_PHASED, bit 30 and phase bit 0. For example, Update
                    // passes int.MinValue, which shares bit 31 with the mask, so the walk
                    // proceeds; a phase of 1 << 2 alone shares no bit with it and is skipped.
                    if((phase & (NOT_PHASED | (1 << 30) | (1 << 0))) != 0)
                    {
                        this.Update_Data(obj.Data, phase);
                    }
                }
            }
            /// <summary>
            /// Updates the view's Data wrapper and its children. The listeners are moved to the new
            /// wrapper before its values are read, so later change notifications come from the
            /// current wrapper.
            /// </summary>
            private void Update_Data(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Expands.ArticulatorExpand> obj, int phase)
            {
                // This call comes before the null check, so it runs even when Data is null.
                this.bindingsTracking.UpdateChildListeners_Data(obj);
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | (1 << 30) | (1 << 0))) != 0)
                    {
                        // Entity is updated before SourceType, and both use the same phase, so a
                        // phase that fails the mask skips both.
                        this.Update_Data_Entity(obj.Entity, phase);
                        this.Update_Data_SourceType(obj.SourceType, phase);
                    }
                }
            }
        }
    }
}
