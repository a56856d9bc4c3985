#pragma warning disable 169    // There is a field named "used" that is never used
#pragma warning disable 1591   // Suppress missing doc comment warning

namespace Dental.CAD.Dental_CAD_XamlTypeInfo
{

    internal partial class XamlTypeInfoProvider
    {
        private void StaticInitializer_336_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshDecimateViewModel>).TypeHandle);
        }
        private void StaticInitializer_337_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.MeshDecimateViewModel>).TypeHandle);
        }
        private void StaticInitializer_338_MeshDecimateViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.MeshDecimateViewModel).TypeHandle);
        }
        private void StaticInitializer_339_MeshEditorExportView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.MeshEditorExportView).TypeHandle);
        }
        private void StaticInitializer_340_MeshEditorExportViewT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.MeshEditorExportViewT).TypeHandle);
        }
        private void StaticInitializer_341_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorExportViewModel>).TypeHandle);
        }
        private void StaticInitializer_342_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.MeshEditorExportViewModel>).TypeHandle);
        }
        private void StaticInitializer_343_MeshEditorExportViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.MeshEditorExportViewModel).TypeHandle);
        }
        private void StaticInitializer_344_MeshEditorEditView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.MeshEditorEditView).TypeHandle);
        }
        private void StaticInitializer_345_MeshEditorEditViewT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.MeshEditorEditViewT).TypeHandle);
        }
        private void StaticInitializer_346_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorEditViewModel>).TypeHandle);
        }
        private void StaticInitializer_347_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.MeshEditorEditViewModel>).TypeHandle);
        }
        private void StaticInitializer_348_MeshEditorEditViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.MeshEditorEditViewModel).TypeHandle);
        }
        private void StaticInitializer_349_MeshEditorRegistrationView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.MeshEditorRegistrationView).TypeHandle);
        }
        private void StaticInitializer_350_MeshEditorRegistrationViewT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.MeshEditorRegistrationViewT).TypeHandle);
        }
        private void StaticInitializer_351_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorRegistrationViewModel>).TypeHandle);
        }
        private void StaticInitializer_352_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.MeshEditorRegistrationViewModel>).TypeHandle);
        }
        private void StaticInitializer_353_MeshEditorRegistrationViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.MeshEditorRegistrationViewModel).TypeHandle);
        }
        private void StaticInitializer_354_RegistrationViewModelBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.RegistrationViewModelBase).TypeHandle);
        }
        private void StaticInitializer_355_MeshEditorImportView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.MeshEditorImportView).TypeHandle);
        }
        private void StaticInitializer_356_MeshEditorImportViewT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.MeshEditorImportViewT).TypeHandle);
        }
        private void StaticInitializer_357_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorImportViewModel>).TypeHandle);
        }
        private void StaticInitializer_358_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.MeshEditorImportViewModel>).TypeHandle);
        }
        private void StaticInitializer_359_PosteriorPalatalSealAndReliefZonesUJView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.PosteriorPalatalSealAndReliefZonesUJView).TypeHandle);
        }
        private void StaticInitializer_360_PosteriorPalatalSealAndReliefZonesUJViewT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.PosteriorPalatalSealAndReliefZonesUJViewT).TypeHandle);
        }
        private void StaticInitializer_361_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PosteriorPalatalSealAndReliefZoneUJViewModel>).TypeHandle);
        }
        private void StaticInitializer_362_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.PosteriorPalatalSealAndReliefZoneUJViewModel>).TypeHandle);
        }
        private void StaticInitializer_363_PosteriorPalatalSealAndReliefZoneUJViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.PosteriorPalatalSealAndReliefZoneUJViewModel).TypeHandle);
        }
        private void StaticInitializer_364_ReliefZoneViewModelBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.ReliefZoneViewModelBase).TypeHandle);
        }
        private void StaticInitializer_365_DentureBorderViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.DentureBorderViewModel).TypeHandle);
        }
        private void StaticInitializer_366_ApplyViewModelBaseWithPolylines()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.BaseClasses.ApplyViewModelBaseWithPolylines).TypeHandle);
        }
        private void StaticInitializer_367_PalateFoldView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.PalateFoldView).TypeHandle);
        }
        private void StaticInitializer_368_PalateFoldViewT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.PalateFoldViewT).TypeHandle);
        }
        private void StaticInitializer_369_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PalateFoldViewModel>).TypeHandle);
        }
        private void StaticInitializer_370_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.PalateFoldViewModel>).TypeHandle);
        }
        private void StaticInitializer_371_PalateFoldViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.PalateFoldViewModel).TypeHandle);
        }
        private void StaticInitializer_372_ReliefZoneView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.ReliefZoneView).TypeHandle);
        }
        private void StaticInitializer_373_ReliefZoneViewT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.ReliefZoneViewT).TypeHandle);
        }
        private void StaticInitializer_374_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ReliefZoneToolViewModel>).TypeHandle);
        }
        private void StaticInitializer_375_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.ReliefZoneToolViewModel>).TypeHandle);
        }
        private void StaticInitializer_376_ReliefZoneToolViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.ReliefZoneToolViewModel).TypeHandle);
        }
        private void StaticInitializer_377_HistoryToolView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.UserControls.HistoryToolView).TypeHandle);
        }
        private void StaticInitializer_378_HistoryToolViewT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.UserControls.HistoryToolViewT).TypeHandle);
        }
        private void StaticInitializer_379_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.History.ToolHistoryItem>).TypeHandle);
        }
        private void StaticInitializer_380_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.History.ToolHistoryItem>).TypeHandle);
        }
        private void StaticInitializer_381_ToolHistoryItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.History.ToolHistoryItem).TypeHandle);
        }
        private void StaticInitializer_382_HistoryItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.History.HistoryItem).TypeHandle);
        }
        private void StaticInitializer_383_HistoryStepView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.UserControls.HistoryStepView).TypeHandle);
        }
        private void StaticInitializer_384_HistoryStepViewT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.UserControls.HistoryStepViewT).TypeHandle);
        }
        private void StaticInitializer_385_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.History.StepHistoryItem>).TypeHandle);
        }
        private void StaticInitializer_386_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.History.StepHistoryItem>).TypeHandle);
        }
        private void StaticInitializer_387_StepHistoryItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.History.StepHistoryItem).TypeHandle);
        }
        private void StaticInitializer_388_HistoryWidget()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.UserControls.HistoryWidget).TypeHandle);
        }
        private void StaticInitializer_389_HistoryWidgetT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.UserControls.HistoryWidgetT).TypeHandle);
        }
        private void StaticInitializer_390_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.HistoryWidgetViewModel>).TypeHandle);
        }
        private void StaticInitializer_391_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.HistoryWidgetViewModel>).TypeHandle);
        }
        private void StaticInitializer_392_HistoryWidgetViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.HistoryWidgetViewModel).TypeHandle);
        }
        private void StaticInitializer_393_TabViewModelBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.BaseClasses.TabViewModelBase).TypeHandle);
        }
        private void StaticInitializer_394_VisibilityView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.UserControls.VisibilityView).TypeHandle);
        }
        private void StaticInitializer_395_VisibilityViewT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.UserControls.VisibilityViewT).TypeHandle);
        }
        private void StaticInitializer_396_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.VisibilityList.VisibilityItem>).TypeHandle);
        }
        private void StaticInitializer_397_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.VisibilityList.VisibilityItem>).TypeHandle);
        }
        private void StaticInitializer_398_VisibilityItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.VisibilityList.VisibilityItem).TypeHandle);
        }
        private void StaticInitializer_399_VisibilityWidget()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.UserControls.VisibilityWidget).TypeHandle);
        }
        private void StaticInitializer_400_VisibilityWidgetT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.UserControls.VisibilityWidgetT).TypeHandle);
        }
        private void StaticInitializer_401_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.VisibilityWidgetViewModel>).TypeHandle);
        }
        private void StaticInitializer_402_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.VisibilityWidgetViewModel>).TypeHandle);
        }
        private void StaticInitializer_403_VisibilityWidgetViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.VisibilityWidgetViewModel).TypeHandle);
        }
        private void StaticInitializer_404_ViewsWidget()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.UserControls.ViewsWidget).TypeHandle);
        }
        private void StaticInitializer_405_ViewsWidgetT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.UserControls.ViewsWidgetT).TypeHandle);
        }
        private void StaticInitializer_406_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ViewsWidgetViewModel>).TypeHandle);
        }
        private void StaticInitializer_407_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.ViewsWidgetViewModel>).TypeHandle);
        }
        private void StaticInitializer_408_ViewsWidgetViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.ViewsWidgetViewModel).TypeHandle);
        }
        private void StaticInitializer_409_ExpandTabView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.UserControls.ExpandTabView).TypeHandle);
        }
        private void StaticInitializer_410_ExpandTabViewT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.UserControls.ExpandTabViewT).TypeHandle);
        }
        private void StaticInitializer_411_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ExpandTabVM>).TypeHandle);
        }
        private void StaticInitializer_412_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.ExpandTabVM>).TypeHandle);
        }
        private void StaticInitializer_413_ExpandTabVM()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.ExpandTabVM).TypeHandle);
        }
        private void StaticInitializer_414_WizardTabView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.UserControls.WizardTabView).TypeHandle);
        }
        private void StaticInitializer_415_WizardTabViewT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.UserControls.WizardTabViewT).TypeHandle);
        }
        private void StaticInitializer_416_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.WizardTabVM>).TypeHandle);
        }
        private void StaticInitializer_417_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.WizardTabVM>).TypeHandle);
        }
        private void StaticInitializer_418_WizardTabVM()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.WizardTabVM).TypeHandle);
        }
        private void StaticInitializer_419_SolbenorSelectionView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LibEd.SolbenorSelectionView).TypeHandle);
        }
        private void StaticInitializer_420_SolbenorSelectionViewT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LibEd.SolbenorSelectionViewT).TypeHandle);
        }
        private void StaticInitializer_421_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.SolbenorSelectionVM>).TypeHandle);
        }
        private void StaticInitializer_422_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.LibEd.SolbenorSelectionVM>).TypeHandle);
        }
        private void StaticInitializer_423_SolbenorSelectionVM()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.LibEd.SolbenorSelectionVM).TypeHandle);
        }
        private void StaticInitializer_424_ProjectListViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.ProjectListViewModel<global::Dental.CAD.Logic.LibEd.TeethmasterItem, 
global::Dental.CAD.UserControls.ProjectListUserControl, 
global::Dental.CAD.Views.LibEd.SolbenorSelectionTopControl, 
global::Dental.CAD.Views.LibEd.SolbenorSelectionSideControl>).TypeHandle);
        }
        private void StaticInitializer_425_SideOverlayTopViewModelBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.BaseClasses.SideOverlayTopViewModelBase<global::Dental.CAD.UserControls.ProjectListUserControl, 
global::Dental.CAD.Views.LibEd.SolbenorSelectionTopControl, 
global::Dental.CAD.Views.LibEd.SolbenorSelectionSideControl>).TypeHandle);
        }
        private void StaticInitializer_426_LoadsLoadingView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LibEd.LoadsLoadingView).TypeHandle);
        }
        private void StaticInitializer_427_LoadsLoadingViewT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LibEd.LoadsLoadingViewT).TypeHandle);
        }
        private void StaticInitializer_428_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.LoadsLoadingVM>).TypeHandle);
        }
        private void StaticInitializer_429_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.LibEd.LoadsLoadingVM>).TypeHandle);
        }
        private void StaticInitializer_430_LoadsLoadingVM()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.LibEd.LoadsLoadingVM).TypeHandle);
        }
        private void StaticInitializer_431_TeethmasterReviewView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LibEd.TeethmasterReviewView).TypeHandle);
        }
        private void StaticInitializer_432_TeethmasterReviewViewT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LibEd.TeethmasterReviewViewT).TypeHandle);
        }
        private void StaticInitializer_433_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethmasterReviewVM>).TypeHandle);
        }
        private void StaticInitializer_434_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.LibEd.TeethmasterReviewVM>).TypeHandle);
        }
        private void StaticInitializer_435_TeethmasterReviewVM()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.LibEd.TeethmasterReviewVM).TypeHandle);
        }
        private void StaticInitializer_436_TeethmasterExportView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LibEd.TeethmasterExportView).TypeHandle);
        }
        private void StaticInitializer_437_TeethmasterExportViewT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LibEd.TeethmasterExportViewT).TypeHandle);
        }
        private void StaticInitializer_438_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethmasterExportVM>).TypeHandle);
        }
        private void StaticInitializer_439_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.LibEd.TeethmasterExportVM>).TypeHandle);
        }
        private void StaticInitializer_440_TeethmasterExportVM()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.LibEd.TeethmasterExportVM).TypeHandle);
        }
        private void StaticInitializer_441_OverlayViewModelBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.BaseClasses.OverlayViewModelBase<global::Dental.CAD.Views.LibEd.TeethmasterExportControl>).TypeHandle);
        }
        private void StaticInitializer_442_TeethPositioningView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LibEd.TeethPositioningView).TypeHandle);
        }
        private void StaticInitializer_443_TeethPositioningViewT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LibEd.TeethPositioningViewT).TypeHandle);
        }
        private void StaticInitializer_444_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethPositioningVM>).TypeHandle);
        }
        private void StaticInitializer_445_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.LibEd.TeethPositioningVM>).TypeHandle);
        }
        private void StaticInitializer_446_TeethPositioningVM()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.LibEd.TeethPositioningVM).TypeHandle);
        }
        private void StaticInitializer_447_ScansLoadingView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LibEd.ScansLoadingView).TypeHandle);
        }
        private void StaticInitializer_448_ScansLoadingViewT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LibEd.ScansLoadingViewT).TypeHandle);
        }
        private void StaticInitializer_449_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.ScansLoadingVM>).TypeHandle);
        }
        private void StaticInitializer_450_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.LibEd.ScansLoadingVM>).TypeHandle);
        }
        private void StaticInitializer_451_ScansLoadingVM()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.LibEd.ScansLoadingVM).TypeHandle);
        }
        private void StaticInitializer_452_TeethSelectionView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LibEd.TeethSelectionView).TypeHandle);
        }
        private void StaticInitializer_453_TeethSelectionViewT()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.LibEd.TeethSelectionViewT).TypeHandle);
        }
        private void StaticInitializer_454_TypedUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethSelectionVM>).TypeHandle);
        }
        private void StaticInitializer_455_Wrapper()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.LibEd.TeethSelectionVM>).TypeHandle);
        }
        private void StaticInitializer_456_TeethSelectionVM()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.LibEd.TeethSelectionVM).TypeHandle);
        }
        private void StaticInitializer_457_ProjectListViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.ProjectListViewModel<global::Dental.CAD.Logic.LibEd.ToothItem, 
global::Dental.CAD.UserControls.ProjectListUserControl, 
global::Dental.CAD.Views.LibEd.TeethSelectionTopControl, 
global::Dental.CAD.Views.LibEd.TeethSelectionSideControl>).TypeHandle);
        }
        private void StaticInitializer_458_SideOverlayTopViewModelBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.BaseClasses.SideOverlayTopViewModelBase<global::Dental.CAD.UserControls.ProjectListUserControl, 
global::Dental.CAD.Views.LibEd.TeethSelectionTopControl, 
global::Dental.CAD.Views.LibEd.TeethSelectionSideControl>).TypeHandle);
        }
        private void StaticInitializer_459_MeshComparisonView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.MeshComparisonView).TypeHandle);
        }
    }
}

#pragma warning restore 1591
