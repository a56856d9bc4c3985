#pragma warning disable 1591

namespace Dental.CAD.Dental_CAD_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {

        private void set_551_AsyncButtonHelperLabel_ShowSuccess(object instance, object Value)
        {
            global::Dental.Utils.UserControls.AsyncButtonHelperLabel stronglyInstance = (global::Dental.Utils.UserControls.AsyncButtonHelperLabel)instance;
            stronglyInstance.ShowSuccess = (global::System.Boolean)Value;
        }
        private object get_552_AsyncButtonHelperLabel_ShowProgress(object instance)
        {
            global::Dental.Utils.UserControls.AsyncButtonHelperLabel stronglyInstance = (global::Dental.Utils.UserControls.AsyncButtonHelperLabel)instance;
            return stronglyInstance.ShowProgress;
        }
        private void set_552_AsyncButtonHelperLabel_ShowProgress(object instance, object Value)
        {
            global::Dental.Utils.UserControls.AsyncButtonHelperLabel stronglyInstance = (global::Dental.Utils.UserControls.AsyncButtonHelperLabel)instance;
            stronglyInstance.ShowProgress = (global::System.Boolean)Value;
        }
        private object get_553_AsyncButtonHelperLabel_Text(object instance)
        {
            global::Dental.Utils.UserControls.AsyncButtonHelperLabel stronglyInstance = (global::Dental.Utils.UserControls.AsyncButtonHelperLabel)instance;
            return stronglyInstance.Text;
        }
        private void set_553_AsyncButtonHelperLabel_Text(object instance, object Value)
        {
            global::Dental.Utils.UserControls.AsyncButtonHelperLabel stronglyInstance = (global::Dental.Utils.UserControls.AsyncButtonHelperLabel)instance;
            stronglyInstance.Text = (global::System.String)Value;
        }
        private object get_554_TypedUserControl_TypedDataContext(object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSSetupControl> stronglyInstance = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSSetupControl>)instance;
            return stronglyInstance.TypedDataContext;
        }
        private void set_554_TypedUserControl_TypedDataContext(object instance, object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSSetupControl> stronglyInstance = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSSetupControl>)instance;
            stronglyInstance.TypedDataContext = (global::Dental.CAD.ViewModels.PrSt.PSSetupControl)Value;
        }
        private object get_555_TypedUserControl_Data(object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSSetupControl> stronglyInstance = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSSetupControl>)instance;
            return stronglyInstance.Data;
        }
        private object get_556_IconTextButton_GroupName(object instance)
        {
            global::Dental.Utils.Controls.IconTextButton stronglyInstance = (global::Dental.Utils.Controls.IconTextButton)instance;
            return stronglyInstance.GroupName;
        }
        private void set_556_IconTextButton_GroupName(object instance, object Value)
        {
            global::Dental.Utils.Controls.IconTextButton stronglyInstance = (global::Dental.Utils.Controls.IconTextButton)instance;
            stronglyInstance.GroupName = (global::System.String)Value;
        }
        private object get_557_VerticalConnector_MidX(object instance)
        {
            global::Dental.Utils.UserControls.VerticalConnector stronglyInstance = (global::Dental.Utils.UserControls.VerticalConnector)instance;
            return stronglyInstance.MidX;
        }
        private void set_557_VerticalConnector_MidX(object instance, object Value)
        {
            global::Dental.Utils.UserControls.VerticalConnector stronglyInstance = (global::Dental.Utils.UserControls.VerticalConnector)instance;
            stronglyInstance.MidX = (global::System.Double)Value;
        }
        private object get_558_VerticalConnector_LeftX(object instance)
        {
            global::Dental.Utils.UserControls.VerticalConnector stronglyInstance = (global::Dental.Utils.UserControls.VerticalConnector)instance;
            return stronglyInstance.LeftX;
        }
        private void set_558_VerticalConnector_LeftX(object instance, object Value)
        {
            global::Dental.Utils.UserControls.VerticalConnector stronglyInstance = (global::Dental.Utils.UserControls.VerticalConnector)instance;
            stronglyInstance.LeftX = (global::System.Double)Value;
        }
        private object get_559_VerticalConnector_RightX(object instance)
        {
            global::Dental.Utils.UserControls.VerticalConnector stronglyInstance = (global::Dental.Utils.UserControls.VerticalConnector)instance;
            return stronglyInstance.RightX;
        }
        private void set_559_VerticalConnector_RightX(object instance, object Value)
        {
            global::Dental.Utils.UserControls.VerticalConnector stronglyInstance = (global::Dental.Utils.UserControls.VerticalConnector)instance;
            stronglyInstance.RightX = (global::System.Double)Value;
        }
        private object get_560_VerticalConnector_LowY(object instance)
        {
            global::Dental.Utils.UserControls.VerticalConnector stronglyInstance = (global::Dental.Utils.UserControls.VerticalConnector)instance;
            return stronglyInstance.LowY;
        }
        private void set_560_VerticalConnector_LowY(object instance, object Value)
        {
            global::Dental.Utils.UserControls.VerticalConnector stronglyInstance = (global::Dental.Utils.UserControls.VerticalConnector)instance;
            stronglyInstance.LowY = (global::System.Double)Value;
        }
        private object get_561_VerticalConnector_SubY(object instance)
        {
            global::Dental.Utils.UserControls.VerticalConnector stronglyInstance = (global::Dental.Utils.UserControls.VerticalConnector)instance;
            return stronglyInstance.SubY;
        }
        private void set_561_VerticalConnector_SubY(object instance, object Value)
        {
            global::Dental.Utils.UserControls.VerticalConnector stronglyInstance = (global::Dental.Utils.UserControls.VerticalConnector)instance;
            stronglyInstance.SubY = (global::System.Double)Value;
        }
        private object get_562_VerticalConnector_HighY(object instance)
        {
            global::Dental.Utils.UserControls.VerticalConnector stronglyInstance = (global::Dental.Utils.UserControls.VerticalConnector)instance;
            return stronglyInstance.HighY;
        }
        private void set_562_VerticalConnector_HighY(object instance, object Value)
        {
            global::Dental.Utils.UserControls.VerticalConnector stronglyInstance = (global::Dental.Utils.UserControls.VerticalConnector)instance;
            stronglyInstance.HighY = (global::System.Double)Value;
        }
        private object get_563_DataConverterBase_IsInputNullable(object instance)
        {
            global::Dental.Utils.Core.Converters.DataConverterBase<global::Dental.VisLib.Models.TeethMasterModel.Category, global::Microsoft.UI.Xaml.Media.SolidColorBrush> stronglyInstance = (global::Dental.Utils.Core.Converters.DataConverterBase<global::Dental.VisLib.Models.TeethMasterModel.Category, global::Microsoft.UI.Xaml.Media.SolidColorBrush>)instance;
            return stronglyInstance.IsInputNullable;
        }
        private object get_564_DataConverterBase_IsOutputNullable(object instance)
        {
            global::Dental.Utils.Core.Converters.DataConverterBase<global::Dental.VisLib.Models.TeethMasterModel.Category, global::Microsoft.UI.Xaml.Media.SolidColorBrush> stronglyInstance = (global::Dental.Utils.Core.Converters.DataConverterBase<global::Dental.VisLib.Models.TeethMasterModel.Category, global::Microsoft.UI.Xaml.Media.SolidColorBrush>)instance;
            return stronglyInstance.IsOutputNullable;
        }
        private object get_565_DataConverterBase_IsInputNullable(object instance)
        {
            global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Boolean, global::Windows.UI.Text.FontWeight> stronglyInstance = (global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Boolean, global::Windows.UI.Text.FontWeight>)instance;
            return stronglyInstance.IsInputNullable;
        }
        private object get_566_DataConverterBase_IsOutputNullable(object instance)
        {
            global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Boolean, global::Windows.UI.Text.FontWeight> stronglyInstance = (global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Boolean, global::Windows.UI.Text.FontWeight>)instance;
            return stronglyInstance.IsOutputNullable;
        }
        private object get_567_DataConverterBase_IsInputNullable(object instance)
        {
            global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Boolean, global::Microsoft.UI.Xaml.Media.SolidColorBrush> stronglyInstance = (global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Boolean, global::Microsoft.UI.Xaml.Media.SolidColorBrush>)instance;
            return stronglyInstance.IsInputNullable;
        }
        private object get_568_DataConverterBase_IsOutputNullable(object instance)
        {
            global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Boolean, global::Microsoft.UI.Xaml.Media.SolidColorBrush> stronglyInstance = (global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Boolean, global::Microsoft.UI.Xaml.Media.SolidColorBrush>)instance;
            return stronglyInstance.IsOutputNullable;
        }
        private object get_569_ComboBoxItemTemplateSelector_DropDownTemplate(object instance)
        {
            global::Dental.Utils.Controls.ComboBoxItemTemplateSelector stronglyInstance = (global::Dental.Utils.Controls.ComboBoxItemTemplateSelector)instance;
            return stronglyInstance.DropDownTemplate;
        }
        private void set_569_ComboBoxItemTemplateSelector_DropDownTemplate(object instance, object Value)
        {
            global::Dental.Utils.Controls.ComboBoxItemTemplateSelector stronglyInstance = (global::Dental.Utils.Controls.ComboBoxItemTemplateSelector)instance;
            stronglyInstance.DropDownTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_570_ComboBoxItemTemplateSelector_SelectedTemplate(object instance)
        {
            global::Dental.Utils.Controls.ComboBoxItemTemplateSelector stronglyInstance = (global::Dental.Utils.Controls.ComboBoxItemTemplateSelector)instance;
            return stronglyInstance.SelectedTemplate;
        }
        private void set_570_ComboBoxItemTemplateSelector_SelectedTemplate(object instance, object Value)
        {
            global::Dental.Utils.Controls.ComboBoxItemTemplateSelector stronglyInstance = (global::Dental.Utils.Controls.ComboBoxItemTemplateSelector)instance;
            stronglyInstance.SelectedTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_571_HeaderRowComboBox_HeaderRowContent(object instance)
        {
            global::Dental.Utils.Controls.HeaderRowComboBox stronglyInstance = (global::Dental.Utils.Controls.HeaderRowComboBox)instance;
            return stronglyInstance.HeaderRowContent;
        }
        private void set_571_HeaderRowComboBox_HeaderRowContent(object instance, object Value)
        {
            global::Dental.Utils.Controls.HeaderRowComboBox stronglyInstance = (global::Dental.Utils.Controls.HeaderRowComboBox)instance;
            stronglyInstance.HeaderRowContent = (global::System.Object)Value;
        }
        private object get_572_AsyncIconButtonControl_Icon(object instance)
        {
            global::Dental.Utils.Controls.AsyncIconButtonControl stronglyInstance = (global::Dental.Utils.Controls.AsyncIconButtonControl)instance;
            return stronglyInstance.Icon;
        }
        private void set_572_AsyncIconButtonControl_Icon(object instance, object Value)
        {
            global::Dental.Utils.Controls.AsyncIconButtonControl stronglyInstance = (global::Dental.Utils.Controls.AsyncIconButtonControl)instance;
            stronglyInstance.Icon = (global::System.String)Value;
        }
        private object get_573_AsyncIconButtonControl_Helper(object instance)
        {
            global::Dental.Utils.Controls.AsyncIconButtonControl stronglyInstance = (global::Dental.Utils.Controls.AsyncIconButtonControl)instance;
            return stronglyInstance.Helper;
        }
        private void set_573_AsyncIconButtonControl_Helper(object instance, object Value)
        {
            global::Dental.Utils.Controls.AsyncIconButtonControl stronglyInstance = (global::Dental.Utils.Controls.AsyncIconButtonControl)instance;
            stronglyInstance.Helper = (global::Dental.Utils.MVVM.AsyncButtonHelper)Value;
        }
        private object get_574_AsyncIconButtonControl_InProgress(object instance)
        {
            global::Dental.Utils.Controls.AsyncIconButtonControl stronglyInstance = (global::Dental.Utils.Controls.AsyncIconButtonControl)instance;
            return stronglyInstance.InProgress;
        }
        private void set_574_AsyncIconButtonControl_InProgress(object instance, object Value)
        {
            global::Dental.Utils.Controls.AsyncIconButtonControl stronglyInstance = (global::Dental.Utils.Controls.AsyncIconButtonControl)instance;
            stronglyInstance.InProgress = (global::System.Boolean)Value;
        }
        private object get_575_AsyncIconButtonControl_State(object instance)
        {
            global::Dental.Utils.Controls.AsyncIconButtonControl stronglyInstance = (global::Dental.Utils.Controls.AsyncIconButtonControl)instance;
            return stronglyInstance.State;
        }
        private void set_575_AsyncIconButtonControl_State(object instance, object Value)
        {
            global::Dental.Utils.Controls.AsyncIconButtonControl stronglyInstance = (global::Dental.Utils.Controls.AsyncIconButtonControl)instance;
            stronglyInstance.State = (global::Dental.Utils.Controls.EState)Value;
        }
        private object get_576_AsyncIconButtonControl_StateIcon(object instance)
        {
            global::Dental.Utils.Controls.AsyncIconButtonControl stronglyInstance = (global::Dental.Utils.Controls.AsyncIconButtonControl)instance;
            return stronglyInstance.StateIcon;
        }
        private void set_576_AsyncIconButtonControl_StateIcon(object instance, object Value)
        {
            global::Dental.Utils.Controls.AsyncIconButtonControl stronglyInstance = (global::Dental.Utils.Controls.AsyncIconButtonControl)instance;
            stronglyInstance.StateIcon = (global::System.String)Value;
        }
        private object get_577_AsyncIconButtonControl_StateIconBrush(object instance)
        {
            global::Dental.Utils.Controls.AsyncIconButtonControl stronglyInstance = (global::Dental.Utils.Controls.AsyncIconButtonControl)instance;
            return stronglyInstance.StateIconBrush;
        }
        private void set_577_AsyncIconButtonControl_StateIconBrush(object instance, object Value)
        {
            global::Dental.Utils.Controls.AsyncIconButtonControl stronglyInstance = (global::Dental.Utils.Controls.AsyncIconButtonControl)instance;
            stronglyInstance.StateIconBrush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }
        private object get_578_AsyncIconButtonControl_TextWrapping(object instance)
        {
            global::Dental.Utils.Controls.AsyncIconButtonControl stronglyInstance = (global::Dental.Utils.Controls.AsyncIconButtonControl)instance;
            return stronglyInstance.TextWrapping;
        }
        private void set_578_AsyncIconButtonControl_TextWrapping(object instance, object Value)
        {
            global::Dental.Utils.Controls.AsyncIconButtonControl stronglyInstance = (global::Dental.Utils.Controls.AsyncIconButtonControl)instance;
            stronglyInstance.TextWrapping = (global::Microsoft.UI.Xaml.TextWrapping)Value;
        }
        private object get_579_AsyncIconButtonControl_SubLabel(object instance)
        {
            global::Dental.Utils.Controls.AsyncIconButtonControl stronglyInstance = (global::Dental.Utils.Controls.AsyncIconButtonControl)instance;
            return stronglyInstance.SubLabel;
        }
        private void set_579_AsyncIconButtonControl_SubLabel(object instance, object Value)
        {
            global::Dental.Utils.Controls.AsyncIconButtonControl stronglyInstance = (global::Dental.Utils.Controls.AsyncIconButtonControl)instance;
            stronglyInstance.SubLabel = (global::System.String)Value;
        }
        private object get_580_AsyncIconButtonControl_SubVisibility(object instance)
        {
            global::Dental.Utils.Controls.AsyncIconButtonControl stronglyInstance = (global::Dental.Utils.Controls.AsyncIconButtonControl)instance;
            return stronglyInstance.SubVisibility;
        }
        private void set_580_AsyncIconButtonControl_SubVisibility(object instance, object Value)
        {
            global::Dental.Utils.Controls.AsyncIconButtonControl stronglyInstance = (global::Dental.Utils.Controls.AsyncIconButtonControl)instance;
            stronglyInstance.SubVisibility = (global::Microsoft.UI.Xaml.Visibility)Value;
        }
        private object get_581_AsyncIconButtonControl_DelVisibility(object instance)
        {
            global::Dental.Utils.Controls.AsyncIconButtonControl stronglyInstance = (global::Dental.Utils.Controls.AsyncIconButtonControl)instance;
            return stronglyInstance.DelVisibility;
        }
        private void set_581_AsyncIconButtonControl_DelVisibility(object instance, object Value)
        {
            global::Dental.Utils.Controls.AsyncIconButtonControl stronglyInstance = (global::Dental.Utils.Controls.AsyncIconButtonControl)instance;
            stronglyInstance.DelVisibility = (global::Microsoft.UI.Xaml.Visibility)Value;
        }
        private object get_582_AsyncIconButtonControl_DeleteCmd(object instance)
        {
            global::Dental.Utils.Controls.AsyncIconButtonControl stronglyInstance = (global::Dental.Utils.Controls.AsyncIconButtonControl)instance;
            return stronglyInstance.DeleteCmd;
        }
        private void set_582_AsyncIconButtonControl_DeleteCmd(object instance, object Value)
        {
            global::Dental.Utils.Controls.AsyncIconButtonControl stronglyInstance = (global::Dental.Utils.Controls.AsyncIconButtonControl)instance;
            stronglyInstance.DeleteCmd = (global::Dental.Utils.MVVM.RelayCommands.IRelayCommand)Value;
        }
        private object get_583_TypedPage_Data(object instance)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.DemoPageViewModel> stronglyInstance = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.DemoPageViewModel>)instance;
            return stronglyInstance.Data;
        }
        private object get_584_TypedPage_TypedDataContext(object instance)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.DemoPageViewModel> stronglyInstance = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.DemoPageViewModel>)instance;
            return stronglyInstance.TypedDataContext;
        }
        private void set_584_TypedPage_TypedDataContext(object instance, object Value)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.DemoPageViewModel> stronglyInstance = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.DemoPageViewModel>)instance;
            stronglyInstance.TypedDataContext = (global::Dental.CAD.ViewModels.DemoPageViewModel)Value;
        }
        private object get_585_DataConverterBase_IsInputNullable(object instance)
        {
            global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Object, global::Microsoft.UI.Xaml.Media.SolidColorBrush> stronglyInstance = (global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Object, global::Microsoft.UI.Xaml.Media.SolidColorBrush>)instance;
            return stronglyInstance.IsInputNullable;
        }
        private object get_586_DataConverterBase_IsOutputNullable(object instance)
        {
            global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Object, global::Microsoft.UI.Xaml.Media.SolidColorBrush> stronglyInstance = (global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Object, global::Microsoft.UI.Xaml.Media.SolidColorBrush>)instance;
            return stronglyInstance.IsOutputNullable;
        }
        private object get_587_IconPressButton3_IsThreeState(object instance)
        {
            global::Dental.Utils.Controls.IconPressButton3 stronglyInstance = (global::Dental.Utils.Controls.IconPressButton3)instance;
            return stronglyInstance.IsThreeState;
        }
        private void set_587_IconPressButton3_IsThreeState(object instance, object Value)
        {
            global::Dental.Utils.Controls.IconPressButton3 stronglyInstance = (global::Dental.Utils.Controls.IconPressButton3)instance;
            stronglyInstance.IsThreeState = (global::System.Boolean)Value;
        }
        private object get_588_IconPressButton3_IsChecked(object instance)
        {
            global::Dental.Utils.Controls.IconPressButton3 stronglyInstance = (global::Dental.Utils.Controls.IconPressButton3)instance;
            return stronglyInstance.IsChecked;
        }
        private void set_588_IconPressButton3_IsChecked(object instance, object Value)
        {
            global::Dental.Utils.Controls.IconPressButton3 stronglyInstance = (global::Dental.Utils.Controls.IconPressButton3)instance;
            stronglyInstance.IsChecked = (global::System.Nullable<global::System.Boolean>)Value;
        }
        private object get_589_AdvancedRangeSlider_MinValue(object instance)
        {
            global::Dental.Utils.Controls.AdvancedRangeSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedRangeSlider)instance;
            return stronglyInstance.MinValue;
        }
        private void set_589_AdvancedRangeSlider_MinValue(object instance, object Value)
        {
            global::Dental.Utils.Controls.AdvancedRangeSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedRangeSlider)instance;
            stronglyInstance.MinValue = (global::System.Double)Value;
        }
        private object get_590_AdvancedRangeSlider_MaxValue(object instance)
        {
            global::Dental.Utils.Controls.AdvancedRangeSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedRangeSlider)instance;
            return stronglyInstance.MaxValue;
        }
        private void set_590_AdvancedRangeSlider_MaxValue(object instance, object Value)
        {
            global::Dental.Utils.Controls.AdvancedRangeSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedRangeSlider)instance;
            stronglyInstance.MaxValue = (global::System.Double)Value;
        }
        private object get_591_AdvancedRangeSlider_StepSize(object instance)
        {
            global::Dental.Utils.Controls.AdvancedRangeSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedRangeSlider)instance;
            return stronglyInstance.StepSize;
        }
        private void set_591_AdvancedRangeSlider_StepSize(object instance, object Value)
        {
            global::Dental.Utils.Controls.AdvancedRangeSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedRangeSlider)instance;
            stronglyInstance.StepSize = (global::System.Double)Value;
        }
        private object get_592_AdvancedRangeSlider_RangeMinTextField(object instance)
        {
            global::Dental.Utils.Controls.AdvancedRangeSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedRangeSlider)instance;
            return stronglyInstance.RangeMinTextField;
        }
        private void set_592_AdvancedRangeSlider_RangeMinTextField(object instance, object Value)
        {
            global::Dental.Utils.Controls.AdvancedRangeSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedRangeSlider)instance;
            stronglyInstance.RangeMinTextField = (global::System.String)Value;
        }
        private object get_593_AdvancedRangeSlider_RangeMaxTextField(object instance)
        {
            global::Dental.Utils.Controls.AdvancedRangeSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedRangeSlider)instance;
            return stronglyInstance.RangeMaxTextField;
        }
        private void set_593_AdvancedRangeSlider_RangeMaxTextField(object instance, object Value)
        {
            global::Dental.Utils.Controls.AdvancedRangeSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedRangeSlider)instance;
            stronglyInstance.RangeMaxTextField = (global::System.String)Value;
        }
        private object get_594_AdvancedRangeSlider_RangeMinValue(object instance)
        {
            global::Dental.Utils.Controls.AdvancedRangeSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedRangeSlider)instance;
            return stronglyInstance.RangeMinValue;
        }
        private void set_594_AdvancedRangeSlider_RangeMinValue(object instance, object Value)
        {
            global::Dental.Utils.Controls.AdvancedRangeSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedRangeSlider)instance;
            stronglyInstance.RangeMinValue = (global::System.Double)Value;
        }
        private object get_595_AdvancedRangeSlider_RangeMaxValue(object instance)
        {
            global::Dental.Utils.Controls.AdvancedRangeSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedRangeSlider)instance;
            return stronglyInstance.RangeMaxValue;
        }
        private void set_595_AdvancedRangeSlider_RangeMaxValue(object instance, object Value)
        {
            global::Dental.Utils.Controls.AdvancedRangeSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedRangeSlider)instance;
            stronglyInstance.RangeMaxValue = (global::System.Double)Value;
        }
        private object get_596_AdvancedRangeSlider_Prefix(object instance)
        {
            global::Dental.Utils.Controls.AdvancedRangeSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedRangeSlider)instance;
            return stronglyInstance.Prefix;
        }
        private void set_596_AdvancedRangeSlider_Prefix(object instance, object Value)
        {
            global::Dental.Utils.Controls.AdvancedRangeSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedRangeSlider)instance;
            stronglyInstance.Prefix = (global::System.String)Value;
        }
        private object get_597_AdvancedRangeSlider_Unit(object instance)
        {
            global::Dental.Utils.Controls.AdvancedRangeSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedRangeSlider)instance;
            return stronglyInstance.Unit;
        }
        private void set_597_AdvancedRangeSlider_Unit(object instance, object Value)
        {
            global::Dental.Utils.Controls.AdvancedRangeSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedRangeSlider)instance;
            stronglyInstance.Unit = (global::System.String)Value;
        }
        private object get_598_AdvancedRangeSlider_HasError(object instance)
        {
            global::Dental.Utils.Controls.AdvancedRangeSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedRangeSlider)instance;
            return stronglyInstance.HasError;
        }
        private void set_598_AdvancedRangeSlider_HasError(object instance, object Value)
        {
            global::Dental.Utils.Controls.AdvancedRangeSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedRangeSlider)instance;
            stronglyInstance.HasError = (global::System.Boolean)Value;
        }
        private object get_599_SymbolTextButton_Symbol(object instance)
        {
            global::Dental.Utils.Controls.SymbolTextButton stronglyInstance = (global::Dental.Utils.Controls.SymbolTextButton)instance;
            return stronglyInstance.Symbol;
        }
        private void set_599_SymbolTextButton_Symbol(object instance, object Value)
        {
            global::Dental.Utils.Controls.SymbolTextButton stronglyInstance = (global::Dental.Utils.Controls.SymbolTextButton)instance;
            stronglyInstance.Symbol = (global::Microsoft.UI.Xaml.Controls.Symbol)Value;
        }
        private object get_600_SymbolTextButton_GroupName(object instance)
        {
            global::Dental.Utils.Controls.SymbolTextButton stronglyInstance = (global::Dental.Utils.Controls.SymbolTextButton)instance;
            return stronglyInstance.GroupName;
        }
        private void set_600_SymbolTextButton_GroupName(object instance, object Value)
        {
            global::Dental.Utils.Controls.SymbolTextButton stronglyInstance = (global::Dental.Utils.Controls.SymbolTextButton)instance;
            stronglyInstance.GroupName = (global::System.String)Value;
        }
        private object get_601_TypedUserControl_Data(object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LicensePageViewModel> stronglyInstance = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LicensePageViewModel>)instance;
            return stronglyInstance.Data;
        }
        private object get_602_TypedUserControl_TypedDataContext(object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LicensePageViewModel> stronglyInstance = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LicensePageViewModel>)instance;
            return stronglyInstance.TypedDataContext;
        }
        private void set_602_TypedUserControl_TypedDataContext(object instance, object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LicensePageViewModel> stronglyInstance = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LicensePageViewModel>)instance;
            stronglyInstance.TypedDataContext = (global::Dental.CAD.ViewModels.LicensePageViewModel)Value;
        }
        private object get_603_AdvancedNamedSlider_Value(object instance)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            return stronglyInstance.Value;
        }
        private void set_603_AdvancedNamedSlider_Value(object instance, object Value)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            stronglyInstance.Value = (global::System.Double)Value;
        }
        private object get_604_AdvancedNamedSlider_StepSize(object instance)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            return stronglyInstance.StepSize;
        }
        private void set_604_AdvancedNamedSlider_StepSize(object instance, object Value)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            stronglyInstance.StepSize = (global::System.Double)Value;
        }
        private object get_605_AdvancedNamedSlider_MaxValue(object instance)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            return stronglyInstance.MaxValue;
        }
        private void set_605_AdvancedNamedSlider_MaxValue(object instance, object Value)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            stronglyInstance.MaxValue = (global::System.Double)Value;
        }
        private object get_606_AdvancedNamedSlider_MinValue(object instance)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            return stronglyInstance.MinValue;
        }
        private void set_606_AdvancedNamedSlider_MinValue(object instance, object Value)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            stronglyInstance.MinValue = (global::System.Double)Value;
        }
        private object get_607_AdvancedNamedSlider_Unit(object instance)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            return stronglyInstance.Unit;
        }
        private void set_607_AdvancedNamedSlider_Unit(object instance, object Value)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            stronglyInstance.Unit = (global::System.String)Value;
        }
        private object get_608_AdvancedNamedSlider_Prefix(object instance)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            return stronglyInstance.Prefix;
        }
        private void set_608_AdvancedNamedSlider_Prefix(object instance, object Value)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            stronglyInstance.Prefix = (global::System.String)Value;
        }
        private object get_609_AdvancedNamedSlider_OriginalValue(object instance)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            return stronglyInstance.OriginalValue;
        }
        private void set_609_AdvancedNamedSlider_OriginalValue(object instance, object Value)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            stronglyInstance.OriginalValue = (global::System.Double)Value;
        }
        private object get_610_AdvancedNamedSlider_IsPreset(object instance)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            return stronglyInstance.IsPreset;
        }
        private void set_610_AdvancedNamedSlider_IsPreset(object instance, object Value)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            stronglyInstance.IsPreset = (global::System.Boolean)Value;
        }
        private object get_611_AdvancedNamedSlider_CanPlus(object instance)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            return stronglyInstance.CanPlus;
        }
        private void set_611_AdvancedNamedSlider_CanPlus(object instance, object Value)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            stronglyInstance.CanPlus = (global::System.Boolean)Value;
        }
        private object get_612_AdvancedNamedSlider_CanMinus(object instance)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            return stronglyInstance.CanMinus;
        }
        private void set_612_AdvancedNamedSlider_CanMinus(object instance, object Value)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            stronglyInstance.CanMinus = (global::System.Boolean)Value;
        }
        private object get_613_AdvancedNamedSlider_HalfWidth(object instance)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            return stronglyInstance.HalfWidth;
        }
        private void set_613_AdvancedNamedSlider_HalfWidth(object instance, object Value)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            stronglyInstance.HalfWidth = (global::System.Boolean)Value;
        }
        private object get_614_AdvancedNamedSlider_SliderColumn(object instance)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            return stronglyInstance.SliderColumn;
        }
        private void set_614_AdvancedNamedSlider_SliderColumn(object instance, object Value)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            stronglyInstance.SliderColumn = (global::System.Int32)Value;
        }
        private object get_615_AdvancedNamedSlider_SliderColumnSpan(object instance)
        {
            global::Dental.Utils.Controls.AdvancedNamedSlider stronglyInstance = (global::Dental.Utils.Controls.AdvancedNamedSlider)instance;
            return stronglyInstance.SliderColumnSpan;
        }
    }
}

#pragma warning restore 1591
