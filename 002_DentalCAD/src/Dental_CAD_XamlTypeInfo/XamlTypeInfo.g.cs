#pragma warning disable 1591

namespace Dental.CAD.Dental_CAD_XamlTypeInfo
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal partial class XamlTypeInfoProvider
    {
        private int LookupTypeIndexByName(string typeName)
        {
            if (_typeNameTable == null)
            {
                InitTypeTables();
            }
            for (int i = 0; i < _typeNameTable.Length; i++)
            {
                if(string.CompareOrdinal(_typeNameTable[i], typeName) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
        
        private int LookupTypeIndexByType(global::System.Type type)
        {
            if (_typeTable == null)
            {
                InitTypeTables();
            }
            for (int i = 0; i < _typeTable.Length; i++)
            {
                if (type == _typeTable[i])
                {
                    return i;
                }
            }
            return -1;
        }
        private object Activate_0_XamlControlsResources() =>      new global::Microsoft.UI.Xaml.Controls.XamlControlsResources();
        
        private object Activate_4_DynamicControls() =>      new global::Dental.CAD.Dynamic.DynamicControls();
        
        private object Activate_8_SetVisibilityConverter() =>      new global::Dental.Utils.Controls.SetVisibilityConverter();
        
        private object Activate_10_InvertBoolConverter() =>      new global::Dental.Utils.Controls.InvertBoolConverter();
        
        private object Activate_12_BrightnessColorConverter() =>      new global::Dental.Utils.Controls.BrightnessColorConverter();
        
        private object Activate_13_BoolToGridRowHeightConverter() =>      new global::Dental.Utils.Controls.BoolToGridRowHeightConverter();
        
        private object Activate_16_NonNullBoolConverter() =>      new global::Dental.Utils.Controls.NonNullBoolConverter();
        
        private object Activate_18_DoubleNullStringConverter() =>      new global::Dental.Utils.Controls.DoubleNullStringConverter();
        
        private object Activate_20_ResourceConverter() =>      new global::Dental.Utils.Controls.ResourceConverter();
        
        private object Activate_21_ThemeConverter() =>      new global::Dental.Utils.Converters.ThemeConverter();
        
        private object Activate_22_Marginizer() =>      new global::Dental.Utils.Controls.Marginizer();
        
        private object Activate_25_StringToColorConverter() =>      new global::Dental.Utils.Controls.StringToColorConverter();
        
        private object Activate_26_DirectEnumEqualityConverter() =>      new global::Dental.Utils.Controls.DirectEnumEqualityConverter();
        
        private object Activate_27_DirectStringEqualityConverter() =>      new global::Dental.Utils.Controls.DirectStringEqualityConverter();
        
        private object Activate_28_NullifyStringConverter() =>      new global::Dental.Utils.Controls.NullifyStringConverter();
        
        private object Activate_31_InvertThemeConverter() =>      new global::Dental.Utils.Controls.InvertThemeConverter();
        
        private object Activate_34_PresetTypeToSliderFirstBrushConverter() =>      new global::Dental.Utils.Controls.PresetTypeToSliderFirstBrushConverter();
        
        private object Activate_37_PathDataValidator() =>      new global::Dental.Utils.Controls.PathDataValidator();
        
        private object Activate_40_ToothNumberToPaddingConverter() =>      new global::Dental.Utils.Converters.ToothNumberToPaddingConverter();
        
        private object Activate_43_ToothNumberToBorderConverter() =>      new global::Dental.Utils.Converters.ToothNumberToBorderConverter();
        
        private object Activate_44_AdvancedTextSlider() =>      new global::Dental.Utils.Controls.AdvancedTextSlider();
        
        private object Activate_50_AdvancedTextBox() =>      new global::Dental.Utils.Controls.AdvancedTextBox();
        
        private object Activate_51_LECustomRegistrationView() =>      new global::Dental.CAD.Views.LibEd.LECustomRegistrationView();
        
        private object Activate_56_WrapperBase() =>      new global::Dental.Utils.MVVM.WrapperBase();
        
        private object Activate_57_LECustomRegistrationVM() =>      new global::Dental.CAD.ViewModels.LibEd.LECustomRegistrationVM();
        
        private object Activate_58_CTCustomRegistrationVM() =>      new global::Dental.CAD.ViewModels.CuTr.CTCustomRegistrationVM();
        
        private object Activate_65_FilterItemControl() =>      new global::Dental.CAD.UserControls.FilterItemControl();
        
        private object Activate_71_EncodeLoadView() =>      new global::Dental.CAD.Views.Encode.EncodeLoadView();
        
        private object Activate_75_EncodeLoadViewModel() =>      new global::Dental.CAD.ViewModels.Encode.EncodeLoadViewModel();
        
        private object Activate_76_LoadJawsViewModel() =>      new global::Dental.CAD.ViewModels.LoadJawsViewModel();
        
        private object Activate_79_PSPresetView() =>      new global::Dental.CAD.Views.PrSt.PSPresetView();
        
        private object Activate_83_PSPresetVM() =>      new global::Dental.CAD.ViewModels.PrSt.PSPresetVM();
        
        private object Activate_84_CustomMaterialExpandView() =>      new global::Dental.CAD.Views.Expands.CustomMaterialExpandView();
        
        private object Activate_89_CustomPrinterExpandView() =>      new global::Dental.CAD.Views.Expands.CustomPrinterExpandView();
        
        private object Activate_94_SetMaterialsExpandView() =>      new global::Dental.CAD.Views.Expands.SetMaterialsExpandView();
        
        private object Activate_98_SetMaterialsExpand() =>      new global::Dental.CAD.ViewModels.Expands.SetMaterialsExpand();
        
        private object Activate_100_MonoblockExpandView() =>      new global::Dental.CAD.Views.Expands.MonoblockExpandView();
        
        private object Activate_104_MonoblockExpand() =>      new global::Dental.CAD.ViewModels.Expands.MonoblockExpand();
        
        private object Activate_105_SolbenorSettingsExpandView() =>      new global::Dental.CAD.Views.Expands.SolbenorSettingsExpandView();
        
        private object Activate_110_SupportStructurePresetEditingExpandView() =>      new global::Dental.CAD.Views.Expands.SupportStructurePresetEditingExpandView();
        
        private object Activate_116_DirectSSEditingExpandView() =>      new global::Dental.CAD.Views.Expands.DirectSSEditingExpandView();
        
        private object Activate_121_DirectCEditingExpandView() =>      new global::Dental.CAD.Views.Expands.DirectCEditingExpandView();
        
        private object Activate_127_DirectSPEditingExpandView() =>      new global::Dental.CAD.Views.Expands.DirectSPEditingExpandView();
        
        private object Activate_133_ArticulatorSettingsExpandView() =>      new global::Dental.CAD.Views.Expands.ArticulatorSettingsExpandView();
        
        private object Activate_139_ArticulatorExpandView() =>      new global::Dental.CAD.Views.Expands.ArticulatorExpandView();
        
        private object Activate_143_CompensationExpandView() =>      new global::Dental.CAD.Views.Expands.CompensationExpandView();
        
        private object Activate_148_OffsetExpandView() =>      new global::Dental.CAD.Views.Expands.OffsetExpandView();
        
        private object Activate_153_DentureBorderEditingExpandView() =>      new global::Dental.CAD.Views.Expands.DentureBorderEditingExpandView();
        
        private object Activate_158_AdditionalToolsInFFExpandView() =>      new global::Dental.CAD.Views.Expands.AdditionalToolsInFFExpandView();
        
        private object Activate_163_RemoveOcclusionCollisionView() =>      new global::Dental.CAD.Views.Baltic.RemoveOcclusionCollisionView();
        
        private object Activate_168_MegaUndercutView() =>      new global::Dental.CAD.Views.Baltic.MegaUndercutView();
        
        private object Activate_172_MegaUndercutVM() =>      new global::Dental.CAD.ViewModels.Baltic.MegaUndercutVM();
        
        private object Activate_174_ValidateOrientationView() =>      new global::Dental.CAD.Views.ValidateOrientationView();
        
        private object Activate_178_ValidateOrientationVM() =>      new global::Dental.CAD.ViewModels.ValidateOrientationVM();
        
        private object Activate_180_UniCutView() =>      new global::Dental.CAD.Views.UniCutView();
        
        private object Activate_184_UniCutVM() =>      new global::Dental.CAD.ViewModels.UniCutVM();
        
        private object Activate_186_SolbeNoretupView() =>      new global::Dental.CAD.Views.SolbeNoretupView();
        
        private object Activate_190_SolbeNoretupViewModel() =>      new global::Dental.CAD.ViewModels.SolbeNoretupViewModel();
        
        private object Activate_194_TeethmasterAssemblerView() =>      new global::Dental.CAD.Views.TeethmasterAssemblerView();
        
        private object Activate_198_TeethmasterAssemblerViewModel() =>      new global::Dental.CAD.ViewModels.TeethmasterAssemblerViewModel();
        
        private object Activate_199_TeethOverviewView() =>      new global::Dental.CAD.Views.TeethOverviewView();
        
        private object Activate_203_TeethOverviewViewModel() =>      new global::Dental.CAD.ViewModels.TeethOverviewViewModel();
        
        private object Activate_204_ToothEditorView() =>      new global::Dental.CAD.Views.ToothEditorView();
        
        private object Activate_208_ToothEditorViewModel() =>      new global::Dental.CAD.ViewModels.ToothEditorViewModel();
        
        private object Activate_209_EncodeValidationView() =>      new global::Dental.CAD.Views.Encode.EncodeValidationView();
        
        private object Activate_214_CTTransformMeshesVM() =>      new global::Dental.CAD.ViewModels.CuTr.CTTransformMeshesVM();
        
        private object Activate_218_SelectAbutmentView() =>      new global::Dental.CAD.Views.Encode.SelectAbutmentView();
        
        private object Activate_222_SelectAbutmentViewModel() =>      new global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel();
        
        private object Activate_224_EncodeSaveView() =>      new global::Dental.CAD.Views.Encode.EncodeSaveView();
        
        private object Activate_228_EncodeSaveViewModel() =>      new global::Dental.CAD.ViewModels.Encode.EncodeSaveViewModel();
        
        private object Activate_229_CTImportView() =>      new global::Dental.CAD.Views.CuTr.CTImportView();
        
        private object Activate_233_CTImportVM() =>      new global::Dental.CAD.ViewModels.CuTr.CTImportVM();
        
        private object Activate_234_LoadJawsAndVestibularViewModel() =>      new global::Dental.CAD.ViewModels.LoadJawsAndVestibularViewModel();
        
        private object Activate_235_CTStopAreasView() =>      new global::Dental.CAD.Views.CuTr.CTStopAreasView();
        
        private object Activate_239_CTStopAreasVM() =>      new global::Dental.CAD.ViewModels.CuTr.CTStopAreasVM();
        
        private object Activate_241_CTTransformMeshesView() =>      new global::Dental.CAD.Views.CuTr.CTTransformMeshesView();
        
        private object Activate_245_CTCustomRegistrationView() =>      new global::Dental.CAD.Views.CuTr.CTCustomRegistrationView();
        
        private object Activate_249_CTOutflowChannelView() =>      new global::Dental.CAD.Views.CuTr.CTOutflowChannelView();
        
        private object Activate_253_CTOutflowChannelVM() =>      new global::Dental.CAD.ViewModels.CuTr.CTOutflowChannelVM();
        
        private object Activate_254_PSFinalView() =>      new global::Dental.CAD.Views.PrSt.PSFinalView();
        
        private object Activate_258_PSFinalVM() =>      new global::Dental.CAD.ViewModels.PrSt.PSFinalVM();
        
        private object Activate_260_PSSupportsView() =>      new global::Dental.CAD.Views.PrSt.PSSupportsView();
        
        private object Activate_264_PSSupportsVM() =>      new global::Dental.CAD.ViewModels.PrSt.PSSupportsVM();
        
        private object Activate_265_PSSetupView() =>      new global::Dental.CAD.Views.PrSt.PSSetupView();
        
        private object Activate_269_PSSetupVM() =>      new global::Dental.CAD.ViewModels.PrSt.PSSetupVM();
        
        private object Activate_270_PSPrepareItemsView() =>      new global::Dental.CAD.Views.PrSt.PSPrepareItemsView();
        
        private object Activate_274_PSPrepareItemsVM() =>      new global::Dental.CAD.ViewModels.PrSt.PSPrepareItemsVM();
        
        private object Activate_276_PSExportView() =>      new global::Dental.CAD.Views.PrSt.PSExportView();
        
        private object Activate_280_PSExportVM() =>      new global::Dental.CAD.ViewModels.PrSt.PSExportVM();
        
        private object Activate_281_PSInteractView() =>      new global::Dental.CAD.Views.PrSt.PSInteractView();
        
        private object Activate_285_PSInteractVM() =>      new global::Dental.CAD.ViewModels.PrSt.PSInteractVM();
        
        private object Activate_287_PSImportView() =>      new global::Dental.CAD.Views.PrSt.PSImportView();
        
        private object Activate_291_PSImportVM() =>      new global::Dental.CAD.ViewModels.PrSt.PSImportVM();
        
        private object Activate_294_MeshCuttingView() =>      new global::Dental.CAD.Views.MeshCuttingView();
        
        private object Activate_298_MeshCuttingViewModel() =>      new global::Dental.CAD.ViewModels.MeshCuttingViewModel();
        
        private object Activate_301_MeshRelaxingView() =>      new global::Dental.CAD.Views.MeshRelaxingView();
        
        private object Activate_305_MeshRelaxingViewModel() =>      new global::Dental.CAD.ViewModels.MeshRelaxingViewModel();
        
        private object Activate_307_MeshRemeshView() =>      new global::Dental.CAD.Views.MeshRemeshView();
        
        private object Activate_311_MeshRemeshViewModel() =>      new global::Dental.CAD.ViewModels.MeshRemeshViewModel();
        
        private object Activate_312_AnalyzeMeshView() =>      new global::Dental.CAD.Views.AnalyzeMeshView();
        
        private object Activate_316_AnalyzeMeshViewModel() =>      new global::Dental.CAD.ViewModels.AnalyzeMeshViewModel();
        
        private object Activate_317_MeshViewerMainView() =>      new global::Dental.CAD.Views.MeshViewerMainView();
        
        private object Activate_321_MeshViewerMainViewModel() =>      new global::Dental.CAD.ViewModels.MeshViewerMainViewModel();
        
        private object Activate_322_MeshEditorImportViewModel() =>      new global::Dental.CAD.ViewModels.MeshEditorImportViewModel();
        
        private object Activate_324_FixMeshView() =>      new global::Dental.CAD.Views.FixMeshView();
        
        private object Activate_328_FixMeshViewModel() =>      new global::Dental.CAD.ViewModels.FixMeshViewModel();
        
        private object Activate_329_MeshSmoothingView() =>      new global::Dental.CAD.Views.MeshSmoothingView();
        
        private object Activate_333_MeshSmoothingViewModel() =>      new global::Dental.CAD.ViewModels.MeshSmoothingViewModel();
        
        private object Activate_334_MeshDecimateView() =>      new global::Dental.CAD.Views.MeshDecimateView();
        
        private object Activate_338_MeshDecimateViewModel() =>      new global::Dental.CAD.ViewModels.MeshDecimateViewModel();
        
        private object Activate_339_MeshEditorExportView() =>      new global::Dental.CAD.Views.MeshEditorExportView();
        
        private object Activate_343_MeshEditorExportViewModel() =>      new global::Dental.CAD.ViewModels.MeshEditorExportViewModel();
        
        private object Activate_344_MeshEditorEditView() =>      new global::Dental.CAD.Views.MeshEditorEditView();
        
        private object Activate_348_MeshEditorEditViewModel() =>      new global::Dental.CAD.ViewModels.MeshEditorEditViewModel();
        
        private object Activate_349_MeshEditorRegistrationView() =>      new global::Dental.CAD.Views.MeshEditorRegistrationView();
        
        private object Activate_353_MeshEditorRegistrationViewModel() =>      new global::Dental.CAD.ViewModels.MeshEditorRegistrationViewModel();
        
        private object Activate_355_MeshEditorImportView() =>      new global::Dental.CAD.Views.MeshEditorImportView();
        
        private object Activate_359_PosteriorPalatalSealAndReliefZonesUJView() =>      new global::Dental.CAD.Views.PosteriorPalatalSealAndReliefZonesUJView();
        
        private object Activate_363_PosteriorPalatalSealAndReliefZoneUJViewModel() =>      new global::Dental.CAD.ViewModels.PosteriorPalatalSealAndReliefZoneUJViewModel();
        
        private object Activate_367_PalateFoldView() =>      new global::Dental.CAD.Views.PalateFoldView();
        
        private object Activate_371_PalateFoldViewModel() =>      new global::Dental.CAD.ViewModels.PalateFoldViewModel();
        
        private object Activate_372_ReliefZoneView() =>      new global::Dental.CAD.Views.ReliefZoneView();
        
        private object Activate_376_ReliefZoneToolViewModel() =>      new global::Dental.CAD.ViewModels.ReliefZoneToolViewModel();
        
        private object Activate_377_HistoryToolView() =>      new global::Dental.CAD.UserControls.HistoryToolView();
        
        private object Activate_383_HistoryStepView() =>      new global::Dental.CAD.UserControls.HistoryStepView();
        
        private object Activate_388_HistoryWidget() =>      new global::Dental.CAD.UserControls.HistoryWidget();
        
        private object Activate_394_VisibilityView() =>      new global::Dental.CAD.UserControls.VisibilityView();
        
        private object Activate_399_VisibilityWidget() =>      new global::Dental.CAD.UserControls.VisibilityWidget();
        
        private object Activate_404_ViewsWidget() =>      new global::Dental.CAD.UserControls.ViewsWidget();
        
        private object Activate_409_ExpandTabView() =>      new global::Dental.CAD.UserControls.ExpandTabView();
        
        private object Activate_414_WizardTabView() =>      new global::Dental.CAD.UserControls.WizardTabView();
        
        private object Activate_419_SolbenorSelectionView() =>      new global::Dental.CAD.Views.LibEd.SolbenorSelectionView();
        
        private object Activate_426_LoadsLoadingView() =>      new global::Dental.CAD.Views.LibEd.LoadsLoadingView();
        
        private object Activate_431_TeethmasterReviewView() =>      new global::Dental.CAD.Views.LibEd.TeethmasterReviewView();
        
        private object Activate_436_TeethmasterExportView() =>      new global::Dental.CAD.Views.LibEd.TeethmasterExportView();
        
        private object Activate_442_TeethPositioningView() =>      new global::Dental.CAD.Views.LibEd.TeethPositioningView();
        
        private object Activate_447_ScansLoadingView() =>      new global::Dental.CAD.Views.LibEd.ScansLoadingView();
        
        private object Activate_452_TeethSelectionView() =>      new global::Dental.CAD.Views.LibEd.TeethSelectionView();
        
        private object Activate_459_MeshComparisonView() =>      new global::Dental.CAD.Views.MeshComparisonView();
        
        private object Activate_463_MeshComparisonViewModel() =>      new global::Dental.CAD.ViewModels.MeshComparisonViewModel();
        
        private object Activate_464_SMFaceView() =>      new global::Dental.CAD.Views.SMFaceView();
        
        private object Activate_468_SMFaceViewModel() =>      new global::Dental.CAD.ViewModels.SMFaceViewModel();
        
        private object Activate_469_GenericToolView() =>      new global::Dental.CAD.Views.GenericToolView();
        
        private object Activate_473_GenericToolViewModel() =>      new global::Dental.CAD.ViewModels.GenericToolViewModel();
        
        private object Activate_474_FunctionalAnalysisView() =>      new global::Dental.CAD.Views.FunctionalAnalysisView();
        
        private object Activate_478_FunctionalAnalysisViewModel() =>      new global::Dental.CAD.ViewModels.FunctionalAnalysisViewModel();
        
        private object Activate_479_ArticulatorJawsMovementView() =>      new global::Dental.CAD.Views.ArticulatorJawsMovementView();
        
        private object Activate_483_ArticulatorJawsMovementViewModel() =>      new global::Dental.CAD.ViewModels.ArticulatorJawsMovementViewModel();
        
        private object Activate_484_CMDTView() =>      new global::Dental.CAD.Views.CMDTView();
        
        private object Activate_488_CMDTViewModel() =>      new global::Dental.CAD.ViewModels.CMDTViewModel();
        
        private object Activate_489_SegmentationView() =>      new global::Dental.CAD.Views.SegmentationView();
        
        private object Activate_493_SegmentationViewModel() =>      new global::Dental.CAD.ViewModels.SegmentationViewModel();
        
        private object Activate_494_ArticulatorPatientSetupView() =>      new global::Dental.CAD.Views.ArticulatorPatientSetupView();
        
        private object Activate_498_ArticulatorPatientSetupViewModel() =>      new global::Dental.CAD.ViewModels.ArticulatorPatientSetupViewModel();
        
        private object Activate_499_ArticulatorSetupView() =>      new global::Dental.CAD.Views.ArticulatorSetupView();
        
        private object Activate_503_ArticulatorSetupViewModel() =>      new global::Dental.CAD.ViewModels.ArticulatorSetupViewModel();
        
        private object Activate_504_FreeFormingView() =>      new global::Dental.CAD.Views.FreeFormingView();
        
        private object Activate_509_BaseThicknessView() =>      new global::Dental.CAD.Views.BaseThicknessView();
        
        private object Activate_513_BaseThicknessViewModel() =>      new global::Dental.CAD.ViewModels.BaseThicknessViewModel();
        
        private object Activate_515_TransformTeethView() =>      new global::Dental.CAD.Views.TransformTeethView();
        
        private object Activate_519_TransformTeethViewModel() =>      new global::Dental.CAD.ViewModels.TransformTeethViewModel();
        
        private object Activate_520_GnathometerView() =>      new global::Dental.CAD.Views.CuTr.GnathometerView();
        
        private object Activate_524_GnathometerViewModel() =>      new global::Dental.CAD.ViewModels.CuTr.GnathometerViewModel();
        
        private object Activate_526_CustomTrayView() =>      new global::Dental.CAD.Views.CuTr.CustomTrayView();
        
        private object Activate_530_CustomTrayViewModel() =>      new global::Dental.CAD.ViewModels.CuTr.CustomTrayViewModel();
        
        private object Activate_532_TeethmasterView() =>      new global::Dental.CAD.Views.Baltic.TeethmasterView();
        
        private object Activate_536_TeethmasterViewModel() =>      new global::Dental.CAD.ViewModels.Baltic.TeethmasterViewModel();
        
        private object Activate_538_MillingDiameterView() =>      new global::Dental.CAD.Views.MillingDiameterView();
        
        private object Activate_542_MillingDiameterViewModel() =>      new global::Dental.CAD.ViewModels.MillingDiameterViewModel();
        
        private object Activate_544_DigitalSpacerView() =>      new global::Dental.CAD.Views.DigitalSpacerView();
        
        private object Activate_548_DigitalSpacerViewModel() =>      new global::Dental.CAD.ViewModels.DigitalSpacerViewModel();
        
        private object Activate_549_UndercutsView() =>      new global::Dental.CAD.Views.UndercutsView();
        
        private object Activate_553_UndercutsViewModel() =>      new global::Dental.CAD.ViewModels.UndercutsViewModel();
        
        private object Activate_554_FinalSetupLinesView() =>      new global::Dental.CAD.Views.FinalSetupLinesView();
        
        private object Activate_558_FinalSetupLinesViewModel() =>      new global::Dental.CAD.ViewModels.FinalSetupLinesViewModel();
        
        private object Activate_559_CorrectionAreasView() =>      new global::Dental.CAD.Views.CorrectionAreasView();
        
        private object Activate_563_CorrectionAreasViewModel() =>      new global::Dental.CAD.ViewModels.CorrectionAreasViewModel();
        
        private object Activate_564_LabialSurfacesLimitView() =>      new global::Dental.CAD.Views.LabialSurfacesLimitView();
        
        private object Activate_568_LabialSurfacesLimitViewModel() =>      new global::Dental.CAD.ViewModels.LabialSurfacesLimitViewModel();
        
        private object Activate_569_AlveolarJawView() =>      new global::Dental.CAD.Views.AlveolarJawView();
        
        private object Activate_573_AlveolarJawViewModel() =>      new global::Dental.CAD.ViewModels.AlveolarJawViewModel();
        
        private object Activate_574_RapheMedianPlaneView() =>      new global::Dental.CAD.Views.RapheMedianPlaneView();
        
        private object Activate_578_RapheMedianPlaneViewModel() =>      new global::Dental.CAD.ViewModels.RapheMedianPlaneViewModel();
        
        private object Activate_579_MedianPlaneRegistrationView() =>      new global::Dental.CAD.Views.Baltic.MedianPlaneRegistrationView();
        
        private object Activate_583_MedianPlaneRegistrationVM() =>      new global::Dental.CAD.ViewModels.Baltic.MedianPlaneRegistrationVM();
        
        private object Activate_584_BalticExportView() =>      new global::Dental.CAD.Views.BalticExportView();
        
        private object Activate_588_BalticExportViewModel() =>      new global::Dental.CAD.ViewModels.BalticExportViewModel();
        
        private object Activate_590_ExportSTLView() =>      new global::Dental.CAD.Views.ExportSTLView();
        
        private object Activate_594_ExportSTLViewModel() =>      new global::Dental.CAD.ViewModels.ExportSTLViewModel();
        
        private object Activate_595_ContentSliderToolView() =>      new global::Dental.CAD.Views.ContentSliderToolView();
        
        private object Activate_600_OcclusionalPlaneOketView() =>      new global::Dental.CAD.Views.OcclusionalPlaneOketView();
        
        private object Activate_604_OcclusionalPlaneOketViewModel() =>      new global::Dental.CAD.ViewModels.OcclusionalPlaneOketViewModel();
        
        private object Activate_605_OcclusionalPlanePointsView() =>      new global::Dental.CAD.Views.OcclusionalPlanePointsView();
        
        private object Activate_606_LoadJawAndVestibularView() =>      new global::Dental.CAD.Views.LoadJawAndVestibularView();
        
        private object Activate_610_LoadJawsView() =>      new global::Dental.CAD.Views.LoadJawsView();
        
        private object Activate_614_CutAllInOneView() =>      new global::Dental.CAD.Views.CutAllInOneView();
        
        private object Activate_618_CutAllInOneViewModel() =>      new global::Dental.CAD.ViewModels.CutAllInOneViewModel();
        
        private object Activate_619_MeshRegistrationView() =>      new global::Dental.CAD.Views.MeshRegistrationView();
        
        private object Activate_623_MeshRegistrationViewModel() =>      new global::Dental.CAD.ViewModels.MeshRegistrationViewModel();
        
        private object Activate_624_ControlledMenuFlyout() =>      new global::Dental.Utils.Controls.ControlledMenuFlyout();
        
        private object Activate_626_MenuFlyoutCheckboxItem() =>      new global::Dental.Utils.Controls.MenuFlyoutCheckboxItem();
        
        private object Activate_629_MenuFlyoutSliderItem() =>      new global::Dental.Utils.Controls.MenuFlyoutSliderItem();
        
        private object Activate_630_D3DPanel() =>      new global::D3DPanel();
        
        private object Activate_639_DemoSelectionViewModel() =>      new global::Dental.CAD.ViewModels.DemoSelectionViewModel();
        
        private object Activate_640_ProjectSelectionViewModel() =>      new global::Dental.CAD.ViewModels.ProjectSelectionViewModel();
        
        private object Activate_643_AsyncInitViewModel() =>      new global::Dental.Utils.ViewModels.AsyncInitViewModel();
        
        private object Activate_644_CustomTitleBarControl() =>      new global::Dental.Utils.UserControls.CustomTitleBarControl();
        
        private object Activate_649_InfoLabel() =>      new global::Dental.Utils.UserControls.InfoLabel();
        
        private object Activate_650_BindingHelper() =>      new global::Dental.Logic.BindingHelper();
        
        private object Activate_656_ImageLoader() =>      new global::Dental.Utils.Controls.ImageLoader();
        
        private object Activate_658_ProgressBar() =>      new global::Microsoft.UI.Xaml.Controls.ProgressBar();
        
        private object Activate_661_ProgressRing() =>      new global::Microsoft.UI.Xaml.Controls.ProgressRing();
        
        private object Activate_663_DemoSelectionPage() =>      new global::DemoSelectionPage();
        
        private object Activate_664_NumericBoxWithUnits() =>      new global::Dental.Utils.Controls.NumericBoxWithUnits();
        
        private object Activate_666_NullableCheckbox() =>      new global::Dental.Utils.Controls.NullableCheckbox();
        
        private object Activate_667_Base64Image() =>      new global::Dental.Utils.Controls.Base64Image();
        
        private object Activate_668_IconButton() =>      new global::Dental.Utils.Controls.IconButton();
        
        private object Activate_674_HistorySelectionViewModel() =>      new global::Dental.CAD.ViewModels.HistorySelectionViewModel();
        
        private object Activate_675_HistorySelectionPage() =>      new global::HistorySelectionPage();
        
        private object Activate_679_MainViewModel() =>      new global::Dental.CAD.ViewModels.MainViewModel();
        
        private object Activate_680_TypeTemplateSelector() =>      new global::Dental.Utils.Controls.TypeTemplateSelector();
        
        private object Activate_682_TabView() =>      new global::Microsoft.UI.Xaml.Controls.TabView();
        
        private object Activate_688_TabViewItem() =>      new global::Microsoft.UI.Xaml.Controls.TabViewItem();
        
        private object Activate_691_TabViewItemTemplateSettings() =>      new global::Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings();
        
        private object Activate_692_BreadcrumbStepView() =>      new global::Dental.CAD.UserControls.BreadcrumbStepView();
        
        private object Activate_695_BreadcrumbViewModel() =>      new global::Dental.CAD.ViewModels.BreadcrumbViewModel();
        
        private object Activate_697_BreadcrumbSubStepView() =>      new global::Dental.CAD.UserControls.BreadcrumbSubStepView();
        
        private object Activate_699_FlipControl() =>      new global::Dental.Utils.Controls.FlipControl();
        
        private object Activate_707_MainWindow() =>      new global::MainWindow();
        
        private object Activate_713_ModuleSelectionViewModel() =>      new global::Dental.CAD.ViewModels.ModuleSelectionViewModel();
        
        private object Activate_714_WarningLabel() =>      new global::Dental.Utils.UserControls.WarningLabel();
        
        private object Activate_715_ModuleSelectionPage() =>      new global::ModuleSelectionPage();
        
        private object Activate_720_ActivationPageViewModel() =>      new global::Dental.CAD.ViewModels.ActivationPageViewModel();
        
        private object Activate_723_AccountActivationControl() =>      new global::Dental.Utils.UserControls.AccountActivationControl();
        
        private object Activate_726_AccountActivationViewModel() =>      new global::Dental.Utils.ViewModels.AccountActivationViewModel();
        
        private object Activate_728_ActivationPage() =>      new global::Dental.CAD.Pages.ActivationPage();
        
        private object Activate_732_LoginPageViewModel() =>      new global::Dental.CAD.ViewModels.LoginPageViewModel();
        
        private object Activate_733_DefaultLoginViewModel() =>      new global::Dental.Utils.ViewModels.DefaultLoginViewModel();
        
        private object Activate_735_LoginControlCad() =>      new global::Dental.Utils.UserControls.LoginControlCad();
        
        private object Activate_739_LoginPage() =>      new global::Dental.CAD.Pages.LoginPage();
        
        private object Activate_743_RegistrationPageViewModel() =>      new global::Dental.CAD.ViewModels.RegistrationPageViewModel();
        
        private object Activate_744_RegistrationControl() =>      new global::Dental.Utils.UserControls.RegistrationControl();
        
        private object Activate_747_RegistrationViewModel() =>      new global::Dental.Utils.ViewModels.RegistrationViewModel();
        
        private object Activate_749_RegistrationPage() =>      new global::Dental.CAD.Pages.RegistrationPage();
    }
}

#pragma warning restore 1591
