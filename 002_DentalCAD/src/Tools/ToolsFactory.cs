/*
 * Creates the view model that runs one workflow tool, chosen by the id in its XML description.
 * getTool maps each handled ETools value to a view-model class. Most cases build a fresh instance
 * on every call, while the mesh-editing, mesh-viewing and generic tools go through
 * EnsureStaticInstance, which keeps one shared instance per id until that instance is disposed.
 * Every view model getTool returns, new or reused, is then initialised with the tool and its
 * owning step. An id with no case yields null.
 */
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
	/// The cache is static, so every ToolsFactory instance hands out the same cached view models.
	/// </summary>
	public class ToolsFactory
	{
		/// <summary>
		/// Keyed by tool id and used only by the cases routed through EnsureStaticInstance; an
		/// entry stays until a later lookup finds it disposed.
		/// </summary>
		static readonly
			Dictionary<ETools, ToolViewModelBase>	StaticInstances
													= new Dictionary<ETools, ToolViewModelBase>();
		/// <summary>
		/// Returns the live cached view model for id, or builds one with generator and caches it.
		/// </summary>
		static ToolViewModelBase EnsureStaticInstance(ETools id, Func<ToolViewModelBase> generator)
		{
			// The lock makes lookup, removal and creation one step, so concurrent requests for the
			// same id get a single instance. The generator runs while the lock is held.
			lock(StaticInstances)
			{
				if(StaticInstances.TryGetValue(id, out var ret))
				{
					// A disposed view model is dropped and rebuilt rather than handed out again.
					if (ret.IsDisposed())
						StaticInstances.Remove(id);
					else
						return ret;
				}
				// Add cannot meet a duplicate key here, because the id was either absent or has
				// just been removed.
				ret = generator();
				StaticInstances.Add(id, ret);
				return ret;
			}
		}

		internal
		ToolViewModelBase?		getTool(XMLTool tool, Step owner)
		{
			// An id that does not parse to ETools becomes default(ETools), the zero value, and is
			// then matched like any other id.
			var id					= tool.Id.AsEnum<ETools>().GetValueOrDefault();
			ToolViewModelBase? ret	= null;
			// Built on every call, but for cached tools it reaches a constructor only when a new
			// instance is created.
			var args				= new ToolViewModelBase.CtorArgs(id, tool);
			switch (id)
			{
			case ETools.LoadJawsAndVestibularScan:		ret = new LoadJawsAndVestibularViewModel(args);	break;
			case ETools.LoadJaws:					ret = new LoadJawsViewModel(args);				break;
			case ETools.Repair:						ret = new RepairViewModel(args);				break;
			case ETools.ThinOut:					ret = new ThinOutViewModel(args);				break;
			case ETools.ReduceToLargestComponent:						ret = new ReduceToLargestComponentViewModel(args);break;
			case ETools.Center:						ret = new CenterViewModel(args);				break;
			case ETools.Export2Scandata:					ret = new ExportSTLViewModel(args);				break;
			case ETools.ExportBaltic:				ret = new BalticExportViewModel(args);			break;
			case ETools.AlveolarRidgeLineTool:				ret = new AlveolarJawViewModel(args);			break;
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
			case ETools.TeethMaster:				ret = new TeethmasterViewModel(args);			break;
			case ETools.CustomTray:					ret = new CustomTrayViewModel(args);			break;
			case ETools.Gnathometer:				ret = new GnathometerViewModel(args);			break;
			case ETools.PosteriorPalatalSealAndReliefZonesUJ:				ret = new PosteriorPalatalSealAndReliefZoneUJViewModel(args);	break;
			case ETools.BaseThickness:				ret = new BaseThicknessViewModel(args);			break;
			case ETools.ReliefZone:					ret = new ReliefZoneToolViewModel(args);		break;
			case ETools.Merge:						ret = new MergeViewModel(args);					break;
			case ETools.FreeForming:				ret = new FreeFormingViewModel(args);			break;
			case ETools.PalateFold:					ret = new PalateFoldViewModel(args);			break;
			case ETools.MeshRegistration:			ret = new MeshRegistrationViewModel(args);		break;
			case ETools.CutAllInOne:				ret = new CutAllInOneViewModel(args);			break;
			case ETools.ArticulatorSetup:			ret = new ArticulatorSetupViewModel(args);		break;
			case ETools.ArticulatorPatientSetup:	ret = new ArticulatorPatientSetupViewModel(args); break;
			case ETools.Segmentation:				ret = new SegmentationViewModel(args);			break;
			case ETools.CMDT:						ret = new CMDTViewModel(args);					break;
			case ETools.ArticulatorJawsMovement:	ret = new ArticulatorJawsMovementViewModel(args); break;
			case ETools.FunctionalAnalysis:			ret = new FunctionalAnalysisViewModel(args);	break;
			case ETools.TransformTeeth:				ret = new TransformTeethViewModel(args);		break;
			case ETools.ToothEditor:				ret = new ToothEditorViewModel(args);			break;
			case ETools.KeyBasedAutoAlign:			ret = new KeyBasedAutoAlignViewModel(args);		break;
			case ETools.TeethOverview:				ret = new TeethOverviewViewModel(args);			break;
			case ETools.TeethmasterAssembler:		ret = new TeethmasterAssemblerViewModel(args);	break;
			case ETools.SolbeNoretup:			ret = new SolbeNoretupViewModel(args);		break;
			case ETools.RemoveCollisions:			ret = new RemoveCollisionsViewModel(args);		break;
			case ETools.MeshEditorImport:			ret = new MeshEditorImportViewModel(args);		break;
			// The lambda runs only when no live instance exists for this id. Otherwise the
			// existing view model is returned, and these args are not used.
			case ETools.MeshEditorRegistration:		ret = EnsureStaticInstance(id, () => new MeshEditorRegistrationViewModel(args));break;
			case ETools.MeshEditorEdit:				ret = EnsureStaticInstance(id, () => new MeshEditorEditViewModel(args));break;
			case ETools.MeshEditorExport:			ret = new MeshEditorExportViewModel(args);		break;
			case ETools.MeshDecimate:			ret = EnsureStaticInstance(id, () => new MeshDecimateViewModel(args));break;
			case ETools.MeshSmooth:		ret = EnsureStaticInstance(id, () => new MeshSmoothingViewModel(args));break;
			case ETools.MillingUndercut:			ret = new	MillingUndercutViewModel(args);		break;
			case ETools.AutoOrientNormals:			ret = new	AutoOrientNormalsViewModel(args);	break;
			case ETools.FlipByOKET:					ret = new	FlipByOKETViewModel(args);			break;
			case ETools.MillingBlanks:				ret = new	MillingBlankViewModel(args);		break;
			case ETools.FixMesh:					ret = EnsureStaticInstance(id, () => new	FixMeshViewModel(args));break;
			case ETools.MeshViewerMain:					ret = EnsureStaticInstance(id, () => new	MeshViewerMainViewModel(args));break;
			case ETools.AnalyzeMesh:				ret = EnsureStaticInstance(id, () => new	AnalyzeMeshViewModel(args));break;
			case ETools.Copy:						ret = new	CopyViewModel(args);				break;
			case ETools.SMFace:						ret = new	SMFaceViewModel(args);				break;
			// Because the id is the same, every Generic tool entry gets one shared view model,
			// re-initialised with each tool by the calls after the switch.
			case ETools.Generic:					ret = EnsureStaticInstance(id, () => new	GenericToolViewModel(args));break;
			case ETools.MeshRemesh:					ret = EnsureStaticInstance(id, () => new	MeshRemeshViewModel(args));break;
			case ETools.MeshComparison:				ret = EnsureStaticInstance(id, () => new	MeshComparisonViewModel(args));break;
			case ETools.MeshRelax:				ret = EnsureStaticInstance(id, () => new	MeshRelaxingViewModel(args));break;
			case ETools.MeshCut:				ret = EnsureStaticInstance(id, () => new	MeshCuttingViewModel(args));break;
			//		Pattern-Studio
			case ETools.PSSetup:					ret = new	ViewModels.PrSt.PSSetupVM(args);	break;
			case ETools.PSImport:					ret = new	ViewModels.PrSt.PSImportVM(args);	break;
			case ETools.PSInteract:				ret = new	ViewModels.PrSt.PSInteractVM(args);break;
			// PSExport and PSSlicing share this case, and both get a PSExportVM.
			case ETools.PSExport:
			case ETools.PSSlicing:					ret = new	ViewModels.PrSt.PSExportVM(args);	break;
			case ETools.PSPrepareItems:			ret = new	ViewModels.PrSt.PSPrepareItemsVM(args);	break;
			case ETools.PSSupports:				ret = new	ViewModels.PrSt.PSSupportsVM(args);break;
			case ETools.PSFinal:					ret = new	ViewModels.PrSt.PSFinalVM(args);	break;
			case ETools.EncodeSave:				ret = new	ViewModels.Encode.EncodeSaveViewModel(args);		break;
			case ETools.SelectAbutment:		ret = new	ViewModels.Encode.SelectAbutmentViewModel(args);		break;
			
			// CuTr
			case ETools.CTOutflowChannel:						ret = new CTOutflowChannelVM(args);			break;
			case ETools.CTCustomRegistration:						ret = new CTCustomRegistrationVM(args);		break;
			case ETools.MedianPlaneRegistration:						ret = new MedianPlaneRegistrationVM(args);		break;
			case ETools.CTTransformMeshes:						ret = new CTTransformMeshesVM(args);			break;
			case ETools.CTStopAreas:						ret = new CTStopAreasVM(args);				break;
			case ETools.UniCut:					ret = new UniCutVM(args);					break;
			case ETools.CTImport:			ret = new CTImportVM(args);					break;
			case ETools.FlipOrientation:			ret = new FlipOrientationViewModel(args);	break;
			case ETools.ValidateOrientation:		ret = new ValidateOrientationVM(args);		break;
			case ETools.RemoveSolidMeshBottom:		ret = new RemoveSolidMeshBottomViewModel(args);	break;

			// Baltic
			case ETools.BDKeyLoad:					ret = new BDKeyLoadVM(args);				break;
			case ETools.ExtractFromCustomRegistration:					ret = new ExtractFromCRVM(args);			break;
			case ETools.ExtractFromMedianPlaneRegistration:					ret = new ExtractFromMPRVM(args);			break;
			case ETools.MegaUndercut:					ret = new MegaUndercutVM(args);				break;
			case ETools.RemoveOcclusionCollision:					ret = new RemoveOcclusionCollisionVM(args);	break;
			case ETools.TeethBridge:				ret = new TeethBridgeVM(args);				break;

			//		Encode LE
			case ETools.EncodeLoad:				ret = new	ViewModels.Encode.EncodeLoadViewModel(args);	break;
			case ETools.EncodeBuildList:			ret = new	ViewModels.Encode.EncodeBuildListVM(args);	break;
			case ETools.EncodeValidation:			ret = new	ViewModels.Encode.EncodeValidationVM(args);	break;

			//		Library Editor
			case ETools.TeethSelection:			ret = new	TeethSelectionVM(args);			break;
			case ETools.ScansLoading:				ret = new	ScansLoadingVM(args);			break;
			case ETools.TeethPositioning:		ret = new	TeethPositioningVM(args);		break;
			case ETools.PreRegistration:			ret = new	PreRegistrationVM(args);		break;
			case ETools.PostRegistration:		ret = new	PostRegistrationVM(args);		break;
			case ETools.TeethmasterExport:				ret = new	TeethmasterExportVM(args);		break;
			case ETools.TeethmasterReview:		ret = new	TeethmasterReviewVM(args);		break;
			case ETools.LoadsLoading:				ret = new	LoadsLoadingVM(args);			break;
			case ETools.SolbenorSelection:	ret = new	SolbenorSelectionVM(args);	break;
			case ETools.LECustomRegistration:		ret = new	ViewModels.LibEd.LECustomRegistrationVM(args);	break;

			//  Cut Jaw By teeth - Occlusal Plane
			case ETools.CutTeethByJaw: ret = new CutTeethByJawVM(args);			break;

			}
			// These three calls run in this order on every returned instance, including a reused
			// cached one, so a cached view model picks up the current tool and owner each time.
			ret?.InitializeInputs(tool, owner);
			ret?.AfterInitialization();
			ret?.RegisterObjects(tool);
			// An id without a case leaves ret null, so the null-conditional calls above are
			// skipped and null is returned.
			return ret ?? null;
		}
	}
}
