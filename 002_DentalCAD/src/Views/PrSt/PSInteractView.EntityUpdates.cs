/*
 * Copies the nullable state of the page's entity into its named controls, turning flags into
 * Visibility values through a shared converter resource. UpdateEntityBindings is the entry point:
 * it reads Data.Entity, applies each property that has a value, and hands grouped layout changes
 * to ApplyRectangular and ApplyExpertMode. Every Visibility assignment in this file goes through
 * ToVisibility, which looks up the converter again on each call. Warning and info controls take
 * the flag directly through their Show property instead.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace Dental.CAD.Views.PrSt;

public sealed partial class PSInteractView
{
    /// <summary>
    /// Converts a flag into a visibility through the page's visibility converter.
    /// </summary>
    /// <param name="value">Flag to convert.</param>
    /// <param name="parameter">Converter parameter, or null.</param>
    /// <returns></returns>
    private Visibility ToVisibility(bool value, string? parameter = null)
    {
        // The page's own resources are checked first, so a page-level converter with this key wins
        // over the application-wide one; the converter is resolved again on every call rather than
        // cached.
        var converter = (IValueConverter)(Resources.TryGetValue("SetVisibilityConverter", out var local)
            ? local
            : Application.Current.Resources["SetVisibilityConverter"]);
        // No language is passed to the converter, and its object result is cast straight to
        // Visibility.
        return (Visibility)converter.Convert(value, typeof(Visibility), parameter, null);
    }

    /// <summary>
    /// Pushes the current state of the entity into the bound controls.
    /// </summary>
    private void UpdateEntityBindings()
    {
        var entity = Data?.Entity;
        // With no data or no entity the method returns before touching any control, so every
        // control keeps whatever state it already had.
        if (entity == null) return;

        // Each nullable property is applied only when it holds a value; null means leave the
        // control unchanged, not hide or reset it.
        if (entity.PlatformUsageVisible != null)
            PlatformUsageGrid.Visibility = ToVisibility(entity.PlatformUsageVisible.Value);
        if (entity.PlungerUsageVisible != null)
            PlungerUsageGrid.Visibility = ToVisibility(entity.PlungerUsageVisible.Value);
        if (entity.Platform1Imbalanced != null)
            Platform1ImbalancedWarning.Show = entity.Platform1Imbalanced.Value;
        if (entity.Platform2Imbalanced != null)
            Platform2ImbalancedWarning.Show = entity.Platform2Imbalanced.Value;
        if (entity.Rectangular != null)
            ApplyRectangular(entity.Rectangular.Value);
        if (entity.ShowAdvancedInteraction != null)
            AdvancedInteractionPanel.Visibility = ToVisibility(entity.ShowAdvancedInteraction.Value);
        if (entity.ExpertMode != null)
            ApplyExpertMode(entity.ExpertMode.Value);
        if (entity.ShowRingsParameters != null)
            RingsParametersPanel.Visibility = ToVisibility(entity.ShowRingsParameters.Value);
        if (entity.CoreChanges != null)
            CoreChangesInfo.Show = entity.CoreChanges.Value;
        if (entity.DoubleLoadOnPlatforms != null)
            DoubleLoadInfo.Show = entity.DoubleLoadOnPlatforms.Value;
        if (entity.IsSeamLineCrossed != null)
            SeamLineCrossedInfo.Show = entity.IsSeamLineCrossed.Value;
        if (entity.TripleOrMoreLoadOnPlatforms != null)
            TripleLoadError.Show = entity.TripleOrMoreLoadOnPlatforms.Value;

        // Unlike the properties around it, this one is assigned without a null check, so a null
        // RingsParameters is passed on to the list as is.
        RingsParameterList.Parameters = entity.RingsParameters;

        if (entity.OverhangsBrush != null)
            OverhangsRectangle.Fill = entity.OverhangsBrush.Value;
        if (entity.CollisionBrush != null)
            CollisionRectangle.Fill = entity.CollisionBrush.Value;
        if (entity.AirTrapsBrush != null)
            AirTrapsRectangle.Fill = entity.AirTrapsBrush.Value;
        if (entity.PreparationAreaBackground != null)
            PreparationAreaPath.Fill = entity.PreparationAreaBackground.Value;
        if (entity.PreparationAreaBrush != null)
            PreparationAreaPath.Stroke = entity.PreparationAreaBrush.Value;

        // The grid is updated only when both FilteredItems and its Result exist, and it shows the
        // UI collection of that result.
        if (entity.FilteredItems?.Result != null)
            ItemsGrid.ItemsSource = entity.FilteredItems.Result.UI;

        if (entity.Opacity != null)
            OpacitySlider.Value = entity.Opacity.Value;

        if (entity.SelectedIndication != null)
        {
            // The items source is set before the selection, since replacing the items source
            // resets the selection.
            IndicationComboBox.ItemsSource = entity.SelectedIndication.Values;
            IndicationComboBox.SelectedItem = entity.SelectedIndication.Value;
        }
    }

    /// <summary>
    /// Shows or hides the parts that depend on the rectangular layout.
    /// </summary>
    /// <param name="rectangular"></param>
    private void ApplyRectangular(bool rectangular)
    {
        // The same flag is converted three times, with no parameter, "!S" and "S", and the three
        // results are shared by all the controls below, so each control follows one of these three
        // outcomes.
        var shown = ToVisibility(rectangular);
        var notSet = ToVisibility(rectangular, "!S");
        var set = ToVisibility(rectangular, "S");

        RectangularPanel1.Visibility = shown;
        RectangularPanel2.Visibility = shown;
        RectangularPanel3.Visibility = shown;
        RectangularPanel4.Visibility = shown;
        RectangularPanel5.Visibility = shown;

        OverhangsRectangle.Visibility = notSet;
        OverhangsText.Visibility = notSet;
        AirTrapsRectangle.Visibility = notSet;
        AirTrapsText.Visibility = notSet;
        PreparationAreaPath.Visibility = set;
        PreparationAreaText.Visibility = set;

        ItemsColumn1.Visibility = notSet;
        ItemsColumn2.Visibility = notSet;
        ItemsColumn3.Visibility = notSet;
        // Among the item columns only the fourth follows the plain conversion; the other five use
        // the "!S" result.
        ItemsColumn4.Visibility = shown;
        ItemsColumn5.Visibility = notSet;
        ItemsColumn6.Visibility = notSet;

        ToolItem1.Visibility = shown;
        ToolItem2.Visibility = shown;
        ToolItem3.Visibility = shown;
        ToolItem4.Visibility = notSet;
        ToolItem5.Visibility = notSet;
        ToolItem6.Visibility = notSet;
        ToolItem7.Visibility = notSet;
        ToolItem8.Visibility = notSet;
        ToolItem9.Visibility = notSet;
        ToolItem10.Visibility = shown;
        ToolItem11.Visibility = shown;
        ToolItem12.Visibility = shown;
        ToolItem13.Visibility = shown;
    }

    /// <summary>
    /// Shows or enables the parts that are only available in expert mode.
    /// </summary>
    /// <param name="expertMode"></param>
    private void ApplyExpertMode(bool expertMode)
    {
        ExpertModePanel.Visibility = ToVisibility(expertMode);
        ExpertModeItem.Visibility = ToVisibility(expertMode);
        // The numeric box is disabled rather than hidden when expert mode is off, while the panel
        // and item above change visibility.
        ExpertModeNumericBox.IsEnabled = expertMode;
    }
}
