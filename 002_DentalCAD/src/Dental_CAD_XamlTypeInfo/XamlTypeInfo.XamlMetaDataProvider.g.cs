#pragma warning disable 1591

namespace Dental.CAD.Dental_CAD_XamlTypeInfo
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    partial class XamlTypeInfoProvider
    {
        private global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> _otherProviders;
        private global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> OtherProviders
        {
            get
            {
                if (_otherProviders == null)
                {
                    var otherProviders = new global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider>();
                    global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider readerProvider;
                    readerProvider = new global::Microsoft.UI.Xaml.XamlTypeInfo.XamlControlsXamlMetaDataProvider();
                    otherProviders.Add(readerProvider);
                    readerProvider = new global::AppResources.AppResources_XamlTypeInfo.XamlMetaDataProvider();
                    otherProviders.Add(readerProvider);
                    readerProvider = new global::CommunityToolkit.WinUI.Controls.RadialGaugeRns.CommunityToolkit_WinUI_Controls_RadialGauge_XamlTypeInfo.XamlMetaDataProvider();
                    otherProviders.Add(readerProvider);
                    readerProvider = new global::CommunityToolkit.WinUI.Controls.RangeSelectorRns.CommunityToolkit_WinUI_Controls_RangeSelector_XamlTypeInfo.XamlMetaDataProvider();
                    otherProviders.Add(readerProvider);
                    readerProvider = new global::CommunityToolkit.WinUI.Controls.TabbedCommandBarRns.CommunityToolkit_WinUI_Controls_TabbedCommandBar_XamlTypeInfo.XamlMetaDataProvider();
                    otherProviders.Add(readerProvider);
                    readerProvider = new global::CommunityToolkit.WinUI.UI.Controls.CommunityToolkit_WinUI_UI_Controls_DataGrid_XamlTypeInfo.XamlMetaDataProvider();
                    otherProviders.Add(readerProvider);
                    readerProvider = new global::Dental.Utils.Utils_XamlTypeInfo.XamlMetaDataProvider();
                    otherProviders.Add(readerProvider);
                    readerProvider = new global::Dental.VisLibPP.Utils_VisLibPP_XamlTypeInfo.XamlMetaDataProvider();
                    otherProviders.Add(readerProvider);
                    readerProvider = new global::H.OxyPlot.WinUI.H_OxyPlot_WinUI_XamlTypeInfo.XamlMetaDataProvider();
                    otherProviders.Add(readerProvider);
                    readerProvider = new global::ImageEx_WinUI.ImageEx_WinUI_XamlTypeInfo.XamlMetaDataProvider();
                    otherProviders.Add(readerProvider);
                    _otherProviders = otherProviders;
                }
                return _otherProviders;
            }
        }

        /// <summary>
        /// CheckOtherMetadataProvidersForName(string)
        /// This function is invoked if the requested type cannot be found
        /// in the metadata defined by the type provider directly.
        /// It iterates over xml md providers known to this typeInfoProvider
        /// until the first match.
        /// If any provider finds a constructible type, this method returns the
        /// type and the loop is aborted. If an IXamlType is found, but not 
        /// constructible, the type is stored and the loop is continued.
        /// This may allow the next provider to find a constructible type. 
        /// If not, this method returns the last type that was found, 
        /// even if the type is not constructible.
        /// </summary>
        /// <param name="typeName"> Class name to search</param>
        /// <returns> Type/Class defintion</returns>
        private global::Microsoft.UI.Xaml.Markup.IXamlType CheckOtherMetadataProvidersForName(string typeName)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType = null;
            global::Microsoft.UI.Xaml.Markup.IXamlType returnValue = null;
            foreach (global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider xmp in OtherProviders)
            {
                xamlType = xmp.GetXamlType(typeName);
                if (xamlType != null)
                {
                    if (xamlType.IsConstructible)
                    {
                        return xamlType;
                    }
                    returnValue = xamlType;
                }
            }
            return returnValue;
        }
        /// <summary>
        /// CheckOtherMetadataProvidersForType(Type)
        /// This function is invoked if the requested type cannot be found
        /// in the metadata defined by the type provider directly.
        /// It iterates over xml md providers known to this typeInfoProvider
        /// until the first match.
        /// If any provider finds a constructible type, this method returns the
        /// type and the loop is aborted. If an IXamlType is found, but not 
        /// constructible, the type is stored and the loop is continued.
        /// This may allow the next provider to find a constructible type. 
        /// If not, this method returns the last type that was found, 
        /// even if the type is not constructible.
        /// </summary>
        /// <param name="type">The type you are looking for.</param>
        /// <returns>The interface for Xaml System to create it.</returns>
        private global::Microsoft.UI.Xaml.Markup.IXamlType CheckOtherMetadataProvidersForType(global::System.Type type)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType = null;
            global::Microsoft.UI.Xaml.Markup.IXamlType returnValue = null;
            foreach (global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider xmp in OtherProviders)
            {
                xamlType = xmp.GetXamlType(type);
                if (xamlType != null)
                {
                    if (xamlType.IsConstructible)
                    {
                        return xamlType;
                    }
                    returnValue = xamlType;
                }
            }
            return returnValue;
        }

        private object get_0_XamlControlsResources_UseCompactResources(object instance) {
            var that = (global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance;
            return that.UseCompactResources;
        }
        private void set_0_XamlControlsResources_UseCompactResources(object instance, object Value) {
            var that = (global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance;
            that.UseCompactResources = (global::System.Boolean)Value;
        }

        private object get_1_Color_A(object instance) {
            var that = (global::Windows.UI.Color)instance;
            return that.A;
        }
        private void set_1_Color_A(object instance, object Value) {
            var that = (global::Windows.UI.Color)instance;
            that.A = (global::System.Byte)Value;
        }
        private object get_2_Color_R(object instance) {
            var that = (global::Windows.UI.Color)instance;
            return that.R;
        }
        private void set_2_Color_R(object instance, object Value) {
            var that = (global::Windows.UI.Color)instance;
            that.R = (global::System.Byte)Value;
        }
        private object get_3_Color_G(object instance) {
            var that = (global::Windows.UI.Color)instance;
            return that.G;
        }
        private void set_3_Color_G(object instance, object Value) {
            var that = (global::Windows.UI.Color)instance;
            that.G = (global::System.Byte)Value;
        }
        private object get_4_Color_B(object instance) {
            var that = (global::Windows.UI.Color)instance;
            return that.B;
        }
        private void set_4_Color_B(object instance, object Value) {
            var that = (global::Windows.UI.Color)instance;
            that.B = (global::System.Byte)Value;
        }
        private object get_5_DataConverterBase_IsInputNullable(object instance) {
            var that = (global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Boolean, global::System.Boolean>)instance;
            return that.IsInputNullable;
        }
        private object get_6_DataConverterBase_IsOutputNullable(object instance) {
            var that = (global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Boolean, global::System.Boolean>)instance;
            return that.IsOutputNullable;
        }
        private object get_7_DataConverterBase_IsInputNullable(object instance) {
            var that = (global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Boolean, global::Microsoft.UI.Xaml.GridLength>)instance;
            return that.IsInputNullable;
        }
        private object get_8_DataConverterBase_IsOutputNullable(object instance) {
            var that = (global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Boolean, global::Microsoft.UI.Xaml.GridLength>)instance;
            return that.IsOutputNullable;
        }
        private object get_9_DataConverterBase_IsInputNullable(object instance) {
            var that = (global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Boolean?, global::System.Boolean>)instance;
            return that.IsInputNullable;
        }
        private object get_10_DataConverterBase_IsOutputNullable(object instance) {
            var that = (global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Boolean?, global::System.Boolean>)instance;
            return that.IsOutputNullable;
        }
        private object get_11_DataConverterBase_IsInputNullable(object instance) {
            var that = (global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Double?, global::System.String>)instance;
            return that.IsInputNullable;
        }
        private object get_12_DataConverterBase_IsOutputNullable(object instance) {
            var that = (global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Double?, global::System.String>)instance;
            return that.IsOutputNullable;
        }
        private object get_13_DataConverterBase_IsInputNullable(object instance) {
            var that = (global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Object, global::Microsoft.UI.Xaml.Thickness>)instance;
            return that.IsInputNullable;
        }
        private object get_14_DataConverterBase_IsOutputNullable(object instance) {
            var that = (global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Object, global::Microsoft.UI.Xaml.Thickness>)instance;
            return that.IsOutputNullable;
        }
        private object get_15_DataConverterBase_IsInputNullable(object instance) {
            var that = (global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Object, global::System.String>)instance;
            return that.IsInputNullable;
        }
        private object get_16_DataConverterBase_IsOutputNullable(object instance) {
            var that = (global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Object, global::System.String>)instance;
            return that.IsOutputNullable;
        }
        private object get_17_DataConverterBase_IsInputNullable(object instance) {
            var that = (global::Dental.Utils.Core.Converters.DataConverterBase<global::Microsoft.UI.Xaml.ElementTheme, global::Microsoft.UI.Xaml.ElementTheme>)instance;
            return that.IsInputNullable;
        }
        private object get_18_DataConverterBase_IsOutputNullable(object instance) {
            var that = (global::Dental.Utils.Core.Converters.DataConverterBase<global::Microsoft.UI.Xaml.ElementTheme, global::Microsoft.UI.Xaml.ElementTheme>)instance;
            return that.IsOutputNullable;
        }
        private object get_19_DataConverterBase_IsInputNullable(object instance) {
            var that = (global::Dental.Utils.Core.Converters.DataConverterBase<global::Dental.Utils.WorkTypes.Json.ePresetType, global::Microsoft.UI.Xaml.Media.Brush>)instance;
            return that.IsInputNullable;
        }
        private object get_20_DataConverterBase_IsOutputNullable(object instance) {
            var that = (global::Dental.Utils.Core.Converters.DataConverterBase<global::Dental.Utils.WorkTypes.Json.ePresetType, global::Microsoft.UI.Xaml.Media.Brush>)instance;
            return that.IsOutputNullable;
        }
        private object get_21_DataConverterBase_IsInputNullable(object instance) {
            var that = (global::Dental.Utils.Core.Converters.DataConverterBase<global::System.String, global::Microsoft.UI.Xaml.Media.Geometry>)instance;
            return that.IsInputNullable;
        }
        private object get_22_DataConverterBase_IsOutputNullable(object instance) {
            var that = (global::Dental.Utils.Core.Converters.DataConverterBase<global::System.String, global::Microsoft.UI.Xaml.Media.Geometry>)instance;
            return that.IsOutputNullable;
        }
        private object get_23_DataConverterBase_IsInputNullable(object instance) {
            var that = (global::Dental.Utils.Core.Converters.DataConverterBase<global::Dental.Utils.Core.Tooth, global::Microsoft.UI.Xaml.Thickness>)instance;
            return that.IsInputNullable;
        }
        private object get_24_DataConverterBase_IsOutputNullable(object instance) {
            var that = (global::Dental.Utils.Core.Converters.DataConverterBase<global::Dental.Utils.Core.Tooth, global::Microsoft.UI.Xaml.Thickness>)instance;
            return that.IsOutputNullable;
        }
        private object get_25_AdvancedTextSlider_TextField(object instance) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            return that.TextField;
        }
        private void set_25_AdvancedTextSlider_TextField(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            that.TextField = (global::System.String)Value;
        }
        private object get_26_AdvancedTextSlider_Value(object instance) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            return that.Value;
        }
        private void set_26_AdvancedTextSlider_Value(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            that.Value = (global::System.Double)Value;
        }
        private object get_27_AdvancedTextSlider_StepSize(object instance) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            return that.StepSize;
        }
        private void set_27_AdvancedTextSlider_StepSize(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            that.StepSize = (global::System.Double)Value;
        }
        private object get_28_AdvancedTextSlider_MaxValue(object instance) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            return that.MaxValue;
        }
        private void set_28_AdvancedTextSlider_MaxValue(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            that.MaxValue = (global::System.Double)Value;
        }
        private object get_29_AdvancedTextSlider_MinValue(object instance) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            return that.MinValue;
        }
        private void set_29_AdvancedTextSlider_MinValue(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            that.MinValue = (global::System.Double)Value;
        }
        private object get_30_AdvancedTextSlider_Prefix(object instance) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            return that.Prefix;
        }
        private void set_30_AdvancedTextSlider_Prefix(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            that.Prefix = (global::System.String)Value;
        }
        private object get_31_AdvancedControlBase_Hold(object instance) {
            var that = (global::Dental.Utils.Controls.AdvancedControlBase)instance;
            return that.Hold;
        }
        private void set_31_AdvancedControlBase_Hold(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.AdvancedControlBase)instance;
            that.Hold = (global::System.Boolean)Value;
        }
        private object get_32_AdvancedTextSlider_Unit(object instance) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            return that.Unit;
        }
        private void set_32_AdvancedTextSlider_Unit(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            that.Unit = (global::System.String)Value;
        }
        private object get_33_AdvancedTextSlider_HalfWidth(object instance) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            return that.HalfWidth;
        }
        private void set_33_AdvancedTextSlider_HalfWidth(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            that.HalfWidth = (global::System.Boolean)Value;
        }
        private object get_34_AdvancedTextSlider_HasError(object instance) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            return that.HasError;
        }
        private void set_34_AdvancedTextSlider_HasError(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            that.HasError = (global::System.Boolean)Value;
        }
        private object get_35_AdvancedTextSlider_SliderColumnSpan(object instance) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            return that.SliderColumnSpan;
        }
        private void set_35_AdvancedTextSlider_SliderColumnSpan(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            that.SliderColumnSpan = (global::System.Int32)Value;
        }
        private object get_36_AdvancedTextSlider_CanPlus(object instance) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            return that.CanPlus;
        }
        private void set_36_AdvancedTextSlider_CanPlus(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            that.CanPlus = (global::System.Boolean)Value;
        }
        private object get_37_AdvancedTextSlider_CanMinus(object instance) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            return that.CanMinus;
        }
        private void set_37_AdvancedTextSlider_CanMinus(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            that.CanMinus = (global::System.Boolean)Value;
        }
        private object get_38_AdvancedTextSlider_SliderColumn(object instance) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            return that.SliderColumn;
        }
        private void set_38_AdvancedTextSlider_SliderColumn(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            that.SliderColumn = (global::System.Int32)Value;
        }
        private object get_39_AdvancedTextSlider_CustomMinLabel(object instance) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            return that.CustomMinLabel;
        }
        private void set_39_AdvancedTextSlider_CustomMinLabel(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            that.CustomMinLabel = (global::System.String)Value;
        }
        private object get_40_AdvancedTextSlider_CustomMaxLabel(object instance) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            return that.CustomMaxLabel;
        }
        private void set_40_AdvancedTextSlider_CustomMaxLabel(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.AdvancedTextSlider)instance;
            that.CustomMaxLabel = (global::System.String)Value;
        }
        private object get_41_AdvancedTextBox_Value(object instance) {
            var that = (global::Dental.Utils.Controls.AdvancedTextBox)instance;
            return that.Value;
        }
        private void set_41_AdvancedTextBox_Value(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.AdvancedTextBox)instance;
            that.Value = (global::System.String)Value;
        }
        private object get_42_AdvancedTextBox_Prefix(object instance) {
            var that = (global::Dental.Utils.Controls.AdvancedTextBox)instance;
            return that.Prefix;
        }
        private void set_42_AdvancedTextBox_Prefix(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.AdvancedTextBox)instance;
            that.Prefix = (global::System.String)Value;
        }
        private object get_43_TypedUserControl_Data(object instance) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.LECustomRegistrationVM>)instance;
            return that.Data;
        }
        private object get_44_TypedUserControl_TypedDataContext(object instance) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.LECustomRegistrationVM>)instance;
            return that.TypedDataContext;
        }
        private void set_44_TypedUserControl_TypedDataContext(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.LECustomRegistrationVM>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.LibEd.LECustomRegistrationVM)Value;
        }
        private object get_45_TypedUserControl_Data(object instance) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FilterItemVM>)instance;
            return that.Data;
        }
        private object get_46_TypedUserControl_TypedDataContext(object instance) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FilterItemVM>)instance;
            return that.TypedDataContext;
        }
        private void set_46_TypedUserControl_TypedDataContext(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FilterItemVM>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.FilterItemVM)Value;
        }
        private object get_47_TypedUserControl_Data(object instance) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Encode.EncodeLoadViewModel>)instance;
            return that.Data;
        }
        private object get_48_TypedUserControl_TypedDataContext(object instance) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Encode.EncodeLoadViewModel>)instance;
            return that.TypedDataContext;
        }
        private void set_48_TypedUserControl_TypedDataContext(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Encode.EncodeLoadViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.Encode.EncodeLoadViewModel)Value;
        }
        private object get_49_TypedUserControl_Data(object instance) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSPresetVM>)instance;
            return that.Data;
        }
        private object get_50_TypedUserControl_TypedDataContext(object instance) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSPresetVM>)instance;
            return that.TypedDataContext;
        }
        private void set_50_TypedUserControl_TypedDataContext(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSPresetVM>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.PrSt.PSPresetVM)Value;
        }
        private object get_51_TypedUserControl_Data(object instance) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.CustomMaterialExpand>)instance;
            return that.Data;
        }
        private object get_52_TypedUserControl_TypedDataContext(object instance) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.CustomMaterialExpand>)instance;
            return that.TypedDataContext;
        }
        private void set_52_TypedUserControl_TypedDataContext(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.CustomMaterialExpand>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.Expands.CustomMaterialExpand)Value;
        }
        private object get_53_TypedUserControl_Data(object instance) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.CustomPrinterExpand>)instance;
            return that.Data;
        }
        private object get_54_TypedUserControl_TypedDataContext(object instance) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.CustomPrinterExpand>)instance;
            return that.TypedDataContext;
        }
        private void set_54_TypedUserControl_TypedDataContext(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.CustomPrinterExpand>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.Expands.CustomPrinterExpand)Value;
        }
        private object get_55_TypedUserControl_Data(object instance) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.SetMaterialsExpand>)instance;
            return that.Data;
        }
        private object get_56_TypedUserControl_TypedDataContext(object instance) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.SetMaterialsExpand>)instance;
            return that.TypedDataContext;
        }
        private void set_56_TypedUserControl_TypedDataContext(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.SetMaterialsExpand>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.Expands.SetMaterialsExpand)Value;
        }
        private object get_57_TypedUserControl_Data(object instance) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.MonoblockExpand>)instance;
            return that.Data;
        }
        private object get_58_TypedUserControl_TypedDataContext(object instance) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.MonoblockExpand>)instance;
            return that.TypedDataContext;
        }
        private void set_58_TypedUserControl_TypedDataContext(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.MonoblockExpand>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.Expands.MonoblockExpand)Value;
        }
        private object get_59_TypedUserControl_Data(object instance) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.SolbenorSettingsExpand>)instance;
            return that.Data;
        }
        private object get_60_TypedUserControl_TypedDataContext(object instance) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.SolbenorSettingsExpand>)instance;
            return that.TypedDataContext;
        }
        private void set_60_TypedUserControl_TypedDataContext(object instance, object Value) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.SolbenorSettingsExpand>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.Expands.SolbenorSettingsExpand)Value;
        }
        private object get_61_TypedUserControl_Data(object instance) {
            var that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.SupportStructurePresetEditingExpand>)instance;
            return that.Data;
        }
    }
}

#pragma warning restore 1591
