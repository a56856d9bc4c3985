#pragma warning disable 1591

namespace Dental.CAD.Dental_CAD_XamlTypeInfo
{
    partial class XamlTypeInfoProvider
    {
        
        private void set_172_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.WizardTabVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.WizardTabVM>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.WizardTabVM) Value;
        }
        private object get_173_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.SolbenorSelectionVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.SolbenorSelectionVM>)instance;
            return that.Data;
        }
        private object get_174_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.SolbenorSelectionVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.SolbenorSelectionVM>)instance;
            return that.TypedDataContext;
        }
        private void set_174_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.SolbenorSelectionVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.SolbenorSelectionVM>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.LibEd.SolbenorSelectionVM) Value;
        }
        private object get_175_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.LoadsLoadingVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.LoadsLoadingVM>)instance;
            return that.Data;
        }
        private object get_176_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.LoadsLoadingVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.LoadsLoadingVM>)instance;
            return that.TypedDataContext;
        }
        private void set_176_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.LoadsLoadingVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.LoadsLoadingVM>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.LibEd.LoadsLoadingVM) Value;
        }
        private object get_177_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethmasterReviewVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethmasterReviewVM>)instance;
            return that.Data;
        }
        private object get_178_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethmasterReviewVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethmasterReviewVM>)instance;
            return that.TypedDataContext;
        }
        private void set_178_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethmasterReviewVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethmasterReviewVM>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.LibEd.TeethmasterReviewVM) Value;
        }
        private object get_179_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethmasterExportVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethmasterExportVM>)instance;
            return that.Data;
        }
        private object get_180_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethmasterExportVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethmasterExportVM>)instance;
            return that.TypedDataContext;
        }
        private void set_180_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethmasterExportVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethmasterExportVM>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.LibEd.TeethmasterExportVM) Value;
        }
        private object get_181_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethPositioningVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethPositioningVM>)instance;
            return that.Data;
        }
        private object get_182_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethPositioningVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethPositioningVM>)instance;
            return that.TypedDataContext;
        }
        private void set_182_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethPositioningVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethPositioningVM>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.LibEd.TeethPositioningVM) Value;
        }
        private object get_183_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.ScansLoadingVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.ScansLoadingVM>)instance;
            return that.Data;
        }
        private object get_184_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.ScansLoadingVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.ScansLoadingVM>)instance;
            return that.TypedDataContext;
        }
        private void set_184_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.ScansLoadingVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.ScansLoadingVM>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.LibEd.ScansLoadingVM) Value;
        }
        private object get_185_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethSelectionVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethSelectionVM>)instance;
            return that.Data;
        }
        private object get_186_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethSelectionVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethSelectionVM>)instance;
            return that.TypedDataContext;
        }
        private void set_186_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethSelectionVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LibEd.TeethSelectionVM>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.LibEd.TeethSelectionVM) Value;
        }
        private object get_187_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshComparisonViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshComparisonViewModel>)instance;
            return that.Data;
        }
        private object get_188_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshComparisonViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshComparisonViewModel>)instance;
            return that.TypedDataContext;
        }
        private void set_188_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshComparisonViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshComparisonViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.MeshComparisonViewModel) Value;
        }
        private object get_189_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.SMFaceViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.SMFaceViewModel>)instance;
            return that.Data;
        }
        private object get_190_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.SMFaceViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.SMFaceViewModel>)instance;
            return that.TypedDataContext;
        }
        private void set_190_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.SMFaceViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.SMFaceViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.SMFaceViewModel) Value;
        }
        private object get_191_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.GenericToolViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.GenericToolViewModel>)instance;
            return that.Data;
        }
        private object get_192_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.GenericToolViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.GenericToolViewModel>)instance;
            return that.TypedDataContext;
        }
        private void set_192_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.GenericToolViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.GenericToolViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.GenericToolViewModel) Value;
        }
        private object get_193_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FunctionalAnalysisViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FunctionalAnalysisViewModel>)instance;
            return that.Data;
        }
        private object get_194_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FunctionalAnalysisViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FunctionalAnalysisViewModel>)instance;
            return that.TypedDataContext;
        }
        private void set_194_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FunctionalAnalysisViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FunctionalAnalysisViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.FunctionalAnalysisViewModel) Value;
        }
        private object get_195_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ArticulatorJawsMovementViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ArticulatorJawsMovementViewModel>)instance;
            return that.Data;
        }
        private object get_196_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ArticulatorJawsMovementViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ArticulatorJawsMovementViewModel>)instance;
            return that.TypedDataContext;
        }
        private void set_196_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ArticulatorJawsMovementViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ArticulatorJawsMovementViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.ArticulatorJawsMovementViewModel) Value;
        }
        private object get_197_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CMDTViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CMDTViewModel>)instance;
            return that.Data;
        }
        private object get_198_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CMDTViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CMDTViewModel>)instance;
            return that.TypedDataContext;
        }
        private void set_198_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CMDTViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CMDTViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.CMDTViewModel) Value;
        }
        private object get_199_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.SegmentationViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.SegmentationViewModel>)instance;
            return that.Data;
        }
        private object get_200_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.SegmentationViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.SegmentationViewModel>)instance;
            return that.TypedDataContext;
        }
        private void set_200_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.SegmentationViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.SegmentationViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.SegmentationViewModel) Value;
        }
        private object get_201_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ArticulatorPatientSetupViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ArticulatorPatientSetupViewModel>)instance;
            return that.Data;
        }
        private object get_202_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ArticulatorPatientSetupViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ArticulatorPatientSetupViewModel>)instance;
            return that.TypedDataContext;
        }
        private void set_202_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ArticulatorPatientSetupViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ArticulatorPatientSetupViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.ArticulatorPatientSetupViewModel) Value;
        }
        private object get_203_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ArticulatorSetupViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ArticulatorSetupViewModel>)instance;
            return that.Data;
        }
        private object get_204_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ArticulatorSetupViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ArticulatorSetupViewModel>)instance;
            return that.TypedDataContext;
        }
        private void set_204_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ArticulatorSetupViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ArticulatorSetupViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.ArticulatorSetupViewModel) Value;
        }
        private object get_205_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FreeFormingViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FreeFormingViewModel>)instance;
            return that.Data;
        }
        private object get_206_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FreeFormingViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FreeFormingViewModel>)instance;
            return that.TypedDataContext;
        }
        private void set_206_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FreeFormingViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FreeFormingViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.FreeFormingViewModel) Value;
        }
        private object get_207_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.BaseThicknessViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.BaseThicknessViewModel>)instance;
            return that.Data;
        }
        private object get_208_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.BaseThicknessViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.BaseThicknessViewModel>)instance;
            return that.TypedDataContext;
        }
        private void set_208_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.BaseThicknessViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.BaseThicknessViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.BaseThicknessViewModel) Value;
        }
        private object get_209_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.TransformTeethViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.TransformTeethViewModel>)instance;
            return that.Data;
        }
        private object get_210_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.TransformTeethViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.TransformTeethViewModel>)instance;
            return that.TypedDataContext;
        }
        private void set_210_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.TransformTeethViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.TransformTeethViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.TransformTeethViewModel) Value;
        }
        private object get_211_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CuTr.GnathometerViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CuTr.GnathometerViewModel>)instance;
            return that.Data;
        }
        private object get_212_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CuTr.GnathometerViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CuTr.GnathometerViewModel>)instance;
            return that.TypedDataContext;
        }
        private void set_212_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CuTr.GnathometerViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CuTr.GnathometerViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.CuTr.GnathometerViewModel) Value;
        }
        private object get_213_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CuTr.CustomTrayViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CuTr.CustomTrayViewModel>)instance;
            return that.Data;
        }
        private object get_214_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CuTr.CustomTrayViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CuTr.CustomTrayViewModel>)instance;
            return that.TypedDataContext;
        }
        private void set_214_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CuTr.CustomTrayViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CuTr.CustomTrayViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.CuTr.CustomTrayViewModel) Value;
        }
        private object get_215_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Baltic.TeethmasterViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Baltic.TeethmasterViewModel>)instance;
            return that.Data;
        }
        private object get_216_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Baltic.TeethmasterViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Baltic.TeethmasterViewModel>)instance;
            return that.TypedDataContext;
        }
        private void set_216_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Baltic.TeethmasterViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Baltic.TeethmasterViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.Baltic.TeethmasterViewModel) Value;
        }
        private object get_217_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MillingDiameterViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MillingDiameterViewModel>)instance;
            return that.Data;
        }
        private object get_218_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MillingDiameterViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MillingDiameterViewModel>)instance;
            return that.TypedDataContext;
        }
        private void set_218_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MillingDiameterViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MillingDiameterViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.MillingDiameterViewModel) Value;
        }
        private object get_219_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.DigitalSpacerViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.DigitalSpacerViewModel>)instance;
            return that.Data;
        }
        private object get_220_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.DigitalSpacerViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.DigitalSpacerViewModel>)instance;
            return that.TypedDataContext;
        }
        private void set_220_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.DigitalSpacerViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.DigitalSpacerViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.DigitalSpacerViewModel) Value;
        }
        private object get_221_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.UndercutsViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.UndercutsViewModel>)instance;
            return that.Data;
        }
        private object get_222_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.UndercutsViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.UndercutsViewModel>)instance;
            return that.TypedDataContext;
        }
        private void set_222_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.UndercutsViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.UndercutsViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.UndercutsViewModel) Value;
        }
        private object get_223_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FinalSetupLinesViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FinalSetupLinesViewModel>)instance;
            return that.Data;
        }
        private object get_224_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FinalSetupLinesViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FinalSetupLinesViewModel>)instance;
            return that.TypedDataContext;
        }
        private void set_224_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FinalSetupLinesViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FinalSetupLinesViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.FinalSetupLinesViewModel) Value;
        }
        private object get_225_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CorrectionAreasViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CorrectionAreasViewModel>)instance;
            return that.Data;
        }
        private object get_226_TypedUserControl_TypedDataContext(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CorrectionAreasViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CorrectionAreasViewModel>)instance;
            return that.TypedDataContext;
        }
        private void set_226_TypedUserControl_TypedDataContext(global::System.Object instance, global::System.Object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CorrectionAreasViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.CorrectionAreasViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.CorrectionAreasViewModel) Value;
        }
        private object get_227_TypedUserControl_Data(global::System.Object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LabialSurfacesLimitViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.LabialSurfacesLimitViewModel>)instance;
            return that.Data;
        }
    }
}
