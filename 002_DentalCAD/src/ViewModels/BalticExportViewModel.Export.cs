/*
 * Exports the current denture design into a destination folder through one async method that
 * reports progress on an optional button helper. After a feature gate, folder choice and first
 * screenshots, it resolves an orientation per jaw and exports each non-antagonist jaw's base,
 * bridge and monoblock meshes as STL. It then exports the original scans and the vestibular scan,
 * writes the metadata files and takes the batch screenshots. Exports add entries to the shared
 * `files` list, which the writers at the end consume, so that order matters. The method also
 * changes `ctx.DstFolder` and `ctx.IsViewSplit`, which later steps read.
 */
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Manager;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Library;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.MVVM;
using Dental.VisLib.Core;
using Dental.VisLibPP.Core;
using Newtonsoft.Json;
using System.Buffers;
using System.IO.Compression;
using System.Numerics;
using System.Runtime.CompilerServices;
using Windows.Data.Json;
using Dental.CAD.Export;
using Dental.CAD.Tools;
using Dental.VisLibPP;
using Microsoft.UI.Dispatching;
using Point = Windows.Foundation.Point;
using CadTools = Dental.CAD.Tools.Tools;
using VisTools = Dental.VisLib.Core.Tools;
using OrientationInfo = Dental.CAD.Tools.Tools.OrientationInfo;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.ViewModels;

public partial class BalticExportViewModel : ExportViewModelBase
{
	private async Task ExportAsync(CadTools.ExportContext ctx, AsyncButtonHelper? helper)
	{
		try
		{
			// The helper starts in progress with an undefined state; success or an error is set
			// only on the paths below. The finally block clears InProgress.
			helper?.InProgress.Set(value: true);
			helper?.State.Set(EState.Undefined);
			helper?.Message.Set(Resources.GetString("WizardContent_ExportingFeedback"));
			// With both the export feature and the consistency check off, nothing happens beyond
			// the finally block.
			if (FeatureManager.ExportFeature.Value || ConsistencyCheck.Value)
			{
				// A true result ends the method here, with the helper's state still Undefined.
				if (await SelectFolderAsync(ctx))
				{
					return;
				}
				// A folder still null after selection falls back to the project folder, so every
				// later step has a destination.
				ctx.DstFolder = ctx.DstFolder ?? DataStorage.ProjectFolder.Value;
				_lastExportDestination.Set(ctx.DstFolder);
				// A failed first screenshot pass reports error 5 and skips the rest of the export.
				if (!(await MakeScreenshotsAsync(ctx.DstFolder)))
				{
					helper?.State.Set(EState.Error);
					helper?.Message.Set(Resources.GetString("WizardContent_ExportBrokenFeedback5"));
				}
				else
				{
					using RegionByResource region = new RegionByResource("MessageHistoryExportAbutment");
					// Tries the upper jaw's three export configs in turn; the first non-null
					// orientation wins, and all three may be null.
					OrientationInfo? tu = await CadTools.GetTransformationsAsync(ctx, ctx.U.ExportCfg1, onlyLibrary: false, forUpperJaw: true);
					if (tu == null)
					{
						tu = await CadTools.GetTransformationsAsync(ctx, ctx.U.ExportCfg2, onlyLibrary: false, forUpperJaw: true);
					}
					if (tu == null)
					{
						tu = await CadTools.GetTransformationsAsync(ctx, ctx.U.ExportCfg3, onlyLibrary: false, forUpperJaw: true);
					}
					// Same three-step fallback for the lower jaw.
					OrientationInfo? lower = await CadTools.GetTransformationsAsync(ctx, ctx.L.ExportCfg1, onlyLibrary: false, forUpperJaw: false);
					if (lower == null)
					{
						lower = await CadTools.GetTransformationsAsync(ctx, ctx.L.ExportCfg2, onlyLibrary: false, forUpperJaw: false);
					}
					if (lower == null)
					{
						lower = await CadTools.GetTransformationsAsync(ctx, ctx.L.ExportCfg3, onlyLibrary: false, forUpperJaw: false);
					}
					OrientationInfo? orientationInfo = null;
					// With both jaws resolved, the upper results come from the upper lookup and
					// the lower results from the lower lookup. With only one resolved, that object
					// is used whole, ResultU and ResultL included.
					if (tu != null && lower != null)
					{
						orientationInfo = new OrientationInfo(tu.ResultU, lower.ResultL, tu.LibraryU, lower.LibraryL);
					}
					else
					{
						if (tu != null)
						{
							orientationInfo = tu;
						}
						if (lower != null)
						{
							orientationInfo = lower;
						}
					}
					// Neither jaw produced an orientation, so export stops with error 1.
					if (orientationInfo == null)
					{
						helper?.State.Set(EState.Error);
						helper?.Message.Set(Resources.GetString("WizardContent_ExportBrokenFeedback1"));
					}
					else
					{
						// The view counts as split when the two jaws' result transforms differ,
						// but never when either jaw is an antagonist.
						ctx.IsViewSplit = orientationInfo.ResultU != orientationInfo.ResultL;
						if (!ctx.U.IsNotAntagonist || !ctx.L.IsNotAntagonist)
						{
							ctx.IsViewSplit = false;
						}
						// The destination folder is cleaned before any file is written.
						await CadTools.CleanUpExportFolderAsync(ctx.DstFolder);
						List<ExportFileData> files = new List<ExportFileData>();
						// Both OKET flags start from OverwriteJaws and can only be narrowed by the
						// jaw checks below. For an antagonist jaw, its flag stays equal to
						// OverwriteJaws.
						bool convertUpperToOKET = ctx.OverwriteJaws;
						bool convertAdaptToOKET = ctx.OverwriteJaws;
						if (ctx.U.IsNotAntagonist)
						{
							// Stays true only if OverwriteJaws is set and either config 1 is
							// ToOKET or the jaw's CAM entry asks for OKET.
							convertUpperToOKET = (ctx.U.ExportCfg1 == ToOKET || GetCAM(ctx.U)?.ToOKET == true) && convertUpperToOKET;
							// Slot selection: 3 by default, 5 with gums, 7 with teeth and gums,
							// the later test winning. An exportSlot of -1 means no bridge.
							int inputSlot = 3;
							int? exportSlot = -1;
							if (ctx.U.ExportGums)
							{
								inputSlot = 5;
							}
							if (ctx.U.ExportTeethGums)
							{
								inputSlot = 7;
							}
							// A bridge exists only with gums and teeth on and teeth-with-gums off.
							// Example: ExportGums and ExportTeeth true, ExportTeethGums false
							// gives bridgeSlot 3, inputSlot 5 and exportSlot 3.
							int? bridgeSlot = ((ctx.U.ExportTeethGums || !ctx.U.ExportGums || !ctx.U.ExportTeeth) ? null : new int?(3));
							if (bridgeSlot.HasValue)
							{
								inputSlot = 5;
								exportSlot = bridgeSlot;
							}
							// The base is skipped for the MilledInj or Undefined configuration,
							// except in Clarity or Aufbissschiene mode, where it is always
							// exported.
							bool skipBaseExport = BalticCore.Instance.UpperBaseConfiguration.Value == EBaseConfiguration.MilledInj || BalticCore.Instance.UpperBaseConfiguration.Value == EBaseConfiguration.Undefined;
							if (Resources.AppModeProperty.Value == EAppMode.Clarity || Resources.AppModeProperty.Value == EAppMode.Aufbissschiene)
							{
								skipBaseExport = false;
							}
							if (!skipBaseExport)
							{
								// Only the first object of the slot is used; a null object or a
								// ToSkip config 1 exports nothing.
								eDentalObject upperBase = ConvertInputSlot(inputSlot).FirstOrDefault();
								if (!upperBase.IsNull() && ctx.U.ExportCfg1 != ToSkip)
								{
									// Bridge presence goes in as prostheticBaseIsUnderBridge, and
									// the jaw's base configuration goes with the file.
									await CadTools.ExportStlAsync(ctx.U.ExportCfg1, upperBase, 100f, ctx.U.NF(upperBase, ctx, false), orientationInfo.ResultU, null, ctx.DstFolder, files, "ProstheticGingiva", "AdaptedProstheticBase", "Teeth 17-...-27 - Denture base (adapted)", bridgeSlot.HasValue, isOnAdaptedProstheticBase: false, BalticCore.Instance.UpperBaseConfiguration.Value, ctx.ExportedFiles);
								}
							}
							if (-1 != exportSlot)
							{
								eDentalObject upperBridge = ConvertInputSlot(exportSlot.Value).FirstOrDefault();
								if (!upperBridge.IsNull() && ctx.U.ExportCfg2 != ToSkip)
								{
									// The bridge gets its own orientation from library data only.
									// When that exists and differs from the base's, the view
									// becomes split.
									OrientationInfo? upperBridgeOrientation = await CadTools.GetTransformationsAsync(ctx, ctx.U.ExportCfg2, onlyLibrary: true, forUpperJaw: true);
									if (upperBridgeOrientation != null)
									{
										ctx.IsViewSplit |= orientationInfo.ResultU != upperBridgeOrientation.ResultU;
										// When the base is skipped, a bridge with its own
										// orientation is not exported at all.
										if (!skipBaseExport)
										{
											await CadTools.ExportStlAsync(ctx.U.ExportCfg2, upperBridge, 100f, ctx.U.NF(upperBridge, ctx, false), upperBridgeOrientation.ResultU, null, ctx.DstFolder, files, "MergedBridgeSLM", "MergedBridgeSLM", "Teeth 17-...-27 - Merged Bridge", prostheticBaseIsUnderBridge: false, bridgeSlot.HasValue, EBaseConfiguration.Undefined, ctx.ExportedFiles);
										}
									}
									else
									{
										// Without a bridge orientation, and only when the base is
										// skipped, the bridge is merged into the base and exported
										// under config 1 as MilledLoad.
										if (skipBaseExport && ctx.U.ExportCfg1 != ToSkip)
										{
											eDentalObject mergedBase = ConvertInputSlot(inputSlot).FirstOrDefault();
											// The union writes into mergedBase, so a mesh copy is
											// taken first and restored in the finally block, even
											// if the union or export throws. The copy is then
											// destroyed.
											eDentalObject backup = await VisTools.CreateCopyAsync(eDentalObject.Mesh, mergedBase);
											try
											{
												await CadTools.SecureDentureUnion(new eDentalObject[2] { mergedBase, upperBridge }, mergedBase).WaitUntilFinished();
												await CadTools.ExportStlAsync(ctx.U.ExportCfg1, mergedBase, 100f, ctx.U.NF(mergedBase, ctx, false), orientationInfo.ResultU, null, ctx.DstFolder, files, "ProstheticGingiva", "AdaptedProstheticBase", "Teeth 17-...-27 - Denture base (adapted)", prostheticBaseIsUnderBridge: false, isOnAdaptedProstheticBase: false, EBaseConfiguration.MilledLoad, ctx.ExportedFiles);
											}
											finally
											{
												await VisTools.Copy(new eDentalObject[1] { backup }, new eDentalObject[1] { mergedBase }).WaitUntilFinished();
												await VisTools.Destroy(new eDentalObject[1] { backup }).WaitUntilFinished();
											}
										}
									}
								}
							}
							// Monoblock: the first object of slot 11 plus every object of slot 9,
							// with nulls removed, are united into the upper monoblock mesh.
							if (ctx.ExportMonoblock)
							{
								eDentalObject combineObj = eDentalObject.Upper_Monoblock_UMesh;
								List<eDentalObject> combine = new List<eDentalObject>
								{
									ConvertInputSlot(11).FirstOrDefault()
								};
								combine.AddRange(ConvertInputSlot(9));
								combine.RemoveAll((eDentalObject o) => o.IsNull());
								if (combine.Count > 0)
								{
									DispatchedParallelTask? task = new DispatchedParallelTask(t => SecureDentureUnion(t, combine, combineObj), combine.ToArray(), null, new eDentalObject[1] { combineObj });
									// The STL is written only when the union task reports success
									// and config 3 is not ToSkip.
									if (await task.WaitUntilFinishedAndReportStatusEx() && ctx.U.ExportCfg3 != ToSkip)
									{
										await CadTools.ExportStlAsync(ctx.U.ExportCfg3, combineObj, 100f, ctx.U.NF(combineObj, ctx, false), orientationInfo.ResultU, null, ctx.DstFolder, files, "ProstheticMonoblock", "ProstheticMonoblock", "Teeth 17-...-27 - Monoblock/Try-in", prostheticBaseIsUnderBridge: false, isOnAdaptedProstheticBase: false, EBaseConfiguration.Undefined, ctx.ExportedFiles);
									}
								}
							}
						}
						// Lower jaw mirrors the upper branch with slots 4, 6 and 8, bridge slot 4,
						// and monoblock slots 12 and 10.
						if (ctx.L.IsNotAntagonist)
						{
							convertAdaptToOKET = (ctx.L.ExportCfg1 == ToOKET || GetCAM(ctx.L)?.ToOKET == true) && convertAdaptToOKET;
							int inputSlot2 = 4;
							int? exportSlot2 = -1;
							if (ctx.L.ExportGums)
							{
								inputSlot2 = 6;
							}
							if (ctx.L.ExportTeethGums)
							{
								inputSlot2 = 8;
							}
							// Example: ExportGums and ExportTeeth true, ExportTeethGums false
							// gives lowerBridgeSlot 4, inputSlot2 6 and exportSlot2 4.
							int? lowerBridgeSlot = ((ctx.L.ExportTeethGums || !ctx.L.ExportGums || !ctx.L.ExportTeeth) ? null : new int?(4));
							if (lowerBridgeSlot.HasValue)
							{
								inputSlot2 = 6;
								exportSlot2 = lowerBridgeSlot;
							}
							bool skipLowerBaseExport = BalticCore.Instance.LowerBaseConfiguration.Value == EBaseConfiguration.MilledInj || BalticCore.Instance.LowerBaseConfiguration.Value == EBaseConfiguration.Undefined;
							if (Resources.AppModeProperty.Value == EAppMode.Clarity || Resources.AppModeProperty.Value == EAppMode.Aufbissschiene)
							{
								skipLowerBaseExport = false;
							}
							if (!skipLowerBaseExport)
							{
								eDentalObject lowerBase = ConvertInputSlot(inputSlot2).FirstOrDefault();
								if (!lowerBase.IsNull() && ctx.L.ExportCfg1 != ToSkip)
								{
									await CadTools.ExportStlAsync(ctx.L.ExportCfg1, lowerBase, 100f, ctx.L.NF(lowerBase, ctx, false), orientationInfo.ResultL, null, ctx.DstFolder, files, "ProstheticGingiva", "AdaptedProstheticBase", "Teeth 37-...-47 - Denture base (adapted)", lowerBridgeSlot.HasValue, isOnAdaptedProstheticBase: false, BalticCore.Instance.LowerBaseConfiguration.Value, ctx.ExportedFiles);
								}
							}
							if (-1 != exportSlot2)
							{
								eDentalObject lowerBridge = ConvertInputSlot(exportSlot2.Value).FirstOrDefault();
								if (!lowerBridge.IsNull() && ctx.L.ExportCfg2 != ToSkip)
								{
									OrientationInfo? lowerBridgeOrientation = await CadTools.GetTransformationsAsync(ctx, ctx.L.ExportCfg2, onlyLibrary: true, forUpperJaw: false);
									if (lowerBridgeOrientation != null)
									{
										// As for the upper jaw, a differing bridge transform marks
										// the view as split.
										ctx.IsViewSplit |= orientationInfo.ResultL != lowerBridgeOrientation.ResultL;
										if (!skipLowerBaseExport)
										{
											await CadTools.ExportStlAsync(ctx.L.ExportCfg2, lowerBridge, 100f, ctx.L.NF(lowerBridge, ctx, false), lowerBridgeOrientation.ResultL, null, ctx.DstFolder, files, "MergedBridgeSLM", "MergedBridgeSLM", "Teeth 37-...-47 - Merged Bridge", prostheticBaseIsUnderBridge: false, lowerBridgeSlot.HasValue, EBaseConfiguration.Undefined, ctx.ExportedFiles);
										}
									}
									else
									{
										if (skipLowerBaseExport && ctx.L.ExportCfg1 != ToSkip)
										{
											eDentalObject mergedLowerBase = ConvertInputSlot(inputSlot2).FirstOrDefault();
											// Backup and restore keep the lower base unchanged
											// after its temporary union with the bridge.
											eDentalObject lowerBackup = await VisTools.CreateCopyAsync(eDentalObject.Mesh, mergedLowerBase);
											try
											{
												await CadTools.SecureDentureUnion(new eDentalObject[2] { mergedLowerBase, lowerBridge }, mergedLowerBase).WaitUntilFinished();
												await CadTools.ExportStlAsync(ctx.L.ExportCfg1, mergedLowerBase, 100f, ctx.L.NF(mergedLowerBase, ctx, false), orientationInfo.ResultL, null, ctx.DstFolder, files, "ProstheticGingiva", "AdaptedProstheticBase", "Teeth 37-...-47 - Denture base (adapted)", prostheticBaseIsUnderBridge: false, isOnAdaptedProstheticBase: false, EBaseConfiguration.MilledLoad, ctx.ExportedFiles);
											}
											finally
											{
												await VisTools.Copy(new eDentalObject[1] { lowerBackup }, new eDentalObject[1] { mergedLowerBase }).WaitUntilFinished();
												await VisTools.Destroy(new eDentalObject[1] { lowerBackup }).WaitUntilFinished();
											}
										}
									}
								}
							}
							if (ctx.ExportMonoblock)
							{
								eDentalObject combineObj2 = eDentalObject.Lower_Monoblock_UMesh;
								List<eDentalObject> combine2 = new List<eDentalObject>
								{
									ConvertInputSlot(12).FirstOrDefault()
								};
								combine2.AddRange(ConvertInputSlot(10));
								combine2.RemoveAll((eDentalObject o) => o.IsNull());
								if (combine2.Count > 0)
								{
									DispatchedParallelTask? task2 = new DispatchedParallelTask(t => SecureDentureUnion(t, combine2, combineObj2), combine2.ToArray(), null, new eDentalObject[1] { combineObj2 });
									if (await task2.WaitUntilFinishedAndReportStatusEx() && ctx.L.ExportCfg3 != ToSkip)
									{
										await CadTools.ExportStlAsync(ctx.L.ExportCfg3, combineObj2, 100f, ctx.L.NF(combineObj2, ctx, false), orientationInfo.ResultL, null, ctx.DstFolder, files, "ProstheticMonoblock", "ProstheticMonoblock", "Teeth 37-...-47 - Monoblock/Try-in", prostheticBaseIsUnderBridge: false, isOnAdaptedProstheticBase: false, EBaseConfiguration.Undefined, ctx.ExportedFiles);
									}
								}
							}
						}
						// Original scans are exported only with ExportJaws set and at least one
						// jaw's config 1 being neither ToScans nor the empty Guid. After that,
						// each jaw is handled on its own.
						if (ctx.ExportJaws && ((ctx.L.ExportCfg1 != ToScans && ctx.L.ExportCfg1 != default(Guid)) || (ctx.U.ExportCfg1 != ToScans && ctx.U.ExportCfg1 != default(Guid))))
						{
							// Both the jaw's and the scan's total transforms must exist; if either
							// is missing, that jaw's scan is skipped.
							Matrix4x4? upperJawTransform = await VisTools.GetTotalTransformAsync(eDentalObject.Upper_Jaw_UMesh);
							if (upperJawTransform.HasValue)
							{
								eDentalObject scanUpper = eDentalObject.Upper_OriginalJaw_UMesh;
								Matrix4x4? upperScanTransform = await VisTools.GetTotalTransformAsync(scanUpper);
								if (upperScanTransform.HasValue)
								{
									// With System.Numerics row vectors, the product first undoes
									// the scan's own transform, then applies the jaw's transform,
									// then the export orientation. This places the raw scan where
									// the jaw mesh sits.
									await CadTools.ExportStlAsync(Guid.Empty, scanUpper, 100f, ctx.U.NF(scanUpper, ctx, false), Extensions2.InvertM(upperScanTransform.Value) * upperJawTransform.Value * orientationInfo.ResultU, null, ctx.DstFolder);
									if (convertUpperToOKET)
									{
										// For OKET, a backup is made and the same scan is written
										// again under the overwrite name; an empty name skips that
										// second write.
										await BackupAsync(scanUpper, ctx);
										string upperBackupName = ctx.U.NF(scanUpper, ctx, overwrite: true);
										if (!string.IsNullOrEmpty(upperBackupName))
										{
											await CadTools.ExportStlAsync(Guid.Empty, scanUpper, 100f, upperBackupName, Extensions2.InvertM(upperScanTransform.Value) * upperJawTransform.Value * orientationInfo.ResultU, null, ctx.DstFolder);
										}
									}
								}
							}
							Matrix4x4? lowerJawTransform = await VisTools.GetTotalTransformAsync(eDentalObject.Lower_Jaw_UMesh);
							if (lowerJawTransform.HasValue)
							{
								eDentalObject scanLower = eDentalObject.Lower_OriginalJaw_UMesh;
								Matrix4x4? lowerScanTransform = await VisTools.GetTotalTransformAsync(scanLower);
								if (lowerScanTransform.HasValue)
								{
									await CadTools.ExportStlAsync(Guid.Empty, scanLower, 100f, ctx.L.NF(scanLower, ctx, false), Extensions2.InvertM(lowerScanTransform.Value) * lowerJawTransform.Value * orientationInfo.ResultL, null, ctx.DstFolder);
									if (convertAdaptToOKET)
									{
										await BackupAsync(scanLower, ctx);
										string lowerBackupName = ctx.L.NF(scanLower, ctx, overwrite: true);
										if (!string.IsNullOrEmpty(lowerBackupName))
										{
											await CadTools.ExportStlAsync(Guid.Empty, scanLower, 100f, lowerBackupName, Extensions2.InvertM(lowerScanTransform.Value) * lowerJawTransform.Value * orientationInfo.ResultL, null, ctx.DstFolder);
										}
									}
								}
							}
						}
						// The vestibular scan is written only for an unsplit view, using the lower
						// transform and the upper jaw's naming.
						if (ctx.ExportVestibular && !ctx.IsViewSplit)
						{
							eDentalObject scanVestibular = eDentalObject.Vestibular_UMesh;
							await CadTools.ExportStlAsync(Guid.Empty, scanVestibular, 100f, ctx.U.NF(scanVestibular, ctx, false), orientationInfo.ResultL, null, ctx.DstFolder);
						}
						// Library files are added only in CAD app mode.
						if (Resources.AppModeProperty.Value == EAppMode.CAD)
						{
							await CadTools.WriteAdditionLibraryFilesAsync(ctx, orientationInfo, files);
						}
						// These writers run after all mesh exports so that `files` is complete.
						// The CAM info file comes last and also receives the extra hash entries
						// collected just before.
						await CadTools.WriteWorkNCDentalFile(ctx, files);
						await CadTools.WriteHdppFile(ctx, orientationInfo, files);
						await CadTools.WritePatientDataInfo(ctx, files);
						List<ExportFileData> addHashInfo = await CadTools.CollectAdditionalHashCodeInfo(ctx);
						await CadTools.WriteCAMInfoFile(ctx, orientationInfo, files, addHashInfo);
						// Batch screenshots rotate -90 degrees about Z for a split view and +90
						// otherwise. A failure reports error 5 and returns before Exported is set.
						if (!(await BatchScreenshotsAsync(ctx.IsViewSplit ? Matrix4x4.CreateRotationZ(-(float)Math.PI / 2f) : Matrix4x4.CreateRotationZ((float)Math.PI / 2f), ctx.DstFolder)))
						{
							helper?.State.Set(EState.Error);
							helper?.Message.Set(Resources.GetString("WizardContent_ExportBrokenFeedback5"));
							return;
						}
						// Exported and Success are set only after every step above has finished.
						Exported.Set(value: true);
						helper?.State.Set(EState.Success);
						helper?.Message.Set(Resources.GetString("WizardContent_ExportFeedback"));
					}
				}
			}
		}
		finally
		{
			// Runs on every exit, including early returns and exceptions. State and Message keep
			// whatever was last set.
			helper?.InProgress.Set(value: false);
		}
	}
}
