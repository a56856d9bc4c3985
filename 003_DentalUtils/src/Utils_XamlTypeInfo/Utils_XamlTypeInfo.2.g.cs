#pragma warning disable 1591

namespace Dental.Utils.Utils_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private object get_427_PropertyChangedBase_TranslationHook(object instance)
        {
            return ((global::Dental.Utils.MVVM.PropertyChangedBase)instance).TranslationHook;
        }

        private object get_428_PropertyChangedBase_UniqueID(object instance)
        {
            return ((global::Dental.Utils.MVVM.PropertyChangedBase)instance).UniqueID;
        }

        private object get_429_PropertyChangedBase_InContextChange(object instance)
        {
            return ((global::Dental.Utils.MVVM.PropertyChangedBase)instance).InContextChange;
        }

        private void set_429_PropertyChangedBase_InContextChange(object instance, object Value)
        {
            ((global::Dental.Utils.MVVM.PropertyChangedBase)instance).InContextChange = (global::System.Boolean)Value;
        }

        private object get_430_PropertyChangedBase_RequestedTheme(object instance)
        {
            return ((global::Dental.Utils.MVVM.PropertyChangedBase)instance).RequestedTheme;
        }

        private object get_431_ConfigObject_DisplayNameMUL(object instance)
        {
            return ((global::Dental.Utils.WorkTypes.Json.ConfigObject<global::System.String>)instance).DisplayNameMUL;
        }

        private object get_432_ConfigObject_FullName(object instance)
        {
            return ((global::Dental.Utils.WorkTypes.Json.ConfigObject<global::System.String>)instance).FullName;
        }

        private object get_433_ConfigObject_IsReadyForSave(object instance)
        {
            return ((global::Dental.Utils.WorkTypes.Json.ConfigObject<global::System.String>)instance).IsReadyForSave;
        }

        private object get_434_WorkType_Group(object instance)
        {
            return ((global::Dental.Utils.WorkTypes.Json.WorkType)instance).Group;
        }

        private void set_434_WorkType_Group(object instance, object Value)
        {
            ((global::Dental.Utils.WorkTypes.Json.WorkType)instance).Group = (global::System.Guid)Value;
        }

        private object get_435_WorkType_ExcludeFromDesign(object instance)
        {
            return ((global::Dental.Utils.WorkTypes.Json.WorkType)instance).ExcludeFromDesign;
        }

        private void set_435_WorkType_ExcludeFromDesign(object instance, object Value)
        {
            ((global::Dental.Utils.WorkTypes.Json.WorkType)instance).ExcludeFromDesign = (global::System.Boolean)Value;
        }

        private object get_436_WorkType_Configuration(object instance)
        {
            return ((global::Dental.Utils.WorkTypes.Json.WorkType)instance).Configuration;
        }

        private void set_436_WorkType_Configuration(object instance, object Value)
        {
            ((global::Dental.Utils.WorkTypes.Json.WorkType)instance).Configuration = (global::Dental.Utils.WorkTypes.Json.Configuration)Value;
        }

        private object get_437_WorkType_IsReadyForSave(object instance)
        {
            return ((global::Dental.Utils.WorkTypes.Json.WorkType)instance).IsReadyForSave;
        }

        private object get_438_WorkType_GroupName(object instance)
        {
            return ((global::Dental.Utils.WorkTypes.Json.WorkType)instance).GroupName;
        }

        private object get_439_WorkType_GroupShortName(object instance)
        {
            return ((global::Dental.Utils.WorkTypes.Json.WorkType)instance).GroupShortName;
        }

        private object get_440_WorkType_HasTreatment(object instance)
        {
            return ((global::Dental.Utils.WorkTypes.Json.WorkType)instance).HasTreatment;
        }

        private void set_440_WorkType_HasTreatment(object instance, object Value)
        {
            ((global::Dental.Utils.WorkTypes.Json.WorkType)instance).HasTreatment = (global::System.Boolean)Value;
        }

        private object get_441_WorkType_IsLocked(object instance)
        {
            return ((global::Dental.Utils.WorkTypes.Json.WorkType)instance).IsLocked;
        }

        private void set_441_WorkType_IsLocked(object instance, object Value)
        {
            ((global::Dental.Utils.WorkTypes.Json.WorkType)instance).IsLocked = (global::System.Boolean)Value;
        }

        private object get_442_WorkType_OrderNr(object instance)
        {
            return ((global::Dental.Utils.WorkTypes.Json.WorkType)instance).OrderNr;
        }

        private void set_442_WorkType_OrderNr(object instance, object Value)
        {
            ((global::Dental.Utils.WorkTypes.Json.WorkType)instance).OrderNr = (global::System.Int32)Value;
        }

        private object get_443_CADSelectionControl_Model(object instance)
        {
            return ((global::Dental.Utils.UserControls.CADSelectionControl)instance).Model;
        }

        private object get_444_CAMSelectionControl_Model(object instance)
        {
            return ((global::Dental.Utils.UserControls.CAMSelectionControl)instance).Model;
        }

        private object get_445_TypedUserControl_Data(object instance)
        {
            return ((global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.TestAutomationConsoleVM>)instance).Data;
        }

        private object get_446_TypedUserControl_TypedDataContext(object instance)
        {
            return ((global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.TestAutomationConsoleVM>)instance).TypedDataContext;
        }

        private void set_446_TypedUserControl_TypedDataContext(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.TestAutomationConsoleVM>)instance).TypedDataContext = (global::Dental.Utils.ViewModels.TestAutomationConsoleVM)Value;
        }

        private object get_447_ErrorLabel_Show(object instance)
        {
            return ((global::Dental.Utils.UserControls.ErrorLabel)instance).Show;
        }

        private void set_447_ErrorLabel_Show(object instance, object Value)
        {
            ((global::Dental.Utils.UserControls.ErrorLabel)instance).Show = (global::System.Boolean)Value;
        }

        private object get_448_ErrorLabel_Text(object instance)
        {
            return ((global::Dental.Utils.UserControls.ErrorLabel)instance).Text;
        }

        private void set_448_ErrorLabel_Text(object instance, object Value)
        {
            ((global::Dental.Utils.UserControls.ErrorLabel)instance).Text = (global::System.String)Value;
        }

        private object get_449_DataConverterBase_IsInputNullable(object instance)
        {
            return ((global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Boolean, global::Microsoft.UI.Xaml.Media.SolidColorBrush>)instance).IsInputNullable;
        }

        private object get_450_DataConverterBase_IsOutputNullable(object instance)
        {
            return ((global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Boolean, global::Microsoft.UI.Xaml.Media.SolidColorBrush>)instance).IsOutputNullable;
        }

        private object get_451_DataConverterBase_IsInputNullable(object instance)
        {
            return ((global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Boolean, global::System.Boolean>)instance).IsInputNullable;
        }

        private object get_452_DataConverterBase_IsOutputNullable(object instance)
        {
            return ((global::Dental.Utils.Core.Converters.DataConverterBase<global::System.Boolean, global::System.Boolean>)instance).IsOutputNullable;
        }

        private object get_453_DataConverterBase_IsInputNullable(object instance)
        {
            return ((global::Dental.Utils.Core.Converters.DataConverterBase<global::Dental.Utils.Core.EActivationTarget, global::System.String>)instance).IsInputNullable;
        }

        private object get_454_DataConverterBase_IsOutputNullable(object instance)
        {
            return ((global::Dental.Utils.Core.Converters.DataConverterBase<global::Dental.Utils.Core.EActivationTarget, global::System.String>)instance).IsOutputNullable;
        }

        private object get_455_ScannerControl_IsAnalyzing(object instance)
        {
            return ((global::Dental.Utils.UserControls.ScannerControl)instance).IsAnalyzing;
        }

        private object get_456_TypedUserControl_Data(object instance)
        {
            return ((global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.DefaultLoginViewModel>)instance).Data;
        }

        private object get_457_TypedUserControl_TypedDataContext(object instance)
        {
            return ((global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.DefaultLoginViewModel>)instance).TypedDataContext;
        }

        private void set_457_TypedUserControl_TypedDataContext(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.DefaultLoginViewModel>)instance).TypedDataContext = (global::Dental.Utils.ViewModels.DefaultLoginViewModel)Value;
        }

        private object get_458_ModelCreatorSelectionControl_Model(object instance)
        {
            return ((global::Dental.Utils.UserControls.ModelCreatorSelectionControl)instance).Model;
        }

        private object get_459_TypedUserControl_Data(object instance)
        {
            return ((global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.MultichoiceDialogVM>)instance).Data;
        }

        private object get_460_TypedUserControl_TypedDataContext(object instance)
        {
            return ((global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.MultichoiceDialogVM>)instance).TypedDataContext;
        }

        private void set_460_TypedUserControl_TypedDataContext(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.MultichoiceDialogVM>)instance).TypedDataContext = (global::Dental.Utils.ViewModels.MultichoiceDialogVM)Value;
        }

        private object get_461_MultichoiceDialog_Model(object instance)
        {
            return ((global::Dental.Utils.UserControls.MultichoiceDialog)instance).Model;
        }

        private object get_462_TypedUserControl_Data(object instance)
        {
            return ((global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.WorktypeDefinitionParametersVM>)instance).Data;
        }

        private object get_463_TypedUserControl_TypedDataContext(object instance)
        {
            return ((global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.WorktypeDefinitionParametersVM>)instance).TypedDataContext;
        }

        private void set_463_TypedUserControl_TypedDataContext(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.WorktypeDefinitionParametersVM>)instance).TypedDataContext = (global::Dental.Utils.ViewModels.WorktypeDefinitionParametersVM)Value;
        }

        private object get_464_EventCommandAdapter_PressedCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetPressedCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_464_EventCommandAdapter_PressedCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetPressedCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_465_EventCommandAdapter_CommandParameter(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetCommandParameter((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_465_EventCommandAdapter_CommandParameter(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetCommandParameter((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_466_EventCommandAdapter_LoadedCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetLoadedCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_466_EventCommandAdapter_LoadedCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetLoadedCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_467_EventCommandAdapter_UnloadedCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetUnloadedCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_467_EventCommandAdapter_UnloadedCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetUnloadedCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_468_EventCommandAdapter_DoubleClickCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetDoubleClickCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_468_EventCommandAdapter_DoubleClickCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetDoubleClickCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_469_EventCommandAdapter_TappedCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetTappedCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_469_EventCommandAdapter_TappedCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetTappedCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_470_EventCommandAdapter_RightClickCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetRightClickCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_470_EventCommandAdapter_RightClickCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetRightClickCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_471_EventCommandAdapter_EnteredCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetEnteredCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_471_EventCommandAdapter_EnteredCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetEnteredCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_472_EventCommandAdapter_ExitedCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetExitedCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_472_EventCommandAdapter_ExitedCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetExitedCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_473_EventCommandAdapter_ItemTappedCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetItemTappedCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_473_EventCommandAdapter_ItemTappedCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetItemTappedCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_474_EventCommandAdapter_ManipulationDeltaCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetManipulationDeltaCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_474_EventCommandAdapter_ManipulationDeltaCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetManipulationDeltaCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_475_EventCommandAdapter_AcceleratorKey(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetAcceleratorKey((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_475_EventCommandAdapter_AcceleratorKey(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetAcceleratorKey((global::Microsoft.UI.Xaml.DependencyObject)instance, (global::Windows.System.VirtualKey)Value);
        }

        private object get_476_EventCommandAdapter_AcceleratorKeyModifiers(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetAcceleratorKeyModifiers((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_476_EventCommandAdapter_AcceleratorKeyModifiers(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetAcceleratorKeyModifiers((global::Microsoft.UI.Xaml.DependencyObject)instance, (global::Windows.System.VirtualKeyModifiers)Value);
        }

        private object get_477_EventCommandAdapter_AcceleratorKeyCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetAcceleratorKeyCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_477_EventCommandAdapter_AcceleratorKeyCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetAcceleratorKeyCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_478_EventCommandAdapter_GotFocusCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetGotFocusCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_478_EventCommandAdapter_GotFocusCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetGotFocusCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_479_EventCommandAdapter_LostFocusCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetLostFocusCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_479_EventCommandAdapter_LostFocusCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetLostFocusCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_480_EventCommandAdapter_DragOverCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetDragOverCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_480_EventCommandAdapter_DragOverCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetDragOverCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_481_EventCommandAdapter_DropCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetDropCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_481_EventCommandAdapter_DropCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetDropCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_482_EventCommandAdapter_DragEnterCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetDragEnterCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_482_EventCommandAdapter_DragEnterCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetDragEnterCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_483_EventCommandAdapter_DragLeaveCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetDragLeaveCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_483_EventCommandAdapter_DragLeaveCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetDragLeaveCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_484_EventCommandAdapter_PastedTextCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetPastedTextCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_484_EventCommandAdapter_PastedTextCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetPastedTextCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_485_EventCommandAdapter_CutTextCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetCutTextCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_485_EventCommandAdapter_CutTextCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetCutTextCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_486_EventCommandAdapter_CopyTextCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetCopyTextCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_486_EventCommandAdapter_CopyTextCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetCopyTextCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_487_EventCommandAdapter_NumericOnlyTextCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetNumericOnlyTextCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_487_EventCommandAdapter_NumericOnlyTextCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetNumericOnlyTextCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_488_EventCommandAdapter_EnterSetsProperty(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetEnterSetsProperty((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_488_EventCommandAdapter_EnterSetsProperty(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetEnterSetsProperty((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_489_EventCommandAdapter_QueryCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetQueryCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_489_EventCommandAdapter_QueryCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetQueryCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_490_EventCommandAdapter_SuggestionCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetSuggestionCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_490_EventCommandAdapter_SuggestionCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetSuggestionCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_491_EventCommandAdapter_ItemSelectedCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetItemSelectedCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_491_EventCommandAdapter_ItemSelectedCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetItemSelectedCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_492_EventCommandAdapter_SelectionChangedCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetSelectionChangedCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_492_EventCommandAdapter_SelectionChangedCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetSelectionChangedCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_493_EventCommandAdapter_ToggledCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetToggledCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_493_EventCommandAdapter_ToggledCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetToggledCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_494_EventCommandAdapter_CellEditingCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetCellEditingCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_494_EventCommandAdapter_CellEditingCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetCellEditingCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_495_EventCommandAdapter_CellEditedCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetCellEditedCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_495_EventCommandAdapter_CellEditedCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetCellEditedCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_496_EventCommandAdapter_DateSelectedCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetDateSelectedCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_496_EventCommandAdapter_DateSelectedCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetDateSelectedCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_497_EventCommandAdapter_SingleTapTreeViewItem(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetSingleTapTreeViewItem((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_497_EventCommandAdapter_SingleTapTreeViewItem(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetSingleTapTreeViewItem((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_498_EventCommandAdapter_EmptyWebViewCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetEmptyWebViewCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_498_EventCommandAdapter_EmptyWebViewCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetEmptyWebViewCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_499_EventCommandAdapter_HeaderClickingCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetHeaderClickingCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_499_EventCommandAdapter_HeaderClickingCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetHeaderClickingCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_500_EventCommandAdapter_SortingCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetSortingCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_500_EventCommandAdapter_SortingCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetSortingCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_501_EventCommandAdapter_FocusingCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetFocusingCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_501_EventCommandAdapter_FocusingCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetFocusingCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_502_EventCommandAdapter_VisibilitySource(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetVisibilitySource((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_502_EventCommandAdapter_VisibilitySource(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetVisibilitySource((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_503_EventCommandAdapter_IconSource(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetIconSource((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_503_EventCommandAdapter_IconSource(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetIconSource((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_504_EventCommandAdapter_SizeChangedCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetSizeChangedCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_504_EventCommandAdapter_SizeChangedCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetSizeChangedCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_505_EventCommandAdapter_ContentSizeChangedCommand(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetContentSizeChangedCommand((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_505_EventCommandAdapter_ContentSizeChangedCommand(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetContentSizeChangedCommand((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_506_EventCommandAdapter_AutoRelease(object instance)
        {
            return global::Dental.Utils.Controls.EventCommandAdapter.GetAutoRelease((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_506_EventCommandAdapter_AutoRelease(object instance, object Value)
        {
            global::Dental.Utils.Controls.EventCommandAdapter.SetAutoRelease((global::Microsoft.UI.Xaml.DependencyObject)instance, Value);
        }

        private object get_507_ExpanderControl_Default(object instance)
        {
            return ((global::Dental.Utils.Controls.ExpanderControl)instance).Default;
        }

        private void set_507_ExpanderControl_Default(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.ExpanderControl)instance).Default = (global::Dental.Utils.Controls.ExpanderControl.EDefaultMode)Value;
        }

        private object get_508_ExpanderControl_HeaderContent(object instance)
        {
            return ((global::Dental.Utils.Controls.ExpanderControl)instance).HeaderContent;
        }

        private void set_508_ExpanderControl_HeaderContent(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.ExpanderControl)instance).HeaderContent = Value;
        }

        private object get_509_ExpanderControl_Content(object instance)
        {
            return ((global::Dental.Utils.Controls.ExpanderControl)instance).Content;
        }

        private void set_509_ExpanderControl_Content(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.ExpanderControl)instance).Content = Value;
        }

        private object get_510_ExpanderControl_IsExpanded(object instance)
        {
            return ((global::Dental.Utils.Controls.ExpanderControl)instance).IsExpanded;
        }

        private void set_510_ExpanderControl_IsExpanded(object instance, object Value)
        {
            ((global::Dental.Utils.Controls.ExpanderControl)instance).IsExpanded = (global::System.Boolean)Value;
        }

        private object get_511_TypedUserControl_Data(object instance)
        {
            return ((global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.ProgramSelectionVM>)instance).Data;
        }
    }
}

#pragma warning restore 1591
