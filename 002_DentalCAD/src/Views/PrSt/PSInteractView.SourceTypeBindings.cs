/*
 * Pushes the view's localized texts, tooltips, column headers, unit suffixes and several margins
 * onto its named controls, all computed for one source type. UpdateSourceTypeBindings fetches two
 * IValueConverter instances from the view's Resources under the keys "RC" and "MR". It then calls
 * them directly, passing the source type as the value and a string key as the converter parameter,
 * and assigns each result in code. Being private, it can only be invoked from within
 * PSInteractView, and only once the named elements and the resource entries exist. Calling it
 * again with another type overwrites every value it sets.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;

namespace Dental.CAD.Views.PrSt
{
    public sealed partial class PSInteractView : PSInteractViewT
    {
        /// <summary>
        /// Every value here is derived from sourceType alone, so no state is kept between calls. A
        /// second call with a different type fully replaces the first call's texts and margins. If
        /// sourceType is null, it is handed to the converters as is, and what they return decides
        /// the outcome.
        /// </summary>
        private void UpdateSourceTypeBindings(Type sourceType)
        {
            // Both lookups are hard casts, so a resource stored under either key that is not an
            // IValueConverter throws InvalidCastException before any control is touched.
            IValueConverter resourceConverter = (IValueConverter)Resources["RC"];
            IValueConverter marginConverter = (IValueConverter)Resources["MR"];

            // The three local functions capture sourceType and the two converters, so every later
            // line only names a key. Culture is always passed as null. Text casts the result to
            // string, which lets a null result through but throws if the converter returns another
            // type. Content returns the raw object for object-typed targets such as headers and
            // attached tooltips. Margin unboxes to Thickness, so a null or non-Thickness result
            // throws.
            string Text(string key) => (string)resourceConverter.Convert(sourceType, typeof(string), key, null);
            object Content(string key) => resourceConverter.Convert(sourceType, typeof(object), key, null);
            Thickness Margin(string key) => (Thickness)marginConverter.Convert(sourceType, typeof(Thickness), key, null);

            // The imbalance warnings, load and seam-line notices and the group labels receive
            // plain strings. Their margins are assigned in the second block further down.
            FirstPlatformImbalancedWarning.Text = Text("PrintStudio_Warning_1stPlatformImbalanced");
            SecondPlatformImbalancedWarning.Text = Text("PrintStudio_Warning_2ndPlatformImbalanced");
            CoreChangesInfo.Text = Text("PrintStudio_Label_CoreChanges");
            DoubleLoadInfo.Text = Text("PrintStudio_Label_DoubleLoad");
            CrossedSeamLineInfo.Text = Text("PrintStudio_Label_CrossedSeamLine");
            TripleOrMoreLoadError.Text = Text("PrintStudio_Label_TripleOrMoreLoad");
            RingsLabel.Text = Text("PrintStudio_Label_Rings");
            // The rings label and panel share the "B" margin key, while the legend uses "R". These
            // are separate converter calls, so the same key may still yield different Thickness
            // values only if the converter's output varies between calls.
            RingsLabel.Margin = Margin("B");
            RingsPanel.Margin = Margin("B");
            RingsLegend.Margin = Margin("R");
            ColorsLabel.Text = Text("PrintStudio_Label_Colors");
            OverhangsLabel.Text = Text("PrintStudio_Label_Overhangs");
            CollisionsLabel.Text = Text("PrintStudio_Label_Collisions");
            AirTrapsLabel.Text = Text("PrintStudio_Label_AirTraps");
            PreparationAreaLabel.Text = Text("PrintStudio_Label_PreparationArea");
            IssuesLabel.Text = Text("PrintStudio_Label_Issues");
            // DataGrid-style column headers are object-typed, so they use Content rather than
            // Text. Whatever object the converter returns is placed in the header unchanged.
            AddressColumn.Header = Content("PrintStudio_Columns_Address");
            OverhangsColumn.Header = Content("PrintStudio_Columns_Overhangs");
            AirBubblesColumn.Header = Content("PrintStudio_Columns_AirBubbles");
            MarginItemColumn.Header = Content("PrintStudio_Columns_MarginItem");
            MarginMuffleColumn.Header = Content("PrintStudio_Columns_MarginMuffle");
            MarginBoundsColumn.Header = Content("PrintStudio_Columns_MarginBounds");
            MarginPlungerColumn.Header = Content("PrintStudio_Columns_MarginPlunger");
            BadConnectorColumn.Header = Content("PrintStudio_Columns_BadConnector");
            OpacityLabel.Text = Text("PrintStudio_Label_Opacity");
            OpacityMinLabel.Text = Text("PrintStudio_Label_Opacity_Min");
            OpacityMaxLabel.Text = Text("PrintStudio_Label_Opacity_Max");
            IndicationsLabel.Text = Text("PrintStudio_Label_Indications");
            IndicationsLabel.Margin = Margin("B");
            AdvancedLabel.Text = Text("PrintStudio_Label_Advanced");
            // Each button receives two lookups: a key ending in _Tooltip for the ToolTip member
            // and the bare key for the Text member. The pairs are independent, so their order
            // within a pair does not matter.
            ClickAlignButton.ToolTip = Text("PrintStudio_Button_ClickAlign_Tooltip");
            ClickAlignButton.Text = Text("PrintStudio_Button_ClickAlign");
            DuplicateItemButton.ToolTip = Text("PrintStudio_Button_DuplicateItem_Tooltip");
            DuplicateItemButton.Text = Text("PrintStudio_Button_DuplicateItem");
            DeleteItemButton.ToolTip = Text("PrintStudio_Button_DeleteItem_Tooltip");
            DeleteItemButton.Text = Text("PrintStudio_Button_DeleteItem");
            GeneralLabel.Text = Text("PrintStudio_Label_General");
            BalanceButton.ToolTip = Text("PrintStudio_Button_Balance_Tooltip");
            BalanceButton.Text = Text("PrintStudio_Button_Balance");
            AddPlungerButton.ToolTip = Text("PrintStudio_Button_AddPlunger_Tooltip");
            AddPlungerButton.Text = Text("PrintStudio_Button_AddPlunger");
            FreeEditingButton.ToolTip = Text("PrintStudio_Button_FreeEditing_Tooltip");
            FreeEditingButton.Text = Text("PrintStudio_Button_FreeEditing");
            SaveLayoutButton.ToolTip = Text("PrintStudio_Button_SaveLayout_Tooltip");
            SaveLayoutButton.Text = Text("PrintStudio_Button_SaveLayout");
            // AutoLayoutButton uses "PrintStudio_Button_Layout_Tooltip", the same tooltip key as
            // SimpleLayoutButton further down. Both buttons therefore always show the same
            // tooltip.
            AutoLayoutButton.ToolTip = Text("PrintStudio_Button_Layout_Tooltip");
            AutoLayoutButton.Text = Text("PrintStudio_Button_AutoLayout");
            DuplicatePlatformButton.ToolTip = Text("PrintStudio_Button_DuplicatePlatform_Tooltip");
            DuplicatePlatformButton.Text = Text("PrintStudio_Button_DuplicatePlatform");
            // The layout panel's duplicate and delete buttons reuse exactly the keys of
            // DuplicateItemButton and DeleteItemButton. Both pairs always show the same wording
            // for a given source type.
            LayoutDuplicateItemButton.ToolTip = Text("PrintStudio_Button_DuplicateItem_Tooltip");
            LayoutDuplicateItemButton.Text = Text("PrintStudio_Button_DuplicateItem");
            LayoutDeleteItemButton.ToolTip = Text("PrintStudio_Button_DeleteItem_Tooltip");
            LayoutDeleteItemButton.Text = Text("PrintStudio_Button_DeleteItem");
            CenterLayoutButton.ToolTip = Text("PrintStudio_Button_CenterLayout_Tooltip");
            CenterLayoutButton.Text = Text("PrintStudio_Button_CenterLayout");
            AlignButton.ToolTip = Text("PrintStudio_Button_Align_Tooltip");
            AlignButton.Text = Text("PrintStudio_Button_Align");
            // The alignment and spread items get their tooltips through the ToolTipService
            // attached property instead of a ToolTip member. They receive the object form of the
            // converted value, while their Text still goes through the string cast.
            ToolTipService.SetToolTip(AlignLeftItem, Content("PrintStudio_Button_AlignLeft_Tooltip"));
            AlignLeftItem.Text = Text("PrintStudio_Button_AlignLeft");
            ToolTipService.SetToolTip(AlignMiddleItem, Content("PrintStudio_Button_AlignMiddle_Tooltip"));
            AlignMiddleItem.Text = Text("PrintStudio_Button_AlignMiddle");
            ToolTipService.SetToolTip(AlignRightItem, Content("PrintStudio_Button_AlignRight_Tooltip"));
            AlignRightItem.Text = Text("PrintStudio_Button_AlignRight");
            ToolTipService.SetToolTip(AlignTopItem, Content("PrintStudio_Button_AlignTop_Tooltip"));
            AlignTopItem.Text = Text("PrintStudio_Button_AlignTop");
            ToolTipService.SetToolTip(AlignCenterItem, Content("PrintStudio_Button_AlignCenter_Tooltip"));
            AlignCenterItem.Text = Text("PrintStudio_Button_AlignCenter");
            ToolTipService.SetToolTip(AlignBottomItem, Content("PrintStudio_Button_AlignBottom_Tooltip"));
            AlignBottomItem.Text = Text("PrintStudio_Button_AlignBottom");
            ToolTipService.SetToolTip(SpreadHorizontallyItem, Content("PrintStudio_Button_SpreadHorizontally_Tooltip"));
            SpreadHorizontallyItem.Text = Text("PrintStudio_Button_SpreadHorizontally");
            ToolTipService.SetToolTip(SpreadVerticallyItem, Content("PrintStudio_Button_SpreadVertically_Tooltip"));
            SpreadVerticallyItem.Text = Text("PrintStudio_Button_SpreadVertically");
            TightLayoutButton.ToolTip = Text("PrintStudio_Button_Tight_Layout_Tooltip");
            TightLayoutButton.Text = Text("PrintStudio_Button_TightLayout");
            SimpleLayoutButton.ToolTip = Text("PrintStudio_Button_Layout_Tooltip");
            SimpleLayoutButton.Text = Text("PrintStudio_Button_SimpleLayout");
            // LayoutAdvancedLabel reuses "PrintStudio_Label_Advanced", the key already used for
            // AdvancedLabel. Both headings stay identical.
            LayoutAdvancedLabel.Text = Text("PrintStudio_Label_Advanced");
            FreeRotationButton.ToolTip = Text("PrintStudio_Button_FreeRotation_Tooltip");
            FreeRotationButton.Text = Text("PrintStudio_Button_FreeRotation");
            ConnectorFreeUpperPointButton.ToolTip = Text("PrintStudio_Button_ConnectorFreeUpperPoint_Tooltip");
            ConnectorFreeUpperPointButton.Text = Text("PrintStudio_Button_ConnectorFreeUpperPoint");
            AddRemoveConnectorButton.ToolTip = Text("PrintStudio_Button_AddRemoveConnector_Tooltip");
            AddRemoveConnectorButton.Text = Text("PrintStudio_Button_AddRemoveConnector");
            // The orientation actions and the orientation buttons use separate key families
            // ("Action" versus "Button"). Each family can carry its own wording even though the
            // choices are the same three: from metadata, from file and automatic.
            OrientationFromMetadataAction.ToolTip = Text("PrintStudio_Action_ItemsOrientation_FromMetadata_Tooltip");
            OrientationFromMetadataAction.Text = Text("PrintStudio_Action_ItemsOrientation_FromMetadata");
            OrientationFromFileAction.ToolTip = Text("PrintStudio_Action_ItemsOrientation_FromFile_Tooltip");
            OrientationFromFileAction.Text = Text("PrintStudio_Action_ItemsOrientation_FromFile");
            OrientationAutomaticAction.ToolTip = Text("PrintStudio_Action_ItemsOrientation_Automatic_Tooltip");
            OrientationAutomaticAction.Text = Text("PrintStudio_Action_ItemsOrientation_Automatic");
            OrientationFromMetadataButton.ToolTip = Text("PrintStudio_Button_ItemsOrientation_FromMetadata_Tooltip");
            OrientationFromMetadataButton.Text = Text("PrintStudio_Button_ItemsOrientation_FromMetadata");
            OrientationFromFileButton.ToolTip = Text("PrintStudio_Button_ItemsOrientation_FromFile_Tooltip");
            OrientationFromFileButton.Text = Text("PrintStudio_Button_ItemsOrientation_FromFile");
            OrientationAutomaticButton.ToolTip = Text("PrintStudio_Button_ItemsOrientation_Automatic_Tooltip");
            OrientationAutomaticButton.Text = Text("PrintStudio_Button_ItemsOrientation_Automatic");
            PrintOnSurfaceFreeButton.ToolTip = Text("PrintStudio_Button_PrintOnSurface_Free_Tooltip");
            PrintOnSurfaceFreeButton.Text = Text("PrintStudio_Button_PrintOnSurface_Free");
            PrintOnSurfaceGroundButton.ToolTip = Text("PrintStudio_Button_PrintOnSurface_Ground_Tooltip");
            PrintOnSurfaceGroundButton.Text = Text("PrintStudio_Button_PrintOnSurface_Ground");
            PrintOnSurfaceSupportedButton.ToolTip = Text("PrintStudio_Button_PrintOnSurface_Supported_Tooltip");
            PrintOnSurfaceSupportedButton.Text = Text("PrintStudio_Button_PrintOnSurface_Supported");
            InteractionLabel.Text = Text("PrintStudio_Label_Interaction");
            DIRevertButton.ToolTip = Text("PrintStudio_Button_DIRevert_Tooltip");
            DIRevertButton.Text = Text("PrintStudio_Button_DIRevert");
            DICommitButton.ToolTip = Text("PrintStudio_Button_DICommit_Tooltip");
            DICommitButton.Text = Text("PrintStudio_Button_DICommit");
            DITranslationLabel.Text = Text("PrintStudio_Label_DITranslation");
            DITranslationXLabel.Text = Text("PrintStudio_Label_DITranslation_X");
            // Unit suffixes go through the same converter as the labels. The keys "Unit_MM",
            // "Unit_DEG" and "Unit_PCT" are shared by the X, Y and Z boxes of translation,
            // rotation and scaling respectively, so all three axes of a group always show the same
            // unit.
            DITranslationXBox.UnitsText = Text("Unit_MM");
            DITranslationYLabel.Text = Text("PrintStudio_Label_DITranslation_Y");
            DITranslationYBox.UnitsText = Text("Unit_MM");
            DITranslationZLabel.Text = Text("PrintStudio_Label_DITranslation_Z");
            DITranslationZBox.UnitsText = Text("Unit_MM");
            DIRotationLabel.Text = Text("PrintStudio_Label_DIRotation");
            DIRotationXLabel.Text = Text("PrintStudio_Label_DIRotation_X");
            DIRotationXBox.UnitsText = Text("Unit_DEG");
            DIRotationYLabel.Text = Text("PrintStudio_Label_DIRotation_Y");
            DIRotationYBox.UnitsText = Text("Unit_DEG");
            DIRotationZLabel.Text = Text("PrintStudio_Label_DIRotation_Z");
            DIRotationZBox.UnitsText = Text("Unit_DEG");
            DIScalingLabel.Text = Text("PrintStudio_Label_DIScaling");
            DIScalingXLabel.Text = Text("PrintStudio_Label_DIScaling_X");
            DIScalingXBox.UnitsText = Text("Unit_PCT");
            DIScalingYLabel.Text = Text("PrintStudio_Label_DIScaling_Y");
            DIScalingYBox.UnitsText = Text("Unit_PCT");
            DIScalingZLabel.Text = Text("PrintStudio_Label_DIScaling_Z");
            DIScalingZBox.UnitsText = Text("Unit_PCT");
            AxisRotationButton.ToolTip = Text("PrintStudio_Button_AxisRotation_Tooltip");
            AxisRotationButton.Text = Text("PrintStudio_Button_AxisRotation");
            RotationAroundZButton.ToolTip = Text("PrintStudio_Button_RotationAroundZ_Tooltip");
            RotationAroundZButton.Text = Text("PrintStudio_Button_RotationAroundZ");
            DIScalingButton.ToolTip = Text("PrintStudio_Button_DIScaling_Tooltip");
            DIScalingButton.Text = Text("PrintStudio_Button_DIScaling");
            DIRotationButton.ToolTip = Text("PrintStudio_Button_DIRotation_Tooltip");
            DIRotationButton.Text = Text("PrintStudio_Button_DIRotation");
            HeightTranslationButton.ToolTip = Text("PrintStudio_Button_HeightTranslation_Tooltip");
            HeightTranslationButton.Text = Text("PrintStudio_Button_HeightTranslation");
            MultiTeethFreeRotationButton.ToolTip = Text("PrintStudio_Button_MultiTeethPrintItemFreeRotation_Tooltip");
            MultiTeethFreeRotationButton.Text = Text("PrintStudio_Button_MultiTeethPrintItemFreeRotation");
            DITranslationButton.ToolTip = Text("PrintStudio_Button_DITranslation_Tooltip");
            DITranslationButton.Text = Text("PrintStudio_Button_DITranslation");
            ArcRotationButton.ToolTip = Text("PrintStudio_Button_ArcRotation_Tooltip");
            ArcRotationButton.Text = Text("PrintStudio_Button_ArcRotation");
            PanningButton.ToolTip = Text("PrintStudio_Button_Panning_Tooltip");
            PanningButton.Text = Text("PrintStudio_Button_Panning");
            ObjectSelectionButton.ToolTip = Text("PrintStudio_Button_ObjectSelection_Tooltip");
            ObjectSelectionButton.Text = Text("PrintStudio_Button_ObjectSelection");
            // ItemObjectSelectionButton reuses both ObjectSelection keys, so it matches
            // ObjectSelectionButton in text and tooltip.
            ItemObjectSelectionButton.ToolTip = Text("PrintStudio_Button_ObjectSelection_Tooltip");
            ItemObjectSelectionButton.Text = Text("PrintStudio_Button_ObjectSelection");

            // The remaining margins are set after all texts. The status, warning, info, legend and
            // issues elements use the "BB" key, and the overhang, collision, air-trap and
            // preparation-area elements use "T". Each assignment is its own converter call with
            // sourceType.
            FirstPlatformStatus.Margin = Margin("BB");
            SecondPlatformStatus.Margin = Margin("BB");
            FirstPlatformImbalancedWarning.Margin = Margin("BB");
            SecondPlatformImbalancedWarning.Margin = Margin("BB");
            CoreChangesInfo.Margin = Margin("BB");
            DoubleLoadInfo.Margin = Margin("BB");
            CrossedSeamLineInfo.Margin = Margin("BB");
            TripleOrMoreLoadError.Margin = Margin("BB");
            ColorsLegend.Margin = Margin("BB");
            OverhangsLegend.Margin = Margin("T");
            CollisionsLabel.Margin = Margin("T");
            CollisionsLegend.Margin = Margin("T");
            AirTrapsLabel.Margin = Margin("T");
            AirTrapsLegend.Margin = Margin("T");
            PreparationAreaLabel.Margin = Margin("T");
            IssuesGrid.Margin = Margin("BB");
            // Both OnContent and OffContent come from the same key, "PrintStudio_AvoidSeamLine",
            // so the switch shows one identical label in both states. Only the toggle position
            // distinguishes them.
            AvoidSeamLineSwitch.OnContent = Content("PrintStudio_AvoidSeamLine");
            AvoidSeamLineSwitch.OffContent = Content("PrintStudio_AvoidSeamLine");
        }
    }
}
