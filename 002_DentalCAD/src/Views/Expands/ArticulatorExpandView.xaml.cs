using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Parameters;
using Dental.VisLib;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using System;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage.Pickers;
using Windows.UI.Popups;

namespace Dental.CAD.Views.Expands
{
	/// <summary>
	/// An reusable element for controlling parameters for articulator and bite
	/// </summary>
	public sealed partial class ArticulatorExpandView : ArticulatorExpandViewT
	{
		/// <summary>
		/// Item layout for a single range parameter: a padded grid holding a text slider
		/// bound to the parameter's name, text, value, limits, step, hold, unit and error state.
		/// </summary>
		private const string SingleRangeParameterTemplateXaml =
			"<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" " +
			"xmlns:controls=\"using:Dental.Utils.Controls\">" +
			"<Grid Padding=\"{Binding DisplayName, Converter={StaticResource MR}, ConverterParameter=lrBB}\">" +
			"<controls:AdvancedTextSlider " +
			"Prefix=\"{Binding DisplayName}\" " +
			"TextField=\"{Binding AsTextField, Mode=TwoWay}\" " +
			"Value=\"{Binding Value, Mode=TwoWay}\" " +
			"StepSize=\"{Binding Step}\" " +
			"CustomMinLabel=\"{Binding Step, Converter={StaticResource RC}, ConverterParameter=ArticulatorExpand_Label_Blending_0Pct}\" " +
			"CustomMaxLabel=\"{Binding Step, Converter={StaticResource RC}, ConverterParameter=ArticulatorExpand_Label_Blending_100Pct}\" " +
			"MaxValue=\"{Binding Max, Mode=TwoWay}\" " +
			"MinValue=\"{Binding Min, Mode=TwoWay}\" " +
			"Hold=\"{Binding Hold, Mode=TwoWay}\" " +
			"Unit=\"{Binding Unit}\" " +
			"HasError=\"{Binding HasError, Mode=TwoWay}\" />" +
			"</Grid>" +
			"</DataTemplate>";

		/// <summary>
		/// Cached so the XAML string is parsed at most once per process; every view instance shares
		/// the same template object. The cache has no lock, so two threads racing on first use
		/// could each parse it, with the last write kept.
		/// </summary>
		private static DataTemplate singleRangeParameterTemplate;

		/// <summary>
		/// XamlReader.Load sees no page resources, so the MR and RC converters must be reachable as
		/// application resources when the template is applied, or the bindings fail to resolve.
		/// </summary>
		private static DataTemplate SingleRangeParameterTemplate =>
			singleRangeParameterTemplate ??= (DataTemplate)XamlReader.Load(SingleRangeParameterTemplateXaml);

		/// <summary>
		/// Called by the base type so generated XAML initialization runs at the point it chooses.
		/// </summary>
		protected override void InitComponents() => InitializeComponent();
	}
}
