#pragma warning disable 1591

namespace Dental.CAD.Dental_CAD_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private void StaticInitializer_460_MeshComparisonViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.MeshComparisonViewT).TypeHandle);

        private void StaticInitializer_461_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshComparisonViewModel>).TypeHandle);

        private void StaticInitializer_462_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.MeshComparisonViewModel>).TypeHandle);

        private void StaticInitializer_463_MeshComparisonViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.MeshComparisonViewModel).TypeHandle);

        private void StaticInitializer_464_SMFaceView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.SMFaceView).TypeHandle);
        
        private void StaticInitializer_465_SMFaceViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.SMFaceViewT).TypeHandle);

        private void StaticInitializer_466_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.SMFaceViewModel>).TypeHandle);

        private void StaticInitializer_467_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.SMFaceViewModel>).TypeHandle);

        private void StaticInitializer_468_SMFaceViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.SMFaceViewModel).TypeHandle);

        private void StaticInitializer_469_GenericToolView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.GenericToolView).TypeHandle);

        private void StaticInitializer_470_GenericToolViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.GenericToolViewT).TypeHandle);

        private void StaticInitializer_471_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.GenericToolViewModel>).TypeHandle);

        private void StaticInitializer_472_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.GenericToolViewModel>).TypeHandle);

        private void StaticInitializer_473_GenericToolViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.GenericToolViewModel).TypeHandle);

        private void StaticInitializer_474_FunctionalAnalysisView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.FunctionalAnalysisView).TypeHandle);

        private void StaticInitializer_475_FunctionalAnalysisViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.FunctionalAnalysisViewT).TypeHandle);

        private void StaticInitializer_476_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FunctionalAnalysisViewModel>).TypeHandle);

        private void StaticInitializer_477_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.FunctionalAnalysisViewModel>).TypeHandle);

        private void StaticInitializer_478_FunctionalAnalysisViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.FunctionalAnalysisViewModel).TypeHandle);

        private void StaticInitializer_479_ArticulatorJawsMovementView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.ArticulatorJawsMovementView).TypeHandle);
        
        private void StaticInitializer_480_ArticulatorJawsMovementViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.ArticulatorJawsMovementViewT).TypeHandle);

        private void StaticInitializer_481_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ArticulatorJawsMovementViewModel>).TypeHandle);

        private void StaticInitializer_482_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.ArticulatorJawsMovementViewModel>).TypeHandle);

        private void StaticInitializer_483_ArticulatorJawsMovementViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.ArticulatorJawsMovementViewModel).TypeHandle);

        private void StaticInitializer_484_CMDTView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.CMDTView).TypeHandle);

        private void StaticInitializer_485_CMDTViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.CMDTViewT).TypeHandle);

        private void StaticInitializer_486_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CMDTViewModel>).TypeHandle);

        private void StaticInitializer_487_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.CMDTViewModel>).TypeHandle);

        private void StaticInitializer_488_CMDTViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.CMDTViewModel).TypeHandle);

        private void StaticInitializer_489_SegmentationView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.SegmentationView).TypeHandle);

        private void StaticInitializer_490_SegmentationViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.SegmentationViewT).TypeHandle);

        private void StaticInitializer_491_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.SegmentationViewModel>).TypeHandle);

        private void StaticInitializer_492_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.SegmentationViewModel>).TypeHandle);

        private void StaticInitializer_493_SegmentationViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.SegmentationViewModel).TypeHandle);

        private void StaticInitializer_494_ArticulatorPatientSetupView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.ArticulatorPatientSetupView).TypeHandle);

        private void StaticInitializer_495_ArticulatorPatientSetupViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.ArticulatorPatientSetupViewT).TypeHandle);
        
        private void StaticInitializer_496_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ArticulatorPatientSetupViewModel>).TypeHandle);

        private void StaticInitializer_497_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.ArticulatorPatientSetupViewModel>).TypeHandle);

        private void StaticInitializer_498_ArticulatorPatientSetupViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.ArticulatorPatientSetupViewModel).TypeHandle);

        private void StaticInitializer_499_ArticulatorSetupView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.ArticulatorSetupView).TypeHandle);

        private void StaticInitializer_500_ArticulatorSetupViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.ArticulatorSetupViewT).TypeHandle);
        
        private void StaticInitializer_501_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ArticulatorSetupViewModel>).TypeHandle);

        private void StaticInitializer_502_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.ArticulatorSetupViewModel>).TypeHandle);

        private void StaticInitializer_503_ArticulatorSetupViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.ArticulatorSetupViewModel).TypeHandle);

        private void StaticInitializer_504_FreeFormingView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.FreeFormingView).TypeHandle);

        private void StaticInitializer_505_FreeFormingViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.FreeFormingViewT).TypeHandle);

        private void StaticInitializer_506_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FreeFormingViewModel>).TypeHandle);

        private void StaticInitializer_507_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.FreeFormingViewModel>).TypeHandle);

        private void StaticInitializer_508_FreeFormingViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.FreeFormingViewModel).TypeHandle);

        private void StaticInitializer_509_BaseThicknessView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.BaseThicknessView).TypeHandle);

        private void StaticInitializer_510_BaseThicknessViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.BaseThicknessViewT).TypeHandle);
        
        private void StaticInitializer_511_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.BaseThicknessViewModel>).TypeHandle);

        private void StaticInitializer_512_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.BaseThicknessViewModel>).TypeHandle);

        private void StaticInitializer_513_BaseThicknessViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.BaseThicknessViewModel).TypeHandle);

        private void StaticInitializer_514_ApplyViewModelBase() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.BaseClasses.ApplyViewModelBase).TypeHandle);

        private void StaticInitializer_515_TransformTeethView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.TransformTeethView).TypeHandle);

        private void StaticInitializer_516_TransformTeethViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.TransformTeethViewT).TypeHandle);

        private void StaticInitializer_517_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.TransformTeethViewModel>).TypeHandle);

        private void StaticInitializer_518_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.TransformTeethViewModel>).TypeHandle);

        private void StaticInitializer_519_TransformTeethViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.TransformTeethViewModel).TypeHandle);

        private void StaticInitializer_520_GnathometerView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.CuTr.GnathometerView).TypeHandle);

        private void StaticInitializer_521_GnathometerViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.CuTr.GnathometerViewT).TypeHandle);

        private void StaticInitializer_522_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CuTr.GnathometerViewModel>).TypeHandle);

        private void StaticInitializer_523_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.CuTr.GnathometerViewModel>).TypeHandle);

        private void StaticInitializer_524_GnathometerViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.CuTr.GnathometerViewModel).TypeHandle);

        private void StaticInitializer_525_BaseItemViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.BaseItemViewModel<global::Dental.VisLib.LibraryReaders.Gnathometers, global::Dental.VisLib.LibraryReaders.Items.Gnathometer>).TypeHandle);

        private void StaticInitializer_526_CustomTrayView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.CuTr.CustomTrayView).TypeHandle);

        private void StaticInitializer_527_CustomTrayViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.CuTr.CustomTrayViewT).TypeHandle);

        private void StaticInitializer_528_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CuTr.CustomTrayViewModel>).TypeHandle);

        private void StaticInitializer_529_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.CuTr.CustomTrayViewModel>).TypeHandle);

        private void StaticInitializer_530_CustomTrayViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.CuTr.CustomTrayViewModel).TypeHandle);

        private void StaticInitializer_531_BaseItemViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.BaseItemViewModel<global::Dental.VisLib.LibraryReaders.CustomTrays, global::Dental.VisLib.LibraryReaders.Items.CustomTray>).TypeHandle);

        private void StaticInitializer_532_TeethmasterView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Baltic.TeethmasterView).TypeHandle);

        private void StaticInitializer_533_TeethmasterViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Baltic.TeethmasterViewT).TypeHandle);

        private void StaticInitializer_534_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Baltic.TeethmasterViewModel>).TypeHandle);

        private void StaticInitializer_535_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Baltic.TeethmasterViewModel>).TypeHandle);

        private void StaticInitializer_536_TeethmasterViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.Baltic.TeethmasterViewModel).TypeHandle);

        private void StaticInitializer_537_BaseItemViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.BaseItemViewModel<global::Dental.VisLib.LibraryReaders.Solbenor, global::Dental.VisLib.LibraryReaders.Items.Teethmaster>).TypeHandle);

        private void StaticInitializer_538_MillingDiameterView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.MillingDiameterView).TypeHandle);

        private void StaticInitializer_539_MillingDiameterViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.MillingDiameterViewT).TypeHandle);

        private void StaticInitializer_540_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MillingDiameterViewModel>).TypeHandle);

        private void StaticInitializer_541_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.MillingDiameterViewModel>).TypeHandle);

        private void StaticInitializer_542_MillingDiameterViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.MillingDiameterViewModel).TypeHandle);

        private void StaticInitializer_543_BackupModifyMeshViewModelBase() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.BackupModifyMeshViewModelBase).TypeHandle);

        private void StaticInitializer_544_DigitalSpacerView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.DigitalSpacerView).TypeHandle);

        private void StaticInitializer_545_DigitalSpacerViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.DigitalSpacerViewT).TypeHandle);

        private void StaticInitializer_546_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.DigitalSpacerViewModel>).TypeHandle);

        private void StaticInitializer_547_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.DigitalSpacerViewModel>).TypeHandle);

        private void StaticInitializer_548_DigitalSpacerViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.DigitalSpacerViewModel).TypeHandle);

        private void StaticInitializer_549_UndercutsView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.UndercutsView).TypeHandle);

        private void StaticInitializer_550_UndercutsViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.UndercutsViewT).TypeHandle);

        private void StaticInitializer_551_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.UndercutsViewModel>).TypeHandle);

        private void StaticInitializer_552_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.UndercutsViewModel>).TypeHandle);

        private void StaticInitializer_553_UndercutsViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.UndercutsViewModel).TypeHandle);

        private void StaticInitializer_554_FinalSetupLinesView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.FinalSetupLinesView).TypeHandle);

        private void StaticInitializer_555_FinalSetupLinesViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.FinalSetupLinesViewT).TypeHandle);

        private void StaticInitializer_556_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FinalSetupLinesViewModel>).TypeHandle);

        private void StaticInitializer_557_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.FinalSetupLinesViewModel>).TypeHandle);

        private void StaticInitializer_558_FinalSetupLinesViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.FinalSetupLinesViewModel).TypeHandle);

        private void StaticInitializer_559_CorrectionAreasView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.CorrectionAreasView).TypeHandle);

        private void StaticInitializer_560_CorrectionAreasViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.CorrectionAreasViewT).TypeHandle);

        private void StaticInitializer_561_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CorrectionAreasViewModel>).TypeHandle);

        private void StaticInitializer_562_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.CorrectionAreasViewModel>).TypeHandle);

        private void StaticInitializer_563_CorrectionAreasViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.CorrectionAreasViewModel).TypeHandle);

        private void StaticInitializer_564_LabialSurfacesLimitView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LabialSurfacesLimitView).TypeHandle);

        private void StaticInitializer_565_LabialSurfacesLimitViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LabialSurfacesLimitViewT).TypeHandle);

        private void StaticInitializer_566_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LabialSurfacesLimitViewModel>).TypeHandle);

        private void StaticInitializer_567_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.LabialSurfacesLimitViewModel>).TypeHandle);

        private void StaticInitializer_568_LabialSurfacesLimitViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.LabialSurfacesLimitViewModel).TypeHandle);

        private void StaticInitializer_569_AlveolarJawView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.AlveolarJawView).TypeHandle);

        private void StaticInitializer_570_AlveolarJawViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.AlveolarJawViewT).TypeHandle);

        private void StaticInitializer_571_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.AlveolarJawViewModel>).TypeHandle);

        private void StaticInitializer_572_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.AlveolarJawViewModel>).TypeHandle);

        private void StaticInitializer_573_AlveolarJawViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.AlveolarJawViewModel).TypeHandle);

        private void StaticInitializer_574_RapheMedianPlaneView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.RapheMedianPlaneView).TypeHandle);

        private void StaticInitializer_575_RapheMedianPlaneViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.RapheMedianPlaneViewT).TypeHandle);

        private void StaticInitializer_576_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.RapheMedianPlaneViewModel>).TypeHandle);

        private void StaticInitializer_577_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.RapheMedianPlaneViewModel>).TypeHandle);

        private void StaticInitializer_578_RapheMedianPlaneViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.RapheMedianPlaneViewModel).TypeHandle);

        private void StaticInitializer_579_MedianPlaneRegistrationView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Baltic.MedianPlaneRegistrationView).TypeHandle);

        private void StaticInitializer_580_MedianPlaneRegistrationViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Baltic.MedianPlaneRegistrationViewT).TypeHandle);

        private void StaticInitializer_581_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Baltic.MedianPlaneRegistrationVM>).TypeHandle);

        private void StaticInitializer_582_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Baltic.MedianPlaneRegistrationVM>).TypeHandle);

        private void StaticInitializer_583_MedianPlaneRegistrationVM() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.Baltic.MedianPlaneRegistrationVM).TypeHandle);

        private void StaticInitializer_584_BalticExportView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.BalticExportView).TypeHandle);

        private void StaticInitializer_585_BalticExportViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.BalticExportViewT).TypeHandle);

        private void StaticInitializer_586_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.BalticExportViewModel>).TypeHandle);
    }
}
#pragma warning restore 1591
