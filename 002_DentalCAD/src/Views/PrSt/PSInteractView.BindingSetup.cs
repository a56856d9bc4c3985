/*
 * Connects the view's controls to properties of the entity reached through the view's Data,
 * building every binding in code. Each helper goes through CreateEntityBinding, which roots the
 * path at the view itself, points it at the Value member of the named entity property, and
 * attaches a converter looked up by key. Groups of toggle buttons share one entity property and
 * differ only in the converter parameter each button passes. Edit controls bind two-way so user
 * changes flow back to the entity, while the platform usage display binds one-way and only
 * reflects it.
 */
#nullable enable

using Dental.Utils.MVVM.ManagedProperties;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.ViewModels.PrSt;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using System;
using Windows.System;
using Windows.UI.ViewManagement;

namespace Dental.CAD.Views.PrSt
{
    public sealed partial class PSInteractView : PSInteractViewT
    {
        public PSInteractView() : base()
        {
            // Loads the markup and creates the named elements, so EntityControl exists only after
            // this call returns.
            this.InitializeComponent();
        }

        /// <summary>
        /// Focus is handed to the inner EntityControl rather than to the view itself.
        /// </summary>
        public void SetFocus() => EntityControl.SetFocus();

        /// <summary>
        /// The view's own Resources are searched first so a local entry overrides an
        /// application-wide one with the same key; a found resource that is not an IValueConverter
        /// makes the cast throw InvalidCastException.
        /// </summary>
        private IValueConverter FindConverter(string key)
            => (IValueConverter)(Resources.TryGetValue(key, out object converter) ? converter : Application.Current.Resources[key]);

        /// <summary>
        /// Builds a binding whose path is Data.Entity.&lt;property&gt;.Value, so "Opacity" becomes
        /// "Data.Entity.Opacity.Value"; because Source is the view, the binding follows whatever
        /// Data holds rather than the element's DataContext.
        /// </summary>
        private Binding CreateEntityBinding(string property, BindingMode mode, string? converterKey = null, object? parameter = null)
        {
            var binding = new Binding
            {
                Source = this,
                Path = new PropertyPath("Data.Entity." + property + ".Value"),
                Mode = mode,
            };
            // Without a converter key the parameter is dropped, since ConverterParameter is only
            // set together with a converter.
            if (converterKey != null)
            {
                binding.Converter = FindConverter(converterKey);
                binding.ConverterParameter = parameter;
            }
            return binding;
        }

        /// <summary>
        /// All four settings are two-way, so moving the slider, picking an indication or toggling a
        /// switch writes straight back to the entity's Value.
        /// </summary>
        private void BindEntitySettings(Slider opacitySlider, ComboBox indicationBox, ToggleSwitch avoidSeamLineSwitch, Dental.Utils.Controls.IconPressButton constrainedModeButton)
        {
            opacitySlider.SetBinding(RangeBase.ValueProperty, CreateEntityBinding("Opacity", BindingMode.TwoWay));
            indicationBox.SetBinding(Selector.SelectedItemProperty, CreateEntityBinding("SelectedIndication", BindingMode.TwoWay));
            avoidSeamLineSwitch.SetBinding(ToggleSwitch.IsOnProperty, CreateEntityBinding("AvoidSeamLine", BindingMode.TwoWay));
            constrainedModeButton.SetBinding(Dental.Utils.Controls.IconPressButton.IsCheckedProperty, CreateEntityBinding("ConstrainedMode", BindingMode.TwoWay));
        }

        /// <summary>
        /// All constraint buttons bind to the same Constraint property through the DEEC converter,
        /// and only the string parameter tells them apart.
        /// </summary>
        private void BindConstraintButton(Dental.Utils.Controls.IconToggleButton button, string constraint)
            => button.SetBinding(Dental.Utils.Controls.IconToggleButton.IsCheckedProperty, CreateEntityBinding("Constraint", BindingMode.TwoWay, "DEEC", constraint));

        private void BindConstraintButtons(
            Dental.Utils.Controls.IconToggleButton clickAlign,
            Dental.Utils.Controls.IconToggleButton freeRotation,
            Dental.Utils.Controls.IconToggleButton connectorPoint,
            Dental.Utils.Controls.IconToggleButton plungerPoint,
            Dental.Utils.Controls.IconToggleButton addRemoveConnector,
            Dental.Utils.Controls.IconToggleButton axisRotation,
            Dental.Utils.Controls.IconToggleButton rotationAroundZ,
            Dental.Utils.Controls.IconToggleButton directScaling,
            Dental.Utils.Controls.IconToggleButton directRotation,
            Dental.Utils.Controls.IconToggleButton heightTranslation,
            Dental.Utils.Controls.IconToggleButton freeRotationTool)
        {
            BindConstraintButton(clickAlign, "PrintItemClickAlign");
            BindConstraintButton(freeRotation, "PrintItemFreeRotation");
            BindConstraintButton(connectorPoint, "PrintItemConnectorPoint");
            BindConstraintButton(plungerPoint, "PrintItemPlungerPoint");
            BindConstraintButton(addRemoveConnector, "PrintItemAddRemoveConnector");
            BindConstraintButton(axisRotation, "PrintItemAxisRotation");
            BindConstraintButton(rotationAroundZ, "PrintItemRotationAroundZ");
            BindConstraintButton(directScaling, "DirectInteractionScaling");
            BindConstraintButton(directRotation, "DirectInteractionRotation");
            BindConstraintButton(heightTranslation, "PrintItemHeightTranslation");
            // This button receives the same parameter as freeRotation, so both reflect and set the
            // same constraint value.
            BindConstraintButton(freeRotationTool, "PrintItemFreeRotation");
        }

        /// <summary>
        /// The three orientation buttons form a group on SelectedOrientation, each passing its own
        /// value name as the DEEC converter parameter.
        /// </summary>
        private void BindOrientationButtons(
            Dental.Utils.Controls.IconToggleButton fromMetadata,
            Dental.Utils.Controls.IconToggleButton fromFile,
            Dental.Utils.Controls.IconToggleButton automatic)
        {
            fromMetadata.SetBinding(Dental.Utils.Controls.IconToggleButton.IsCheckedProperty, CreateEntityBinding("SelectedOrientation", BindingMode.TwoWay, "DEEC", "FromMetadata"));
            fromFile.SetBinding(Dental.Utils.Controls.IconToggleButton.IsCheckedProperty, CreateEntityBinding("SelectedOrientation", BindingMode.TwoWay, "DEEC", "FromFile"));
            automatic.SetBinding(Dental.Utils.Controls.IconToggleButton.IsCheckedProperty, CreateEntityBinding("SelectedOrientation", BindingMode.TwoWay, "DEEC", "Automatic"));
        }

        /// <summary>
        /// Placement follows the same scheme as orientation, with Free, OnGround and Supported as
        /// the per-button parameters.
        /// </summary>
        private void BindPlacementButtons(
            Dental.Utils.Controls.IconToggleButton free,
            Dental.Utils.Controls.IconToggleButton onGround,
            Dental.Utils.Controls.IconToggleButton supported)
        {
            free.SetBinding(Dental.Utils.Controls.IconToggleButton.IsCheckedProperty, CreateEntityBinding("Placement", BindingMode.TwoWay, "DEEC", "Free"));
            onGround.SetBinding(Dental.Utils.Controls.IconToggleButton.IsCheckedProperty, CreateEntityBinding("Placement", BindingMode.TwoWay, "DEEC", "OnGround"));
            supported.SetBinding(Dental.Utils.Controls.IconToggleButton.IsCheckedProperty, CreateEntityBinding("Placement", BindingMode.TwoWay, "DEEC", "Supported"));
        }

        /// <summary>
        /// The box's Text is bound two-way through the DNSC converter with no parameter, so every
        /// numeric field shares one conversion.
        /// </summary>
        private void BindNumericBox(Dental.Utils.Controls.NumericBoxWithUnits box, string property)
            => box.SetBinding(TextBox.TextProperty, CreateEntityBinding(property, BindingMode.TwoWay, "DNSC"));

        /// <summary>
        /// Each of the nine boxes is bound to the entity property of the matching axis and kind,
        /// such as rotationY to RotationY.
        /// </summary>
        private void BindTransformBoxes(
            Dental.Utils.Controls.NumericBoxWithUnits translationX,
            Dental.Utils.Controls.NumericBoxWithUnits translationY,
            Dental.Utils.Controls.NumericBoxWithUnits translationZ,
            Dental.Utils.Controls.NumericBoxWithUnits rotationX,
            Dental.Utils.Controls.NumericBoxWithUnits rotationY,
            Dental.Utils.Controls.NumericBoxWithUnits rotationZ,
            Dental.Utils.Controls.NumericBoxWithUnits scalingX,
            Dental.Utils.Controls.NumericBoxWithUnits scalingY,
            Dental.Utils.Controls.NumericBoxWithUnits scalingZ)
        {
            BindNumericBox(translationX, "TranslationX");
            BindNumericBox(translationY, "TranslationY");
            BindNumericBox(translationZ, "TranslationZ");
            BindNumericBox(rotationX, "RotationX");
            BindNumericBox(rotationY, "RotationY");
            BindNumericBox(rotationZ, "RotationZ");
            BindNumericBox(scalingX, "ScalingX");
            BindNumericBox(scalingY, "ScalingY");
            BindNumericBox(scalingZ, "ScalingZ");
        }

        /// <summary>
        /// These bindings are one-way because the usage figures are only displayed, never edited.
        /// </summary>
        private void BindPlatformUsage(ProgressBar usageBar, TextBlock usageText)
        {
            // The bar's Foreground comes from PlatformUsageState passed through
            // StateIconConverter.
            usageBar.SetBinding(Control.ForegroundProperty, CreateEntityBinding("PlatformUsageState", BindingMode.OneWay, "StateIconConverter"));
            // Maximum follows PlatformCapacity, so the filled share of the bar is PlatformUsage
            // divided by PlatformCapacity; for example, a usage of 30 against a capacity of 120
            // fills a quarter of it.
            usageBar.SetBinding(RangeBase.MaximumProperty, CreateEntityBinding("PlatformCapacity", BindingMode.OneWay));
            usageBar.SetBinding(RangeBase.ValueProperty, CreateEntityBinding("PlatformUsage", BindingMode.OneWay));
            usageBar.SetBinding(ToolTipService.ToolTipProperty, CreateEntityBinding("PlatformUsageHelp", BindingMode.OneWay));
            // The text block shows PlatformUsageText as supplied by the entity, separate from the
            // bar's numeric value.
            usageText.SetBinding(TextBlock.TextProperty, CreateEntityBinding("PlatformUsageText", BindingMode.OneWay));
        }
    }
}
