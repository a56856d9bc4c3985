#pragma warning disable 1591

namespace Dental.Utils.Utils_XamlTypeInfo
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal partial class XamlTypeInfoProvider
    {
        private void set_160_DataGrid_RowDetailsVisibilityMode(global::System.Object instance, global::System.Object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowDetailsVisibilityMode = (global::CommunityToolkit.WinUI.UI.Controls.DataGridRowDetailsVisibilityMode)Value;
        }
        private global::System.Object get_161_DataGrid_RowForeground(global::System.Object instance)
        {
            return (global::System.Object)((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowForeground;
        }
        private void set_161_DataGrid_RowForeground(global::System.Object instance, global::System.Object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowForeground = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }
        private global::System.Object get_162_DataGrid_RowHeight(global::System.Object instance)
        {
            return (global::System.Object)((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowHeight;
        }
        private void set_162_DataGrid_RowHeight(global::System.Object instance, global::System.Object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowHeight = (global::System.Double)Value;
        }
        private global::System.Object get_163_DataGrid_RowHeaderWidth(global::System.Object instance)
        {
            return (global::System.Object)((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowHeaderWidth;
        }
        private void set_163_DataGrid_RowHeaderWidth(global::System.Object instance, global::System.Object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowHeaderWidth = (global::System.Double)Value;
        }
        private global::System.Object get_164_DataGrid_RowHeaderStyle(global::System.Object instance)
        {
            return (global::System.Object)((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowHeaderStyle;
        }
        private void set_164_DataGrid_RowHeaderStyle(global::System.Object instance, global::System.Object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowHeaderStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }
        private global::System.Object get_165_DataGrid_RowStyle(global::System.Object instance)
        {
            return (global::System.Object)((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowStyle;
        }
        private void set_165_DataGrid_RowStyle(global::System.Object instance, global::System.Object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }
        private global::System.Object get_166_DataGrid_SelectedIndex(global::System.Object instance)
        {
            return (global::System.Object)((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).SelectedIndex;
        }
        private void set_166_DataGrid_SelectedIndex(global::System.Object instance, global::System.Object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).SelectedIndex = (global::System.Int32)Value;
        }
        private global::System.Object get_167_DataGrid_SelectedItem(global::System.Object instance)
        {
            return (global::System.Object)((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).SelectedItem;
        }
        private void set_167_DataGrid_SelectedItem(global::System.Object instance, global::System.Object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).SelectedItem = Value;
        }
        private global::System.Object get_168_DataGrid_VerticalGridLinesBrush(global::System.Object instance)
        {
            return (global::System.Object)((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).VerticalGridLinesBrush;
        }
        private void set_168_DataGrid_VerticalGridLinesBrush(global::System.Object instance, global::System.Object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).VerticalGridLinesBrush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }
        private global::System.Object get_169_DataGrid_VerticalScrollBarVisibility(global::System.Object instance)
        {
            return (global::System.Object)((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).VerticalScrollBarVisibility;
        }
        private void set_169_DataGrid_VerticalScrollBarVisibility(global::System.Object instance, global::System.Object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).VerticalScrollBarVisibility = (global::Microsoft.UI.Xaml.Controls.ScrollBarVisibility)Value;
        }
        private global::System.Object get_170_DataGrid_CurrentColumn(global::System.Object instance)
        {
            return (global::System.Object)((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).CurrentColumn;
        }
        private void set_170_DataGrid_CurrentColumn(global::System.Object instance, global::System.Object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).CurrentColumn = (global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)Value;
        }
        private global::System.Object get_171_DataGrid_RowGroupHeaderPropertyNameAlternative(global::System.Object instance)
        {
            return (global::System.Object)((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowGroupHeaderPropertyNameAlternative;
        }
        private void set_171_DataGrid_RowGroupHeaderPropertyNameAlternative(global::System.Object instance, global::System.Object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowGroupHeaderPropertyNameAlternative = (global::System.String)Value;
        }
        private global::System.Object get_172_DataGrid_RowGroupHeaderStyles(global::System.Object instance)
        {
            return (global::System.Object)((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowGroupHeaderStyles;
        }
        private global::System.Object get_173_DataGrid_SelectedItems(global::System.Object instance)
        {
            return (global::System.Object)((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).SelectedItems;
        }
        private global::System.Object get_174_DataGridTemplateColumn_CellTemplate(global::System.Object instance)
        {
            return (global::System.Object)((global::CommunityToolkit.WinUI.UI.Controls.DataGridTemplateColumn)instance).CellTemplate;
        }
        private void set_174_DataGridTemplateColumn_CellTemplate(global::System.Object instance, global::System.Object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGridTemplateColumn)instance).CellTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private global::System.Object get_175_DataGridTemplateColumn_CellEditingTemplate(global::System.Object instance)
        {
            return (global::System.Object)((global::CommunityToolkit.WinUI.UI.Controls.DataGridTemplateColumn)instance).CellEditingTemplate;
        }
        private void set_175_DataGridTemplateColumn_CellEditingTemplate(global::System.Object instance, global::System.Object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGridTemplateColumn)instance).CellEditingTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private global::System.Object get_176_TypedPage_Data(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.TypedPage<global::Dental.Utils.ViewModels.SettingsViewModelBase>)instance).Data;
        }
        private global::System.Object get_177_TypedPage_TypedDataContext(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.TypedPage<global::Dental.Utils.ViewModels.SettingsViewModelBase>)instance).TypedDataContext;
        }
        private void set_177_TypedPage_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.TypedPage<global::Dental.Utils.ViewModels.SettingsViewModelBase>)instance).TypedDataContext = (global::Dental.Utils.ViewModels.SettingsViewModelBase)Value;
        }
        private global::System.Object get_178_SuccessLabel_Show(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.UserControls.SuccessLabel)instance).Show;
        }
        private void set_178_SuccessLabel_Show(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.UserControls.SuccessLabel)instance).Show = (global::System.Boolean)Value;
        }
        private global::System.Object get_179_SuccessLabel_Text(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.UserControls.SuccessLabel)instance).Text;
        }
        private void set_179_SuccessLabel_Text(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.UserControls.SuccessLabel)instance).Text = (global::System.String)Value;
        }
        private global::System.Object get_180_WarningLabel_Show(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.UserControls.WarningLabel)instance).Show;
        }
        private void set_180_WarningLabel_Show(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.UserControls.WarningLabel)instance).Show = (global::System.Boolean)Value;
        }
        private global::System.Object get_181_WarningLabel_Text(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.UserControls.WarningLabel)instance).Text;
        }
        private void set_181_WarningLabel_Text(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.UserControls.WarningLabel)instance).Text = (global::System.String)Value;
        }
        private global::System.Object get_182_TypedPage_Data(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.TypedPage<global::Dental.Utils.ViewModels.FeedbackViewModel>)instance).Data;
        }
        private global::System.Object get_183_TypedPage_TypedDataContext(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.TypedPage<global::Dental.Utils.ViewModels.FeedbackViewModel>)instance).TypedDataContext;
        }
        private void set_183_TypedPage_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.TypedPage<global::Dental.Utils.ViewModels.FeedbackViewModel>)instance).TypedDataContext = (global::Dental.Utils.ViewModels.FeedbackViewModel)Value;
        }
        private global::System.Object get_184_TypedPage_Data(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.TypedPage<global::Dental.Utils.ViewModels.HelpdeskViewModel>)instance).Data;
        }
        private global::System.Object get_185_TypedPage_TypedDataContext(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.TypedPage<global::Dental.Utils.ViewModels.HelpdeskViewModel>)instance).TypedDataContext;
        }
        private void set_185_TypedPage_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.TypedPage<global::Dental.Utils.ViewModels.HelpdeskViewModel>)instance).TypedDataContext = (global::Dental.Utils.ViewModels.HelpdeskViewModel)Value;
        }
        private global::System.Object get_186_TypedPage_Data(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.TypedPage<global::Dental.Utils.ViewModels.LocalCacheViewModel>)instance).Data;
        }
        private global::System.Object get_187_TypedPage_TypedDataContext(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.TypedPage<global::Dental.Utils.ViewModels.LocalCacheViewModel>)instance).TypedDataContext;
        }
        private void set_187_TypedPage_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.TypedPage<global::Dental.Utils.ViewModels.LocalCacheViewModel>)instance).TypedDataContext = (global::Dental.Utils.ViewModels.LocalCacheViewModel)Value;
        }
        private global::System.Object get_188_InfoLabel_Text(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.UserControls.InfoLabel)instance).Text;
        }
        private void set_188_InfoLabel_Text(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.UserControls.InfoLabel)instance).Text = (global::System.String)Value;
        }
        private global::System.Object get_189_InfoLabel_Show(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.UserControls.InfoLabel)instance).Show;
        }
        private void set_189_InfoLabel_Show(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.UserControls.InfoLabel)instance).Show = (global::System.Boolean)Value;
        }
        private global::System.Object get_190_ProgressRing_IsActive(global::System.Object instance)
        {
            return (global::System.Object)((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsActive;
        }
        private void set_190_ProgressRing_IsActive(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsActive = (global::System.Boolean)Value;
        }
        private global::System.Object get_191_ProgressRing_IsIndeterminate(global::System.Object instance)
        {
            return (global::System.Object)((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsIndeterminate;
        }
        private void set_191_ProgressRing_IsIndeterminate(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsIndeterminate = (global::System.Boolean)Value;
        }
        private global::System.Object get_192_ProgressRing_Maximum(global::System.Object instance)
        {
            return (global::System.Object)((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Maximum;
        }
        private void set_192_ProgressRing_Maximum(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Maximum = (global::System.Double)Value;
        }
        private global::System.Object get_193_ProgressRing_Minimum(global::System.Object instance)
        {
            return (global::System.Object)((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Minimum;
        }
        private void set_193_ProgressRing_Minimum(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Minimum = (global::System.Double)Value;
        }
        private global::System.Object get_194_ProgressRing_TemplateSettings(global::System.Object instance)
        {
            return (global::System.Object)((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).TemplateSettings;
        }
        private global::System.Object get_195_ProgressRing_Value(global::System.Object instance)
        {
            return (global::System.Object)((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Value;
        }
        private void set_195_ProgressRing_Value(global::System.Object instance, global::System.Object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Value = (global::System.Double)Value;
        }
        private global::System.Object get_196_DataConverterBase_IsInputNullable(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Core.Converters.DataConverterBase<global::Dental.Utils.Portal.EAppCategory,global::System.String>)instance).IsInputNullable;
        }
        private global::System.Object get_197_DataConverterBase_IsOutputNullable(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Core.Converters.DataConverterBase<global::Dental.Utils.Portal.EAppCategory,global::System.String>)instance).IsOutputNullable;
        }
        private global::System.Object get_198_TypedUserControl_Data(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.MVVM.CustomTitleBarContent>)instance).Data;
        }
        private global::System.Object get_199_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.MVVM.CustomTitleBarContent>)instance).TypedDataContext;
        }
        private void set_199_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.MVVM.CustomTitleBarContent>)instance).TypedDataContext = (global::Dental.Utils.MVVM.CustomTitleBarContent)Value;
        }
        private global::System.Object get_200_SidebarControl_IsShownUIP(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControl)instance).IsShownUIP;
        }
        private void set_200_SidebarControl_IsShownUIP(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControl)instance).IsShownUIP = (global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<global::System.Boolean>)Value;
        }
        private global::System.Object get_201_SidebarControl_Location(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControl)instance).Location;
        }
        private void set_201_SidebarControl_Location(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControl)instance).Location = (global::Dental.Utils.Controls.SidebarControl.EFlyInLocation)Value;
        }
        private global::System.Object get_202_SidebarControl_Size(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControl)instance).Size;
        }
        private void set_202_SidebarControl_Size(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControl)instance).Size = (global::Dental.Utils.Controls.SidebarControl.EFlyInSize)Value;
        }
        private global::System.Object get_203_SidebarControl_IsLightDismissOn(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControl)instance).IsLightDismissOn;
        }
        private void set_203_SidebarControl_IsLightDismissOn(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControl)instance).IsLightDismissOn = (global::System.Boolean)Value;
        }
        private global::System.Object get_204_SidebarControlManagerDefault_PrimaryButtonText(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControlManagerDefault)instance).PrimaryButtonText;
        }
        private void set_204_SidebarControlManagerDefault_PrimaryButtonText(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControlManagerDefault)instance).PrimaryButtonText = (global::System.String)Value;
        }
        private global::System.Object get_205_SidebarControlManagerDefault_SecondaryButtonText(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControlManagerDefault)instance).SecondaryButtonText;
        }
        private void set_205_SidebarControlManagerDefault_SecondaryButtonText(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControlManagerDefault)instance).SecondaryButtonText = (global::System.String)Value;
        }
        private global::System.Object get_206_SidebarControlManagerDefault_PrimaryCommand(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControlManagerDefault)instance).PrimaryCommand;
        }
        private void set_206_SidebarControlManagerDefault_PrimaryCommand(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControlManagerDefault)instance).PrimaryCommand = (global::Dental.Utils.MVVM.RelayCommands.IRelayCommand)Value;
        }
        private global::System.Object get_207_SidebarControlManagerDefault_SecondaryCommand(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControlManagerDefault)instance).SecondaryCommand;
        }
        private void set_207_SidebarControlManagerDefault_SecondaryCommand(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControlManagerDefault)instance).SecondaryCommand = (global::Dental.Utils.MVVM.RelayCommands.IRelayCommand)Value;
        }
        private global::System.Object get_208_SidebarControlManagerDefault_HelpCommand(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControlManagerDefault)instance).HelpCommand;
        }
        private void set_208_SidebarControlManagerDefault_HelpCommand(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControlManagerDefault)instance).HelpCommand = (global::Dental.Utils.MVVM.RelayCommands.IRelayCommand)Value;
        }
        private global::System.Object get_209_SidebarControlManagerDefault_Title(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControlManagerDefault)instance).Title;
        }
        private void set_209_SidebarControlManagerDefault_Title(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControlManagerDefault)instance).Title = (global::System.String)Value;
        }
        private global::System.Object get_210_SidebarControl_Content(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControl)instance).Content;
        }
        private void set_210_SidebarControl_Content(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControl)instance).Content = Value;
        }
        private global::System.Object get_211_SidebarControlManagerDefault_CloseCommand(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControlManagerDefault)instance).CloseCommand;
        }
        private void set_211_SidebarControlManagerDefault_CloseCommand(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControlManagerDefault)instance).CloseCommand = (global::Dental.Utils.MVVM.RelayCommands.IRelayCommand)Value;
        }
        private global::System.Object get_212_SidebarControlManagerDefault_HelpCommandParameter(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControlManagerDefault)instance).HelpCommandParameter;
        }
        private void set_212_SidebarControlManagerDefault_HelpCommandParameter(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControlManagerDefault)instance).HelpCommandParameter = (global::System.String)Value;
        }
        private global::System.Object get_213_SidebarControlManagerDefault_Subtitle(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControlManagerDefault)instance).Subtitle;
        }
        private void set_213_SidebarControlManagerDefault_Subtitle(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControlManagerDefault)instance).Subtitle = (global::System.String)Value;
        }
        private global::System.Object get_214_SidebarControlManagerDefault_ShowButtons(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControlManagerDefault)instance).ShowButtons;
        }
        private void set_214_SidebarControlManagerDefault_ShowButtons(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControlManagerDefault)instance).ShowButtons = (global::System.Boolean)Value;
        }
        private global::System.Object get_215_SidebarControlManagerDefault_IsPrimaryButtonEnabled(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControlManagerDefault)instance).IsPrimaryButtonEnabled;
        }
        private void set_215_SidebarControlManagerDefault_IsPrimaryButtonEnabled(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControlManagerDefault)instance).IsPrimaryButtonEnabled = (global::System.Boolean)Value;
        }
        private global::System.Object get_216_SidebarControlManagerDefault_IsSecondaryButtonEnabled(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControlManagerDefault)instance).IsSecondaryButtonEnabled;
        }
        private void set_216_SidebarControlManagerDefault_IsSecondaryButtonEnabled(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControlManagerDefault)instance).IsSecondaryButtonEnabled = (global::System.Boolean)Value;
        }
        private global::System.Object get_217_SidebarControl_Loading(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControl)instance).Loading;
        }
        private void set_217_SidebarControl_Loading(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControl)instance).Loading = (global::System.Boolean)Value;
        }
        private global::System.Object get_218_SidebarControl_Loaded(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControl)instance).Loaded;
        }
        private void set_218_SidebarControl_Loaded(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControl)instance).Loaded = (global::System.Boolean)Value;
        }
        private global::System.Object get_219_SidebarControl_IsOpen(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControl)instance).IsOpen;
        }
        private void set_219_SidebarControl_IsOpen(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControl)instance).IsOpen = (global::System.Boolean)Value;
        }
        private global::System.Object get_220_SidebarControl_IsHeightLocked(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControl)instance).IsHeightLocked;
        }
        private void set_220_SidebarControl_IsHeightLocked(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControl)instance).IsHeightLocked = (global::System.Boolean)Value;
        }
        private global::System.Object get_221_SidebarControl_UseMainWindowBounds(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControl)instance).UseMainWindowBounds;
        }
        private void set_221_SidebarControl_UseMainWindowBounds(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControl)instance).UseMainWindowBounds = (global::System.Boolean)Value;
        }
        private global::System.Object get_222_SidebarControl_VertialTopOffset(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControl)instance).VertialTopOffset;
        }
        private void set_222_SidebarControl_VertialTopOffset(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControl)instance).VertialTopOffset = (global::System.Double)Value;
        }
        private global::System.Object get_223_SidebarControl_HorizontalOffset(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControl)instance).HorizontalOffset;
        }
        private global::System.Object get_224_SidebarControl_PopupWidth(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControl)instance).PopupWidth;
        }
        private void set_224_SidebarControl_PopupWidth(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControl)instance).PopupWidth = (global::System.Double)Value;
        }
        private global::System.Object get_225_SidebarControl_PopupHeight(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControl)instance).PopupHeight;
        }
        private void set_225_SidebarControl_PopupHeight(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.SidebarControl)instance).PopupHeight = (global::System.Double)Value;
        }
        private global::System.Object get_226_SidebarControl_FlyInTransition(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.SidebarControl)instance).FlyInTransition;
        }
        private global::System.Object get_227_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.Models.ExternalProgramModel>)instance).TypedDataContext;
        }
        private void set_227_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.Models.ExternalProgramModel>)instance).TypedDataContext = (global::Dental.Utils.Models.ExternalProgramModel)Value;
        }
        private global::System.Object get_228_TypedUserControl_Data(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.Models.ExternalProgramModel>)instance).Data;
        }
        private global::System.Object get_229_AdvancedNamedSlider_Value(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).Value;
        }
        private void set_229_AdvancedNamedSlider_Value(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).Value = (global::System.Double)Value;
        }
        private global::System.Object get_230_AdvancedNamedSlider_StepSize(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).StepSize;
        }
        private void set_230_AdvancedNamedSlider_StepSize(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).StepSize = (global::System.Double)Value;
        }
        private global::System.Object get_231_AdvancedNamedSlider_MaxValue(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).MaxValue;
        }
        private void set_231_AdvancedNamedSlider_MaxValue(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).MaxValue = (global::System.Double)Value;
        }
        private global::System.Object get_232_AdvancedNamedSlider_MinValue(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).MinValue;
        }
        private void set_232_AdvancedNamedSlider_MinValue(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).MinValue = (global::System.Double)Value;
        }
        private global::System.Object get_233_AdvancedNamedSlider_Unit(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).Unit;
        }
        private void set_233_AdvancedNamedSlider_Unit(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).Unit = (global::System.String)Value;
        }
        private global::System.Object get_234_AdvancedNamedSlider_Prefix(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).Prefix;
        }
        private void set_234_AdvancedNamedSlider_Prefix(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).Prefix = (global::System.String)Value;
        }
        private global::System.Object get_235_AdvancedNamedSlider_SliderColumnSpan(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).SliderColumnSpan;
        }
        private void set_235_AdvancedNamedSlider_SliderColumnSpan(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).SliderColumnSpan = (global::System.Int32)Value;
        }
        private global::System.Object get_236_AdvancedNamedSlider_OriginalValue(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).OriginalValue;
        }
        private void set_236_AdvancedNamedSlider_OriginalValue(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).OriginalValue = (global::System.Double)Value;
        }
        private global::System.Object get_237_AdvancedNamedSlider_IsPreset(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).IsPreset;
        }
        private void set_237_AdvancedNamedSlider_IsPreset(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).IsPreset = (global::System.Boolean)Value;
        }
        private global::System.Object get_238_AdvancedNamedSlider_CanPlus(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).CanPlus;
        }
        private void set_238_AdvancedNamedSlider_CanPlus(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).CanPlus = (global::System.Boolean)Value;
        }
        private global::System.Object get_239_AdvancedNamedSlider_CanMinus(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).CanMinus;
        }
        private void set_239_AdvancedNamedSlider_CanMinus(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).CanMinus = (global::System.Boolean)Value;
        }
        private global::System.Object get_240_AdvancedNamedSlider_HalfWidth(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).HalfWidth;
        }
        private void set_240_AdvancedNamedSlider_HalfWidth(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).HalfWidth = (global::System.Boolean)Value;
        }
        private global::System.Object get_241_AdvancedNamedSlider_SliderColumn(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).SliderColumn;
        }
        private void set_241_AdvancedNamedSlider_SliderColumn(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).SliderColumn = (global::System.Int32)Value;
        }
        private global::System.Object get_242_AdvancedNamedSlider_SliderColor(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).SliderColor;
        }
        private void set_242_AdvancedNamedSlider_SliderColor(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).SliderColor = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }
        private global::System.Object get_243_AdvancedNamedSlider_SliderBackgroundColor(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).SliderBackgroundColor;
        }
        private void set_243_AdvancedNamedSlider_SliderBackgroundColor(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedNamedSlider)instance).SliderBackgroundColor = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }
        private global::System.Object get_244_AdvancedControlBase_Hold(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Controls.AdvancedControlBase)instance).Hold;
        }
        private void set_244_AdvancedControlBase_Hold(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedControlBase)instance).Hold = (global::System.Boolean)Value;
        }
        private global::System.Object get_245_CheckBoxMessageDialogControl_ApplyToAll(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Popups.CheckBoxMessageDialogControl)instance).ApplyToAll;
        }
        private void set_245_CheckBoxMessageDialogControl_ApplyToAll(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Popups.CheckBoxMessageDialogControl)instance).ApplyToAll = (global::System.Boolean)Value;
        }
        private global::System.Object get_246_CheckBoxMessageDialogControl_Message(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Popups.CheckBoxMessageDialogControl)instance).Message;
        }
        private void set_246_CheckBoxMessageDialogControl_Message(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Popups.CheckBoxMessageDialogControl)instance).Message = (global::System.String)Value;
        }
        private global::System.Object get_247_CheckBoxMessageDialogControl_CheckBoxText(global::System.Object instance)
        {
            return (global::System.Object)((global::Dental.Utils.Popups.CheckBoxMessageDialogControl)instance).CheckBoxText;
        }
        private void set_247_CheckBoxMessageDialogControl_CheckBoxText(global::System.Object instance, global::System.Object Value)
        {
            ((global::Dental.Utils.Popups.CheckBoxMessageDialogControl)instance).CheckBoxText = (global::System.String)Value;
        }
    }
}
