#pragma warning disable 1591

namespace Dental.Utils.Utils_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private object get_248_TypedUserControl_Data(object instance)
        {
            return ((global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.Popups.ContentBoxViewModelBase>)instance).Data;
        }

        private object get_249_TypedUserControl_TypedDataContext(object instance)
        {
            return ((global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.Popups.ContentBoxViewModelBase>)instance).TypedDataContext;
        }
        private void set_249_TypedUserControl_TypedDataContext(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.Popups.ContentBoxViewModelBase>)instance).TypedDataContext = (global::Dental.Utils.Popups.ContentBoxViewModelBase)Value;
        }

        private object get_250_ContentBoxDefaultControl_Model(object instance)
        {
            return ((global::Dental.Utils.Popups.ContentBoxDefaultControl)instance).Model;
        }
        private object get_251_ContentDialog3Options_Option1Text(object instance)
        {
            return ((global::Dental.Utils.Popups.ContentDialog3Options)instance).Option1Text;
        }
        private object get_252_ContentDialog3Options_Option2Text(object instance)
        {
            return ((global::Dental.Utils.Popups.ContentDialog3Options)instance).Option2Text;
        }
        private object get_253_ContentDialog3Options_Option3Text(object instance)
        {
            return ((global::Dental.Utils.Popups.ContentDialog3Options)instance).Option3Text;
        }
        private object get_254_ContentDialog3Options_IsOption1WithNote(object instance)
        {
            return ((global::Dental.Utils.Popups.ContentDialog3Options)instance).IsOption1WithNote;
        }
        private object get_255_ContentDialog3Options_IsOption2WithNote(object instance)
        {
            return ((global::Dental.Utils.Popups.ContentDialog3Options)instance).IsOption2WithNote;
        }
        private object get_256_ContentDialog3Options_IsOption3WithNote(object instance)
        {
            return ((global::Dental.Utils.Popups.ContentDialog3Options)instance).IsOption3WithNote;
        }
        private object get_257_ContentDialog3Options_DisplayNote(object instance)
        {
            return ((global::Dental.Utils.Popups.ContentDialog3Options)instance).DisplayNote;
        }
        private void set_258_ContentDialog3Options_Message(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialog3Options)instance).Message = (string)Value;
        }
        private void set_257_ContentDialog3Options_DisplayNote(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialog3Options)instance).DisplayNote = (bool)Value;
        }
        private void set_256_ContentDialog3Options_IsOption3WithNote(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialog3Options)instance).IsOption3WithNote = (bool)Value;
        }
        private void set_255_ContentDialog3Options_IsOption2WithNote(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialog3Options)instance).IsOption2WithNote = (bool)Value;
        }
        private void set_254_ContentDialog3Options_IsOption1WithNote(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialog3Options)instance).IsOption1WithNote = (bool)Value;
        }
        private void set_253_ContentDialog3Options_Option3Text(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialog3Options)instance).Option3Text = (string)Value;
        }
        private void set_252_ContentDialog3Options_Option2Text(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialog3Options)instance).Option2Text = (string)Value;
        }
        private void set_251_ContentDialog3Options_Option1Text(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialog3Options)instance).Option1Text = (string)Value;
        }
        private void set_259_ContentDialog3Options_NoteText(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialog3Options)instance).NoteText = (string)Value;
        }
        private object get_260_ContentDialog3Options_CustomResult(object instance)
        {
            return ((global::Dental.Utils.Popups.ContentDialog3Options)instance).CustomResult;
        }
        private void set_260_ContentDialog3Options_CustomResult(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialog3Options)instance).CustomResult = (global::Dental.Utils.Popups.EDialogResult)Value;
        }
        private object get_261_ContentDialog4OptionsWithCheckbox_ApplyToAll(object instance)
        {
            return ((global::Dental.Utils.Popups.ContentDialog4OptionsWithCheckbox)instance).ApplyToAll;
        }
        private void set_261_ContentDialog4OptionsWithCheckbox_ApplyToAll(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialog4OptionsWithCheckbox)instance).ApplyToAll = (bool)Value;
        }
        private void set_262_ContentDialog4OptionsWithCheckbox_Message(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialog4OptionsWithCheckbox)instance).Message = (string)Value;
        }
        private void set_263_ContentDialog4OptionsWithCheckbox_Option1ButtonText(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialog4OptionsWithCheckbox)instance).Option1ButtonText = (string)Value;
        }
        private void set_264_ContentDialog4OptionsWithCheckbox_Option1ButtonToolTipText(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialog4OptionsWithCheckbox)instance).Option1ButtonToolTipText = (string)Value;
        }
        private void set_265_ContentDialog4OptionsWithCheckbox_Option2ButtonText(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialog4OptionsWithCheckbox)instance).Option2ButtonText = (string)Value;
        }
        private void set_266_ContentDialog4OptionsWithCheckbox_Option2ButtonToolTipText(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialog4OptionsWithCheckbox)instance).Option2ButtonToolTipText = (string)Value;
        }
        private void set_267_ContentDialog4OptionsWithCheckbox_Option3ButtonText(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialog4OptionsWithCheckbox)instance).Option3ButtonText = (string)Value;
        }
        private void set_268_ContentDialog4OptionsWithCheckbox_Option3ButtonToolTipText(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialog4OptionsWithCheckbox)instance).Option3ButtonToolTipText = (string)Value;
        }
        private void set_269_ContentDialog4OptionsWithCheckbox_CancelButtonText(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialog4OptionsWithCheckbox)instance).CancelButtonText = (string)Value;
        }
        private void set_270_ContentDialog4OptionsWithCheckbox_CancelButtonToolTipText(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialog4OptionsWithCheckbox)instance).CancelButtonToolTipText = (string)Value;
        }
        private object get_271_ContentDialog4OptionsWithCheckbox_CheckBoxText(object instance)
        {
            return ((global::Dental.Utils.Popups.ContentDialog4OptionsWithCheckbox)instance).CheckBoxText;
        }
        private void set_271_ContentDialog4OptionsWithCheckbox_CheckBoxText(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialog4OptionsWithCheckbox)instance).CheckBoxText = (string)Value;
        }
        private object get_272_ContentDialog4OptionsWithCheckbox_CustomResult(object instance)
        {
            return ((global::Dental.Utils.Popups.ContentDialog4OptionsWithCheckbox)instance).CustomResult;
        }
        private void set_272_ContentDialog4OptionsWithCheckbox_CustomResult(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialog4OptionsWithCheckbox)instance).CustomResult = (global::Dental.Utils.Popups.EDialogResult)Value;
        }
        private object get_273_ContentDialogTextField_TextFieldHeader(object instance)
        {
            return ((global::Dental.Utils.Popups.ContentDialogTextField)instance).TextFieldHeader;
        }
        private void set_273_ContentDialogTextField_TextFieldHeader(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialogTextField)instance).TextFieldHeader = (string)Value;
        }
        private object get_274_ContentDialogTextField_TextFieldValue(object instance)
        {
            return ((global::Dental.Utils.Popups.ContentDialogTextField)instance).TextFieldValue;
        }
        private void set_274_ContentDialogTextField_TextFieldValue(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialogTextField)instance).TextFieldValue = (string)Value;
        }
        private void set_275_ContentDialogTextField_Message(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialogTextField)instance).Message = (string)Value;
        }
        private object get_276_ContentDialogTextField_CustomResult(object instance)
        {
            return ((global::Dental.Utils.Popups.ContentDialogTextField)instance).CustomResult;
        }
        private void set_276_ContentDialogTextField_CustomResult(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.ContentDialogTextField)instance).CustomResult = (string)Value;
        }
        private object get_277_VerticalContentDialogControl_Message(object instance)
        {
            return ((global::Dental.Utils.Popups.VerticalContentDialogControl)instance).Message;
        }
        private void set_277_VerticalContentDialogControl_Message(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.VerticalContentDialogControl)instance).Message = (string)Value;
        }
        private object get_278_VerticalContentDialogControl_B1Title(object instance)
        {
            return ((global::Dental.Utils.Popups.VerticalContentDialogControl)instance).B1Title;
        }
        private void set_278_VerticalContentDialogControl_B1Title(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.VerticalContentDialogControl)instance).B1Title = (string)Value;
        }
        private object get_279_VerticalContentDialogControl_B1Text(object instance)
        {
            return ((global::Dental.Utils.Popups.VerticalContentDialogControl)instance).B1Text;
        }
        private void set_279_VerticalContentDialogControl_B1Text(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.VerticalContentDialogControl)instance).B1Text = (string)Value;
        }
        private object get_280_VerticalContentDialogControl_B2Title(object instance)
        {
            return ((global::Dental.Utils.Popups.VerticalContentDialogControl)instance).B2Title;
        }
        private void set_280_VerticalContentDialogControl_B2Title(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.VerticalContentDialogControl)instance).B2Title = (string)Value;
        }
        private object get_281_VerticalContentDialogControl_B2Text(object instance)
        {
            return ((global::Dental.Utils.Popups.VerticalContentDialogControl)instance).B2Text;
        }
        private void set_281_VerticalContentDialogControl_B2Text(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.VerticalContentDialogControl)instance).B2Text = (string)Value;
        }
        private object get_282_VerticalContentDialogControl_B3Title(object instance)
        {
            return ((global::Dental.Utils.Popups.VerticalContentDialogControl)instance).B3Title;
        }
        private void set_282_VerticalContentDialogControl_B3Title(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.VerticalContentDialogControl)instance).B3Title = (string)Value;
        }
        private object get_283_VerticalContentDialogControl_B3Text(object instance)
        {
            return ((global::Dental.Utils.Popups.VerticalContentDialogControl)instance).B3Text;
        }
        private void set_283_VerticalContentDialogControl_B3Text(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.VerticalContentDialogControl)instance).B3Text = (string)Value;
        }
        private object get_284_VerticalContentDialogControl_CustomResult(object instance)
        {
            return ((global::Dental.Utils.Popups.VerticalContentDialogControl)instance).CustomResult;
        }
        private void set_284_VerticalContentDialogControl_CustomResult(object instance, object Value)
        {
            ((global::Dental.Utils.Popups.VerticalContentDialogControl)instance).CustomResult = (global::Dental.Utils.Popups.EDialogResult)Value;
        }
        private object get_285_ParameterList_Parameters(object instance)
        {
            return ((global::Dental.Utils.Controls.ParameterList)instance).Parameters;
        }
        private void set_285_ParameterList_Parameters(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.ParameterList)instance).Parameters = Value;
        }
        private object get_286_ParameterList_ItemTemplateSelector(object instance)
        {
            return ((global::Dental.Utils.Controls.ParameterList)instance).ItemTemplateSelector;
        }
        private void set_286_ParameterList_ItemTemplateSelector(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.ParameterList)instance).ItemTemplateSelector = (global::Dental.Utils.Controls.TypeTemplateSelector)Value;
        }
        private object get_287_NumericUpDownDouble_StepSize(object instance)
        {
            return ((global::Dental.Utils.Controls.NumericUpDownDouble)instance).StepSize;
        }
        private void set_287_NumericUpDownDouble_StepSize(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.NumericUpDownDouble)instance).StepSize = (double)Value;
        }
        private object get_288_NumericUpDownDouble_Value(object instance)
        {
            return ((global::Dental.Utils.Controls.NumericUpDownDouble)instance).Value;
        }
        private void set_288_NumericUpDownDouble_Value(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.NumericUpDownDouble)instance).Value = (double)Value;
        }
        private object get_289_NumericUpDownInt_StepSize(object instance)
        {
            return ((global::Dental.Utils.Controls.NumericUpDownInt)instance).StepSize;
        }
        private void set_289_NumericUpDownInt_StepSize(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.NumericUpDownInt)instance).StepSize = (int)Value;
        }
        private object get_290_NumericUpDownInt_Value(object instance)
        {
            return ((global::Dental.Utils.Controls.NumericUpDownInt)instance).Value;
        }
        private void set_290_NumericUpDownInt_Value(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.NumericUpDownInt)instance).Value = (int)Value;
        }
        private object get_291_AdvancedTextSlider_MinValue(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).MinValue;
        }
        private void set_291_AdvancedTextSlider_MinValue(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).MinValue = (double)Value;
        }
        private object get_292_AdvancedTextSlider_MaxValue(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).MaxValue;
        }
        private void set_292_AdvancedTextSlider_MaxValue(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).MaxValue = (double)Value;
        }
        private object get_293_AdvancedTextSlider_StepSize(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).StepSize;
        }
        private void set_293_AdvancedTextSlider_StepSize(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).StepSize = (double)Value;
        }
        private object get_294_AdvancedTextSlider_Value(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).Value;
        }
        private void set_294_AdvancedTextSlider_Value(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).Value = (double)Value;
        }
        private object get_295_AdvancedTextSlider_Unit(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).Unit;
        }
        private void set_295_AdvancedTextSlider_Unit(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).Unit = (string)Value;
        }
        private object get_296_AdvancedTextSlider_Prefix(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).Prefix;
        }
        private void set_296_AdvancedTextSlider_Prefix(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).Prefix = (string)Value;
        }
        private object get_297_AdvancedTextSlider_CanPlus(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).CanPlus;
        }
        private void set_297_AdvancedTextSlider_CanPlus(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).CanPlus = (bool)Value;
        }
        private object get_298_AdvancedTextSlider_CanMinus(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).CanMinus;
        }
        private void set_298_AdvancedTextSlider_CanMinus(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).CanMinus = (bool)Value;
        }
        private object get_299_AdvancedTextSlider_HalfWidth(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).HalfWidth;
        }
        private void set_299_AdvancedTextSlider_HalfWidth(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).HalfWidth = (bool)Value;
        }
        private object get_300_AdvancedTextSlider_TextField(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).TextField;
        }
        private void set_300_AdvancedTextSlider_TextField(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).TextField = (string)Value;
        }
        private object get_301_AdvancedTextSlider_SliderColumn(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).SliderColumn;
        }
        private void set_301_AdvancedTextSlider_SliderColumn(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).SliderColumn = (int)Value;
        }
        private object get_302_AdvancedTextSlider_SliderColumnSpan(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).SliderColumnSpan;
        }
        private void set_302_AdvancedTextSlider_SliderColumnSpan(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).SliderColumnSpan = (int)Value;
        }
        private object get_303_AdvancedTextSlider_HasError(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).HasError;
        }
        private void set_303_AdvancedTextSlider_HasError(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).HasError = (bool)Value;
        }
        private object get_304_AdvancedTextSlider_CustomMinLabel(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).CustomMinLabel;
        }
        private void set_304_AdvancedTextSlider_CustomMinLabel(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).CustomMinLabel = (string)Value;
        }
        private object get_305_AdvancedTextSlider_CustomMaxLabel(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).CustomMaxLabel;
        }
        private void set_305_AdvancedTextSlider_CustomMaxLabel(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedTextSlider)instance).CustomMaxLabel = (string)Value;
        }
        private object get_306_AdvancedRangeSlider_MinValue(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedRangeSlider)instance).MinValue;
        }
        private void set_306_AdvancedRangeSlider_MinValue(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedRangeSlider)instance).MinValue = (double)Value;
        }
        private object get_307_AdvancedRangeSlider_MaxValue(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedRangeSlider)instance).MaxValue;
        }
        private void set_307_AdvancedRangeSlider_MaxValue(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedRangeSlider)instance).MaxValue = (double)Value;
        }
        private object get_308_AdvancedRangeSlider_RangeMinValue(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedRangeSlider)instance).RangeMinValue;
        }
        private void set_308_AdvancedRangeSlider_RangeMinValue(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedRangeSlider)instance).RangeMinValue = (double)Value;
        }
        private object get_309_AdvancedRangeSlider_RangeMaxValue(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedRangeSlider)instance).RangeMaxValue;
        }
        private void set_309_AdvancedRangeSlider_RangeMaxValue(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedRangeSlider)instance).RangeMaxValue = (double)Value;
        }
        private object get_310_AdvancedRangeSlider_StepSize(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedRangeSlider)instance).StepSize;
        }
        private void set_310_AdvancedRangeSlider_StepSize(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedRangeSlider)instance).StepSize = (double)Value;
        }
        private object get_311_AdvancedRangeSlider_Unit(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedRangeSlider)instance).Unit;
        }
        private void set_311_AdvancedRangeSlider_Unit(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedRangeSlider)instance).Unit = (string)Value;
        }
        private object get_312_AdvancedRangeSlider_Prefix(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedRangeSlider)instance).Prefix;
        }
        private void set_312_AdvancedRangeSlider_Prefix(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedRangeSlider)instance).Prefix = (string)Value;
        }
        private object get_313_AdvancedRangeSlider_RangeMinTextField(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedRangeSlider)instance).RangeMinTextField;
        }
        private void set_313_AdvancedRangeSlider_RangeMinTextField(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedRangeSlider)instance).RangeMinTextField = (string)Value;
        }
        private object get_314_AdvancedRangeSlider_RangeMaxTextField(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedRangeSlider)instance).RangeMaxTextField;
        }
        private void set_314_AdvancedRangeSlider_RangeMaxTextField(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedRangeSlider)instance).RangeMaxTextField = (string)Value;
        }
        private object get_315_AdvancedRangeSlider_HasError(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedRangeSlider)instance).HasError;
        }
        private void set_315_AdvancedRangeSlider_HasError(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedRangeSlider)instance).HasError = (bool)Value;
        }
        private object get_316_AdvancedTextBox_Value(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedTextBox)instance).Value;
        }
        private void set_316_AdvancedTextBox_Value(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedTextBox)instance).Value = (string)Value;
        }
        private object get_317_AdvancedTextBox_Prefix(object instance)
        {
            return ((global::Dental.Utils.Controls.AdvancedTextBox)instance).Prefix;
        }
        private void set_317_AdvancedTextBox_Prefix(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.AdvancedTextBox)instance).Prefix = (string)Value;
        }
        private object get_318_ToothWorktypeViewControl_SelectedTooth(object instance)
        {
            return ((global::Dental.Utils.Controls.ToothWorktypeViewControl)instance).SelectedTooth;
        }
        private void set_318_ToothWorktypeViewControl_SelectedTooth(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.ToothWorktypeViewControl)instance).SelectedTooth = (global::Dental.Utils.Core.Tooth)Value;
        }
        private object get_319_ToothWorktypeViewControl_ShowConnector(object instance)
        {
            return ((global::Dental.Utils.Controls.ToothWorktypeViewControl)instance).ShowConnector;
        }
        private void set_319_ToothWorktypeViewControl_ShowConnector(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.ToothWorktypeViewControl)instance).ShowConnector = (bool)Value;
        }
        private object get_320_ColorPickerControl_HasColor(object instance)
        {
            return ((global::Dental.Utils.Controls.ColorPickerControl)instance).HasColor;
        }
        private void set_320_ColorPickerControl_HasColor(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.ColorPickerControl)instance).HasColor = (bool)Value;
        }
        private object get_321_ColorPickerControl_NoColorText(object instance)
        {
            return ((global::Dental.Utils.Controls.ColorPickerControl)instance).NoColorText;
        }
        private void set_321_ColorPickerControl_NoColorText(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.ColorPickerControl)instance).NoColorText = (string)Value;
        }
        private object get_322_ColorPickerControl_SelectedColor(object instance)
        {
            return ((global::Dental.Utils.Controls.ColorPickerControl)instance).SelectedColor;
        }
        private void set_322_ColorPickerControl_SelectedColor(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.ColorPickerControl)instance).SelectedColor = (global::Windows.UI.Color)Value;
        }
        private object get_323_FlipControl_PrevCmd(object instance)
        {
            return ((global::Dental.Utils.Controls.FlipControl)instance).PrevCmd;
        }
        private object get_324_FlipControl_NextCmd(object instance)
        {
            return ((global::Dental.Utils.Controls.FlipControl)instance).NextCmd;
        }
        private object get_325_FlipControl_CanSwitch(object instance)
        {
            return ((global::Dental.Utils.Controls.FlipControl)instance).CanSwitch;
        }
        private void set_325_FlipControl_CanSwitch(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.FlipControl)instance).CanSwitch = (bool)Value;
        }
        private object get_326_FlipControl_AllowReiteration(object instance)
        {
            return ((global::Dental.Utils.Controls.FlipControl)instance).AllowReiteration;
        }
        private void set_326_FlipControl_AllowReiteration(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.FlipControl)instance).AllowReiteration = (bool)Value;
        }
        private object get_327_FlipControl_SupportNoSelection(object instance)
        {
            return ((global::Dental.Utils.Controls.FlipControl)instance).SupportNoSelection;
        }
        private void set_327_FlipControl_SupportNoSelection(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.FlipControl)instance).SupportNoSelection = (bool)Value;
        }
        private object get_328_FlipControl_Translator(object instance)
        {
            return ((global::Dental.Utils.Controls.FlipControl)instance).Translator;
        }
        private void set_328_FlipControl_Translator(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.FlipControl)instance).Translator = (global::Dental.Utils.Controls.FlipControlTranslator)Value;
        }
        private object get_329_FlipControl_SelectedIndex(object instance)
        {
            return ((global::Dental.Utils.Controls.FlipControl)instance).SelectedIndex;
        }
        private void set_329_FlipControl_SelectedIndex(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.FlipControl)instance).SelectedIndex = (global::Dental.Utils.MVVM.ManagedProperties.IAsyncPropertyByType<int>)Value;
        }
        private object get_330_FlipControl_MaxIndex(object instance)
        {
            return ((global::Dental.Utils.Controls.FlipControl)instance).MaxIndex;
        }
        private void set_330_FlipControl_MaxIndex(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.FlipControl)instance).MaxIndex = (global::Dental.Utils.MVVM.ManagedProperties.ISyncPropertyByType<int>)Value;
        }
        private object get_331_FlipControl_TextLabel(object instance)
        {
            return ((global::Dental.Utils.Controls.FlipControl)instance).TextLabel;
        }
        private void set_331_FlipControl_TextLabel(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.FlipControl)instance).TextLabel = (global::Dental.Utils.MVVM.ManagedProperties.ISyncPropertyByType<string>)Value;
        }
        private object get_332_FlipControl_TextField(object instance)
        {
            return ((global::Dental.Utils.Controls.FlipControl)instance).TextField;
        }
        private void set_332_FlipControl_TextField(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.FlipControl)instance).TextField = (string)Value;
        }
        private object get_333_IconButton_Icon(object instance)
        {
            return ((global::Dental.Utils.Controls.IconButton)instance).Icon;
        }
        private void set_333_IconButton_Icon(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.IconButton)instance).Icon = (string)Value;
        }
        private object get_334_TileRadioButtonControl_TileColor(object instance)
        {
            return ((global::Dental.Utils.Controls.TileRadioButtonControl)instance).TileColor;
        }
        private void set_334_TileRadioButtonControl_TileColor(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.TileRadioButtonControl)instance).TileColor = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }
        private object get_335_TileRadioButtonControl_TileCount(object instance)
        {
            return ((global::Dental.Utils.Controls.TileRadioButtonControl)instance).TileCount;
        }
        private void set_335_TileRadioButtonControl_TileCount(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.TileRadioButtonControl)instance).TileCount = (int)Value;
        }
        private object get_336_ImageExExtendedControl_Initials(object instance)
        {
            return ((global::Dental.Utils.Controls.ImageExExtendedControl)instance).Initials;
        }
        private void set_336_ImageExExtendedControl_Initials(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.ImageExExtendedControl)instance).Initials = (string)Value;
        }
        private object get_337_ImageEx_NineGrid(object instance)
        {
            return ((global::ImageEx.ImageEx)instance).NineGrid;
        }
        private void set_337_ImageEx_NineGrid(object instance, object Value)
        {
            ((global::ImageEx.ImageEx)instance).NineGrid = (global::Microsoft.UI.Xaml.Thickness)Value;
        }
        private object get_338_ImageExBase_IsInitialized(object instance)
        {
            return ((global::ImageEx.ImageExBase)instance).IsInitialized;
        }
        private object get_339_ImageExBase_DecodePixelHeight(object instance)
        {
            return ((global::ImageEx.ImageExBase)instance).DecodePixelHeight;
        }
        private void set_339_ImageExBase_DecodePixelHeight(object instance, object Value)
        {
            ((global::ImageEx.ImageExBase)instance).DecodePixelHeight = (int)Value;
        }
        private object get_340_ImageExBase_DecodePixelType(object instance)
        {
            return ((global::ImageEx.ImageExBase)instance).DecodePixelType;
        }
        private void set_340_ImageExBase_DecodePixelType(object instance, object Value)
        {
            ((global::ImageEx.ImageExBase)instance).DecodePixelType = (global::Microsoft.UI.Xaml.Media.Imaging.DecodePixelType)Value;
        }
        private object get_341_ImageExBase_DecodePixelWidth(object instance)
        {
            return ((global::ImageEx.ImageExBase)instance).DecodePixelWidth;
        }
        private void set_341_ImageExBase_DecodePixelWidth(object instance, object Value)
        {
            ((global::ImageEx.ImageExBase)instance).DecodePixelWidth = (int)Value;
        }
    }
}

#pragma warning restore 1591
