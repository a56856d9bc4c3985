/*
 * Pushes view-model values into the controls of the interaction view. Each Update_ method receives
 * one source value and a phase number, and only when the phase shares bits with its mask does it
 * write a control property (IsChecked, Visibility, IsEnabled, IsOn or Command) through
 * XamlBindingSetters. Wrapped booleans take two steps: the outer method ignores a null wrapper,
 * reads Value and hands it with the same phase to its _Value partner, which does the writing.
 * Boolean-to-Visibility results come from the converter keyed "SetVisibilityConverter", and the
 * constraint enum goes through the "DEEC" converter with a mode name as parameter. Several
 * controls are written by more than one method, so their final state combines separate updates.
 */
#pragma warning disable CS0169

namespace Dental.CAD.Views.PrSt
{
    using Microsoft.UI.Xaml.Markup;

    public sealed partial class PSInteractView : PSInteractViewT, IComponentConnector
    {
        private partial class PSInteractView_obj1_Bindings  :
            IComponentConnector,
            IPSInteractView_Bindings
        {

/// <summary>
/// Maps one EConstraints value onto many controls at once. Each branch passes the value to the
/// "DEEC" converter together with a mode name as the parameter and writes the result as IsChecked
/// or Visibility. Controls that share a mode name move together. For example, obj141 through obj147
/// all use "DirectInteractionTranslation", so those seven controls are shown or hidden as one
/// group, while obj181 shows the same mode as a toggle's checked state.
/// </summary>
private void Update_Data_Entity_Constraint_Value(global::Dental.VisLibPP.Application3D.D3DApp.EConstraints obj, int phase)
{
    // Every branch in this method tests the same mask, so a given phase refreshes all of these
    // controls or none of them. A phase of 0 fails every test and leaves all targets untouched.
    // The converter is looked up again for each control rather than once for the whole method.
    if ((phase & -1073741823)!=0)
    {
        // The converter result is unboxed to Boolean, so the converter must return a boxed bool
        // for this call. A null result or a result of another type throws at the cast before the
        // setter runs, and the branches that follow are then not reached.
        XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj68, (System.Boolean)LookupConverter("DEEC").Convert(obj, typeof(System.Boolean), "PrintItemClickAlign", null));
    }

    if ((phase & -1073741823)!=0)
    {
        // obj111 here and obj179 further down both use "PrintItemFreeRotation", so both toggles
        // receive the same converted value from the same enum value.
        XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj111, (System.Boolean)LookupConverter("DEEC").Convert(obj, typeof(System.Boolean), "PrintItemFreeRotation", null));
    }

    if ((phase & -1073741823)!=0)
    {
        // Connector-point, plunger-point and add/remove-connector toggles (obj112 to obj114) each
        // compare the constraint against their own mode name, so the converter decides the checked
        // state of each one separately.
        XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj112, (System.Boolean)LookupConverter("DEEC").Convert(obj, typeof(System.Boolean), "PrintItemConnectorPoint", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj113, (System.Boolean)LookupConverter("DEEC").Convert(obj, typeof(System.Boolean), "PrintItemPlungerPoint", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj114, (System.Boolean)LookupConverter("DEEC").Convert(obj, typeof(System.Boolean), "PrintItemAddRemoveConnector", null));
    }

    if ((phase & -1073741823)!=0)
    {
        // For Visibility targets the same "DEEC" converter is asked for typeof(Visibility) rather
        // than bool. Its result is unboxed to that enum, so the converter must honour the
        // targetType argument for these calls to succeed.
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj141, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("DEEC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "DirectInteractionTranslation", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj142, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("DEEC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "DirectInteractionTranslation", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj143, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("DEEC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "DirectInteractionTranslation", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj144, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("DEEC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "DirectInteractionTranslation", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj145, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("DEEC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "DirectInteractionTranslation", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj146, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("DEEC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "DirectInteractionTranslation", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj147, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("DEEC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "DirectInteractionTranslation", null));
    }

    if ((phase & -1073741823)!=0)
    {
        // Rotation group: obj148 to obj154 share the "DirectInteractionRotation" parameter and so
        // change visibility together. obj177 further down shows the same mode as a checked toggle.
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj148, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("DEEC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "DirectInteractionRotation", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj149, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("DEEC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "DirectInteractionRotation", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj150, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("DEEC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "DirectInteractionRotation", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj151, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("DEEC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "DirectInteractionRotation", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj152, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("DEEC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "DirectInteractionRotation", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj153, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("DEEC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "DirectInteractionRotation", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj154, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("DEEC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "DirectInteractionRotation", null));
    }

    if ((phase & -1073741823)!=0)
    {
        // Scaling group: obj155 to obj161 follow "DirectInteractionScaling" as one unit. obj176
        // below is the toggle for the same mode.
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj155, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("DEEC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "DirectInteractionScaling", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj156, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("DEEC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "DirectInteractionScaling", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj157, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("DEEC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "DirectInteractionScaling", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj158, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("DEEC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "DirectInteractionScaling", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj159, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("DEEC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "DirectInteractionScaling", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj160, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("DEEC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "DirectInteractionScaling", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj161, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("DEEC").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "DirectInteractionScaling", null));
    }

    if ((phase & -1073741823)!=0)
    {
        // From here on, every target is an IconToggleButton whose IsChecked is the converter's
        // bool answer for one named mode. Each of these buttons asks about a single mode.
        XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj174, (System.Boolean)LookupConverter("DEEC").Convert(obj, typeof(System.Boolean), "PrintItemAxisRotation", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj175, (System.Boolean)LookupConverter("DEEC").Convert(obj, typeof(System.Boolean), "PrintItemRotationAroundZ", null));
    }

    if ((phase & -1073741823)!=0)
    {
        // obj176, obj177 and obj181 reuse the scaling, rotation and translation mode names from
        // the visibility groups above. As a result, each toggle receives its converted value in
        // the same call as the group of panels that shares its mode name.
        XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj176, (System.Boolean)LookupConverter("DEEC").Convert(obj, typeof(System.Boolean), "DirectInteractionScaling", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj177, (System.Boolean)LookupConverter("DEEC").Convert(obj, typeof(System.Boolean), "DirectInteractionRotation", null));
    }

    if ((phase & -1073741823)!=0)
    {
        // Height translation, radius translation, arc rotation and panning each get their own
        // toggle (obj178, obj180, obj182 and obj183). Each is checked according to what the
        // converter returns for the current constraint against that name.
        XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj178, (System.Boolean)LookupConverter("DEEC").Convert(obj, typeof(System.Boolean), "PrintItemHeightTranslation", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj179, (System.Boolean)LookupConverter("DEEC").Convert(obj, typeof(System.Boolean), "PrintItemFreeRotation", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj180, (System.Boolean)LookupConverter("DEEC").Convert(obj, typeof(System.Boolean), "PrintItemRadiusTranslation", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj181, (System.Boolean)LookupConverter("DEEC").Convert(obj, typeof(System.Boolean), "DirectInteractionTranslation", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj182, (System.Boolean)LookupConverter("DEEC").Convert(obj, typeof(System.Boolean), "PrintItemArcRotation", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj183, (System.Boolean)LookupConverter("DEEC").Convert(obj, typeof(System.Boolean), "PrintItemPanning", null));
    }

    if ((phase & -1073741823)!=0)
    {
        // obj184 and obj185 both use "ObjectSelection", so the two toggles receive the same
        // converted value.
        XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj184, (System.Boolean)LookupConverter("DEEC").Convert(obj, typeof(System.Boolean), "ObjectSelection", null));
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(obj185, (System.Boolean)LookupConverter("DEEC").Convert(obj, typeof(System.Boolean), "ObjectSelection", null));
    }
}

/// <summary>
/// Wires one duplicate command to two buttons, obj69 and obj91. Unlike the wrapped-boolean updates,
/// this method has no null check, so whatever reference arrives, null included, is handed to both
/// setters.
/// </summary>
private void Update_Data_Entity_DuplicateItemsCmd(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
{
    if ((phase & -1073741823)!=0)
    {
        // The same command instance goes to both buttons, so triggering either one invokes the
        // same object.
        XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Command(obj69, obj, null);
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Command(obj91, obj, null);
    }
}

/// <summary>
/// Same shape as the duplicate update: obj70 and obj92 receive one delete command instance under
/// the shared mask.
/// </summary>
private void Update_Data_Entity_DeleteItemsCmd(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
{
    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Command(obj70, obj, null);
    }

    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Command(obj92, obj, null);
    }
}

/// <summary>
/// First of the two steps for this flag. When the wrapper is null, the method returns without
/// writing, so obj72 keeps whatever visibility it last had. Otherwise it forwards the wrapped bool.
/// </summary>
private void Update_Data_Entity_AvoidSeamLineVisible(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
{
    if (obj != null)
    {
        if ((phase & (-1073741823)) != 0)
        {
            // Value is read through the UIPropertyBase<bool> type of the wrapper. The phase is
            // passed on unchanged, so the inner method tests the same mask again before writing.
            Update_Data_Entity_AvoidSeamLineVisible_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Boolean>)obj).Value, phase);
        }
    }
}

private void Update_Data_Entity_AvoidSeamLineVisible_Value(global::System.Boolean obj, int phase)
{
    if((phase & (-1073741823))!=0)
    {
        // obj72 is also written by the AvoidSeamLine update below. This flag controls whether
        // obj72 is shown, and that one controls whether the switch is on, so the two values are
        // independent of each other.
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj72, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
    }
}

/// <summary>
/// Drives the on/off state of the same obj72 switch whose visibility is set above. A null wrapper
/// leaves the switch position unchanged.
/// </summary>
private void Update_Data_Entity_AvoidSeamLine(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
{
    if (obj != null)
    {
        if ((phase & (-1073741823)) != 0)
        {
            Update_Data_Entity_AvoidSeamLine_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Boolean>)obj).Value, phase);
        }
    }
}

private void Update_Data_Entity_AvoidSeamLine_Value(global::System.Boolean obj, int phase)
{
    if((phase & (-1073741823))!=0)
    {
        // IsOn takes the bool directly, so no converter is involved. A true Value turns the switch
        // on, and false turns it off.
        XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(obj72, obj);
    }
}

/// <summary>
/// Same null-guarded forwarding as the other UIPropertyS&lt;bool&gt; updates. Only the target,
/// obj75, differs.
/// </summary>
private void Update_Data_Entity_IsAdvancedLayoutEnabled(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
{
    if (obj != null)
    {
        if ((phase & (-1073741823)) != 0)
        {
            Update_Data_Entity_IsAdvancedLayoutEnabled_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Boolean>)obj).Value, phase);
        }
    }
}

private void Update_Data_Entity_IsAdvancedLayoutEnabled_Value(global::System.Boolean obj, int phase)
{
    if((phase & (-1073741823))!=0)
    {
        // obj75's Visibility comes from SetVisibilityConverter, and the result must unbox to
        // Visibility or the cast throws.
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj75, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
    }
}

private void Update_Data_Entity_ItemsPlusInteractionMode(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
{
    if (obj != null)
    {
        if ((phase & (-1073741823)) != 0)
        {
            Update_Data_Entity_ItemsPlusInteractionMode_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Boolean>)obj).Value, phase);
        }
    }
}

/// <summary>
/// One flag enables or disables three controls together: obj78, obj79 and obj169. For example,
/// Value false makes all three disabled in the same call.
/// </summary>
private void Update_Data_Entity_ItemsPlusInteractionMode_Value(global::System.Boolean obj, int phase)
{
    if((phase & (-1073741823))!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj78, obj);
    }

    if((phase & (-1073741823))!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj79, obj);
    }

    if((phase & (-1073741823))!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj169, obj);
    }
}

/// <summary>
/// Reads the AtRoot wrapper and, when present, passes its bool on to control whether obj81 is
/// enabled.
/// </summary>
private void Update_Data_Entity_AtRoot(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
{
    if (obj != null)
    {
        if ((phase & (-1073741823)) != 0)
        {
            Update_Data_Entity_AtRoot_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Boolean>)obj).Value, phase);
        }
    }
}

private void Update_Data_Entity_AtRoot_Value(global::System.Boolean obj, int phase)
{
    if((phase & (-1073741823))!=0)
    {
        // obj81's IsEnabled equals the flag directly, with no conversion in between.
        XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj81, obj);
    }
}

private void Update_Data_Entity_ToggleConstraints(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
{
    if (obj != null)
    {
        if ((phase & (-1073741823)) != 0)
        {
            Update_Data_Entity_ToggleConstraints_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Boolean>)obj).Value, phase);
        }
    }
}

/// <summary>
/// obj82 gets its Visibility here and its IsEnabled from ItemsInteractionMode below. The control is
/// therefore shown by one flag and enabled by another.
/// </summary>
private void Update_Data_Entity_ToggleConstraints_Value(global::System.Boolean obj, int phase)
{
    if((phase & (-1073741823))!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj82, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
    }
}

private void Update_Data_Entity_ItemsInteractionMode(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
{
    if (obj != null)
    {
        if ((phase & (-1073741823)) != 0)
        {
            Update_Data_Entity_ItemsInteractionMode_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Boolean>)obj).Value, phase);
        }
    }
}

/// <summary>
/// Enables or disables four controls at once: obj82 (whose visibility ToggleConstraints sets),
/// obj166, obj170 and obj171.
/// </summary>
private void Update_Data_Entity_ItemsInteractionMode_Value(global::System.Boolean obj, int phase)
{
    if((phase & (-1073741823))!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj82, obj);
    }

    if((phase & (-1073741823))!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj166, obj);
    }

    if((phase & (-1073741823))!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj170, obj);
    }

    if((phase & (-1073741823))!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj171, obj);
    }
}

private void Update_Data_Entity_CanAddPlunger(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
{
    if (obj != null)
    {
        if ((phase & (-1073741823)) != 0)
        {
            Update_Data_Entity_CanAddPlunger_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Boolean>)obj).Value, phase);
        }
    }
}

/// <summary>
/// obj83's visibility follows CanAddPlunger. The add-plunger command is wired separately to obj86
/// by AddPlungerCmd.
/// </summary>
private void Update_Data_Entity_CanAddPlunger_Value(global::System.Boolean obj, int phase)
{
    if((phase & (-1073741823))!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj83, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
    }
}

/// <summary>
/// Single-target command binding with the shared mask and no null check, matching the other command
/// updates.
/// </summary>
private void Update_Data_Entity_BalanceCmd(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
{
    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Command(obj85, obj, null);
    }
}

private void Update_Data_Entity_AddPlungerCmd(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
{
    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Command(obj86, obj, null);
    }
}

/// <summary>
/// If the wrapper holds true, the outer method passes true inward and the inner one sets
/// obj87.IsChecked to true. If the wrapper is null, nothing happens.
/// </summary>
private void Update_Data_Entity_ConstrainedMode(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
{
    if (obj != null)
    {
        if ((phase & (-1073741823)) != 0)
        {
            Update_Data_Entity_ConstrainedMode_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Boolean>)obj).Value, phase);
        }
    }
}

private void Update_Data_Entity_ConstrainedMode_Value(global::System.Boolean obj, int phase)
{
    if((phase & (-1073741823))!=0)
    {
        // The bool goes straight into IconPressButton.IsChecked, so obj87's pressed state mirrors
        // ConstrainedMode.
        XamlBindingSetters.Set_Dental_Utils_Controls_IconPressButton_IsChecked(obj87, obj);
    }
}

/// <summary>
/// Save command for obj88, set whenever the phase passes the shared mask.
/// </summary>
private void Update_Data_Entity_SaveCmd(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
{
    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Command(obj88, obj, null);
    }
}

/// <summary>
/// Unlike most methods here, this one tests a different mask value. obj89 and obj104 therefore
/// refresh their command under a different set of phases than the other bindings.
/// </summary>
private void Update_Data_Entity_LayoutCmd(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
{
    if ((phase & -2147483647)!=0)
    {
        XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Command(obj89, obj, null);
    }

    if ((phase & -2147483647)!=0)
    {
        XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Command(obj104, obj, null);
    }
}

/// <summary>
/// Duplicate-platform command goes to obj90 alone, separate from the duplicate-items command on
/// obj69 and obj91.
/// </summary>
private void Update_Data_Entity_DuplicatePlatformCmd(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
{
    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Command(obj90, obj, null);
    }
}

/// <summary>
/// Centre-layout command for obj93, using the shared mask.
/// </summary>
private void Update_Data_Entity_CenterLayoutCmd(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
{
    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Command(obj93, obj, null);
    }
}

private void Update_Data_Entity_AlignLeftCmd(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
{
    if ((phase & -1073741823)!=0)
    {
        // The alignment and spread commands target MenuFlyoutItem.Command rather than
        // IconButtonBase, one flyout item per command, from obj95 through obj102.
        XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Command(obj95, obj, null);
    }
}

private void Update_Data_Entity_AlignMiddleCmd(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
{
    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Command(obj96, obj, null);
    }
}

private void Update_Data_Entity_AlignRightCmd(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
{
    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Command(obj97, obj, null);
    }
}

private void Update_Data_Entity_AlignTopCmd(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
{
    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Command(obj98, obj, null);
    }
}

private void Update_Data_Entity_AlignCenterCmd(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
{
    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Command(obj99, obj, null);
    }
}

private void Update_Data_Entity_AlignBottomCmd(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
{
    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Command(obj100, obj, null);
    }
}

/// <summary>
/// The horizontal and vertical spread commands follow the same single-item pattern as the alignment
/// entries, on obj101 and obj102.
/// </summary>
private void Update_Data_Entity_SpreadHorizontallyCmd(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
{
    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Command(obj101, obj, null);
    }
}

private void Update_Data_Entity_SpreadVerticallyCmd(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
{
    if ((phase & -1073741823)!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Command(obj102, obj, null);
    }
}

/// <summary>
/// Uses the same second mask as LayoutCmd, so obj103 is updated in the same phases as obj89 and
/// obj104.
/// </summary>
private void Update_Data_Entity_TightLayoutCmd(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
{
    if ((phase & -2147483647)!=0)
    {
        XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Command(obj103, obj, null);
    }
}

private void Update_Data_Entity_MultiTeethItemsInteractionMode(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
{
    if (obj != null)
    {
        if ((phase & (-1073741823)) != 0)
        {
            Update_Data_Entity_MultiTeethItemsInteractionMode_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Boolean>)obj).Value, phase);
        }
    }
}

/// <summary>
/// One flag shows or hides three controls: obj107, obj168 and obj172. Each branch calls the
/// converter separately on the same bool.
/// </summary>
private void Update_Data_Entity_MultiTeethItemsInteractionMode_Value(global::System.Boolean obj, int phase)
{
    if((phase & (-1073741823))!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj107, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
    }

    if((phase & (-1073741823))!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj168, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
    }

    if((phase & (-1073741823))!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj172, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
    }
}

private void Update_Data_Entity_ConnectorsInteractionMode(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
{
    if (obj != null)
    {
        if ((phase & (-1073741823)) != 0)
        {
            Update_Data_Entity_ConnectorsInteractionMode_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Boolean>)obj).Value, phase);
        }
    }
}

/// <summary>
/// obj108 and obj109 appear and disappear together with ConnectorsInteractionMode.
/// </summary>
private void Update_Data_Entity_ConnectorsInteractionMode_Value(global::System.Boolean obj, int phase)
{
    if((phase & (-1073741823))!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj108, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
    }

    if((phase & (-1073741823))!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj109, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
    }
}

private void Update_Data_Entity_ExpertSingleToothItemsInteractionMode(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
{
    if (obj != null)
    {
        if ((phase & (-1073741823)) != 0)
        {
            Update_Data_Entity_ExpertSingleToothItemsInteractionMode_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Boolean>)obj).Value, phase);
        }
    }
}

/// <summary>
/// obj110 is shown by this flag and enabled by ItemFreeModificationMode below. It is visible and
/// enabled only when both flags are true.
/// </summary>
private void Update_Data_Entity_ExpertSingleToothItemsInteractionMode_Value(global::System.Boolean obj, int phase)
{
    if((phase & (-1073741823))!=0)
    {
        XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj110, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
    }
}

private void Update_Data_Entity_ItemFreeModificationMode(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
{
    if (obj != null)
    {
        if ((phase & (-1073741823)) != 0)
        {
            Update_Data_Entity_ItemFreeModificationMode_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.Boolean>)obj).Value, phase);
        }
    }
}

private void Update_Data_Entity_ItemFreeModificationMode_Value(global::System.Boolean obj, int phase)
{
    if((phase & (-1073741823))!=0)
    {
        // The bool is assigned to IsEnabled directly. Value false disables obj110 even when the
        // expert-mode flag keeps it visible.
        XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj110, obj);
    }
}

/// <summary>
/// The only string-valued update in this part. It takes a UIPropertyC&lt;string&gt; wrapper, skips
/// a null wrapper as the boolean updates do, and otherwise forwards Value without conversion.
/// </summary>
private void Update_Data_Entity_LowerPointHelp(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<string> obj, int phase)
{
    if (obj != null)
    {
        if ((phase & (-1073741823)) != 0)
        {
            // Value is read through UIPropertyBase<string>, and the phase is passed on so the next
            // step applies the same mask.
            Update_Data_Entity_LowerPointHelp_Value(((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<System.String>)obj).Value, phase);
        }
    }
}
        }
    }
}
#pragma warning restore CS0169
