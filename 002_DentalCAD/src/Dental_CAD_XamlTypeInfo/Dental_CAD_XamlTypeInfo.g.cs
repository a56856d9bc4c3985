#pragma warning disable 1591

namespace Dental.CAD.Dental_CAD_XamlTypeInfo
{
  internal partial class XamlTypeInfoProvider
  {
            private void StaticInitializer_90_CustomPrinterExpandViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.CustomPrinterExpandViewT).TypeHandle);

            private void StaticInitializer_91_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.CustomPrinterExpand>).TypeHandle);

            private void StaticInitializer_92_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Expands.CustomPrinterExpand>).TypeHandle);

            private void StaticInitializer_93_CustomPrinterExpand() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.Expands.CustomPrinterExpand).TypeHandle);

            private void StaticInitializer_94_SetMaterialsExpandView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.SetMaterialsExpandView).TypeHandle);

            private void StaticInitializer_95_SetMaterialsExpandViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.SetMaterialsExpandViewT).TypeHandle);

            private void StaticInitializer_96_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.SetMaterialsExpand>).TypeHandle);

            private void StaticInitializer_97_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Expands.SetMaterialsExpand>).TypeHandle);

            private void StaticInitializer_98_SetMaterialsExpand() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.Expands.SetMaterialsExpand).TypeHandle);

            private void StaticInitializer_99_MaterialSettingsExpand() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.Expands.MaterialSettingsExpand).TypeHandle);

            private void StaticInitializer_100_MonoblockExpandView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.MonoblockExpandView).TypeHandle);

            private void StaticInitializer_101_MonoblockExpandViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.MonoblockExpandViewT).TypeHandle);

            private void StaticInitializer_102_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.MonoblockExpand>).TypeHandle);

            private void StaticInitializer_103_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Expands.MonoblockExpand>).TypeHandle);

            private void StaticInitializer_104_MonoblockExpand() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.Expands.MonoblockExpand).TypeHandle);

            private void StaticInitializer_105_SolbenorSettingsExpandView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.SolbenorSettingsExpandView).TypeHandle);

            private void StaticInitializer_106_SolbenorSettingsExpandViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.SolbenorSettingsExpandViewT).TypeHandle);

            private void StaticInitializer_107_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.SolbenorSettingsExpand>).TypeHandle);

            private void StaticInitializer_108_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Expands.SolbenorSettingsExpand>).TypeHandle);

            private void StaticInitializer_109_SolbenorSettingsExpand() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.Expands.SolbenorSettingsExpand).TypeHandle);

            private void StaticInitializer_110_SupportStructurePresetEditingExpandView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.SupportStructurePresetEditingExpandView).TypeHandle);

            private void StaticInitializer_111_SupportStructurePresetEditingExpandViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.SupportStructurePresetEditingExpandViewT).TypeHandle);

            private void StaticInitializer_112_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.SupportStructurePresetEditingExpand>).TypeHandle);

            private void StaticInitializer_113_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Expands.SupportStructurePresetEditingExpand>).TypeHandle);

            private void StaticInitializer_114_SupportStructurePresetEditingExpand() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.Expands.SupportStructurePresetEditingExpand).TypeHandle);

            private void StaticInitializer_115_PresetsExpandBase() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.BaseClasses.PresetsExpandBase<global::Dental.CAD.Logic.PrSt.SupportStructurePreset, global::Dental.CAD.ViewModels.BaseClasses.DeletablePresetBase<global::Dental.CAD.Logic.PrSt.SupportStructurePreset>>).TypeHandle);

            private void StaticInitializer_116_DirectSSEditingExpandView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.DirectSSEditingExpandView).TypeHandle);

            private void StaticInitializer_117_DirectSSEditingExpandViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.DirectSSEditingExpandViewT).TypeHandle);

            private void StaticInitializer_118_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.DirectSSEditingExpand>).TypeHandle);

            private void StaticInitializer_119_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Expands.DirectSSEditingExpand>).TypeHandle);

            private void StaticInitializer_120_DirectSSEditingExpand() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.Expands.DirectSSEditingExpand).TypeHandle);

            private void StaticInitializer_121_DirectCEditingExpandView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.DirectCEditingExpandView).TypeHandle);

            private void StaticInitializer_122_DirectCEditingExpandViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.DirectCEditingExpandViewT).TypeHandle);

            private void StaticInitializer_123_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.DirectCEditingExpand>).TypeHandle);

            private void StaticInitializer_124_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Expands.DirectCEditingExpand>).TypeHandle);

            private void StaticInitializer_125_DirectCEditingExpand() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.Expands.DirectCEditingExpand).TypeHandle);

            private void StaticInitializer_126_PresetsExpandBase() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.BaseClasses.PresetsExpandBase<global::Dental.CAD.Logic.PrSt.CarvingPreset, global::Dental.CAD.ViewModels.BaseClasses.DeletablePresetBase<global::Dental.CAD.Logic.PrSt.CarvingPreset>>).TypeHandle);

            private void StaticInitializer_127_DirectSPEditingExpandView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.DirectSPEditingExpandView).TypeHandle);

            private void StaticInitializer_128_DirectSPEditingExpandViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.DirectSPEditingExpandViewT).TypeHandle);

            private void StaticInitializer_129_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.DirectSPEditingExpand>).TypeHandle);

            private void StaticInitializer_130_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Expands.DirectSPEditingExpand>).TypeHandle);

            private void StaticInitializer_131_DirectSPEditingExpand() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.Expands.DirectSPEditingExpand).TypeHandle);

            private void StaticInitializer_132_PresetsExpandBase() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.BaseClasses.PresetsExpandBase<global::Dental.CAD.Logic.PrSt.SupportPlatformPreset, global::Dental.CAD.ViewModels.BaseClasses.DeletablePresetBase<global::Dental.CAD.Logic.PrSt.SupportPlatformPreset>>).TypeHandle);

            private void StaticInitializer_133_ArticulatorSettingsExpandView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.ArticulatorSettingsExpandView).TypeHandle);

            private void StaticInitializer_134_ArticulatorSettingsExpandViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.ArticulatorSettingsExpandViewT).TypeHandle);

            private void StaticInitializer_135_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.ArticulatorSettingsExpand>).TypeHandle);

            private void StaticInitializer_136_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Expands.ArticulatorSettingsExpand>).TypeHandle);

            private void StaticInitializer_137_ArticulatorSettingsExpand() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.Expands.ArticulatorSettingsExpand).TypeHandle);

            private void StaticInitializer_138_ArticulatorExpand() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.Expands.ArticulatorExpand).TypeHandle);

            private void StaticInitializer_139_ArticulatorExpandView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.ArticulatorExpandView).TypeHandle);

            private void StaticInitializer_140_ArticulatorExpandViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.ArticulatorExpandViewT).TypeHandle);

            private void StaticInitializer_141_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.ArticulatorExpand>).TypeHandle);

            private void StaticInitializer_142_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Expands.ArticulatorExpand>).TypeHandle);

            private void StaticInitializer_143_CompensationExpandView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.CompensationExpandView).TypeHandle);

            private void StaticInitializer_144_CompensationExpandViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.CompensationExpandViewT).TypeHandle);

            private void StaticInitializer_145_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.CompensationExpand>).TypeHandle);

            private void StaticInitializer_146_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Expands.CompensationExpand>).TypeHandle);

            private void StaticInitializer_147_CompensationExpand() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.Expands.CompensationExpand).TypeHandle);

            private void StaticInitializer_148_OffsetExpandView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.OffsetExpandView).TypeHandle);

            private void StaticInitializer_149_OffsetExpandViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.OffsetExpandViewT).TypeHandle);

            private void StaticInitializer_150_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.OffsetExpand>).TypeHandle);

            private void StaticInitializer_151_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Expands.OffsetExpand>).TypeHandle);

            private void StaticInitializer_152_OffsetExpand() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.Expands.OffsetExpand).TypeHandle);

            private void StaticInitializer_153_DentureBorderEditingExpandView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.DentureBorderEditingExpandView).TypeHandle);

            private void StaticInitializer_154_DentureBorderEditingExpandViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.DentureBorderEditingExpandViewT).TypeHandle);

            private void StaticInitializer_155_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.DentureBorderEditingExpand>).TypeHandle);

            private void StaticInitializer_156_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Expands.DentureBorderEditingExpand>).TypeHandle);

            private void StaticInitializer_157_DentureBorderEditingExpand() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.Expands.DentureBorderEditingExpand).TypeHandle);

            private void StaticInitializer_158_AdditionalToolsInFFExpandView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.AdditionalToolsInFFExpandView).TypeHandle);

            private void StaticInitializer_159_AdditionalToolsInFFExpandViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Expands.AdditionalToolsInFFExpandViewT).TypeHandle);

            private void StaticInitializer_160_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Expands.AdditionalToolsInFFExpand>).TypeHandle);

            private void StaticInitializer_161_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Expands.AdditionalToolsInFFExpand>).TypeHandle);

            private void StaticInitializer_162_AdditionalToolsInFFExpand() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.Expands.AdditionalToolsInFFExpand).TypeHandle);

            private void StaticInitializer_163_RemoveOcclusionCollisionView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Baltic.RemoveOcclusionCollisionView).TypeHandle);

            private void StaticInitializer_164_RemoveOcclusionCollisionViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Baltic.RemoveOcclusionCollisionViewT).TypeHandle);

            private void StaticInitializer_165_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Baltic.RemoveOcclusionCollisionVM>).TypeHandle);

            private void StaticInitializer_166_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Baltic.RemoveOcclusionCollisionVM>).TypeHandle);

            private void StaticInitializer_167_RemoveOcclusionCollisionVM() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.Baltic.RemoveOcclusionCollisionVM).TypeHandle);

            private void StaticInitializer_168_MegaUndercutView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Baltic.MegaUndercutView).TypeHandle);

            private void StaticInitializer_169_MegaUndercutViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Baltic.MegaUndercutViewT).TypeHandle);

            private void StaticInitializer_170_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.Baltic.MegaUndercutVM>).TypeHandle);

            private void StaticInitializer_171_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Baltic.MegaUndercutVM>).TypeHandle);

            private void StaticInitializer_172_MegaUndercutVM() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.Baltic.MegaUndercutVM).TypeHandle);

            private void StaticInitializer_173_FlipControlledVMBase() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.BaseClasses.FlipControlledVMBase<global::Dental.CAD.ViewModels.Baltic.EMegaUndercutPhase>).TypeHandle);

            private void StaticInitializer_174_ValidateOrientationView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.ValidateOrientationView).TypeHandle);

            private void StaticInitializer_175_ValidateOrientationViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.ValidateOrientationViewT).TypeHandle);

            private void StaticInitializer_176_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ValidateOrientationVM>).TypeHandle);

            private void StaticInitializer_177_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.ValidateOrientationVM>).TypeHandle);

            private void StaticInitializer_178_ValidateOrientationVM() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.ValidateOrientationVM).TypeHandle);

            private void StaticInitializer_179_FlipControlledVMBase() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.BaseClasses.FlipControlledVMBase<global::Dental.VisLib.Renderer.DentalMeshRenderer>).TypeHandle);

            private void StaticInitializer_180_UniCutView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.UniCutView).TypeHandle);

            private void StaticInitializer_181_UniCutViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.UniCutViewT).TypeHandle);

            private void StaticInitializer_182_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.UniCutVM>).TypeHandle);

            private void StaticInitializer_183_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.UniCutVM>).TypeHandle);

            private void StaticInitializer_184_UniCutVM() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.UniCutVM).TypeHandle);

            private void StaticInitializer_185_FlipControlledVMBase() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.BaseClasses.FlipControlledVMBase<global::System.Tuple<global::Dental.VisLibPP.Core.eDentalObject, global::Dental.VisLibPP.Core.eDentalObject, global::Dental.VisLibPP.Core.eDentalObject, bool>>).TypeHandle);

            private void StaticInitializer_186_SolbeNoretupView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.SolbeNoretupView).TypeHandle);

            private void StaticInitializer_187_SolbeNoretupViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.SolbeNoretupViewT).TypeHandle);

            private void StaticInitializer_188_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.SolbeNoretupViewModel>).TypeHandle);

            private void StaticInitializer_189_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.SolbeNoretupViewModel>).TypeHandle);

            private void StaticInitializer_190_SolbeNoretupViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.SolbeNoretupViewModel).TypeHandle);

            private void StaticInitializer_191_EditableToothToolViewModelBase() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.EditableToothToolViewModelBase).TypeHandle);

            private void StaticInitializer_192_ToothSchemaBase() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.ToothSchemaBase).TypeHandle);

            private void StaticInitializer_193_ToothToolViewModelBase() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.ToothToolViewModelBase).TypeHandle);

            private void StaticInitializer_194_TeethmasterAssemblerView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.TeethmasterAssemblerView).TypeHandle);

            private void StaticInitializer_195_TeethmasterAssemblerViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.TeethmasterAssemblerViewT).TypeHandle);

            private void StaticInitializer_196_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.TeethmasterAssemblerViewModel>).TypeHandle);

            private void StaticInitializer_197_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.TeethmasterAssemblerViewModel>).TypeHandle);

            private void StaticInitializer_198_TeethmasterAssemblerViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.TeethmasterAssemblerViewModel).TypeHandle);

            private void StaticInitializer_199_TeethOverviewView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.TeethOverviewView).TypeHandle);

            private void StaticInitializer_200_TeethOverviewViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.TeethOverviewViewT).TypeHandle);

            private void StaticInitializer_201_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.TeethOverviewViewModel>).TypeHandle);

            private void StaticInitializer_202_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.TeethOverviewViewModel>).TypeHandle);

            private void StaticInitializer_203_TeethOverviewViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.TeethOverviewViewModel).TypeHandle);

            private void StaticInitializer_204_ToothEditorView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.ToothEditorView).TypeHandle);

            private void StaticInitializer_205_ToothEditorViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.ToothEditorViewT).TypeHandle);

            private void StaticInitializer_206_TypedUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ToothEditorViewModel>).TypeHandle);

            private void StaticInitializer_207_Wrapper() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.ToothEditorViewModel>).TypeHandle);

            private void StaticInitializer_208_ToothEditorViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.ViewModels.ToothEditorViewModel).TypeHandle);

            private void StaticInitializer_209_EncodeValidationView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Encode.EncodeValidationView).TypeHandle);

            private void StaticInitializer_210_EncodeValidationViewT() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Dental.CAD.Views.Encode.EncodeValidationViewT).TypeHandle);
    }
}

#pragma warning restore 1591
