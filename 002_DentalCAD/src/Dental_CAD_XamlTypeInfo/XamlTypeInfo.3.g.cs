namespace Dental.CAD.Dental_CAD_XamlTypeInfo
{
    using Dental.Utils.MVVM;
    using Dental.Utils.ViewModels;
    using global::Microsoft.UI.Xaml;
    using global::Microsoft.UI.Xaml.Controls;
    using global::Microsoft.UI.Xaml.Controls.Primitives;
    using global::Microsoft.UI.Xaml.Data;
    using global::Microsoft.UI.Xaml.Input;
    using global::Microsoft.UI.Xaml.Interop;
    using global::Microsoft.UI.Xaml.Media;
    using global::Microsoft.UI.Xaml.Media.Animation;
    using global::System;
    using global::System.Runtime.CompilerServices;
    using global::System.Runtime.InteropServices;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2503")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal partial class XamlTypeInfoProvider
    {
        private void StaticInitializer_738_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.MVVM.Wrapper<global::Dental.Utils.ViewModels.DefaultLoginViewModel>).TypeHandle);
        }
    
        private void StaticInitializer_739_LoginPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.Pages.LoginPage).TypeHandle);
        }
    
        private void StaticInitializer_740_RegistrationPageT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.Pages.RegistrationPageT).TypeHandle);
        }
    
        private void StaticInitializer_741_TypedPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Controls.TypedPage<Dental.CAD.ViewModels.RegistrationPageViewModel>).TypeHandle);
        }
    
        private void StaticInitializer_742_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.RegistrationPageViewModel>).TypeHandle);
        }
    
        private void StaticInitializer_743_RegistrationPageViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.ViewModels.RegistrationPageViewModel).TypeHandle);
        }
    
        private void StaticInitializer_744_RegistrationControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.UserControls.RegistrationControl).TypeHandle);
        }
    
        private void StaticInitializer_745_RegistrationControlT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.UserControls.RegistrationControlT).TypeHandle);
        }
    
        private void StaticInitializer_746_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.RegistrationViewModel>).TypeHandle);
        }
    
        private void StaticInitializer_747_RegistrationViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.ViewModels.RegistrationViewModel).TypeHandle);
        }
    
        private void StaticInitializer_748_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.MVVM.Wrapper<Dental.Utils.ViewModels.RegistrationViewModel>).TypeHandle);
        }
    
        private void StaticInitializer_749_RegistrationPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.Pages.RegistrationPage).TypeHandle);
        }
    
        private void StaticInitializer_750_ResetPasswordPageT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.Pages.ResetPasswordPageT).TypeHandle);
        }
    
        private void StaticInitializer_751_TypedPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Controls.TypedPage<Dental.CAD.ViewModels.ResetPasswordPageViewModel>).TypeHandle);
        }
    
        private void StaticInitializer_752_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.ResetPasswordPageViewModel>).TypeHandle);
        }
    
        private void StaticInitializer_753_ResetPasswordPageViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.ViewModels.ResetPasswordPageViewModel).TypeHandle);
        }
    
        private void StaticInitializer_754_ResetPasswordControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.UserControls.ResetPasswordControl).TypeHandle);
        }
    
        private void StaticInitializer_755_ResetPasswordControlT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.UserControls.ResetPasswordControlT).TypeHandle);
        }
    
        private void StaticInitializer_756_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.ResetPasswordViewModel>).TypeHandle);
        }
    
        private void StaticInitializer_757_ResetPasswordViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.ViewModels.ResetPasswordViewModel).TypeHandle);
        }
    
        private void StaticInitializer_758_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.MVVM.Wrapper<Dental.Utils.ViewModels.ResetPasswordViewModel>).TypeHandle);
        }
    
        private void StaticInitializer_759_ResetPasswordPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.Pages.ResetPasswordPage).TypeHandle);
        }
    
        private void StaticInitializer_760_SettingsExternalProgramsPageT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.Pages.SettingsExternalProgramsPageT).TypeHandle);
        }
    
        private void StaticInitializer_761_TypedPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Controls.TypedPage<Dental.CAD.ViewModels.SettingsViewModel>).TypeHandle);
        }
    
        private void StaticInitializer_762_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.SettingsViewModel>).TypeHandle);
        }
    
        private void StaticInitializer_763_SettingsViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.ViewModels.SettingsViewModel).TypeHandle);
        }
    
        private void StaticInitializer_764_SettingsViewModelBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.ViewModels.SettingsViewModelBase).TypeHandle);
        }
    
        private void StaticInitializer_765_SettingsExternalProgramsPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.Pages.SettingsExternalProgramsPage).TypeHandle);
        }
    
        private void StaticInitializer_766_SettingsProjectSetupPageT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.Pages.SettingsProjectSetupPageT).TypeHandle);
        }
    
        private void StaticInitializer_767_SettingsProjectSetupPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.Pages.SettingsProjectSetupPage).TypeHandle);
        }
    
        private void StaticInitializer_768_SettingsPSExportPageT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.Pages.SettingsPSExportPageT).TypeHandle);
        }
    
        private void StaticInitializer_769_AsyncInitTypedPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Controls.AsyncInitTypedPage<global::Dental.CAD.ViewModels.SettingsPSExportViewModel>).TypeHandle);
        }
    
        private void StaticInitializer_770_TypedPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Controls.TypedPage<Dental.CAD.ViewModels.SettingsPSExportViewModel>).TypeHandle);
        }
    
        private void StaticInitializer_771_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.SettingsPSExportViewModel>).TypeHandle);
        }
    
        private void StaticInitializer_772_SettingsPSExportViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.ViewModels.SettingsPSExportViewModel).TypeHandle);
        }
    
        private void StaticInitializer_773_XWrapPanel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Controls.XWrapPanel).TypeHandle);
        }
    
        private void StaticInitializer_774_WrapPanel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(CommunityToolkit.WinUI.Controls.WrapPanel).TypeHandle);
        }
    
        private void StaticInitializer_776_Thickness()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Microsoft.UI.Xaml.Thickness).TypeHandle);
        }
    
        private void StaticInitializer_777_StretchChild()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(CommunityToolkit.WinUI.Controls.StretchChild).TypeHandle);
        }
    
        private void StaticInitializer_778_SuccessLabel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.UserControls.SuccessLabel).TypeHandle);
        }
    
        private void StaticInitializer_779_SettingsPSExportPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.Pages.SettingsPSExportPage).TypeHandle);
        }
    
        private void StaticInitializer_780_ProjectSelectionPageT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.Pages.ProjectSelectionPageT).TypeHandle);
        }
    
        private void StaticInitializer_781_AsyncInitTypedPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Controls.AsyncInitTypedPage<Dental.CAD.ViewModels.ProjectSelectionViewModel>).TypeHandle);
        }
    
        private void StaticInitializer_782_TypedPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Controls.TypedPage<Dental.CAD.ViewModels.ProjectSelectionViewModel>).TypeHandle);
        }
    
        private void StaticInitializer_783_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.ProjectSelectionViewModel>).TypeHandle);
        }
    
        private void StaticInitializer_784_ProjectSelectionPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.Pages.ProjectSelectionPage).TypeHandle);
        }
    
        private void StaticInitializer_785_SettingsPageT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.Pages.SettingsPageT).TypeHandle);
        }
    
        private void StaticInitializer_786_SettingsPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Pages.SettingsPage).TypeHandle);
        }
    
        private void StaticInitializer_787_SettingsPageT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Pages.SettingsPageT).TypeHandle);
        }
    
        private void StaticInitializer_788_AsyncInitTypedPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Controls.AsyncInitTypedPage<Dental.Utils.ViewModels.SettingsViewModelBase>).TypeHandle);
        }
    
        private void StaticInitializer_789_TypedPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Controls.TypedPage<Dental.Utils.ViewModels.SettingsViewModelBase>).TypeHandle);
        }
    
        private void StaticInitializer_790_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.MVVM.Wrapper<global::Dental.Utils.ViewModels.SettingsViewModelBase>).TypeHandle);
        }
    
        private void StaticInitializer_791_SettingsPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.Pages.SettingsPage).TypeHandle);
        }
    
        private void StaticInitializer_796_BreadcrumbButton()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Controls.BreadcrumbButton).TypeHandle);
        }
    
        private void StaticInitializer_797_ConstraintsSelector()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.UserControls.ConstraintsSelector).TypeHandle);
        }
    
        private void StaticInitializer_798_EConstraints()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.VisLibPP.Application3D.D3DApp.EConstraints).TypeHandle);
        }
    
        private void StaticInitializer_799_EncodeMissingTeethDetectiosMessageDialogT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.UserControls.EncodeMissingTeethDetectiosMessageDialogT).TypeHandle);
        }
    
        private void StaticInitializer_800_TypedContentDialog()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Controls.TypedContentDialog<Dental.CAD.ViewModels.EncodeMissingTeethDetectionsDialogViewModel>).TypeHandle);
        }
    
        private void StaticInitializer_802_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.MVVM.Wrapper<Dental.CAD.ViewModels.EncodeMissingTeethDetectionsDialogViewModel>).TypeHandle);
        }
    
        private void StaticInitializer_803_EncodeMissingTeethDetectionsDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.ViewModels.EncodeMissingTeethDetectionsDialogViewModel).TypeHandle);
        }
    
        private void StaticInitializer_804_EncodeMissingTeethDetectiosMessageDialog()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.UserControls.EncodeMissingTeethDetectiosMessageDialog).TypeHandle);
        }
    
        private void StaticInitializer_805_EResult()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.UserControls.EncodeMissingTeethDetectiosMessageDialog.EResult).TypeHandle);
        }
    
        private void StaticInitializer_806_ExportMessageDialogT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.UserControls.ExportMessageDialogT).TypeHandle);
        }
    
        private void StaticInitializer_807_TypedContentDialog()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Controls.TypedContentDialog<Dental.CAD.ViewModels.ExportMessageDialogViewModel>).TypeHandle);
        }
    
        private void StaticInitializer_808_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.MVVM.Wrapper<Dental.CAD.ViewModels.ExportMessageDialogViewModel>).TypeHandle);
        }
    
        private void StaticInitializer_809_ExportMessageDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.ViewModels.ExportMessageDialogViewModel).TypeHandle);
        }
    
        private void StaticInitializer_810_ExportMessageDialog()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.UserControls.ExportMessageDialog).TypeHandle);
        }
    
        private void StaticInitializer_811_EResult()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.UserControls.ExportMessageDialog.EResult).TypeHandle);
        }
    
        private void StaticInitializer_812_TileRadioButtonControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Controls.TileRadioButtonControl).TypeHandle);
        }
    
        private void StaticInitializer_814_TreeView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Microsoft.UI.Xaml.Controls.TreeView).TypeHandle);
        }
    
        private void StaticInitializer_818_IList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<Microsoft.UI.Xaml.Controls.TreeViewNode>).TypeHandle);
        }
    
        private void StaticInitializer_819_TreeViewNode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TreeViewNode).TypeHandle);
        }
    
        private void StaticInitializer_820_TreeViewSelectionMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TreeViewSelectionMode).TypeHandle);
        }
    
        private void StaticInitializer_821_TreeViewItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TreeViewItem).TypeHandle);
        }
    
        private void StaticInitializer_822_TreeViewItemTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TreeViewItemTemplateSettings).TypeHandle);
        }
    
        private void StaticInitializer_823_TeethmasterExportControlT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LibEd.TeethmasterExportControlT).TypeHandle);
        }
    
        private void StaticInitializer_824_TeethmasterExportControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LibEd.TeethmasterExportControl).TypeHandle);
        }
    
        private void StaticInitializer_825_SolbenorSelectionSideControlT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LibEd.SolbenorSelectionSideControlT).TypeHandle);
        }
    
        private void StaticInitializer_826_SolbenorSelectionSideControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LibEd.SolbenorSelectionSideControl).TypeHandle);
        }
    
        private void StaticInitializer_827_SolbenorSelectionTopControlT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LibEd.SolbenorSelectionTopControlT).TypeHandle);
        }
    
        private void StaticInitializer_828_SolbenorSelectionTopControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LibEd.SolbenorSelectionTopControl).TypeHandle);
        }
    
        private void StaticInitializer_829_TeethSelectionSideControlT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LibEd.TeethSelectionSideControlT).TypeHandle);
        }
    
        private void StaticInitializer_830_TeethSelectionSideControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LibEd.TeethSelectionSideControl).TypeHandle);
        }
    
        private void StaticInitializer_831_TeethSelectionTopControlT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LibEd.TeethSelectionTopControlT).TypeHandle);
        }
    
        private void StaticInitializer_832_TeethSelectionTopControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LibEd.TeethSelectionTopControl).TypeHandle);
        }
    
        private void StaticInitializer_833_PivotSelector()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.UserControls.PivotSelector).TypeHandle);
        }
    
        private void StaticInitializer_834_EPivot()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.VisLibPP.Application3D.D3DApp.EPivot).TypeHandle);
        }
    
        private void StaticInitializer_835_ProjectListUserControlT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.UserControls.ProjectListUserControlT).TypeHandle);
        }
    
        private void StaticInitializer_836_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.IProjectListViewModel>).TypeHandle);
        }
    
        private void StaticInitializer_837_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.IProjectListViewModel>).TypeHandle);
        }
    
        private void StaticInitializer_838_IProjectListViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.ViewModels.IProjectListViewModel).TypeHandle);
        }
    
        private void StaticInitializer_839_ProjectListUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.UserControls.ProjectListUserControl).TypeHandle);
        }
    
        private void StaticInitializer_840_PSFinalControlT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.UserControls.PrSt.PSFinalControlT).TypeHandle);
        }
    
        private void StaticInitializer_841_IconToggleButton()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Controls.IconToggleButton).TypeHandle);
        }
    
        private void StaticInitializer_842_IconButtonBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Controls.IconButtonBase).TypeHandle);
        }
    
        private void StaticInitializer_843_GridLength()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.GridLength).TypeHandle);
        }
    
        private void StaticInitializer_844_IconPressButton()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Controls.IconPressButton).TypeHandle);
        }
    
        private void StaticInitializer_845_PSFinalControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.UserControls.PrSt.PSFinalControl).TypeHandle);
        }
    
        private void StaticInitializer_846_PSImportSideControlT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.UserControls.PrSt.PSImportSideControlT).TypeHandle);
        }
    
        private void StaticInitializer_847_WorkTypeGroupControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.UserControls.WorkTypeGroupControl).TypeHandle);
        }
    
        private void StaticInitializer_848_WorkTypeGroupControlT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.UserControls.WorkTypeGroupControlT).TypeHandle);
        }
    
        private void StaticInitializer_849_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.WorktypeDefinitionParametersVM>).TypeHandle);
        }
    
        private void StaticInitializer_850_WorktypeDefinitionParametersVM()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.ViewModels.WorktypeDefinitionParametersVM).TypeHandle);
        }
    
        private void StaticInitializer_851_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.MVVM.Wrapper<global::Dental.Utils.ViewModels.WorktypeDefinitionParametersVM>).TypeHandle);
        }
    
        private void StaticInitializer_852_WorkTypeControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.UserControls.WorkTypeControl).TypeHandle);
        }
    
        private void StaticInitializer_853_WorkTypeControlT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.UserControls.WorkTypeControlT).TypeHandle);
        }
    
        private void StaticInitializer_854_ParametersControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.UserControls.ParametersControl).TypeHandle);
        }
    
        private void StaticInitializer_855_ParametersControlT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.UserControls.ParametersControlT).TypeHandle);
        }
    
        private void StaticInitializer_856_PSImportSideControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.UserControls.PrSt.PSImportSideControl).TypeHandle);
        }
    
        private void StaticInitializer_857_PSImportTopControlT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.UserControls.PrSt.PSImportTopControlT).TypeHandle);
        }
    
        private void StaticInitializer_858_PSImportTopControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.UserControls.PrSt.PSImportTopControl).TypeHandle);
        }
    
        private void StaticInitializer_859_ToolViewModelWidgetT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.UserControls.ToolViewModelWidgetT).TypeHandle);
        }
    
        private void StaticInitializer_860_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ToolViewModelBase>).TypeHandle);
        }
    
        private void StaticInitializer_861_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.ToolViewModelBase>).TypeHandle);
        }
    
        private void StaticInitializer_862_ToolViewModelWidget()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.UserControls.ToolViewModelWidget).TypeHandle);
        }
    
        private void StaticInitializer_863_ToothSchemaT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.UserControls.ToothSchemaT).TypeHandle);
        }
    
        private void StaticInitializer_864_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ToothSchemaBase>).TypeHandle);
        }
    
        private void StaticInitializer_865_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.MVVM.Wrapper<Dental.CAD.ViewModels.ToothSchemaBase>).TypeHandle);
        }
    
        private void StaticInitializer_866_ToothSchemaControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Controls.ToothSchemaControl).TypeHandle);
        }
    
        private void StaticInitializer_867_ToothSchema()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.UserControls.ToothSchema).TypeHandle);
        }
    
        private void StaticInitializer_868_PercentageValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.CAD.Converters.PercentageValueConverter).TypeHandle);
        }
    
        private void StaticInitializer_869_ScaleConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Controls.ScaleConverter).TypeHandle);
        }
    
        private void StaticInitializer_870_DataConverterBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Core.Converters.DataConverterBase<double, double>).TypeHandle);
        }
    
        private void StaticInitializer_871_ExpanderControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Controls.ExpanderControl).TypeHandle);
        }
    
        private void StaticInitializer_872_EDefaultMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Controls.ExpanderControl.EDefaultMode).TypeHandle);
        }
    
        private void StaticInitializer_873_ParameterList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Dental.Utils.Controls.ParameterList).TypeHandle);
        }
    
        private void StaticInitializer_874_PlotView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::OxyPlot.PlotView).TypeHandle);
        }
    
        private void StaticInitializer_875_PlotViewBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(OxyPlot.PlotViewBase).TypeHandle);
        }
    
        private void StaticInitializer_876_PlotModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(OxyPlot.PlotModel).TypeHandle);
        }
    
        private void StaticInitializer_877_Model()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::OxyPlot.Model).TypeHandle);
        }
    
        private void StaticInitializer_878_TextMeasurementMethod()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::OxyPlot.TextMeasurementMethod).TypeHandle);
        }
    
        private void StaticInitializer_879_IPlotController()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::OxyPlot.IPlotController).TypeHandle);
        }
    
        private void StaticInitializer_880_OxyRect()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::OxyPlot.OxyRect).TypeHandle);
        }
    
        private void StaticInitializer_881_ObservableCollection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::OxyPlot.Controls.TrackerDefinition>).TypeHandle);
        }
    }
}
