/*
 * Keeps the checked state of controls obj180 to obj185 and the bound view model's
 * Data.Entity.Constraint.Value in step, and watches the data wrapper for property changes. Each
 * UpdateTwoWay method writes one control's IsChecked back into Constraint.Value through the
 * converter looked up as "DEEC", passing that control's own parameter string. The nested tracking
 * class holds the bindings object only by weak reference and caches the wrapper it listens to. It
 * forwards the wrapper's PropertyChanged events to the bindings' Update_Data_Entity and
 * Update_Data_SourceType methods, and detaches its listeners once the bindings object has been
 * collected.
 */
using System.ComponentModel;
using Microsoft.UI.Xaml.Controls;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Microsoft.UI.Xaml.Navigation;

using PercentageConverter = Dental.Utils.MVVM.WinUI.Resources.Converters.PercentageConverter;
using BitmapMappingModeConverter = Dental.Utils.MVVM.WinUI.Resources.Converters.BitmapMappingModeConverter;
using VisibleWhenFalseConverter = Dental.Utils.MVVM.WinUI.Resources.Converters.VisibleWhenFalseConverter;
using ArrayLengthConverter = Dental.Utils.MVVM.WinUI.Resources.Converters.ArrayLengthConverter;
using ReferencedEquals = System.Object;

using SolbenorSelectionVM = Dental.CAD.ViewModels.LibEd.SolbenorSelectionVM;

namespace Dental.CAD.Views.PrSt
{
    public sealed partial class PSInteractView : PSInteractViewT, Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private partial class PSInteractView_obj1_Bindings: global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::Dental.CAD.Views.PrSt.PSInteractView.IPSInteractView_Bindings
        {
            /// <summary>
            /// Pushes obj180's IsChecked back to the view model. ConvertBack receives the checked
            /// state, the target enum type and the parameter "PrintItemRadiusTranslation", and its
            /// result is cast to EConstraints before being stored.
            /// </summary>
            private void UpdateTwoWay_180_IsChecked() 
            {
                // Until initialized is set, toggles are not written back, so no value reaches the
                // view model before the bindings are ready.
                if (initialized)
                {
                    // Every link of the path Data.Entity.Constraint is checked for null. If any
                    // link is missing, the toggle is dropped without writing anything.
                    if (dataRoot != null)
                    {
                        if (dataRoot.Data != null)
                        {
                            if (dataRoot.Data.Entity != null)
                            {
                                if (dataRoot.Data.Entity.Constraint != null)
                                {
                                    // The cast is unchecked at compile time. If the converter
                                    // returns something that is not an EConstraints, this line
                                    // throws at runtime.
                                    dataRoot.Data.Entity.Constraint.Value = (global::Dental.VisLibPP.Application3D.D3DApp.EConstraints)LookupConverter("DEEC").ConvertBack(obj180.IsChecked, typeof(global::Dental.VisLibPP.Application3D.D3DApp.EConstraints), "PrintItemRadiusTranslation", null);
                                }
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Same write-back as for obj180, but for obj181 with the converter parameter
            /// "DirectInteractionTranslation".
            /// </summary>
            private void UpdateTwoWay_181_IsChecked() 
            {
                if (initialized)
                {
                    if (dataRoot != null)
                    {
                        if (dataRoot.Data != null)
                        {
                            if (dataRoot.Data.Entity != null)
                            {
                                if (dataRoot.Data.Entity.Constraint != null)
                                {
                                    dataRoot.Data.Entity.Constraint.Value = (global::Dental.VisLibPP.Application3D.D3DApp.EConstraints)LookupConverter("DEEC").ConvertBack(obj181.IsChecked, typeof(global::Dental.VisLibPP.Application3D.D3DApp.EConstraints), "DirectInteractionTranslation", null);
                                }
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Write-back for obj182. For example, checking obj182 calls ConvertBack(true,
            /// typeof(EConstraints), "PrintItemArcRotation", null) and stores the cast result in
            /// Constraint.Value.
            /// </summary>
            private void UpdateTwoWay_182_IsChecked() 
            {
                if (initialized)
                {
                    if (dataRoot != null)
                    {
                        if (dataRoot.Data != null)
                        {
                            if (dataRoot.Data.Entity != null)
                            {
                                if (dataRoot.Data.Entity.Constraint != null)
                                {
                                    dataRoot.Data.Entity.Constraint.Value = (global::Dental.VisLibPP.Application3D.D3DApp.EConstraints)LookupConverter("DEEC").ConvertBack(obj182.IsChecked, typeof(global::Dental.VisLibPP.Application3D.D3DApp.EConstraints), "PrintItemArcRotation", null);
                                }
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Write-back for obj183 with the converter parameter "PrintItemPanning".
            /// </summary>
            private void UpdateTwoWay_183_IsChecked() 
            {
                if (initialized)
                {
                    if (dataRoot != null)
                    {
                        if (dataRoot.Data != null)
                        {
                            if (dataRoot.Data.Entity != null)
                            {
                                if (dataRoot.Data.Entity.Constraint != null)
                                {
                                    dataRoot.Data.Entity.Constraint.Value = (global::Dental.VisLibPP.Application3D.D3DApp.EConstraints)LookupConverter("DEEC").ConvertBack(obj183.IsChecked, typeof(global::Dental.VisLibPP.Application3D.D3DApp.EConstraints), "PrintItemPanning", null);
                                }
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Write-back for obj184 with the converter parameter "ObjectSelection".
            /// </summary>
            private void UpdateTwoWay_184_IsChecked() 
            {
                if (initialized)
                {
                    if (dataRoot != null)
                    {
                        if (dataRoot.Data != null)
                        {
                            if (dataRoot.Data.Entity != null)
                            {
                                if (dataRoot.Data.Entity.Constraint != null)
                                {
                                    dataRoot.Data.Entity.Constraint.Value = (global::Dental.VisLibPP.Application3D.D3DApp.EConstraints)LookupConverter("DEEC").ConvertBack(obj184.IsChecked, typeof(global::Dental.VisLibPP.Application3D.D3DApp.EConstraints), "ObjectSelection", null);
                                }
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Write-back for obj185. It passes the same parameter string, "ObjectSelection", as
            /// obj184, so both controls hand ConvertBack identical arguments apart from their own
            /// IsChecked value.
            /// </summary>
            private void UpdateTwoWay_185_IsChecked() 
            {
                if (initialized)
                {
                    if (dataRoot != null)
                    {
                        if (dataRoot.Data != null)
                        {
                            if (dataRoot.Data.Entity != null)
                            {
                                if (dataRoot.Data.Entity.Constraint != null)
                                {
                                    dataRoot.Data.Entity.Constraint.Value = (global::Dental.VisLibPP.Application3D.D3DApp.EConstraints)LookupConverter("DEEC").ConvertBack(obj185.IsChecked, typeof(global::Dental.VisLibPP.Application3D.D3DApp.EConstraints), "ObjectSelection", null);
                                }
                            }
                        }
                    }
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2503")]
            [global::System.Diagnostics.DebuggerNonUserCode]
            private partial class PSInteractView_obj1_BindingsTracking
            {
                /// <summary>
                /// A weak reference, so that event subscriptions held by this tracker do not keep
                /// the bindings object alive.
                /// </summary>
                private global::System.WeakReference<global::Dental.CAD.Views.PrSt.PSInteractView.PSInteractView_obj1_Bindings> weakRefToBindingObj; 
        
                /// <summary>
                /// The wrapper currently subscribed to through PropertyChanged_Data. It is compared
                /// against new values so the tracker never subscribes twice to the same object.
                /// </summary>
                private global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.PrSt.PSInteractVM> cache_Data = null;
                /// <summary>
                /// Cached source objects for the deeper binding paths. They are released together
                /// through ReleaseAllListeners.
                /// </summary>
                private global::Dental.CAD.ViewModels.PrSt.PSInteractVM cache_Data_Entity = null;
                private global::Dental.Utils.MVVM.ManagedCollections.FilteredObservableCollection<global::Dental.CAD.Logic.PrSt.IPrintStudioChecked> cache_Data_Entity_FilteredItems = null;
                private System.Collections.ObjectModel.ObservableCollection<global::Dental.CAD.Logic.PrSt.IPrintStudioChecked> cache_Data_Entity_FilteredItems_Result_UI = null;
                private System.Collections.ObjectModel.ObservableCollection<string> cache_Data_Entity_SelectedIndication_Values = null;
        
                /// <summary>
                /// The tracker stores the bindings object only weakly, so creating it does not
                /// extend that object's lifetime.
                /// </summary>
                public PSInteractView_obj1_BindingsTracking(global::Dental.CAD.Views.PrSt.PSInteractView.PSInteractView_obj1_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<global::Dental.CAD.Views.PrSt.PSInteractView.PSInteractView_obj1_Bindings>(obj);
                }

                /// <summary>
                /// Returns the bindings object while it is still alive, or null once it has been
                /// collected.
                /// </summary>
                public global::Dental.CAD.Views.PrSt.PSInteractView.PSInteractView_obj1_Bindings TryGetBindingObject()
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.PSInteractView_obj1_Bindings bindingObject = null;
                    if (weakRefToBindingObj != null)
                    {
                        weakRefToBindingObj.TryGetTarget(out bindingObject);
                        // The target has been collected. The reference is dropped so later calls
                        // return null at once, and all listeners are released so source objects
                        // stop raising events into this tracker.
                        if (bindingObject == null)
                        {
                            weakRefToBindingObj = null;
                            ReleaseAllListeners();
                        }
                    }
                    return bindingObject;
                }

                /// <summary>
                /// Each UpdateChildListeners method is given null, which unsubscribes from and
                /// forgets whatever source it had cached.
                /// </summary>
                public void ReleaseAllListeners()
                {
                    UpdateChildListeners_Data(null);
                        UpdateChildListeners_Data_Entity(null);
                        UpdateChildListeners_Data_Entity_FilteredItems(null);
                        UpdateChildListeners_Data_Entity_FilteredItems_Result_UI(null);
                        UpdateChildListeners_Data_Entity_SelectedIndication_Values(null);
                        
                }

                /// <summary>
                /// Handler attached to the cached wrapper. It does nothing once the bindings object
                /// is gone.
                /// </summary>
                public void PropertyChanged_Data(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    global::Dental.CAD.Views.PrSt.PSInteractView.PSInteractView_obj1_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        string propName = e.PropertyName;
                        // Uses sender as the source rather than cache_Data. If sender is not a
                        // Wrapper of PSInteractVM, sourceObj is null and no update is made.
                        global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.PrSt.PSInteractVM> sourceObj = sender as global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.PrSt.PSInteractVM>;
                        // By the INotifyPropertyChanged convention, a null or empty property name
                        // means every property may have changed. Both Entity and SourceType are
                        // therefore pushed again.
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (sourceObj != null)
                            {
                                bindings.Update_Data_Entity(sourceObj.Entity, DATA_CHANGED);
                                bindings.Update_Data_SourceType(sourceObj.SourceType, DATA_CHANGED);
                            }
                        }
                        else
                        {
                            // Only Entity and SourceType are bound from the wrapper. Each is
                            // refreshed alone when it is named.
                            switch (propName)
                            {
                                case "Entity":
                                { 
                                    if (sourceObj != null)
                                    {
                                        bindings.Update_Data_Entity(sourceObj.Entity, DATA_CHANGED);
                                    }
                                    break;
                                }
                                case "SourceType":
                                { 
                                    if (sourceObj != null)
                                    {
                                        bindings.Update_Data_SourceType(sourceObj.SourceType, DATA_CHANGED);
                                    }
                                    break;
                                }
                                
                                // Changes to other wrapper properties are ignored because nothing
                                // in these bindings reads them.
                                default:
                                    break;
                            }
                        }
                    }
                }

                /// <summary>
                /// Moves the PropertyChanged subscription from the previously cached wrapper to
                /// obj. Passing null only detaches.
                /// </summary>
                public void UpdateChildListeners_Data(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.PrSt.PSInteractVM> obj)
                {
                    // Passing the same wrapper again changes nothing, which avoids a second
                    // subscription that would raise duplicate updates.
                    if (obj != cache_Data)
                    {
                        if (cache_Data != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)cache_Data).PropertyChanged -= PropertyChanged_Data;
                            // Cleared straight after unsubscribing, so a null obj leaves the
                            // tracker with nothing cached.
                            cache_Data = null;
                        }
                        if (obj != null)
                        {
                            // The cache is set before subscribing, so it always names the wrapper
                            // whose events reach PropertyChanged_Data.
                            cache_Data = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_Data;
                            
                        }
                        
                    }
                }
            }
        }
    };
};
