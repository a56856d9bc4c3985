using System;
using System.Numerics;
using System.Collections.Generic;
using Dental.CAD.Models;
using Dental.CAD.ViewModels;
using Dental.CAD.ViewModels.CuTr;
using Dental.CAD.ViewModels.Baltic;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.VisLib;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLib.XMLUtils;
using Dental.CAD.ViewModels.LibEd;

namespace Dental.CAD.Tools
{
	/// <summary>
	/// Creates tool view models from XML tool descriptions. Some tool ids share one cached
	/// instance.
	/// </summary>
	public class ToolsFactory
	{
		/// <summary>
		/// Holds the cached view models, at most one per tool id. All access goes through the lock
		/// in EnsureStaticInstance.
		/// </summary>
		static readonly
			Dictionary<ETools, ToolViewModelBase>	StaticInstances
													= new Dictionary<ETools, ToolViewModelBase>();
		/// <summary>
		/// Returns the live cached instance for id, or creates, caches and returns a new one. A
		/// disposed instance is dropped and replaced, so callers never get a disposed view model.
		/// The generator runs inside the lock, so two threads never build two instances for the
		/// same id. Once an instance is cached, the generator and the args it captured are ignored.
		/// </summary>
		static ToolViewModelBase EnsureStaticInstance(ETools id, Func<ToolViewModelBase> generator)
		{
			lock(StaticInstances)
			{
				if(StaticInstances.TryGetValue(id, out var ret))
				{
					if (ret.IsDisposed())
						StaticInstances.Remove(id);
					else
						return ret;
				}
				ret = generator();
				StaticInstances.Add(id, ret);
				return ret;
			}
		}

		/// <summary>
		/// Maps the tool id to its view model, then runs the three setup steps. Returns null when
		/// the id has no case here.
		/// </summary>
		internal
		ToolViewModelBase?		getTool(XMLTool tool, Step owner)
		{
			// An id that does not parse gives the enum's default value. That value only creates a
			// tool if it has a case below.
			var id					= tool.Id.AsEnum<ETools>().GetValueOrDefault();
			ToolViewModelBase? ret	= null;
			var args				= new ToolViewModelBase.CtorArgs(id, tool);
			switch (id)
			{
			case ETools.LoadJawsAndVestibular:		ret = new LoadJawsAndVestibularViewModel(args);	break;
			case ETools.LoadJaws:					ret = new LoadJawsViewModel(args);				break;
			case ETools.Repair:						ret = new RepairViewModel(args);				break;
			case ETools.ThinOut:					ret = new ThinOutViewModel(args);				break;
			case ETools.Reduce:						ret = new ReduceToLargestComponentViewModel(args);break;
			case ETools.Center:						ret = new CenterViewModel(args);				break;
			case ETools.ExportSTL:					ret = new ExportSTLViewModel(args);				break;
			case ETools.BalticExport:				ret = new BalticExportViewModel(args);			break;
			case ETools.AlveolarJaw:				ret = new AlveolarJawViewModel(args);			break;
			case ETools.OcclusionalPlanePoints:		ret = new OcclusionalPlanePointsViewModel(args);break;
			case ETools.OcclusionalPlaneOket:		ret = new OcclusionalPlaneOketViewModel(args);	break;
			case ETools.ChangeCoordinateSystemBy3Points: ret = new ChangeCoordinateSystemBy3PointsViewModel(args);	break;
			case ETools.Suggest:					ret = new SuggestViewModel(args);				break;
			case ETools.ContentSlider:				ret = new ContentSliderToolViewModel(args);		break;
			case ETools.TransformDentalObjectsToReferenceWorld: ret = new TransformDentalObjectsToReferenceWorldViewModel(args); break;
			case ETools.LabialSurfacesLimit:		ret = new LabialSurfacesLimitViewModel(args);	break;
			case ETools.CorrectionAreas:			ret = new CorrectionAreasViewModel(args);		break;
			case ETools.FinalSetupLines:			ret = new FinalSetupLinesViewModel(args);		break;
			case ETools.RapheMedianPlane:			ret = new RapheMedianPlaneViewModel(args);		break;
			case ETools.Undercuts:					ret = new UndercutsViewModel(args);				break;
			case ETools.DigitalSpacer:				ret = new DigitalSpacerViewModel(args);			break;
			case ETools.MillingDiameter:			ret = new MillingDiameterViewModel(args);		break;
			case ETools.Teethmaster:				ret = new TeethmasterViewModel(args);			break;
			case ETools.CustomTray:					ret = new CustomTrayViewModel(args);			break;
			case ETools.Gnathometer:				ret = new GnathometerViewModel(args);			break;
			case ETools.ReliefZoneUJ:				ret = new PosteriorPalatalSealAndReliefZoneUJViewModel(args);	break;
			case ETools.BaseThickness:				ret = new BaseThicknessViewModel(args);			break;
			case ETools.ReliefZone:					ret = new ReliefZoneToolViewModel(args);		break;
			case ETools.Merge:						ret = new MergeViewModel(args);					break;
			case ETools.FreeForming:				ret = new FreeFormingViewModel(args);			break;
			case ETools.PalateFold:					ret = new PalateFoldViewModel(args);			break;
			case ETools.MeshRegistration:			ret = new MeshRegistrationViewModel(args);		break;
			case ETools.CutAllInOne:				ret = new CutAllInOneViewModel(args);			break;
			case ETools.SetupArticulator:			ret = new ArticulatorSetupViewModel(args);		break;
			case ETools.PatientArticulatorSetup:	ret = new ArticulatorPatientSetupViewModel(args); break;
			case ETools.Segmentation:				ret = new SegmentationViewModel(args);			break;
			case ETools.CMDT:						ret = new CMDTViewModel(args);					break;
			case ETools.ArticulatorJawsMovement:	ret = new ArticulatorJawsMovementViewModel(args); break;
			case ETools.FunctionalAnalysis:			ret = new FunctionalAnalysisViewModel(args);	break;
			case ETools.TransformTeeth:				ret = new TransformTeethViewModel(args);		break;
			case ETools.ToothEditor:				ret = new ToothEditorViewModel(args);			break;
			case ETools.KeyBasedAutoAlign:			ret = new KeyBasedAutoAlignViewModel(args);		break;
			case ETools.TeethAlignment:				ret = new TeethOverviewViewModel(args);			break;
			case ETools.TeethmasterAssembler:		ret = new TeethmasterAssemblerViewModel(args);	break;
			case ETools.SolbeNoretup:			ret = new SolbeNoretupViewModel(args);		break;
			case ETools.RemoveCollisions:			ret = new RemoveCollisionsViewModel(args);		break;
			case ETools.MeshEditorImport:			ret = new MeshEditorImportViewModel(args);		break;
			// Cached ids keep the view model from their first creation, including its original
			// CtorArgs. Only the setup calls below see the new tool and owner.
			case ETools.MeshEditorRegistration:		ret = EnsureStaticInstance(id, () => new MeshEditorRegistrationViewModel(args));break;
			case ETools.MeshEditorEdit:				ret = EnsureStaticInstance(id, () => new MeshEditorEditViewModel(args));break;
			case ETools.MeshEditorExport:			ret = new MeshEditorExportViewModel(args);		break;
			case ETools.MeshEditorDecimate:			ret = EnsureStaticInstance(id, () => new MeshDecimateViewModel(args));break;
			case ETools.MeshSmoothingEditor:		ret = EnsureStaticInstance(id, () => new MeshSmoothingViewModel(args));break;
			case ETools.MillingUndercut:			ret = new	MillingUndercutViewModel(args);		break;
			case ETools.AutoOrientNormals:			ret = new	AutoOrientNormalsViewModel(args);	break;
			case ETools.FlibByOKET:					ret = new	FlipByOKETViewModel(args);			break;
			case ETools.MillingBlank:				ret = new	MillingBlankViewModel(args);		break;
			case ETools.FixMesh:					ret = EnsureStaticInstance(id, () => new	FixMeshViewModel(args));break;
			case ETools.MeshViewer:					ret = EnsureStaticInstance(id, () => new	MeshViewerMainViewModel(args));break;
			case ETools.MeshAnalyzer:				ret = EnsureStaticInstance(id, () => new	AnalyzeMeshViewModel(args));break;
			case ETools.Copy:						ret = new	CopyViewModel(args);				break;
			case ETools.SMFace:						ret = new	SMFaceViewModel(args);				break;
			case ETools.Generic:					ret = EnsureStaticInstance(id, () => new	GenericToolViewModel(args));break;
			case ETools.MeshRemesh:					ret = EnsureStaticInstance(id, () => new	MeshRemeshViewModel(args));break;
			case ETools.MeshCompare:				ret = EnsureStaticInstance(id, () => new	MeshComparisonViewModel(args));break;
			case ETools.MeshRelaxing:				ret = EnsureStaticInstance(id, () => new	MeshRelaxingViewModel(args));break;
			case ETools.MeshCutting:				ret = EnsureStaticInstance(id, () => new	MeshCuttingViewModel(args));break;
			//		Pattern-Studio
			case ETools.PS_Setup:					ret = new	ViewModels.PrSt.PSSetupVM(args);	break;
			case ETools.PS_Import:					ret = new	ViewModels.PrSt.PSImportVM(args);	break;
			case ETools.PS_Interact:				ret = new	ViewModels.PrSt.PSInteractVM(args);break;
			// Export and Save share one view model type. The id inside args is the only thing that
			// tells them apart.
			case ETools.PS_Export:
			case ETools.PS_Save:					ret = new	ViewModels.PrSt.PSExportVM(args);	break;
			case ETools.PS_PreparePatterns:			ret = new	ViewModels.PrSt.PSPrepareItemsVM(args);	break;
			case ETools.PS_Supports:				ret = new	ViewModels.PrSt.PSSupportsVM(args);break;
			case ETools.PS_Final:					ret = new	ViewModels.PrSt.PSFinalVM(args);	break;
			case ETools.Encode_save:				ret = new	ViewModels.Encode.EncodeSaveViewModel(args);		break;
			case ETools.Encode_select_abutment:		ret = new	ViewModels.Encode.SelectAbutmentViewModel(args);		break;
			
			// CuTr
			case ETools.CT_ow:						ret = new CTOutflowChannelVM(args);			break;
			case ETools.CT_cr:						ret = new CTCustomRegistrationVM(args);		break;
			case ETools.mpr:						ret = new MedianPlaneRegistrationVM(args);		break;
			case ETools.CT_tm:						ret = new CTTransformMeshesVM(args);			break;
			case ETools.CT_sa:						ret = new CTStopAreasVM(args);				break;
			case ETools.CT_Unicut:					ret = new UniCutVM(args);					break;
			case ETools.CT_interfaceImport:			ret = new CTImportVM(args);					break;
			case ETools.CT_FlipOrientation:			ret = new FlipOrientationViewModel(args);	break;
			case ETools.ValidateOrientation:		ret = new ValidateOrientationVM(args);		break;
			case ETools.SmallPreparationMod:		ret = new RemoveSolidMeshBottomViewModel(args);	break;

			// Baltic
			case ETools.Baltic_bk:					ret = new BDKeyLoadVM(args);				break;
			case ETools.Baltic_ecr:					ret = new ExtractFromCRVM(args);			break;
			case ETools.Baltic_emr:					ret = new ExtractFromMPRVM(args);			break;
			case ETools.Baltic_mu:					ret = new MegaUndercutVM(args);				break;
			case ETools.Baltic_roc:					ret = new RemoveOcclusionCollisionVM(args);	break;
			case ETools.ToothBridge:				ret = new TeethBridgeVM(args);				break;

			//		Encode LE
			case ETools.Encode_loading:				ret = new	ViewModels.Encode.EncodeLoadViewModel(args);	break;
			case ETools.Encode_buildList:			ret = new	ViewModels.Encode.EncodeBuildListVM(args);	break;
			case ETools.Encode_validation:			ret = new	ViewModels.Encode.EncodeValidationVM(args);	break;

			//		Library Editor
			case ETools.LE_TeethSelection:			ret = new	TeethSelectionVM(args);			break;
			case ETools.LE_DSLoading:				ret = new	ScansLoadingVM(args);			break;
			case ETools.LE_PositioningTeeth:		ret = new	TeethPositioningVM(args);		break;
			case ETools.LE_PreRegistration:			ret = new	PreRegistrationVM(args);		break;
			case ETools.LE_PostRegistration:		ret = new	PostRegistrationVM(args);		break;
			case ETools.LE_Teethmaster:				ret = new	TeethmasterExportVM(args);		break;
			case ETools.LE_TeethmasterReview:		ret = new	TeethmasterReviewVM(args);		break;
			case ETools.LoadReviewEC:				ret = new	LoadsLoadingVM(args);			break;
			case ETools.LE_SolbeNorelection:	ret = new	SolbenorSelectionVM(args);	break;
			case ETools.LE_CustomRegistration:		ret = new	ViewModels.LibEd.LECustomRegistrationVM(args);	break;

			//  Cut Jaw By teeth - Occlusal Plane
			case ETools.CutJawByTeethAndOklusalPlane: ret = new CutTeethByJawVM(args);			break;

			}
			// The order matters: inputs first, then post-initialization, then object registration
			// with the tool. A null result skips all three. A cached instance goes through all
			// three again on every request.
			ret?.InitializeInputs(tool, owner);
			ret?.AfterInitialization();
			ret?.RegisterObjects(tool);
			return ret ?? null;
		}
	}
}
