namespace Dental.CAD.Dental_CAD_XamlTypeInfo {
    using System.Runtime.CompilerServices;
    using System.CodeDom.Compiler;
    
    
    internal partial class XamlTypeInfoProvider {
        
        private void set_116_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSSupportsVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSSupportsVM>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.PrSt.PSSupportsVM)Value;
        }
        
        private object get_117_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSSetupVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSSetupVM>)instance;
            return that.Data;
        }
        
        private object get_118_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSSetupVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSSetupVM>)instance;
            return that.TypedDataContext;
        }
        
        private void set_118_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSSetupVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSSetupVM>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.PrSt.PSSetupVM)Value;
        }
        
        private object get_119_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSPrepareItemsVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSPrepareItemsVM>)instance;
            return that.Data;
        }
        
        private object get_120_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSPrepareItemsVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSPrepareItemsVM>)instance;
            return that.TypedDataContext;
        }
        
        private void set_120_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSPrepareItemsVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSPrepareItemsVM>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.PrSt.PSPrepareItemsVM)Value;
        }
        
        private object get_121_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSExportVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSExportVM>)instance;
            return that.Data;
        }
        
        private object get_122_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSExportVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSExportVM>)instance;
            return that.TypedDataContext;
        }
        
        private void set_122_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSExportVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSExportVM>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.PrSt.PSExportVM)Value;
        }
        
        private object get_123_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSInteractVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSInteractVM>)instance;
            return that.Data;
        }
        
        private object get_124_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSInteractVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSInteractVM>)instance;
            return that.TypedDataContext;
        }
        
        private void set_124_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSInteractVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSInteractVM>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.PrSt.PSInteractVM)Value;
        }
        
        private object get_125_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSImportVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSImportVM>)instance;
            return that.Data;
        }
        
        private object get_126_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSImportVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSImportVM>)instance;
            return that.TypedDataContext;
        }
        
        private void set_126_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSImportVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PrSt.PSImportVM>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.PrSt.PSImportVM)Value;
        }
        
        private object get_127_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshCuttingViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshCuttingViewModel>)instance;
            return that.Data;
        }
        
        private object get_128_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshCuttingViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshCuttingViewModel>)instance;
            return that.TypedDataContext;
        }
        
        private void set_128_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshCuttingViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshCuttingViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.MeshCuttingViewModel)Value;
        }
        
        private object get_129_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshRelaxingViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshRelaxingViewModel>)instance;
            return that.Data;
        }
        
        private object get_130_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshRelaxingViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshRelaxingViewModel>)instance;
            return that.TypedDataContext;
        }
        
        private void set_130_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshRelaxingViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshRelaxingViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.MeshRelaxingViewModel)Value;
        }
        
        private object get_131_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshRemeshViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshRemeshViewModel>)instance;
            return that.Data;
        }
        
        private object get_132_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshRemeshViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshRemeshViewModel>)instance;
            return that.TypedDataContext;
        }
        
        private void set_132_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshRemeshViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshRemeshViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.MeshRemeshViewModel)Value;
        }
        
        private object get_133_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.AnalyzeMeshViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.AnalyzeMeshViewModel>)instance;
            return that.Data;
        }
        
        private object get_134_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.AnalyzeMeshViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.AnalyzeMeshViewModel>)instance;
            return that.TypedDataContext;
        }
        
        private void set_134_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.AnalyzeMeshViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.AnalyzeMeshViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.AnalyzeMeshViewModel)Value;
        }
        
        private object get_135_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshViewerMainViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshViewerMainViewModel>)instance;
            return that.Data;
        }
        
        private object get_136_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshViewerMainViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshViewerMainViewModel>)instance;
            return that.TypedDataContext;
        }
        
        private void set_136_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshViewerMainViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshViewerMainViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.MeshViewerMainViewModel)Value;
        }
        
        private object get_137_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FixMeshViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FixMeshViewModel>)instance;
            return that.Data;
        }
        
        private object get_138_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FixMeshViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FixMeshViewModel>)instance;
            return that.TypedDataContext;
        }
        
        private void set_138_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FixMeshViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.FixMeshViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.FixMeshViewModel)Value;
        }
        
        private object get_139_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshSmoothingViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshSmoothingViewModel>)instance;
            return that.Data;
        }
        
        private object get_140_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshSmoothingViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshSmoothingViewModel>)instance;
            return that.TypedDataContext;
        }
        
        private void set_140_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshSmoothingViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshSmoothingViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.MeshSmoothingViewModel)Value;
        }
        
        private object get_141_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshDecimateViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshDecimateViewModel>)instance;
            return that.Data;
        }
        
        private object get_142_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshDecimateViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshDecimateViewModel>)instance;
            return that.TypedDataContext;
        }
        
        private void set_142_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshDecimateViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshDecimateViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.MeshDecimateViewModel)Value;
        }
        
        private object get_143_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorExportViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorExportViewModel>)instance;
            return that.Data;
        }
        
        private object get_144_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorExportViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorExportViewModel>)instance;
            return that.TypedDataContext;
        }
        
        private void set_144_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorExportViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorExportViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.MeshEditorExportViewModel)Value;
        }
        
        private object get_145_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorEditViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorEditViewModel>)instance;
            return that.Data;
        }
        
        private object get_146_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorEditViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorEditViewModel>)instance;
            return that.TypedDataContext;
        }
        
        private void set_146_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorEditViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorEditViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.MeshEditorEditViewModel)Value;
        }
        
        private object get_147_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorRegistrationViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorRegistrationViewModel>)instance;
            return that.Data;
        }
        
        private object get_148_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorRegistrationViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorRegistrationViewModel>)instance;
            return that.TypedDataContext;
        }
        
        private void set_148_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorRegistrationViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorRegistrationViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.MeshEditorRegistrationViewModel)Value;
        }
        
        private object get_149_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorImportViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorImportViewModel>)instance;
            return that.Data;
        }
        
        private object get_150_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorImportViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorImportViewModel>)instance;
            return that.TypedDataContext;
        }
        
        private void set_150_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorImportViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.MeshEditorImportViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.MeshEditorImportViewModel)Value;
        }
        
        private object get_151_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PosteriorPalatalSealAndReliefZoneUJViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PosteriorPalatalSealAndReliefZoneUJViewModel>)instance;
            return that.Data;
        }
        
        private object get_152_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PosteriorPalatalSealAndReliefZoneUJViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PosteriorPalatalSealAndReliefZoneUJViewModel>)instance;
            return that.TypedDataContext;
        }
        
        private void set_152_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PosteriorPalatalSealAndReliefZoneUJViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PosteriorPalatalSealAndReliefZoneUJViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.PosteriorPalatalSealAndReliefZoneUJViewModel)Value;
        }
        
        private object get_153_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PalateFoldViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PalateFoldViewModel>)instance;
            return that.Data;
        }
        
        private object get_154_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PalateFoldViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PalateFoldViewModel>)instance;
            return that.TypedDataContext;
        }
        
        private void set_154_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PalateFoldViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.PalateFoldViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.PalateFoldViewModel)Value;
        }
        
        private object get_155_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ReliefZoneToolViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ReliefZoneToolViewModel>)instance;
            return that.Data;
        }
        
        private object get_156_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ReliefZoneToolViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ReliefZoneToolViewModel>)instance;
            return that.TypedDataContext;
        }
        
        private void set_156_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ReliefZoneToolViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ReliefZoneToolViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.ReliefZoneToolViewModel)Value;
        }
        
        private object get_157_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.History.ToolHistoryItem> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.History.ToolHistoryItem>)instance;
            return that.Data;
        }
        
        private object get_158_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.History.ToolHistoryItem> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.History.ToolHistoryItem>)instance;
            return that.TypedDataContext;
        }
        
        private void set_158_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.History.ToolHistoryItem> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.History.ToolHistoryItem>)instance;
            that.TypedDataContext = (global::Dental.CAD.History.ToolHistoryItem)Value;
        }
        
        private object get_159_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.History.StepHistoryItem> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.History.StepHistoryItem>)instance;
            return that.Data;
        }
        
        private object get_160_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.History.StepHistoryItem> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.History.StepHistoryItem>)instance;
            return that.TypedDataContext;
        }
        
        private void set_160_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.History.StepHistoryItem> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.History.StepHistoryItem>)instance;
            that.TypedDataContext = (global::Dental.CAD.History.StepHistoryItem)Value;
        }
        
        private object get_161_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.HistoryWidgetViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.HistoryWidgetViewModel>)instance;
            return that.Data;
        }
        
        private object get_162_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.HistoryWidgetViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.HistoryWidgetViewModel>)instance;
            return that.TypedDataContext;
        }
        
        private void set_162_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.HistoryWidgetViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.HistoryWidgetViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.HistoryWidgetViewModel)Value;
        }
        
        private object get_163_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.VisibilityList.VisibilityItem> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.VisibilityList.VisibilityItem>)instance;
            return that.Data;
        }
        
        private object get_164_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.VisibilityList.VisibilityItem> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.VisibilityList.VisibilityItem>)instance;
            return that.TypedDataContext;
        }
        
        private void set_164_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.VisibilityList.VisibilityItem> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.VisibilityList.VisibilityItem>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.VisibilityList.VisibilityItem)Value;
        }
        
        private object get_165_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.VisibilityWidgetViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.VisibilityWidgetViewModel>)instance;
            return that.Data;
        }
        
        private object get_166_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.VisibilityWidgetViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.VisibilityWidgetViewModel>)instance;
            return that.TypedDataContext;
        }
        
        private void set_166_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.VisibilityWidgetViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.VisibilityWidgetViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.VisibilityWidgetViewModel)Value;
        }
        
        private object get_167_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ViewsWidgetViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ViewsWidgetViewModel>)instance;
            return that.Data;
        }
        
        private object get_168_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ViewsWidgetViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ViewsWidgetViewModel>)instance;
            return that.TypedDataContext;
        }
        
        private void set_168_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ViewsWidgetViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ViewsWidgetViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.ViewsWidgetViewModel)Value;
        }
        
        private object get_169_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ExpandTabVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ExpandTabVM>)instance;
            return that.Data;
        }
        
        private object get_170_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ExpandTabVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ExpandTabVM>)instance;
            return that.TypedDataContext;
        }
        
        private void set_170_TypedUserControl_TypedDataContext(object instance, object Value) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ExpandTabVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ExpandTabVM>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.ExpandTabVM)Value;
        }
        
        private object get_171_TypedUserControl_Data(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.WizardTabVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.WizardTabVM>)instance;
            return that.Data;
        }
        
        private object get_172_TypedUserControl_TypedDataContext(object instance) {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.WizardTabVM> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.WizardTabVM>)instance;
            return that.TypedDataContext;
        }
    }
}
