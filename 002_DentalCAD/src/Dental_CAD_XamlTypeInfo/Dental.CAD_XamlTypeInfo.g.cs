#pragma warning disable 1591

namespace Dental.CAD.Dental_CAD_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private void StaticInitializer_882_Collection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::OxyPlot.Controls.TrackerDefinition>).TypeHandle);

        }
        private void StaticInitializer_883_TrackerDefinition()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::OxyPlot.Controls.TrackerDefinition).TypeHandle);

        }
        private void StaticInitializer_886_InputSystemCursorShape()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Input.InputSystemCursorShape).TypeHandle);

        }
        private void StaticInitializer_887_ErrorLabel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.UserControls.ErrorLabel).TypeHandle);

        }
        private void StaticInitializer_888_AsyncButtonHelperLabel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.UserControls.AsyncButtonHelperLabel).TypeHandle);

        }
        private void StaticInitializer_889_AsyncButtonHelper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.AsyncButtonHelper).TypeHandle);

        }
        private void StaticInitializer_890_PSSetupControlView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.PrSt.PSSetupControlView).TypeHandle);

        }
        private void StaticInitializer_891_PSSetupControlViewT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.PrSt.PSSetupControlViewT).TypeHandle);

        }
        private void StaticInitializer_892_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSSetupControl>).TypeHandle);

        }
        private void StaticInitializer_893_PSSetupControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.PrSt.PSSetupControl).TypeHandle);

        }
        private void StaticInitializer_894_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.PrSt.PSSetupControl>).TypeHandle);

        }
        private void StaticInitializer_895_IconTextButton()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.IconTextButton).TypeHandle);

        }
        private void StaticInitializer_896_VerticalConnector()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.UserControls.VerticalConnector).TypeHandle);

        }
        private void StaticInitializer_897_FittingCategoryToColorConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FittingCategoryToColorConverter).TypeHandle);

        }
        private void StaticInitializer_898_OneWayConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Core.Converters.OneWayConverter<global::Dental.VisLib.Models.TeethMasterModel.Category, global::Microsoft.UI.Xaml.Media.SolidColorBrush>).TypeHandle);

        }
        private void StaticInitializer_899_DataConverterBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Core.Converters.DataConverterBase<global::Dental.VisLib.Models.TeethMasterModel.Category, global::Microsoft.UI.Xaml.Media.SolidColorBrush>).TypeHandle);

        }
        private void StaticInitializer_900_BoolToFontWeightConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.BoolToFontWeightConverter).TypeHandle);

        }
        private void StaticInitializer_901_DataConverterBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Core.Converters.DataConverterBase<bool, global::Windows.UI.Text.FontWeight>).TypeHandle);

        }
        private void StaticInitializer_902_BoolToTeethmasterBackgroundColorConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::BoolToTeethmasterBackgroundColorConverter).TypeHandle);

        }
        private void StaticInitializer_903_OneWayConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Core.Converters.OneWayConverter<bool, global::Microsoft.UI.Xaml.Media.SolidColorBrush>).TypeHandle);

        }
        private void StaticInitializer_904_DataConverterBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Core.Converters.DataConverterBase<bool, global::Microsoft.UI.Xaml.Media.SolidColorBrush>).TypeHandle);

        }
        private void StaticInitializer_905_ComboBoxItemTemplateSelector()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.ComboBoxItemTemplateSelector).TypeHandle);

        }
        private void StaticInitializer_906_HeaderRowComboBox()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.HeaderRowComboBox).TypeHandle);

        }
        private void StaticInitializer_909_AsyncIconButtonControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.AsyncIconButtonControl).TypeHandle);

        }
        private void StaticInitializer_910_EState()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.EState).TypeHandle);

        }
        private void StaticInitializer_913_DemoPageT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DemoPageT).TypeHandle);

        }
        private void StaticInitializer_914_TypedPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.DemoPageViewModel>).TypeHandle);

        }
        private void StaticInitializer_915_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.DemoPageViewModel>).TypeHandle);

        }
        private void StaticInitializer_916_DemoPageViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.DemoPageViewModel).TypeHandle);

        }
        private void StaticInitializer_917_DemoPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DemoPage).TypeHandle);

        }
        private void StaticInitializer_918_StateIconConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.StateIconConverter).TypeHandle);

        }
        private void StaticInitializer_919_ReliabilityToColorConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ReliabilityToColorConverter).TypeHandle);

        }
        private void StaticInitializer_920_OneWayConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Core.Converters.OneWayConverter<object, global::Microsoft.UI.Xaml.Media.SolidColorBrush>).TypeHandle);

        }
        private void StaticInitializer_921_DataConverterBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Core.Converters.DataConverterBase<object, global::Microsoft.UI.Xaml.Media.SolidColorBrush>).TypeHandle);

        }
        private void StaticInitializer_922_D3DViewerPanel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.VisLibPP.UserControls.D3DViewerPanel).TypeHandle);

        }
        private void StaticInitializer_923_IconPressButton3()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.IconPressButton3).TypeHandle);

        }
        private void StaticInitializer_924_Nullable()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Nullable<global::System.Boolean>).TypeHandle);

        }
        private void StaticInitializer_925_AdvancedRangeSlider()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.AdvancedRangeSlider).TypeHandle);

        }
        private void StaticInitializer_926_PercentValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PercentValueConverter).TypeHandle);

        }
        private void StaticInitializer_927_SymbolTextButton()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.SymbolTextButton).TypeHandle);

        }
        private void StaticInitializer_929_LicensePageT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::LicensePageT).TypeHandle);

        }
        private void StaticInitializer_930_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LicensePageViewModel>).TypeHandle);

        }
        private void StaticInitializer_931_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.LicensePageViewModel>).TypeHandle);

        }
        private void StaticInitializer_932_LicensePageViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.LicensePageViewModel).TypeHandle);

        }
        private void StaticInitializer_933_LicensePage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::LicensePage).TypeHandle);

        }
        private void StaticInitializer_934_AdvancedNamedSlider()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.AdvancedNamedSlider).TypeHandle);

        }
        private void StaticInitializer_935_SidebarControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.SidebarControl).TypeHandle);

        }
        private void StaticInitializer_936_EFlyInLocation()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.SidebarControl.EFlyInLocation).TypeHandle);

        }
        private void StaticInitializer_937_EFlyInSize()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.SidebarControl.EFlyInSize).TypeHandle);

        }
        private void StaticInitializer_938_UIPropertyS()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<global::System.Boolean>).TypeHandle);

        }
        private void StaticInitializer_939_UIPropertyBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<global::System.Boolean>).TypeHandle);

        }
        private void StaticInitializer_940_PropertyBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.ManagedProperties.PropertyBase<global::System.Boolean>).TypeHandle);

        }
        private void StaticInitializer_942_ColorPicker()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ColorPicker).TypeHandle);

        }
        private void StaticInitializer_943_ColorSpectrumComponents()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ColorSpectrumComponents).TypeHandle);

        }
        private void StaticInitializer_944_ColorSpectrumShape()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ColorSpectrumShape).TypeHandle);

        }
        private void StaticInitializer_945_Nullable()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Nullable<global::Windows.UI.Color>).TypeHandle);

        }
        private void StaticInitializer_946_XDataGrid()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.XDataGrid).TypeHandle);

        }
        private void StaticInitializer_947_DataGrid()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGrid).TypeHandle);

        }
        private void StaticInitializer_948_DataGridSelectionMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode).TypeHandle);

        }
        private void StaticInitializer_950_IEnumerable()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.IEnumerable).TypeHandle);

        }
        private void StaticInitializer_951_ObservableCollection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>).TypeHandle);

        }
        private void StaticInitializer_952_Collection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>).TypeHandle);

        }
        private void StaticInitializer_953_DataGridColumn()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn).TypeHandle);

        }
        private void StaticInitializer_955_Nullable()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Nullable<global::CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection>).TypeHandle);

        }
        private void StaticInitializer_956_DataGridSortDirection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection).TypeHandle);

        }
        private void StaticInitializer_957_DataGridLength()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridLength).TypeHandle);

        }
        private void StaticInitializer_958_DataGridClipboardCopyMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridClipboardCopyMode).TypeHandle);

        }
        private void StaticInitializer_959_DataGridGridLinesVisibility()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility).TypeHandle);

        }
        private void StaticInitializer_960_DataGridHeadersVisibility()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility).TypeHandle);

        }
        private void StaticInitializer_962_DataGridRowDetailsVisibilityMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridRowDetailsVisibilityMode).TypeHandle);

        }
        private void StaticInitializer_963_ObservableCollection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::Microsoft.UI.Xaml.Style>).TypeHandle);

        }
        private void StaticInitializer_964_Collection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::Microsoft.UI.Xaml.Style>).TypeHandle);

        }
        private void StaticInitializer_965_IList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.IList).TypeHandle);

        }
        private void StaticInitializer_966_XDataGridTemplateColumn()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.XDataGridTemplateColumn).TypeHandle);

        }
        private void StaticInitializer_967_DataGridTemplateColumn()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridTemplateColumn).TypeHandle);

        }
        private void StaticInitializer_968_IconFlyoutButton()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.IconFlyoutButton).TypeHandle);

        }
        private void StaticInitializer_970_PointCollectionConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.PointCollectionConverter).TypeHandle);

        }
        private void StaticInitializer_971_OneWayConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Core.Converters.OneWayConverter<global::System.Collections.Generic.IEnumerable<global::Windows.Foundation.Point>, global::Microsoft.UI.Xaml.Media.PointCollection>).TypeHandle);

        }
        private void StaticInitializer_972_DataConverterBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Collections.Generic.IEnumerable<global::Windows.Foundation.Point>, global::Microsoft.UI.Xaml.Media.PointCollection>).TypeHandle);

        }
        private void StaticInitializer_973_DimensionArrowUI()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.DimensionArrowUI).TypeHandle);

        }
        private void StaticInitializer_974_DimensionArrowUIT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.DimensionArrowUIT).TypeHandle);

        }
        private void StaticInitializer_975_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.Controls.DimensionArrow>).TypeHandle);

        }
        private void StaticInitializer_976_DimensionArrow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.DimensionArrow).TypeHandle);

        }
        private void StaticInitializer_977_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.Utils.Controls.DimensionArrow>).TypeHandle);

        }
        private void StaticInitializer_978_AngleArrowUI()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.AngleArrowUI).TypeHandle);

        }
        private void StaticInitializer_979_AngleArrowUIT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.AngleArrowUIT).TypeHandle);

        }
        private void StaticInitializer_980_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.Controls.AngleArrow>).TypeHandle);

        }
        private void StaticInitializer_981_AngleArrow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.AngleArrow).TypeHandle);

        }
        private void StaticInitializer_982_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.Utils.Controls.AngleArrow>).TypeHandle);

        }
        private void MapAdd_0_XamlControlsResources(object instance, object key, object item) {
            global::System.Collections.Generic.IDictionary<object, object> collection = (global::System.Collections.Generic.IDictionary<object, object>)instance;
            object mapKey = key;
            object mapItem = item;
            collection.Add(mapKey, mapItem);
        }
        private void MapAdd_4_DynamicControls(object instance, object key, object item) {
            global::System.Collections.Generic.IDictionary<object, object> collection = (global::System.Collections.Generic.IDictionary<object, object>)instance;
            object mapKey = key;
            object mapItem = item;
            collection.Add(mapKey, mapItem);
        }
        private void VectorAdd_683_IList(object instance, object item) {
            global::System.Collections.Generic.ICollection<object> collection = (global::System.Collections.Generic.ICollection<object>)instance;
            object collectionItem = item;
            collection.Add(collectionItem);
        }
        private void VectorAdd_818_IList(object instance, object item) {
            global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Controls.TreeViewNode> collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Controls.TreeViewNode>)instance;
            global::Microsoft.UI.Xaml.Controls.TreeViewNode collectionItem = (global::Microsoft.UI.Xaml.Controls.TreeViewNode)item;
            collection.Add(collectionItem);
        }
        private void VectorAdd_881_ObservableCollection(object instance, object item) {
            global::System.Collections.Generic.ICollection<global::OxyPlot.Controls.TrackerDefinition> collection = (global::System.Collections.Generic.ICollection<global::OxyPlot.Controls.TrackerDefinition>)instance;
            global::OxyPlot.Controls.TrackerDefinition collectionItem = (global::OxyPlot.Controls.TrackerDefinition)item;
            collection.Add(collectionItem);
        }
        private void VectorAdd_882_Collection(object instance, object item) {
            global::System.Collections.Generic.ICollection<global::OxyPlot.Controls.TrackerDefinition> collection = (global::System.Collections.Generic.ICollection<global::OxyPlot.Controls.TrackerDefinition>)instance;
            global::OxyPlot.Controls.TrackerDefinition collectionItem = (global::OxyPlot.Controls.TrackerDefinition)item;
            collection.Add(collectionItem);
        }
        private void VectorAdd_951_ObservableCollection(object instance, object item) {
            global::System.Collections.Generic.ICollection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn> collection = (global::System.Collections.Generic.ICollection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>)instance;
            global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn collectionItem = (global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)item;
            collection.Add(collectionItem);
        }
        private void VectorAdd_952_Collection(object instance, object item) {
            global::System.Collections.Generic.ICollection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn> collection = (global::System.Collections.Generic.ICollection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>)instance;
            global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn collectionItem = (global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)item;
            collection.Add(collectionItem);
        }
        private void VectorAdd_963_ObservableCollection(object instance, object item) {
            global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Style> collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Style>)instance;
            global::Microsoft.UI.Xaml.Style collectionItem = (global::Microsoft.UI.Xaml.Style)item;
            collection.Add(collectionItem);
        }
        private void VectorAdd_964_Collection(object instance, object item) {
            global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Style> collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Style>)instance;
            global::Microsoft.UI.Xaml.Style collectionItem = (global::Microsoft.UI.Xaml.Style)item;
            collection.Add(collectionItem);
        }
    }
}

#pragma warning restore 1591
