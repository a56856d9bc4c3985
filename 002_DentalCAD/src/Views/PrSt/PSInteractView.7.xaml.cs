/*
 * Keeps the PSInteractView bindings in step with a PSInteractVM view model by listening to its
 * PropertyChanged event. UpdateChildListeners_Data_Entity attaches PropertyChanged_Data_Entity to
 * one view model at a time and stores it in cache_Data_Entity, so the previous model is detached
 * before a new one is attached. When the event fires, the handler gets the bindings object through
 * TryGetBindingObject. It then pushes the sender's current property values into that object
 * through its Update_Data_Entity_ methods: all of them for a null or empty property name, and only
 * the matching one otherwise. No change reaches the bindings until the attach call has run, and
 * nothing is forwarded while TryGetBindingObject yields null.
 */
using Dental.CAD.ViewModels.PrSt;
using Microsoft.UI.Xaml.Media;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using Windows.UI.Popups;
using Windows.UI;
using Windows.Foundation;
using Windows.Foundation.Collections;
using WinRT;
using Microsoft.UI.Xaml.Markup;
namespace Dental.CAD.Views.PrSt
{
    [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.IUIElementOverrides")]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.Dental_CADVtableClasses.Dental_CAD_Views_LibEd_SolbenorSelectionSideControlWinRTTypeDetails))]
    public sealed partial class PSInteractView : 
        PSInteractViewT,
        global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.Markup.IComponentConnector")]
[global::WinRT.WinRTExposedType(typeof(global::WinRT.Dental_CADVtableClasses.Dental_CAD_Views_BalticExportView_BalticExportView_obj1_BindingsWinRTTypeDetails))]
private partial class PSInteractView_obj1_Bindings :
    global::Microsoft.UI.Xaml.Markup.IComponentConnector,
    IPSInteractView_Bindings
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    private partial class PSInteractView_obj1_BindingsTracking
    {
        /// <summary>
        /// The view model whose PropertyChanged event currently has PropertyChanged_Data_Entity
        /// attached, or null when nothing is attached. Only UpdateChildListeners_Data_Entity writes
        /// it. Keeping the reference lets that method detach the handler from the old model before
        /// it moves to a new one, so an old model cannot keep pushing values into the bindings
        /// after it is replaced. The field is set only after the subscription and cleared right
        /// after the unsubscription, so a non-null value always means the handler is attached to
        /// exactly that object.
        /// </summary>
        private global::Dental.CAD.ViewModels.PrSt.PSInteractVM cache_Data_Entity = null;

        /// <summary>
        /// Handles PropertyChanged from the attached view model and translates it into
        /// Update_Data_Entity_ calls on the bindings object. It reads property values from the
        /// sender argument, not from cache_Data_Entity. Because UpdateChildListeners_Data_Entity
        /// subscribes only the cached object, the two normally refer to the same instance. The
        /// method returns nothing, so all of its effect lies in the Update calls. Every one of them
        /// passes DATA_CHANGED as its second argument, in both the full refresh and the
        /// single-property branches.
        /// </summary>
        public void PropertyChanged_Data_Entity(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The property pattern "is { }" matches only a non-null result, so the whole body is
            // skipped when TryGetBindingObject returns null. In that case the event is received
            // but no value is read from the view model and no binding is touched. The view model
            // keeps raising events into this handler as long as the subscription made in
            // UpdateChildListeners_Data_Entity stays in place.
            if (TryGetBindingObject() is { } bindings)
            {
            // The event's property name picks the branch: a null or empty name leads to the full
            // refresh below, and any other text is matched against the case labels of the switch.
            string propName = e.PropertyName;
            // The "as" cast yields null rather than throwing when the sender is null or is not a
            // PSInteractVM. Each branch below checks obj before reading from it, so such an event
            // changes nothing in the bindings.
            global::Dental.CAD.ViewModels.PrSt.PSInteractVM obj = sender as global::Dental.CAD.ViewModels.PrSt.PSInteractVM;
            // Following the INotifyPropertyChanged convention, a null or empty property name means
            // that any or all properties may have changed. This branch therefore re-reads every
            // bound property instead of looking for a single one. For example, a model that raises
            // PropertyChanged with string.Empty after loading new data causes all 91 Update calls
            // below to run, one after another.
            if (string.IsNullOrEmpty(propName))
            {
                // Without a view model as sender there is nothing to read, so the full refresh is
                // skipped completely. No binding is reset to a default in this case.
                if (obj != null)
                {
                    // The full refresh reads the properties in a fixed order and pushes each one
                    // with its own Update call. When a bound property is added to the view model,
                    // it needs a call here and also a case in the switch below. Otherwise it is
                    // refreshed only by a bulk notification or only by its own named notification.
                    bindings.Update_Data_Entity_WizardWidth((global::System.Double) obj.WizardWidth, DATA_CHANGED);
                               // The two usage-visibility values are passed as
                               // Microsoft.UI.Xaml.Visibility, so the view model supplies a ready
                               // visibility rather than a flag that would still need converting.
                               bindings.Update_Data_Entity_PlatformUsageVisible((global::Microsoft.UI.Xaml.Visibility) obj.PlatformUsageVisible, DATA_CHANGED);
                               bindings.Update_Data_Entity_PlungerUsageVisible((global::Microsoft.UI.Xaml.Visibility) obj.PlungerUsageVisible, DATA_CHANGED);
                               // The imbalance, layout and mode flags that follow are passed as
                               // plain Booleans read straight from the view model.
                               bindings.Update_Data_Entity_Platform1Imbalanced((global::System.Boolean) obj.Platform1Imbalanced, DATA_CHANGED);
                               bindings.Update_Data_Entity_Platform2Imbalanced((global::System.Boolean) obj.Platform2Imbalanced, DATA_CHANGED);
                               bindings.Update_Data_Entity_Rectangular((global::System.Boolean) obj.Rectangular, DATA_CHANGED);
                               bindings.Update_Data_Entity_ShowAdvancedInteraction((global::System.Boolean) obj.ShowAdvancedInteraction, DATA_CHANGED);
                               bindings.Update_Data_Entity_ExpertMode((global::System.Boolean) obj.ExpertMode, DATA_CHANGED);
                               bindings.Update_Data_Entity_ShowRingsParameters((global::System.Boolean) obj.ShowRingsParameters, DATA_CHANGED);
                               // CoreChanges is passed as a CoreItemChanges object. The handler
                               // only forwards the reference and does not look inside it.
                               bindings.Update_Data_Entity_CoreChanges((global::Dental.CAD.ViewModels.PrSt.CoreItemChanges) obj.CoreChanges, DATA_CHANGED);
                               bindings.Update_Data_Entity_DoubleLoadOnPlatforms((global::System.Boolean) obj.DoubleLoadOnPlatforms, DATA_CHANGED);
                               bindings.Update_Data_Entity_IsSeamLineCrossed((global::System.Boolean) obj.IsSeamLineCrossed, DATA_CHANGED);
                               bindings.Update_Data_Entity_TripleOrMoreLoadOnPlatforms((global::System.Boolean) obj.TripleOrMoreLoadOnPlatforms, DATA_CHANGED);
                               // RingsParameters is a nested RingsParametersVM. This handler sees
                               // only a replacement of the whole object, announced on the parent
                               // view model. Changes raised by the nested object itself do not
                               // pass through this method.
                               bindings.Update_Data_Entity_RingsParameters((global::Dental.CAD.ViewModels.PrSt.RingsParametersVM) obj.RingsParameters, DATA_CHANGED);
                               // These five values are SolidColorBrush instances that the view
                               // model builds. The handler passes each one unchanged to its Update
                               // method.
                               bindings.Update_Data_Entity_OverhangsBrush((global::Microsoft.UI.Xaml.Media.SolidColorBrush) obj.OverhangsBrush, DATA_CHANGED);
                               bindings.Update_Data_Entity_CollisionBrush((global::Microsoft.UI.Xaml.Media.SolidColorBrush) obj.CollisionBrush, DATA_CHANGED);
                               bindings.Update_Data_Entity_AirTrapsBrush((global::Microsoft.UI.Xaml.Media.SolidColorBrush) obj.AirTrapsBrush, DATA_CHANGED);
                               bindings.Update_Data_Entity_PreparationAreaBackground((global::Microsoft.UI.Xaml.Media.SolidColorBrush) obj.PreparationAreaBackground, DATA_CHANGED);
                               bindings.Update_Data_Entity_PreparationAreaBrush((global::Microsoft.UI.Xaml.Media.SolidColorBrush) obj.PreparationAreaBrush, DATA_CHANGED);
                               // Only a reassignment of FilteredItems on the view model is noticed
                               // here. Adding or removing elements inside the ObservableCollection
                               // raises that collection's own CollectionChanged event, not
                               // PropertyChanged on PSInteractVM, so it never reaches this
                               // handler.
                               bindings.Update_Data_Entity_FilteredItems((global::System.Collections.ObjectModel.ObservableCollection<global::Dental.CAD.ViewModels.PrSt.Interactions.PSInteractVMItem>) obj.FilteredItems, DATA_CHANGED);
                               bindings.Update_Data_Entity_Opacity((global::System.Double) obj.Opacity, DATA_CHANGED);
                               // SelectedIndication, Constraint and the two CmdGroup command
                               // holders are model objects or enum values that are forwarded as
                               // they are.
                               bindings.Update_Data_Entity_SelectedIndication((global::Dental.CAD.Entities.PrSt.ImposingIndication) obj.SelectedIndication, DATA_CHANGED);
                               bindings.Update_Data_Entity_Constraint((global::Dental.CAD.ViewModels.PrSt.PSConstraintVM) obj.Constraint, DATA_CHANGED);
                               bindings.Update_Data_Entity_DuplicateItemsCmd((global::Dental.CAD.ViewModels.PrSt.CmdGroup) obj.DuplicateItemsCmd, DATA_CHANGED);
                               bindings.Update_Data_Entity_DeleteItemsCmd((global::Dental.CAD.ViewModels.PrSt.CmdGroup) obj.DeleteItemsCmd, DATA_CHANGED);
                               bindings.Update_Data_Entity_AvoidSeamLineVisible((global::Microsoft.UI.Xaml.Visibility) obj.AvoidSeamLineVisible, DATA_CHANGED);
                               bindings.Update_Data_Entity_AvoidSeamLine((global::System.Boolean) obj.AvoidSeamLine, DATA_CHANGED);
                               bindings.Update_Data_Entity_IsAdvancedLayoutEnabled((global::System.Boolean) obj.IsAdvancedLayoutEnabled, DATA_CHANGED);
                               bindings.Update_Data_Entity_ItemsPlusInteractionMode((global::System.Boolean) obj.ItemsPlusInteractionMode, DATA_CHANGED);
                               bindings.Update_Data_Entity_AtRoot((global::System.Boolean) obj.AtRoot, DATA_CHANGED);
                               bindings.Update_Data_Entity_ToggleConstraints((global::System.Boolean) obj.ToggleConstraints, DATA_CHANGED);
                               bindings.Update_Data_Entity_ItemsInteractionMode((global::System.Boolean) obj.ItemsInteractionMode, DATA_CHANGED);
                               bindings.Update_Data_Entity_CanAddPlunger((global::System.Boolean) obj.CanAddPlunger, DATA_CHANGED);
                               // Most commands in this list are typed as
                               // System.Windows.Input.ICommand, while DuplicateItemsCmd,
                               // DeleteItemsCmd and CenterLayoutCmd are passed as CmdGroup. The
                               // cast on each line matches the parameter type of its Update
                               // method.
                               bindings.Update_Data_Entity_BalanceCmd((global::System.Windows.Input.ICommand) obj.BalanceCmd, DATA_CHANGED);
                               bindings.Update_Data_Entity_AddPlungerCmd((global::System.Windows.Input.ICommand) obj.AddPlungerCmd, DATA_CHANGED);
                               bindings.Update_Data_Entity_ConstrainedMode((global::System.Boolean) obj.ConstrainedMode, DATA_CHANGED);
                               bindings.Update_Data_Entity_SaveCmd((global::System.Windows.Input.ICommand) obj.SaveCmd, DATA_CHANGED);
                               bindings.Update_Data_Entity_DuplicatePlatformCmd((global::System.Windows.Input.ICommand) obj.DuplicatePlatformCmd, DATA_CHANGED);
                               bindings.Update_Data_Entity_CenterLayoutCmd((global::Dental.CAD.ViewModels.PrSt.CmdGroup) obj.CenterLayoutCmd, DATA_CHANGED);
                               bindings.Update_Data_Entity_AlignLeftCmd((global::System.Windows.Input.ICommand) obj.AlignLeftCmd, DATA_CHANGED);
                               bindings.Update_Data_Entity_AlignMiddleCmd((global::System.Windows.Input.ICommand) obj.AlignMiddleCmd, DATA_CHANGED);
                               bindings.Update_Data_Entity_AlignRightCmd((global::System.Windows.Input.ICommand) obj.AlignRightCmd, DATA_CHANGED);
                               bindings.Update_Data_Entity_AlignTopCmd((global::System.Windows.Input.ICommand) obj.AlignTopCmd, DATA_CHANGED);
                               bindings.Update_Data_Entity_AlignCenterCmd((global::System.Windows.Input.ICommand) obj.AlignCenterCmd, DATA_CHANGED);
                               bindings.Update_Data_Entity_AlignBottomCmd((global::System.Windows.Input.ICommand) obj.AlignBottomCmd, DATA_CHANGED);
                               bindings.Update_Data_Entity_SpreadHorizontallyCmd((global::System.Windows.Input.ICommand) obj.SpreadHorizontallyCmd, DATA_CHANGED);
                               bindings.Update_Data_Entity_SpreadVerticallyCmd((global::System.Windows.Input.ICommand) obj.SpreadVerticallyCmd, DATA_CHANGED);
                               bindings.Update_Data_Entity_MultiTeethItemsInteractionMode((global::System.Boolean) obj.MultiTeethItemsInteractionMode, DATA_CHANGED);
                               bindings.Update_Data_Entity_ConnectorsInteractionMode((global::System.Boolean) obj.ConnectorsInteractionMode, DATA_CHANGED);
                               bindings.Update_Data_Entity_ExpertSingleToothItemsInteractionMode((global::System.Boolean) obj.ExpertSingleToothItemsInteractionMode, DATA_CHANGED);
                               bindings.Update_Data_Entity_ItemFreeModificationMode((global::System.Boolean) obj.ItemFreeModificationMode, DATA_CHANGED);
                               // The LowerPoint, orientation, placement and radius-button texts
                               // are passed as strings. A null string is forwarded like any other
                               // value.
                               bindings.Update_Data_Entity_LowerPointHelp((global::System.String) obj.LowerPointHelp, DATA_CHANGED);
                               bindings.Update_Data_Entity_LowerPointIcon((global::System.String) obj.LowerPointIcon, DATA_CHANGED);
                               bindings.Update_Data_Entity_LowerPointText((global::System.String) obj.LowerPointText, DATA_CHANGED);
                               bindings.Update_Data_Entity_ItemsOrientationTitleKey((global::System.String) obj.ItemsOrientationTitleKey, DATA_CHANGED);
                               bindings.Update_Data_Entity_ShowOrientationPerItems((global::System.Boolean) obj.ShowOrientationPerItems, DATA_CHANGED);
                               bindings.Update_Data_Entity_SwitchToMetadataCmd((global::System.Windows.Input.ICommand) obj.SwitchToMetadataCmd, DATA_CHANGED);
                               bindings.Update_Data_Entity_SwitchToFileCmd((global::System.Windows.Input.ICommand) obj.SwitchToFileCmd, DATA_CHANGED);
                               bindings.Update_Data_Entity_SwitchToAutomaticCmd((global::System.Windows.Input.ICommand) obj.SwitchToAutomaticCmd, DATA_CHANGED);
                               bindings.Update_Data_Entity_SelectedOrientation((global::Dental.CAD.Entities.PrSt.RotationSequence) obj.SelectedOrientation, DATA_CHANGED);
                               bindings.Update_Data_Entity_ItemsPlacementTitleKey((global::System.String) obj.ItemsPlacementTitleKey, DATA_CHANGED);
                               bindings.Update_Data_Entity_Placement((global::Dental.CAD.Entities.PrSt.PlacementType) obj.Placement, DATA_CHANGED);
                               bindings.Update_Data_Entity_InDirectInteraction((global::System.Boolean) obj.InDirectInteraction, DATA_CHANGED);
                               bindings.Update_Data_Entity_RevertChangesCmd((global::System.Windows.Input.ICommand) obj.RevertChangesCmd, DATA_CHANGED);
                               bindings.Update_Data_Entity_CommitChangesCmd((global::System.Windows.Input.ICommand) obj.CommitChangesCmd, DATA_CHANGED);
                               // The nine transform values (translation, rotation and scaling,
                               // each on X, Y and Z) are forwarded one by one as doubles. No value
                               // is combined with another or clamped here.
                               bindings.Update_Data_Entity_TranslationX((global::System.Double) obj.TranslationX, DATA_CHANGED);
                               bindings.Update_Data_Entity_TranslationY((global::System.Double) obj.TranslationY, DATA_CHANGED);
                               bindings.Update_Data_Entity_TranslationZ((global::System.Double) obj.TranslationZ, DATA_CHANGED);
                               bindings.Update_Data_Entity_RotationX((global::System.Double) obj.RotationX, DATA_CHANGED);
                               bindings.Update_Data_Entity_RotationY((global::System.Double) obj.RotationY, DATA_CHANGED);
                               bindings.Update_Data_Entity_RotationZ((global::System.Double) obj.RotationZ, DATA_CHANGED);
                               bindings.Update_Data_Entity_ScalingX((global::System.Double) obj.ScalingX, DATA_CHANGED);
                               bindings.Update_Data_Entity_ScalingY((global::System.Double) obj.ScalingY, DATA_CHANGED);
                               bindings.Update_Data_Entity_ScalingZ((global::System.Double) obj.ScalingZ, DATA_CHANGED);
                               bindings.Update_Data_Entity_CanPan((global::System.Boolean) obj.CanPan, DATA_CHANGED);
                               bindings.Update_Data_Entity_CanAdjustRadiusAndAngle((global::System.Boolean) obj.CanAdjustRadiusAndAngle, DATA_CHANGED);
                               bindings.Update_Data_Entity_CanAdjustHeight((global::System.Boolean) obj.CanAdjustHeight, DATA_CHANGED);
                               bindings.Update_Data_Entity_CanRotateAroundAxis((global::System.Boolean) obj.CanRotateAroundAxis, DATA_CHANGED);
                               bindings.Update_Data_Entity_RadiusButtonTooltip((global::System.String) obj.RadiusButtonTooltip, DATA_CHANGED);
                               bindings.Update_Data_Entity_RadiusButtonIcon((global::System.String) obj.RadiusButtonIcon, DATA_CHANGED);
                               bindings.Update_Data_Entity_RadiusButtonText((global::System.String) obj.RadiusButtonText, DATA_CHANGED);
                               // The plunger and platform usage groups each forward a UsageState,
                               // two Int32 counts and two strings. Each value gets its own Update
                               // call, so the bindings receive them separately and no percentage
                               // or ratio is computed in this handler.
                               bindings.Update_Data_Entity_PlungerUsageState((global::Dental.CAD.ViewModels.PrSt.UsageState) obj.PlungerUsageState, DATA_CHANGED);
                               bindings.Update_Data_Entity_PlungerCapacity((global::System.Int32) obj.PlungerCapacity, DATA_CHANGED);
                               bindings.Update_Data_Entity_PlungerUsage((global::System.Int32) obj.PlungerUsage, DATA_CHANGED);
                               bindings.Update_Data_Entity_PlungerUsageHelp((global::System.String) obj.PlungerUsageHelp, DATA_CHANGED);
                               bindings.Update_Data_Entity_PlungerUsageText((global::System.String) obj.PlungerUsageText, DATA_CHANGED);
                               bindings.Update_Data_Entity_PlatformUsageState((global::Dental.CAD.ViewModels.PrSt.UsageState) obj.PlatformUsageState, DATA_CHANGED);
                               bindings.Update_Data_Entity_PlatformCapacity((global::System.Int32) obj.PlatformCapacity, DATA_CHANGED);
                               bindings.Update_Data_Entity_PlatformUsage((global::System.Int32) obj.PlatformUsage, DATA_CHANGED);
                               bindings.Update_Data_Entity_PlatformUsageHelp((global::System.String) obj.PlatformUsageHelp, DATA_CHANGED);
                               bindings.Update_Data_Entity_PlatformUsageText((global::System.String) obj.PlatformUsageText, DATA_CHANGED);
                }
            }
            else
            {
            // The switch matches the property name exactly, including letter case. A name with no
            // case label, for example a property that is not bound or a misspelled one, falls
            // through without doing anything. Each case has the same shape: it checks obj and then
            // pushes only that one property. A single notification therefore costs one read and
            // one Update call instead of the 91 of the full refresh.
            switch (propName)
            {
            // The case labels are string literals, so renaming a view model property without
            // changing its label here silently stops its updates. The raised name would no longer
            // match any case.
            case "WizardWidth":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_WizardWidth((global::System.Double) obj.WizardWidth, DATA_CHANGED);
                }
                break;
            // The visibility cases cast to Microsoft.UI.Xaml.Visibility, in the same way as the
            // full refresh above.
            case "PlatformUsageVisible":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_PlatformUsageVisible((global::Microsoft.UI.Xaml.Visibility) obj.PlatformUsageVisible, DATA_CHANGED);
                }
                break;
            case "PlungerUsageVisible":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_PlungerUsageVisible((global::Microsoft.UI.Xaml.Visibility) obj.PlungerUsageVisible, DATA_CHANGED);
                }
                break;
            // Platform1Imbalanced and Platform2Imbalanced are separate notifications, so a change
            // to one does not refresh the other.
            case "Platform1Imbalanced":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_Platform1Imbalanced((global::System.Boolean) obj.Platform1Imbalanced, DATA_CHANGED);
                }
                break;
            case "Platform2Imbalanced":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_Platform2Imbalanced((global::System.Boolean) obj.Platform2Imbalanced, DATA_CHANGED);
                }
                break;
            case "Rectangular":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_Rectangular((global::System.Boolean) obj.Rectangular, DATA_CHANGED);
                }
                break;
            case "ShowAdvancedInteraction":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_ShowAdvancedInteraction((global::System.Boolean) obj.ShowAdvancedInteraction, DATA_CHANGED);
                }
                break;
            case "ExpertMode":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_ExpertMode((global::System.Boolean) obj.ExpertMode, DATA_CHANGED);
                }
                break;
            case "ShowRingsParameters":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_ShowRingsParameters((global::System.Boolean) obj.ShowRingsParameters, DATA_CHANGED);
                }
                break;
            // Raising "CoreChanges" forwards the current CoreItemChanges reference again, even
            // when only its contents changed and the reference itself is the same.
            case "CoreChanges":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_CoreChanges((global::Dental.CAD.ViewModels.PrSt.CoreItemChanges) obj.CoreChanges, DATA_CHANGED);
                }
                break;
            case "DoubleLoadOnPlatforms":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_DoubleLoadOnPlatforms((global::System.Boolean) obj.DoubleLoadOnPlatforms, DATA_CHANGED);
                }
                break;
            case "IsSeamLineCrossed":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_IsSeamLineCrossed((global::System.Boolean) obj.IsSeamLineCrossed, DATA_CHANGED);
                }
                break;
            case "TripleOrMoreLoadOnPlatforms":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_TripleOrMoreLoadOnPlatforms((global::System.Boolean) obj.TripleOrMoreLoadOnPlatforms, DATA_CHANGED);
                }
                break;
            // Raising "RingsParameters" passes the current nested RingsParametersVM instance,
            // which may be a new object or null, to its Update method.
            case "RingsParameters":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_RingsParameters((global::Dental.CAD.ViewModels.PrSt.RingsParametersVM) obj.RingsParameters, DATA_CHANGED);
                }
                break;
            // Each brush case forwards only its own brush. A colour scheme change that touches
            // several brushes needs one notification per brush, or a single notification with a
            // null or empty name.
            case "OverhangsBrush":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_OverhangsBrush((global::Microsoft.UI.Xaml.Media.SolidColorBrush) obj.OverhangsBrush, DATA_CHANGED);
                }
                break;
            case "CollisionBrush":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_CollisionBrush((global::Microsoft.UI.Xaml.Media.SolidColorBrush) obj.CollisionBrush, DATA_CHANGED);
                }
                break;
            case "AirTrapsBrush":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_AirTrapsBrush((global::Microsoft.UI.Xaml.Media.SolidColorBrush) obj.AirTrapsBrush, DATA_CHANGED);
                }
                break;
            case "PreparationAreaBackground":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_PreparationAreaBackground((global::Microsoft.UI.Xaml.Media.SolidColorBrush) obj.PreparationAreaBackground, DATA_CHANGED);
                }
                break;
            case "PreparationAreaBrush":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_PreparationAreaBrush((global::Microsoft.UI.Xaml.Media.SolidColorBrush) obj.PreparationAreaBrush, DATA_CHANGED);
                }
                break;
            // Worked example: the view model assigns a new ObservableCollection to FilteredItems
            // and raises "FilteredItems". This case reads obj.FilteredItems and passes the new
            // collection to Update_Data_Entity_FilteredItems. The old collection is no longer
            // handed to the bindings by this handler.
            case "FilteredItems":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_FilteredItems((global::System.Collections.ObjectModel.ObservableCollection<global::Dental.CAD.ViewModels.PrSt.Interactions.PSInteractVMItem>) obj.FilteredItems, DATA_CHANGED);
                }
                break;
            case "Opacity":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_Opacity((global::System.Double) obj.Opacity, DATA_CHANGED);
                }
                break;
            case "SelectedIndication":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_SelectedIndication((global::Dental.CAD.Entities.PrSt.ImposingIndication) obj.SelectedIndication, DATA_CHANGED);
                }
                break;
            case "Constraint":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_Constraint((global::Dental.CAD.ViewModels.PrSt.PSConstraintVM) obj.Constraint, DATA_CHANGED);
                }
                break;
            // DuplicateItemsCmd and DeleteItemsCmd are CmdGroup objects, not ICommand. Their
            // Update methods take the CmdGroup type.
            case "DuplicateItemsCmd":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_DuplicateItemsCmd((global::Dental.CAD.ViewModels.PrSt.CmdGroup) obj.DuplicateItemsCmd, DATA_CHANGED);
                }
                break;
            case "DeleteItemsCmd":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_DeleteItemsCmd((global::Dental.CAD.ViewModels.PrSt.CmdGroup) obj.DeleteItemsCmd, DATA_CHANGED);
                }
                break;
            case "AvoidSeamLineVisible":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_AvoidSeamLineVisible((global::Microsoft.UI.Xaml.Visibility) obj.AvoidSeamLineVisible, DATA_CHANGED);
                }
                break;
            case "AvoidSeamLine":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_AvoidSeamLine((global::System.Boolean) obj.AvoidSeamLine, DATA_CHANGED);
                }
                break;
            case "IsAdvancedLayoutEnabled":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_IsAdvancedLayoutEnabled((global::System.Boolean) obj.IsAdvancedLayoutEnabled, DATA_CHANGED);
                }
                break;
            case "ItemsPlusInteractionMode":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_ItemsPlusInteractionMode((global::System.Boolean) obj.ItemsPlusInteractionMode, DATA_CHANGED);
                }
                break;
            case "AtRoot":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_AtRoot((global::System.Boolean) obj.AtRoot, DATA_CHANGED);
                }
                break;
            case "ToggleConstraints":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_ToggleConstraints((global::System.Boolean) obj.ToggleConstraints, DATA_CHANGED);
                }
                break;
            case "ItemsInteractionMode":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_ItemsInteractionMode((global::System.Boolean) obj.ItemsInteractionMode, DATA_CHANGED);
                }
                break;
            case "CanAddPlunger":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_CanAddPlunger((global::System.Boolean) obj.CanAddPlunger, DATA_CHANGED);
                }
                break;
            // Command properties are refreshed only when their name is raised. A change in a
            // command's ability to execute travels through that command's own event, not through
            // this case.
            case "BalanceCmd":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_BalanceCmd((global::System.Windows.Input.ICommand) obj.BalanceCmd, DATA_CHANGED);
                }
                break;
            case "AddPlungerCmd":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_AddPlungerCmd((global::System.Windows.Input.ICommand) obj.AddPlungerCmd, DATA_CHANGED);
                }
                break;
            case "ConstrainedMode":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_ConstrainedMode((global::System.Boolean) obj.ConstrainedMode, DATA_CHANGED);
                }
                break;
            case "SaveCmd":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_SaveCmd((global::System.Windows.Input.ICommand) obj.SaveCmd, DATA_CHANGED);
                }
                break;
            case "DuplicatePlatformCmd":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_DuplicatePlatformCmd((global::System.Windows.Input.ICommand) obj.DuplicatePlatformCmd, DATA_CHANGED);
                }
                break;
            // CenterLayoutCmd is a CmdGroup, while the alignment and spread commands after it are
            // ICommand instances.
            case "CenterLayoutCmd":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_CenterLayoutCmd((global::Dental.CAD.ViewModels.PrSt.CmdGroup) obj.CenterLayoutCmd, DATA_CHANGED);
                }
                break;
            case "AlignLeftCmd":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_AlignLeftCmd((global::System.Windows.Input.ICommand) obj.AlignLeftCmd, DATA_CHANGED);
                }
                break;
            case "AlignMiddleCmd":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_AlignMiddleCmd((global::System.Windows.Input.ICommand) obj.AlignMiddleCmd, DATA_CHANGED);
                }
                break;
            case "AlignRightCmd":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_AlignRightCmd((global::System.Windows.Input.ICommand) obj.AlignRightCmd, DATA_CHANGED);
                }
                break;
            case "AlignTopCmd":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_AlignTopCmd((global::System.Windows.Input.ICommand) obj.AlignTopCmd, DATA_CHANGED);
                }
                break;
            case "AlignCenterCmd":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_AlignCenterCmd((global::System.Windows.Input.ICommand) obj.AlignCenterCmd, DATA_CHANGED);
                }
                break;
            case "AlignBottomCmd":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_AlignBottomCmd((global::System.Windows.Input.ICommand) obj.AlignBottomCmd, DATA_CHANGED);
                }
                break;
            case "SpreadHorizontallyCmd":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_SpreadHorizontallyCmd((global::System.Windows.Input.ICommand) obj.SpreadHorizontallyCmd, DATA_CHANGED);
                }
                break;
            case "SpreadVerticallyCmd":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_SpreadVerticallyCmd((global::System.Windows.Input.ICommand) obj.SpreadVerticallyCmd, DATA_CHANGED);
                }
                break;
            // The interaction-mode flags are forwarded independently. If they are meant to exclude
            // one another, the view model has to raise every one that changed.
            case "MultiTeethItemsInteractionMode":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_MultiTeethItemsInteractionMode((global::System.Boolean) obj.MultiTeethItemsInteractionMode, DATA_CHANGED);
                }
                break;
            case "ConnectorsInteractionMode":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_ConnectorsInteractionMode((global::System.Boolean) obj.ConnectorsInteractionMode, DATA_CHANGED);
                }
                break;
            case "ExpertSingleToothItemsInteractionMode":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_ExpertSingleToothItemsInteractionMode((global::System.Boolean) obj.ExpertSingleToothItemsInteractionMode, DATA_CHANGED);
                }
                break;
            case "ItemFreeModificationMode":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_ItemFreeModificationMode((global::System.Boolean) obj.ItemFreeModificationMode, DATA_CHANGED);
                }
                break;
            // The LowerPoint help, icon and text are three separate strings with three separate
            // notifications. Raising only one of them leaves the other two as they were last
            // pushed.
            case "LowerPointHelp":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_LowerPointHelp((global::System.String) obj.LowerPointHelp, DATA_CHANGED);
                }
                break;
            case "LowerPointIcon":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_LowerPointIcon((global::System.String) obj.LowerPointIcon, DATA_CHANGED);
                }
                break;
            case "LowerPointText":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_LowerPointText((global::System.String) obj.LowerPointText, DATA_CHANGED);
                }
                break;
            case "ItemsOrientationTitleKey":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_ItemsOrientationTitleKey((global::System.String) obj.ItemsOrientationTitleKey, DATA_CHANGED);
                }
                break;
            case "ShowOrientationPerItems":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_ShowOrientationPerItems((global::System.Boolean) obj.ShowOrientationPerItems, DATA_CHANGED);
                }
                break;
            case "SwitchToMetadataCmd":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_SwitchToMetadataCmd((global::System.Windows.Input.ICommand) obj.SwitchToMetadataCmd, DATA_CHANGED);
                }
                break;
            case "SwitchToFileCmd":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_SwitchToFileCmd((global::System.Windows.Input.ICommand) obj.SwitchToFileCmd, DATA_CHANGED);
                }
                break;
            case "SwitchToAutomaticCmd":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_SwitchToAutomaticCmd((global::System.Windows.Input.ICommand) obj.SwitchToAutomaticCmd, DATA_CHANGED);
                }
                break;
            case "SelectedOrientation":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_SelectedOrientation((global::Dental.CAD.Entities.PrSt.RotationSequence) obj.SelectedOrientation, DATA_CHANGED);
                }
                break;
            case "ItemsPlacementTitleKey":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_ItemsPlacementTitleKey((global::System.String) obj.ItemsPlacementTitleKey, DATA_CHANGED);
                }
                break;
            case "Placement":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_Placement((global::Dental.CAD.Entities.PrSt.PlacementType) obj.Placement, DATA_CHANGED);
                }
                break;
            case "InDirectInteraction":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_InDirectInteraction((global::System.Boolean) obj.InDirectInteraction, DATA_CHANGED);
                }
                break;
            case "RevertChangesCmd":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_RevertChangesCmd((global::System.Windows.Input.ICommand) obj.RevertChangesCmd, DATA_CHANGED);
                }
                break;
            case "CommitChangesCmd":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_CommitChangesCmd((global::System.Windows.Input.ICommand) obj.CommitChangesCmd, DATA_CHANGED);
                }
                break;
            // Worked example: the view model sets TranslationX to 1.5 and raises "TranslationX".
            // propName is non-empty, so this case runs, and since obj is a PSInteractVM it reads
            // 1.5 and calls Update_Data_Entity_TranslationX(1.5, DATA_CHANGED). TranslationY and
            // TranslationZ are not touched.
            case "TranslationX":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_TranslationX((global::System.Double) obj.TranslationX, DATA_CHANGED);
                }
                break;
            case "TranslationY":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_TranslationY((global::System.Double) obj.TranslationY, DATA_CHANGED);
                }
                break;
            case "TranslationZ":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_TranslationZ((global::System.Double) obj.TranslationZ, DATA_CHANGED);
                }
                break;
            // The rotation cases forward each axis on its own, so changing all three needs three
            // notifications or one bulk notification.
            case "RotationX":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_RotationX((global::System.Double) obj.RotationX, DATA_CHANGED);
                }
                break;
            case "RotationY":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_RotationY((global::System.Double) obj.RotationY, DATA_CHANGED);
                }
                break;
            case "RotationZ":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_RotationZ((global::System.Double) obj.RotationZ, DATA_CHANGED);
                }
                break;
            // The scaling values are forwarded as doubles without any check. A value of zero or a
            // negative value reaches the bindings unchanged.
            case "ScalingX":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_ScalingX((global::System.Double) obj.ScalingX, DATA_CHANGED);
                }
                break;
            case "ScalingY":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_ScalingY((global::System.Double) obj.ScalingY, DATA_CHANGED);
                }
                break;
            case "ScalingZ":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_ScalingZ((global::System.Double) obj.ScalingZ, DATA_CHANGED);
                }
                break;
            // The capability flags CanPan, CanAdjustRadiusAndAngle, CanAdjustHeight and
            // CanRotateAroundAxis are each refreshed only by their own name.
            case "CanPan":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_CanPan((global::System.Boolean) obj.CanPan, DATA_CHANGED);
                }
                break;
            case "CanAdjustRadiusAndAngle":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_CanAdjustRadiusAndAngle((global::System.Boolean) obj.CanAdjustRadiusAndAngle, DATA_CHANGED);
                }
                break;
            case "CanAdjustHeight":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_CanAdjustHeight((global::System.Boolean) obj.CanAdjustHeight, DATA_CHANGED);
                }
                break;
            case "CanRotateAroundAxis":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_CanRotateAroundAxis((global::System.Boolean) obj.CanRotateAroundAxis, DATA_CHANGED);
                }
                break;
            // The radius-button tooltip, icon and text strings are forwarded separately, in the
            // same way as the LowerPoint strings.
            case "RadiusButtonTooltip":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_RadiusButtonTooltip((global::System.String) obj.RadiusButtonTooltip, DATA_CHANGED);
                }
                break;
            case "RadiusButtonIcon":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_RadiusButtonIcon((global::System.String) obj.RadiusButtonIcon, DATA_CHANGED);
                }
                break;
            case "RadiusButtonText":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_RadiusButtonText((global::System.String) obj.RadiusButtonText, DATA_CHANGED);
                }
                break;
            // The plunger usage values are refreshed one at a time. If PlungerUsage changes but
            // PlungerUsageText is not raised, the bindings keep the old text next to the new
            // count.
            case "PlungerUsageState":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_PlungerUsageState((global::Dental.CAD.ViewModels.PrSt.UsageState) obj.PlungerUsageState, DATA_CHANGED);
                }
                break;
            case "PlungerCapacity":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_PlungerCapacity((global::System.Int32) obj.PlungerCapacity, DATA_CHANGED);
                }
                break;
            case "PlungerUsage":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_PlungerUsage((global::System.Int32) obj.PlungerUsage, DATA_CHANGED);
                }
                break;
            case "PlungerUsageHelp":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_PlungerUsageHelp((global::System.String) obj.PlungerUsageHelp, DATA_CHANGED);
                }
                break;
            case "PlungerUsageText":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_PlungerUsageText((global::System.String) obj.PlungerUsageText, DATA_CHANGED);
                }
                break;
            // The platform usage group follows the same pattern as the plunger group: UsageState,
            // capacity and usage as Int32, then help and text strings.
            case "PlatformUsageState":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_PlatformUsageState((global::Dental.CAD.ViewModels.PrSt.UsageState) obj.PlatformUsageState, DATA_CHANGED);
                }
                break;
            case "PlatformCapacity":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_PlatformCapacity((global::System.Int32) obj.PlatformCapacity, DATA_CHANGED);
                }
                break;
            case "PlatformUsage":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_PlatformUsage((global::System.Int32) obj.PlatformUsage, DATA_CHANGED);
                }
                break;
            case "PlatformUsageHelp":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_PlatformUsageHelp((global::System.String) obj.PlatformUsageHelp, DATA_CHANGED);
                }
                break;
            case "PlatformUsageText":
                if (obj != null)
                {
                   bindings.Update_Data_Entity_PlatformUsageText((global::System.String) obj.PlatformUsageText, DATA_CHANGED);
                }
                break;
            }
        }
}
        }

        /// <summary>
        /// Moves the PropertyChanged subscription to a given view model, or clears it when obj is
        /// null. Example: with A cached and B passed in, the handler is removed from A, the cache
        /// is cleared, and then the handler is added to B, which becomes the cached object. Passing
        /// A again does nothing. Passing null only removes the handler from A and leaves the cache
        /// null. The method casts to INotifyPropertyChanged, so it relies on PSInteractVM
        /// implementing that interface.
        /// </summary>
        public void UpdateChildListeners_Data_Entity(global::Dental.CAD.ViewModels.PrSt.PSInteractVM obj)
        {
            // If the same view model is passed again, the method returns without touching the
            // event. This keeps the handler from being added a second time, which would run every
            // update twice per notification.
            if (obj != cache_Data_Entity)
            {
                // The old model is detached first, so that after the switch only the new model can
                // call PropertyChanged_Data_Entity.
                if (cache_Data_Entity != null)
                {
                    ((global::System.ComponentModel.INotifyPropertyChanged)cache_Data_Entity).PropertyChanged -= PropertyChanged_Data_Entity;
                    // The cache is cleared right away. If obj is null, the method then ends with
                    // no subscription and no cached model.
                    cache_Data_Entity = null;
                }
                // A null obj leaves the handler detached. Later notifications from the old model
                // are no longer received.
                if (obj != null)
                {
                    // The new model is stored just before the handler is added to its event, so
                    // the next call to this method can find the model and detach the handler from
                    // it.
                    cache_Data_Entity = obj;
                    ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_Data_Entity;
                }
            }
        }

    }

}
    }
}
