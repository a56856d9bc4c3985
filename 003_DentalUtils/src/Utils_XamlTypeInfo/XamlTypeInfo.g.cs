namespace Dental.Utils.Utils_XamlTypeInfo
{
    /// <summary>
    /// XamlTypeInfoProvider
    /// </summary>
    internal partial class XamlTypeInfoProvider
    {
        private int LookupTypeIndexByName(string typeName)
        {
            if (null == _typeNameTable)
            {
                InitTypeTables();
            }
            for (int i=0; i<_typeNameTable.Length; i++)
            {
                if (0==global::System.StringComparer.Ordinal.Compare(_typeNameTable[i], typeName))
                {
                    return i;
                }
            }
            return -1;
        }

        private int LookupTypeIndexByType(global::System.Type type)
        {
            if (null == _typeTable)
            {
                InitTypeTables();
            }
            for (int i=0; i<_typeTable.Length; i++)
            {
                if (type == _typeTable[i])
                {
                    return i;
                }
            }
            return -1;
        }

        private object Activate_4_WrapperBase() { return new global::Dental.Utils.MVVM.WrapperBase(); }

        private object Activate_6_AngleArrow() { return new global::Dental.Utils.Controls.AngleArrow(); }

        private object Activate_8_PointCollectionConverter() { return new global::Dental.Utils.Controls.PointCollectionConverter(); }

        private object Activate_12_AngleArrowUI() { return new global::Dental.Utils.Controls.AngleArrowUI(); }

        private object Activate_13_Base64Image() { return new global::Dental.Utils.Controls.Base64Image(); }

        private object Activate_15_ControlledMenuFlyout() { return new global::Dental.Utils.Controls.ControlledMenuFlyout(); }

        private object Activate_20_DimensionArrow() { return new global::Dental.Utils.Controls.DimensionArrow(); }

        private object Activate_21_SetVisibilityConverter() { return new global::Dental.Utils.Controls.SetVisibilityConverter(); }

        private object Activate_23_DimensionArrowUI() { return new global::Dental.Utils.Controls.DimensionArrowUI(); }

        private object Activate_32_ImageLoader() { return new global::Dental.Utils.Controls.ImageLoader(); }

        private object Activate_33_IconFlyoutButton() { return new global::Dental.Utils.Controls.IconFlyoutButton(); }

        private object Activate_35_IconPressButton() { return new global::Dental.Utils.Controls.IconPressButton(); }

        private object Activate_36_IconPressButton3() { return new global::Dental.Utils.Controls.IconPressButton3(); }

        private object Activate_38_IconTextButton() { return new global::Dental.Utils.Controls.IconTextButton(); }

        private object Activate_40_IconToggleButton() { return new global::Dental.Utils.Controls.IconToggleButton(); }

        private object Activate_41_MenuFlyoutCheckboxItem() { return new global::Dental.Utils.Controls.MenuFlyoutCheckboxItem(); }

        private object Activate_43_MenuFlyoutSliderItem() { return new global::Dental.Utils.Controls.MenuFlyoutSliderItem(); }

        private object Activate_44_Rasterizer() { return new global::Dental.Utils.Controls.Rasterizer(); }

        private object Activate_46_RasterizerPresenter() { return new global::Dental.Utils.Controls.RasterizerPresenter(); }

        private object Activate_47_ProgressBar() { return new global::Microsoft.UI.Xaml.Controls.ProgressBar(); }

        private object Activate_51_SplashScreen() { return new global::Dental.Utils.Controls.SplashScreen(); }

        private object Activate_55_SymbolTextButton() { return new global::Dental.Utils.Controls.SymbolTextButton(); }

        private object Activate_58_ToothSchemaControl() { return new global::Dental.Utils.Controls.ToothSchemaControl(); }

        private object Activate_62_CheckUpdateCtrlViewModel() { return new global::Dental.Utils.License.CheckUpdateCtrlViewModel(); }

        private object Activate_64_ResourceConverter() { return new global::Dental.Utils.Controls.ResourceConverter(); }

        private object Activate_65_CheckUpdateCtrl() { return new global::Dental.Utils.License.CheckUpdateCtrl(); }

        private object Activate_69_ActivationViewModel() { return new global::Dental.Utils.ViewModels.ActivationViewModel(); }

        private object Activate_71_ViewModelWithHelp() { return new global::Dental.Manager.ViewModels.ViewModelWithHelp(); }

        private object Activate_72_Marginizer() { return new global::Dental.Utils.Controls.Marginizer(); }

        private object Activate_75_LicenseKeyActivationControl() { return new global::Dental.Utils.UserControls.LicenseKeyActivationControl(); }

        private object Activate_83_XDataGrid() { return new global::Dental.Utils.Controls.XDataGrid(); }

        private object Activate_84_DataGrid() { return new global::CommunityToolkit.WinUI.UI.Controls.DataGrid(); }

        private object Activate_89_ObservableCollection()
        {
            return new global::System.Collections.ObjectModel.ObservableCollection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>();
        }

        private object Activate_90_Collection()
        {
            return new global::System.Collections.ObjectModel.Collection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>();
        }

        private object Activate_104_ObservableCollection()
        {
            return new global::System.Collections.ObjectModel.ObservableCollection<global::Microsoft.UI.Xaml.Style>();
        }

        private object Activate_105_Collection()
        {
            return new global::System.Collections.ObjectModel.Collection<global::Microsoft.UI.Xaml.Style>();
        }

        private object Activate_107_XDataGridTemplateColumn() { return new global::Dental.Utils.Controls.XDataGridTemplateColumn(); }

        private object Activate_108_DataGridTemplateColumn() { return new global::CommunityToolkit.WinUI.UI.Controls.DataGridTemplateColumn(); }

        private object Activate_109_ActivationPage() { return new global::Dental.Utils.Pages.ActivationPage(); }

        private object Activate_115_AsyncInitViewModel() { return new global::Dental.Utils.ViewModels.AsyncInitViewModel(); }

        private object Activate_116_SuccessLabel() { return new global::Dental.Utils.UserControls.SuccessLabel(); }

        private object Activate_117_WarningLabel() { return new global::Dental.Utils.UserControls.WarningLabel(); }

        private object Activate_118_SettingsAccountsPage() { return new global::Dental.Utils.Pages.SettingsAccountsPage(); }

        private object Activate_122_FeedbackViewModel() { return new global::Dental.Utils.ViewModels.FeedbackViewModel(); }

        private object Activate_123_SettingsFeedbackPage() { return new global::Dental.Utils.Pages.SettingsFeedbackPage(); }

        private object Activate_127_HelpdeskViewModel() { return new global::Dental.Utils.ViewModels.HelpdeskViewModel(); }

        private object Activate_128_SettingsHelpdeskPage() { return new global::Dental.Utils.Pages.SettingsHelpdeskPage(); }

        private object Activate_129_SettingsInfoPage() { return new global::Dental.Utils.Pages.SettingsInfoPage(); }

        private object Activate_130_SettingsInhouseMillingPage() { return new global::Dental.Utils.Pages.SettingsInhouseMillingPage(); }

        private object Activate_135_LocalCacheViewModel() { return new global::Dental.Utils.ViewModels.LocalCacheViewModel(); }

        private object Activate_136_InfoLabel() { return new global::Dental.Utils.UserControls.InfoLabel(); }

        private object Activate_137_ProgressRing() { return new global::Microsoft.UI.Xaml.Controls.ProgressRing(); }

        private object Activate_139_SettingsLocalCachePage() { return new global::Dental.Utils.Pages.SettingsLocalCachePage(); }

        private object Activate_142_AppCategoryToStringConverter() { return new global::Dental.Utils.Controls.AppCategoryToStringConverter(); }

        private object Activate_145_CustomTitleBarControl() { return new global::Dental.Utils.UserControls.CustomTitleBarControl(); }

        private object Activate_150_SidebarControlManagerDefault() { return new global::Dental.Utils.Controls.SidebarControlManagerDefault(); }

        private object Activate_151_SidebarControl() { return new global::Dental.Utils.Controls.SidebarControl(); }

        private object Activate_155_SettingsExternalProgram() { return new global::Dental.Utils.UserControls.SettingsExternalProgram(); }

        private object Activate_158_ExternalProgramModel() { return new global::Dental.Utils.Models.ExternalProgramModel(); }

        private object Activate_160_SettingsPage() { return new global::Dental.Utils.Pages.SettingsPage(); }

        private object Activate_161_AdvancedNamedSlider() { return new global::Dental.Utils.Controls.AdvancedNamedSlider(); }

        private object Activate_163_SettingsPersonalizationPage() { return new global::Dental.Utils.Pages.SettingsPersonalizationPage(); }

        private object Activate_164_CheckBoxMessageDialogControl() { return new global::Dental.Utils.Popups.CheckBoxMessageDialogControl(); }

        private object Activate_170_ContentBoxViewModelBase() { return new global::Dental.Utils.Popups.ContentBoxViewModelBase(); }

        private object Activate_171_ContentBoxDefaultControl() { return new global::Dental.Utils.Popups.ContentBoxDefaultControl(); }

        private object Activate_172_ContentDialog3Options() { return new global::Dental.Utils.Popups.ContentDialog3Options(); }

        private object Activate_174_ContentDialog4OptionsWithCheckbox() { return new global::Dental.Utils.Popups.ContentDialog4OptionsWithCheckbox(); }

        private object Activate_175_ContentDialogTextField() { return new global::Dental.Utils.Popups.ContentDialogTextField(); }

        private object Activate_177_SettingsExportOptionsDialogControl() { return new global::Dental.Utils.Popups.SettingsExportOptionsDialogControl(); }

        private object Activate_178_VerticalContentDialogControl() { return new global::Dental.Utils.Popups.VerticalContentDialogControl(); }

        private object Activate_179_ParameterList() { return new global::Dental.Utils.Controls.ParameterList(); }

        private object Activate_180_TypeTemplateSelector() { return new global::Dental.Utils.Controls.TypeTemplateSelector(); }

        private object Activate_182_NumericUpDownDouble() { return new global::Dental.Utils.Controls.NumericUpDownDouble(); }

        private object Activate_183_NumericUpDownInt() { return new global::Dental.Utils.Controls.NumericUpDownInt(); }

        private object Activate_184_AdvancedTextSlider() { return new global::Dental.Utils.Controls.AdvancedTextSlider(); }

        private object Activate_185_AdvancedRangeSlider() { return new global::Dental.Utils.Controls.AdvancedRangeSlider(); }

        private object Activate_186_AdvancedTextBox() { return new global::Dental.Utils.Controls.AdvancedTextBox(); }

        private object Activate_187_ToothWorktypeViewControl() { return new global::Dental.Utils.Controls.ToothWorktypeViewControl(); }

        private object Activate_188_Tooth() { return new global::Dental.Utils.Core.Tooth(); }

        private object Activate_189_ColorPickerControl() { return new global::Dental.Utils.Controls.ColorPickerControl(); }

        private object Activate_191_FlipControl() { return new global::Dental.Utils.Controls.FlipControl(); }

        private object Activate_198_IconButton() { return new global::Dental.Utils.Controls.IconButton(); }

        private object Activate_199_TileRadioButtonControl() { return new global::Dental.Utils.Controls.TileRadioButtonControl(); }

        private object Activate_200_ImageExExtendedControl() { return new global::Dental.Utils.Controls.ImageExExtendedControl(); }

        private object Activate_201_ImageEx() { return new global::ImageEx.ImageEx(); }

        private object Activate_205_BreadcrumbButton() { return new global::Dental.Utils.Controls.BreadcrumbButton(); }

        private object Activate_206_LayoutTransformer() { return new global::Dental.Utils.Controls.LayoutTransformer(); }

        private object Activate_208_NumericBoxWithUnits() { return new global::Dental.Utils.Controls.NumericBoxWithUnits(); }

        private object Activate_210_ColorPicker() { return new global::Microsoft.UI.Xaml.Controls.ColorPicker(); }

        private object Activate_215_FixedRangeSelector() { return new global::Dental.Utils.Controls.FixedRangeSelector(); }

        private object Activate_219_AccountActivationViewModel() { return new global::Dental.Utils.ViewModels.AccountActivationViewModel(); }

        private object Activate_221_AccountActivationControl() { return new global::Dental.Utils.UserControls.AccountActivationControl(); }

        private object Activate_222_ActivationControl() { return new global::Dental.Utils.UserControls.ActivationControl(); }

        private object Activate_223_AsyncButtonHelperLabel() { return new global::Dental.Utils.UserControls.AsyncButtonHelperLabel(); }

        private object Activate_224_AsyncButtonHelper() { return new global::Dental.Utils.MVVM.AsyncButtonHelper(); }

        private object Activate_228_ExternalSoftwareViewModelBase() { return new global::Dental.Utils.ViewModels.ExternalSoftwareViewModelBase(); }

        private object Activate_229_CADSelectionControl() { return new global::Dental.Utils.UserControls.CADSelectionControl(); }

        private object Activate_230_List()
        {
            return new global::System.Collections.Generic.List<global::Dental.Utils.WorkTypes.Json.WorkType>();
        }

        private object Activate_231_WorkType() { return new global::Dental.Utils.WorkTypes.Json.WorkType(); }

        private object Activate_232_ConfigObject()
        {
            return new global::Dental.Utils.WorkTypes.Json.ConfigObject<string>();
        }

        private object Activate_233_Dictionary()
        {
            return new global::System.Collections.Generic.Dictionary<int, global::Dental.Utils.WorkTypes.Json.Layer>();
        }

        private object Activate_234_Layer() { return new global::Dental.Utils.WorkTypes.Json.Layer(); }

        private object Activate_237_List()
        {
            return new global::System.Collections.Generic.List<global::Dental.Utils.WorkTypes.Json.PropertyConnectedWorkType>();
        }

        private object Activate_238_PropertyConnectedWorkType() { return new global::Dental.Utils.WorkTypes.Json.PropertyConnectedWorkType(); }

        private object Activate_239_List()
        {
            return new global::System.Collections.Generic.List<global::Dental.Utils.WorkTypes.Json.Translation>();
        }

        private object Activate_240_Translation() { return new global::Dental.Utils.WorkTypes.Json.Translation(); }

        private object Activate_244_Configuration() { return new global::Dental.Utils.WorkTypes.Json.Configuration(); }

        private object Activate_246_CAMSelectionControl() { return new global::Dental.Utils.UserControls.CAMSelectionControl(); }

        private object Activate_247_TestAutomationConsole() { return new global::Dental.Utils.UserControls.TestAutomationConsole(); }

        private object Activate_251_TestAutomationConsoleVM() { return new global::Dental.Utils.ViewModels.TestAutomationConsoleVM(); }

        private object Activate_252_ErrorLabel() { return new global::Dental.Utils.UserControls.ErrorLabel(); }

        private object Activate_253_BoolToColorConverter() { return new global::Dental.Utils.Controls.BoolToColorConverter(); }

        private object Activate_256_InvertBoolConverter() { return new global::Dental.Utils.Controls.InvertBoolConverter(); }

        private object Activate_258_ActivationTypeToTextConverter() { return new global::Dental.Utils.Controls.ActivationTypeToTextConverter(); }

        private object Activate_261_ActivationTypeToImageConverter() { return new global::Dental.Utils.Controls.ActivationTypeToImageConverter(); }

        private object Activate_262_ScannerControl() { return new global::Dental.Utils.UserControls.ScannerControl(); }

        private object Activate_266_DefaultLoginViewModel() { return new global::Dental.Utils.ViewModels.DefaultLoginViewModel(); }

        private object Activate_268_SetPasswordRevealModeConverter() { return new global::Dental.Utils.Controls.SetPasswordRevealModeConverter(); }

        private object Activate_269_LoginControl() { return new global::Dental.Utils.UserControls.LoginControl(); }

        private object Activate_271_LoginControlCad() { return new global::Dental.Utils.UserControls.LoginControlCad(); }

        private object Activate_273_ModelCreatorSelectionControl() { return new global::Dental.Utils.UserControls.ModelCreatorSelectionControl(); }

        private object Activate_277_MultichoiceDialogVM() { return new global::Dental.Utils.ViewModels.MultichoiceDialogVM(); }

        private object Activate_278_MultichoiceDialog() { return new global::Dental.Utils.UserControls.MultichoiceDialog(); }

        private object Activate_282_WorktypeDefinitionParametersVM() { return new global::Dental.Utils.ViewModels.WorktypeDefinitionParametersVM(); }

        private object Activate_286_ExpanderControl() { return new global::Dental.Utils.Controls.ExpanderControl(); }

        private object Activate_288_ParametersControl() { return new global::Dental.Utils.UserControls.ParametersControl(); }

        private object Activate_292_ProgramSelectionVM() { return new global::Dental.Utils.ViewModels.ProgramSelectionVM(); }

        private object Activate_293_ProgramSelectionControl() { return new global::Dental.Utils.UserControls.ProgramSelectionControl(); }

        private object Activate_294_ProgressLabel() { return new global::Dental.Utils.UserControls.ProgressLabel(); }

        private object Activate_298_RegistrationViewModel() { return new global::Dental.Utils.ViewModels.RegistrationViewModel(); }

        private object Activate_299_RegistrationControl() { return new global::Dental.Utils.UserControls.RegistrationControl(); }

        private object Activate_303_ResetPasswordViewModel() { return new global::Dental.Utils.ViewModels.ResetPasswordViewModel(); }

        private object Activate_304_ResetPasswordControl() { return new global::Dental.Utils.UserControls.ResetPasswordControl(); }

        private object Activate_306_ScannerSelectionControl() { return new global::Dental.Utils.UserControls.ScannerSelectionControl(); }

        private object Activate_307_VerticalConnector() { return new global::Dental.Utils.UserControls.VerticalConnector(); }

        private object Activate_310_WorkTypeControl() { return new global::Dental.Utils.UserControls.WorkTypeControl(); }

        private object Activate_312_TreatmentStatusConverter() { return new global::Dental.Utils.Controls.TreatmentStatusConverter(); }

        private object Activate_315_WorkTypeGroupControl() { return new global::Dental.Utils.UserControls.WorkTypeGroupControl(); }

        private object Activate_316_TreeViewNode() { return new global::Microsoft.UI.Xaml.Controls.TreeViewNode(); }

        private void StaticInitializer_0_AngleArrowUIT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.AngleArrowUIT).TypeHandle);
        }

        private void StaticInitializer_1_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.Controls.AngleArrow>).TypeHandle);
        }

        private void StaticInitializer_3_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.Utils.Controls.AngleArrow>).TypeHandle);
        }

        private void StaticInitializer_4_WrapperBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.WrapperBase).TypeHandle);
        }

        private void StaticInitializer_6_AngleArrow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.AngleArrow).TypeHandle);
        }

        private void StaticInitializer_7_PropertyChangedBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.PropertyChangedBase).TypeHandle);
        }

        private void StaticInitializer_8_PointCollectionConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.PointCollectionConverter).TypeHandle);
        }

        private void StaticInitializer_9_OneWayConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Core.Converters.OneWayConverter<global::System.Collections.Generic.IEnumerable<global::Windows.Foundation.Point>, global::Microsoft.UI.Xaml.Media.PointCollection>).TypeHandle);
        }

        private void StaticInitializer_10_DataConverterBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Collections.Generic.IEnumerable<global::Windows.Foundation.Point>, global::Microsoft.UI.Xaml.Media.PointCollection>).TypeHandle);
        }

        private void StaticInitializer_12_AngleArrowUI()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.AngleArrowUI).TypeHandle);
        }

        private void StaticInitializer_13_Base64Image()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.Base64Image).TypeHandle);
        }

        private void StaticInitializer_15_ControlledMenuFlyout()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.ControlledMenuFlyout).TypeHandle);
        }

        private void StaticInitializer_17_DimensionArrowUIT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.DimensionArrowUIT).TypeHandle);
        }

        private void StaticInitializer_18_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.Controls.DimensionArrow>).TypeHandle);
        }

        private void StaticInitializer_19_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.Utils.Controls.DimensionArrow>).TypeHandle);
        }

        private void StaticInitializer_20_DimensionArrow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.DimensionArrow).TypeHandle);
        }

        private void StaticInitializer_21_SetVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.SetVisibilityConverter).TypeHandle);
        }

        private void StaticInitializer_22_CompositeConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Core.Converters.CompositeConverter).TypeHandle);
        }

        private void StaticInitializer_23_DimensionArrowUI()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.DimensionArrowUI).TypeHandle);
        }

        private void StaticInitializer_24_IconButtonBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.IconButtonBase).TypeHandle);
        }

        private void StaticInitializer_27_IRelayCommand()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand).TypeHandle);
        }

        private void StaticInitializer_29_GridLength()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.GridLength).TypeHandle);
        }

        private void StaticInitializer_30_ValueType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.ValueType).TypeHandle);
        }

        private void StaticInitializer_31_Thickness()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Thickness).TypeHandle);
        }

        private void StaticInitializer_32_ImageLoader()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.ImageLoader).TypeHandle);
        }

        private void StaticInitializer_33_IconFlyoutButton()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.IconFlyoutButton).TypeHandle);
        }

        private void StaticInitializer_35_IconPressButton()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.IconPressButton).TypeHandle);
        }

        private void StaticInitializer_36_IconPressButton3()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.IconPressButton3).TypeHandle);
        }

        private void StaticInitializer_37_Nullable()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Nullable<bool>).TypeHandle);
        }

        private void StaticInitializer_38_IconTextButton()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.IconTextButton).TypeHandle);
        }

        private void StaticInitializer_40_IconToggleButton()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.IconToggleButton).TypeHandle);
        }

        private void StaticInitializer_41_MenuFlyoutCheckboxItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.MenuFlyoutCheckboxItem).TypeHandle);
        }

        private void StaticInitializer_43_MenuFlyoutSliderItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.MenuFlyoutSliderItem).TypeHandle);
        }

        private void StaticInitializer_44_Rasterizer()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.Rasterizer).TypeHandle);
        }

        private void StaticInitializer_46_RasterizerPresenter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.RasterizerPresenter).TypeHandle);
        }

        private void StaticInitializer_47_ProgressBar()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressBar).TypeHandle);
        }

        private void StaticInitializer_49_ProgressBarTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings).TypeHandle);
        }

        private void StaticInitializer_51_SplashScreen()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.SplashScreen).TypeHandle);
        }

        private void StaticInitializer_55_SymbolTextButton()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.SymbolTextButton).TypeHandle);
        }

        private void StaticInitializer_58_ToothSchemaControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.ToothSchemaControl).TypeHandle);
        }

        private void StaticInitializer_59_CheckUpdateCtrlT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.License.CheckUpdateCtrlT).TypeHandle);
        }

        private void StaticInitializer_60_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.License.CheckUpdateCtrlViewModel>).TypeHandle);
        }

        private void StaticInitializer_61_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.Utils.License.CheckUpdateCtrlViewModel>).TypeHandle);
        }

        private void StaticInitializer_62_CheckUpdateCtrlViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.License.CheckUpdateCtrlViewModel).TypeHandle);
        }

        private void StaticInitializer_63_ViewModelBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.ViewModelBase).TypeHandle);
        }

        private void StaticInitializer_64_ResourceConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.ResourceConverter).TypeHandle);
        }

        private void StaticInitializer_65_CheckUpdateCtrl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.License.CheckUpdateCtrl).TypeHandle);
        }

        private void StaticInitializer_66_ActivationPageT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Pages.ActivationPageT).TypeHandle);
        }

        private void StaticInitializer_67_TypedPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedPage<global::Dental.Utils.ViewModels.ActivationViewModel>).TypeHandle);
        }

        private void StaticInitializer_68_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.Utils.ViewModels.ActivationViewModel>).TypeHandle);
        }

        private void StaticInitializer_69_ActivationViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.ViewModels.ActivationViewModel).TypeHandle);
        }

        private void StaticInitializer_70_ActivationViewModelBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.ViewModels.ActivationViewModelBase).TypeHandle);
        }

        private void StaticInitializer_71_ViewModelWithHelp()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Manager.ViewModels.ViewModelWithHelp).TypeHandle);
        }

        private void StaticInitializer_72_Marginizer()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.Marginizer).TypeHandle);
        }

        private void StaticInitializer_73_OneWayConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Core.Converters.OneWayConverter<object, global::Microsoft.UI.Xaml.Thickness>).TypeHandle);
        }

        private void StaticInitializer_74_DataConverterBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Core.Converters.DataConverterBase<object, global::Microsoft.UI.Xaml.Thickness>).TypeHandle);
        }

        private void StaticInitializer_75_LicenseKeyActivationControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.UserControls.LicenseKeyActivationControl).TypeHandle);
        }
    }
}
