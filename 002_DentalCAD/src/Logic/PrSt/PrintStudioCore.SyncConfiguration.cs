/*
 * Reads the selected printer's settings from the printing work-type library and rebuilds the print
 * studio's platforms, plungers and build-volume meshes to match them. The work runs in one pass:
 * it resolves the printer, syncs its custom fields or custom material when those are chosen, and
 * reads the build sizes and resolution with fallbacks. It then works out one batch per allowed
 * platform and matches the platform count to it. Last, it walks each platform to set its plunger
 * count, configuration, meshes, sizes and offsets. Several flags on the core (Rectangular,
 * HasMissingPackages, NoFloodFill and the size properties) are written along the way, and later
 * steps read some of them back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System;
using System.ComponentModel.Design;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.IO;
using Windows.UI;
using System.ComponentModel;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;
using Dental.Utils.Graphics;
using Dental.Utils.Core.IO;
using Dental.Utils.History;
using Dental.Utils.LibraryReaders;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.WorkTypes.Json;
using Dental.VisLib;
using Dental.CAD.ViewModels;
using Dental.VisLibPP;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Core;
using Windows.Foundation;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml;
using Newtonsoft.Json;
using WinRT;

namespace Dental.CAD.Logic.PrSt
{
	public partial class PrintStudioCore : SerializedPropertyChangedBase, IAsyncInitializable, IPrintStudioChecked
	{
		/// <summary>
		/// When restoreCustomPrinter is true and the printer is the custom one, each field in
		/// Parameters is written back into the printer's configuration or removed from it. Every
		/// printer value read below falls back to the default given at its call.
		/// </summary>
		public async Task SyncConfigurationAsync(bool restoreCustomPrinter = false)
		{
			var appMode = Resources.AppModeProperty.Value;

			var transformedMode = PrintingWTDLPL.Transform(appMode);

			// Only the two Hornet modes, after the mode is transformed, use round, plunger-based
			// platforms; every other mode is treated as a rectangular plate.
			bool nonRectangular = transformedMode == EAppMode.Hornet || transformedMode == EAppMode.JewelryHornet;

			var printerShortName = PrinterShortName.Value;

			var comparison = StringComparison.OrdinalIgnoreCase;

			WorkType printerWorkType = null;

			// In Trix4All mode no library printer is loaded, so printerWorkType stays null for all
			// the parameter reads below.
			if (!Trix4AllMode())
			{
				await PrintingWTDLPL.Instance.LoadOnceAsync();

				printerWorkType = PrintingWTDLPL.Instance.GetDefaultPrinter(PrinterShortName.Value);

				// A missing printer only stops the sync in the non-rectangular modes; a
				// rectangular mode goes on with the default sizes.
				if (printerWorkType == null && nonRectangular)
				{
					_platform2d.Height = -1;

					Rectangular.Set(false);

					foreach (var platform in Platforms)
						platform.Rectangular.Set(false);

					// The dialog only appears when the mode was not changed by Transform. An empty
					// short name gets the "no printers" message and a named one gets the "no
					// printer" message, each with its own dialog ID.
					if (appMode == transformedMode)
					{
						if (string.IsNullOrEmpty(printerShortName)) await MainViewModel.InformationDialog(Resources.GetString("Warning_PS_NoPrinters_Title"), Resources.GetString("Warning_PS_NoPrinters", printerShortName), new Dental.Utils.MVVM.DialogID(1));
						else await MainViewModel.InformationDialog(Resources.GetString("Warning_PS_NoPrinter_Title"), Resources.GetString("Warning_PS_NoPrinter", printerShortName), new Dental.Utils.MVVM.DialogID(2));
					}

					RunningLog.Instance.WriteLine("Issue with a library: cannot find the necessary printer!");

					HasMissingPackages.Set(true);

					return;
				}

				// Reached only once a printer was found or the mode is rectangular, so the
				// missing-packages flag from an earlier failed sync is cleared here.
				HasMissingPackages.Set(false);

				if (string.Equals(printerWorkType?.ShortName, "CustomPrinter", comparison))
				{
					var formatField = Parameters.FirstOrDefault(field => field.ShortName == "OutputResolution");

					var formatName = formatField?.TextValue ?? "STL";

					// OutputResolution holds the chosen output format and falls back to "STL" when
					// the field is absent. When the printer's SupportedFormat override names a
					// different format, the field's default is set to the chosen one.
					var supportedFormat = printerWorkType.GetTextFieldsAssociated(EOverrideFilter.Printer, null, "SupportedFormat").ToArray().FirstOrDefault();

					if (supportedFormat != null && formatField != null)
					{
						if (!string.Equals(supportedFormat.GetValueOverride()?.ShortName, formatName))
						{
							var field = formatField as DentalTextField;

							field.DefaultValue = formatName;
						}
					}

					if (restoreCustomPrinter)
					{
						// Only groups whose OutputFormats name the chosen format stay valid; fields
						// in any other group are removed from the configuration further down.
						var groups = PrintingWTDLPL.Instance.Item.GroupAttributes.Where(gaItem => gaItem.OutputFormats.Contains(formatName)).Select(gaItem => gaItem.ShortName).ToList();

						// The custom fields are updated for the chosen format before the loop
						// below reads the fields linked to the printer.
						PrintingWTDLPL.Instance.UpdateCustomFields(printerWorkType.Configuration, formatName);

						foreach (var field in Parameters.ToList())
						{
							// A field with no group is never removed. A grouped field is removed
							// only when its group does not list the chosen format.
							bool remove = !string.IsNullOrEmpty(field.GroupShortName) && !groups.Contains(field.GroupShortName);

							// Each parameter is matched in this order: numeric, numeric
							// enumerative, boolean, then text. The first kind with a linked field
							// is updated or removed, and the loop moves on; a parameter with no
							// linked field is left alone.
							var fieldNum = printerWorkType.GetNumericFieldsAssociated(EOverrideFilter.Printer, null, field.ShortName).ToArray().FirstOrDefault();

							if (fieldNum != null)
							{
								if (remove)
									printerWorkType.Configuration.RemoveNumericField(fieldNum);
								else printerWorkType.Configuration.UpdateNumericLink(printerWorkType, new NumericField(fieldNum) { WorkTypeValue = (field as DentalNumericField)?.DefaultValue }, null);

								continue;
							}

							var fieldNumEnum = printerWorkType.GetNumericEnumerativeFieldsAssociated(EOverrideFilter.Printer, null, field.ShortName).ToArray().FirstOrDefault();

							if (fieldNumEnum != null)
							{
								if (remove)
									printerWorkType.Configuration.RemoveNumericEnumerativeField(fieldNumEnum);
								else printerWorkType.Configuration.UpdateNumericEnumerativeLink(printerWorkType, new NumericEnumerativeField(fieldNumEnum) { WorkTypeValue = (field as DentalNumericEnumerativeField)?.DefaultValueObject }, null);

								continue;
							}

							var fieldBool = printerWorkType.GetBooleanFieldsAssociated(EOverrideFilter.Printer, null, field.ShortName).ToArray().FirstOrDefault();

							if (fieldBool != null)
							{
								if (remove)
									printerWorkType.Configuration.RemoveBooleanField(fieldBool);
								else printerWorkType.Configuration.UpdateBooleanLink(printerWorkType, new BooleanField(fieldBool) { WorkTypeValue = (field as DentalBooleanField)?.DefaultValue }, null);

								continue;
							}

							var fieldString = printerWorkType.GetTextFieldsAssociated(EOverrideFilter.Printer, null, field.ShortName).ToArray().FirstOrDefault();

							if (fieldString != null)
							{
								if (remove)
									printerWorkType.Configuration.RemoveTextField(fieldString);
								else printerWorkType.Configuration.UpdateTextLink(printerWorkType, new TextField(fieldString) { WorkTypeValue = (field as DentalTextField)?.DefaultValueObject }, null);

								continue;
							}
						}

						// With preselected entities the printer is dropped after its configuration
						// is updated, so every parameter read below uses its fallback value.
						if (PreselectedEntities.Value)
							printerWorkType = null;
					}
				}

				if (string.Equals(PrintingMaterialShortName.Value, "CustomMaterial", comparison))
				{
					// Fields outside the Material and Processing groups make up the profile string and
					// the Processing fields the processing setup one (as CustomMaterialExpand splits
					// them); Material fields are left out of both.
					var profile2D = ProfileUtils.ComposeProfileString(Parameters.Where(field => !string.Equals(field.GroupShortName, "Material", StringComparison.OrdinalIgnoreCase) && !string.Equals(field.GroupShortName, "Processing", StringComparison.OrdinalIgnoreCase)).ToArray());
					var profile3D = ProfileUtils.ComposeProfileString(Parameters.Where(field => string.Equals(field.GroupShortName, "Processing", StringComparison.OrdinalIgnoreCase)).ToArray());

					PrintingWTDLPL.Instance.PatchCustomMaterial(profile2D, profile3D);
				}
			}

			// A printer's own Rectangular value wins; without one, the shape follows the mode.
			bool rectangular = GetBoolParameter(printerWorkType, nameof(Rectangular), !nonRectangular);

			// Sizes are in millimetres, with 81 × 144 × 160 as the fallback build volume.
			decimal xSizeMM = (decimal)GetDoubleParameter(printerWorkType, nameof(XSizeMM), 81), ySizeMM = (decimal)GetDoubleParameter(printerWorkType, nameof(YSizeMM), 144), zSizeMM = (decimal)GetDoubleParameter(printerWorkType, nameof(ZSizeMM), 160);

			var batches = new List<Batch>();

			// A rectangular printer always gets exactly one batch at the origin: a single
			// occluding box the size of the build volume, typed "OuterCollisionObject".
			if (nonRectangular)
			{
				GetNonRectangularBatches(batches);
			}
			else
			{
				batches.Add(new Batch
				{
					Position = new PlatformLibraryPosition
					{
						X = 0,
						Y = 0,
						Z = 0
					},
					Components = new List<PlatformComponent>
					{
						new PlatformComponent()
						{
							Dimensions = new PlatformComponentDimensions
							{
								Width = xSizeMM,
								Depth = ySizeMM,
								Height = zSizeMM
							},
							Occluder = true,
							Position = new PlatformLibraryPosition()
							{
								X = 0,
								Y = 0,
								Z = 0
							},
							Type = "OuterCollisionObject"
						}
					}
				});
			}

			// maxPlatforms comes from the batch count and platformsNum from the platforms that
			// already exist.
			int maxPlatforms = batches.Count, platformsNum = Platforms.Count;

			MaxPlatforms.Set(maxPlatforms);

			// At least one platform always exists after this step.
			if (platformsNum == 0)
			{
				var item = new PrintStudioPlatform(this);

				await Platforms.UIAddAsync(item);

				platformsNum++;
			}

			// A lone platform on a round printer needs at least one plunger; a later sync relies
			// on the count being non-zero.
			if (platformsNum == 1)
			{
				var item = Platforms.FirstOrDefault();

				if (!rectangular && item.Plungers.Count == 0)
					await item.Plungers.UIAddAsync(new PrintStudioPlunger(item));
			}

			// Extra platforms are removed from the end. When there are fewer platforms than
			// batches, maxPlatforms is lowered to the platform count so the loop only visits
			// platforms that exist. For example, 2 batches and 1 platform give a loop of one,
			// while 1 batch and 3 platforms remove two.
			if (platformsNum != maxPlatforms)
			{
				while (platformsNum > maxPlatforms)
				{
					RunningLog.Instance.WriteLine("Issue with a platform library: have to remove a platform entirely from the history!");

					await Platforms.UIRemoveLastAsync(true);

					platformsNum--;
				}

				maxPlatforms = platformsNum;
			}

			Rectangular.Set(rectangular);
			// The radius widget is shown only for round platforms.
			RendererBase.ShowRadiusWidget.Set(!Rectangular.Value);

			// Round platforms use fixed compression limits of 1.7 and 28.1. Rectangular ones take
			// optional printer values, which can be null.
			CompressionStart.Set(nonRectangular ? 1.7m : (decimal?)GetOptionalDoubleParameter(printerWorkType, nameof(CompressionStart), null, true));
			CompressionEnd.Set(nonRectangular ? 28.1m : (decimal?)GetOptionalDoubleParameter(printerWorkType, nameof(CompressionEnd), null, true));

			XSizeMM.Set(xSizeMM);
			YSizeMM.Set(ySizeMM);
			ZSizeMM.Set(zSizeMM);

			XResolutionPX.Set((int)GetDoubleParameter(printerWorkType, nameof(XResolutionPX), 1080));
			YResolutionPX.Set((int)GetDoubleParameter(printerWorkType, nameof(YResolutionPX), 1920));

			XMarginPX.Set((int)GetDoubleParameter(printerWorkType, nameof(XMarginPX), 0));
			YMarginPX.Set((int)GetDoubleParameter(printerWorkType, nameof(YMarginPX), 0));

			NoFloodFill.Set(GetBoolParameter(printerWorkType, nameof(NoFloodFill), false));

			XSplitNumber.Set((int)GetDoubleParameter(printerWorkType, nameof(XSplitNumber), 0));
			XSplitMargin.Set((int)GetDoubleParameter(printerWorkType, "XSplitMarginPX", 0));

			// The limit is 1920 × 1080 × 1.05 = 2,177,280 pixels. The default 1080 × 1920
			// (2,073,600) stays under it, while 2560 × 1440 (3,686,400) forces NoFloodFill on
			// whatever the printer says.
			if (XResolutionPX.Value * YResolutionPX.Value > 1920 * 1080 * 1.05)
			{
				NoFloodFill.Set(true);
			}

			// The Platforms folder is looked up inside the optional package's "library" folder. If
			// any step is missing, the path is null and the mesh generators get null.
			var location = await OptionalPackages.GetInstalledLocationAsync(Dependency);

			var libraryFolder = location is not null ? await location.TryGetFolderAsync("library") : null;

			var platformFolder = libraryFolder is not null ? await libraryFolder.TryGetFolderAsync("Platforms") : null;

			var platformFolderPath = platformFolder?.Path is { } folderPath ? DataStorage.MakeFolderPath(folderPath) : null;

			var platforms = Platforms.ToArray();

			var target = App.Current.D3DMain;

			// calculatedNum is reused: first for the platform's plunger count, then as the index
			// in the plunger loops further down.
			for (int index = 0, calculatedNum = 0; index < maxPlatforms; index++)
			{
				var platformItem = platforms[index];

				// With one platform the name gets an empty number; with several, each platform is
				// numbered from 1.
				platformItem.DisplayName.Set(Resources.GetString("Message_PS_PlatformX", Platforms.Items.Count == 1 ? string.Empty : $"{index + 1}"));

				calculatedNum = platformItem.Plungers.Count;

				// Non-rectangular platforms get one plunger if they have none.
				if (!rectangular && calculatedNum == 0)
				{
					await platformItem.Plungers.UIAddAsync(new PrintStudioPlunger(platformItem));

					calculatedNum++;
				}

				// Zero plungers clear the configuration and two or more force Cfg200TP. With
				// exactly one, an empty value becomes Cfg100 and Cfg200TP drops to Cfg200; any
				// other value is kept.
				switch (calculatedNum)
				{
					case 0: platformItem.Configuration.Set(null); break;
					case 1:
						var _cfgV = platformItem.Configuration.Value;

						if (string.IsNullOrEmpty(_cfgV)) platformItem.Configuration.Set(Cfg100);
						else if (string.Equals(_cfgV, Cfg200TP, StringComparison.OrdinalIgnoreCase)) platformItem.Configuration.Set(Cfg200);
						break;
					default: platformItem.Configuration.Set(Cfg200TP); break;
				}

				Batch currentBatch = batches[index];

				var pmr = currentBatch.Position;

				var pmrVertex = new Vector3(pmr.X, pmr.Y, pmr.Z);

				// A single platform always sits at the origin, whatever position its batch gives.
				if (1 == platformsNum) pmrVertex = Vector3.Zero;

				// The previous shift is read before it is overwritten below, so the platform can
				// be compensated for the move.
				var shift = platformItem.Shift.Value;

				var cfgVal = platformItem.Configuration.Value; if (string.IsNullOrEmpty(cfgVal)) cfgVal = string.Empty;

				// Base, shell and plunger meshes are generated only for round platforms.
				// Rectangular ones get empty arrays and, in the main app mode, a flat plate built
				// below.
				var textRenders = nonRectangular ? await GenBasesAsync(currentBatch, cfgVal, platformFolderPath, pmrVertex) : Array.Empty<CorelessMeshRenderer>();

				var mainRenders = GetShells(currentBatch, cfgVal);
				var mainRendersAsync = nonRectangular ? await GenShellsAsync(currentBatch, cfgVal, platformFolderPath, pmrVertex) : Array.Empty<CorelessMeshRenderer>();

				var plungerRenders = GetPlungers(currentBatch, cfgVal);
				var plungersRenderAsync = nonRectangular ? await GenPlungersAsync(currentBatch, cfgVal, platformFolderPath, pmrVertex, calculatedNum) : Array.Empty<CorelessMeshRenderer>();

				// The plunger descriptions from the library set how many plungers this platform
				// may hold.
				platformItem.MaxPlungers.Set(plungerRenders.Length);

				CorelessMeshRenderer renderObject = null;

				// The plate is built only when Transform left the mode unchanged.
				if (rectangular && appMode == transformedMode)
				{
					var bounds = ComputePrintBounds();

					var boundsWH = (Vector2)bounds;

					var z = 0.01f;

					var invW = new Vortice.Mathematics.Color(Vortice.Mathematics.Colors.White);

					// The plate is two triangles lying 0.01 above the floor. The x extent comes
					// from the bounds' Y and the y extent from the bounds' X, and each is centred
					// on the origin.
					var invVert = new Vertex[]
					{
							new Vertex(new Vector3(-boundsWH.Y / 2, -boundsWH.X / 2, z), Vector3.UnitZ, invW, new Vector2(0, 0),0,-1),
							new Vertex(new Vector3(boundsWH.Y / 2, -boundsWH.X / 2, z), Vector3.UnitZ, invW, new Vector2(0, 1),0,-1),
							new Vertex(new Vector3(boundsWH.Y / 2, boundsWH.X / 2, z), Vector3.UnitZ, invW, new Vector2(1, 1),0,-1),
							new Vertex(new Vector3(-boundsWH.Y / 2, -boundsWH.X / 2, z), Vector3.UnitZ, invW, new Vector2(0, 0),0,-1),
							new Vertex(new Vector3(boundsWH.Y / 2, boundsWH.X / 2, z), Vector3.UnitZ, invW, new Vector2(1, 1),0,-1),
							new Vertex(new Vector3(-boundsWH.Y / 2, boundsWH.X / 2, z), Vector3.UnitZ, invW, new Vector2(1, 0),0,-1),
					};

					renderObject = new CorelessMeshRenderer(_target)
					{
						ExtVertices = invVert,
						CurrentToolObject = eToolObject.PlatformObject
					};

					renderObject.FillBuffers();

					_target.Register(renderObject);

					renderObject.Readonly = true;
					renderObject.IsDecoration = true;

					await renderObject.RefreshToStyle(new Dental.VisLibPP.XMLUtils.Style(true));

					renderObject.Undisposable = true;
					renderObject.OverrideIsUpper = new ETernary?(ETernary.Yes);

					float? focusBoxHeight = (float?)GetOptionalDoubleParameter(printerWorkType, "FocusBoxHeight", null, true);
					float? focusBoxWidth = (float?)GetOptionalDoubleParameter(printerWorkType, "FocusBoxWidth", null, true);
					float? platformFocusCylinderRadius = (float?)GetOptionalDoubleParameter(printerWorkType, "FocusCylinderRadius", null, true);

					decimal? xSplitNumber = (decimal?)GetOptionalDoubleParameter(printerWorkType, nameof(XSplitNumber), null, false);
					decimal? xSplitMargin = (decimal?)GetOptionalDoubleParameter(printerWorkType, "XSplitMarginPX", null, false);

					Vector2? focusBox = null;

					if (focusBoxHeight.HasValue && focusBoxWidth.HasValue)
						focusBox = new Vector2(focusBoxHeight.Value, focusBoxWidth.Value);

					Decimal2? xSplit = null;

					if (xSplitNumber.HasValue && xSplitMargin.HasValue)
						xSplit = new Decimal2(xSplitNumber.Value, xSplitMargin.Value);

					// The plate texture data is rasterized on the UI thread only while the cached
					// field is null. Later syncs reuse it even if the bounds, focus box or split
					// have changed.
					_printPlateTextureData ??= await AsyncTasks.RunInUIAsync(() => _target.RasterizePrintPlateTexture(bounds, focusBox, platformFocusCylinderRadius, xSplit));

					renderObject.BaseMaterial = new PerMaterial()
					{
						DiffuseFront = Color3s.White,
						TextureID = await _target.TextureManager.RegisterAsync(CreatePrintPlateTexture)
					};
				}

				platformItem.SetT4AMuffleBase(textRenders.FirstOrDefault());

				// Plunger meshes whose index is below the used plunger count, or at or beyond the
				// library's plunger count, are kept. For example, with 3 library plungers and 1 in
				// use, only mesh 0 and meshes from index 3 on join the platform.
				var toShell = textRenders.Union(mainRendersAsync).Union(plungersRenderAsync.Where((mesh, meshIndex) => meshIndex < calculatedNum || meshIndex >= plungerRenders.Length)).ToList();

				if (renderObject is not null) toShell.Add(renderObject);

				await platformItem.SetPlatformComponentsAsync(toShell);

				// The platform's sizes come from the first shell description and are 0 when there
				// is none.
				var radius = (float)(mainRenders.FirstOrDefault()?.Dimensions.Radius ?? 0.0m);
				var height = (float)(mainRenders.FirstOrDefault()?.Dimensions.Height ?? 0.0m);
				var width = (float)(mainRenders.FirstOrDefault()?.Dimensions.Width ?? 0.0m);
				var depth = (float)(mainRenders.FirstOrDefault()?.Dimensions.Depth ?? 0.0m);

				_platform2d.Radius = -1;
				_platform2d.Height = -1;

				platformItem.Radius.Set(radius);
				platformItem.Height.Set(height);
				platformItem.Width.Set(width);
				platformItem.Depth.Set(depth);

				platformItem.Shift.Set(pmrVertex);

				platformItem.Rectangular.Set(rectangular);

				var calculatedNumLimit = plungerRenders.Length;

				// Plungers past the library limit are removed from the end. Meshes for unused
				// slots are then disposed and nulled. For example, with a limit of 3 and 1
				// plunger, meshes 1 and 2 are disposed and the limit drops to 1, so the loops
				// below touch only the plungers in use.
				if (calculatedNum != calculatedNumLimit)
				{
					while (calculatedNum > calculatedNumLimit)
					{
						RunningLog.Instance.WriteLine("Issue with a platform library: have to remove a plunger entirely from the history!");

						await platformItem.Plungers.UIRemoveLastAsync(true);

						calculatedNum--;
					}

					for (var renderIndex = calculatedNum; renderIndex < calculatedNumLimit; renderIndex++)
					{
						var ren = plungersRenderAsync[renderIndex];

						ren.Undisposable = false;

						await ren.DisposeAsync();

						plungersRenderAsync[renderIndex] = null;
					}

					calculatedNumLimit = calculatedNum;
				}

				for (calculatedNum = 0; calculatedNum < calculatedNumLimit; calculatedNum++)
				{
					var plungerItem = platformItem.Plungers.ElementAtOrDefault(calculatedNum);

					plungerItem.DisplayName.Set(Resources.GetString("Message_PS_PlungerXOutPlatform", calculatedNum + 1));
				}

				for (calculatedNum = 0; calculatedNum < calculatedNumLimit; calculatedNum++)
				{
					var plungerMesh = plungersRenderAsync[calculatedNum];

					var plungerItem = platformItem.Plungers.ElementAtOrDefault(calculatedNum);

					if (plungerItem == null) continue;

					plungerItem.PlungerMesh = plungerMesh;

					// The mesh tag joins the platform index and the plunger index, so
					// "Plunger#1;0" is the first plunger of the second platform.
					if (plungerMesh != null) plungerMesh.UniquePart = $"Plunger#{index};{calculatedNum}";
				}

				for (calculatedNum = 0; calculatedNum < calculatedNumLimit; calculatedNum++)
				{
					var plungerRender = plungerRenders[calculatedNum];

					var plungerItem = platformItem.Plungers.ElementAtOrDefault(calculatedNum);

					plungerItem.Radius.Set((float)plungerRender.Dimensions.Radius);
					plungerItem.Height.Set((float)plungerRender.Dimensions.Height);

					// Before a layout exists, each plunger takes the library position, or the
					// origin when it is the only one. Afterwards several plungers keep their
					// current shift. A lone plunger is put back to the origin, and CompensateAsync
					// gets its negated old shift.
					if (!LayoutCreated.Value)
						plungerItem.Shift.Set(calculatedNumLimit != 1 ? new Vector3(plungerRender.Position.X, plungerRender.Position.Y, plungerRender.Position.Z) : Vector3.Zero, true);
					else
					{
						var oldVal = plungerItem.Shift.Value;

						plungerItem.Shift.Set(calculatedNumLimit != 1 ? oldVal : Vector3.Zero, true);

						if (calculatedNumLimit == 1 && !oldVal.IsZero())
							await plungerItem.CompensateAsync(-oldVal);
					}
				}

				// When the platform already had a shift, it is compensated by the negated move.
				// For example, an old shift of (10, 0, 0) and a new position of (4, 0, 0) give a
				// difference of (6, 0, 0) and a call with (-6, 0, 0).
				if (shift.HasValue)
				{
					var pmrShift = shift.Value - pmrVertex;

					if (!pmrShift.IsZero())
						await platformItem.CompensateAsync(-pmrShift);
				}

				// Text labels appear only when there are exactly two round platforms: the first
				// takes Platform1 and the second Platform2. Any other case clears them.
				if (!rectangular && platformsNum == 2)
				{
					var labelRenderer = new CorelessMeshRenderer(target);

					await (index == 0 ? PrintStudioAux.Instance.Platform1 : PrintStudioAux.Instance.Platform2).ApplyAsync(labelRenderer, target, 0U);

					await platformItem.TextLabels.SetAsync(labelRenderer);
				}
				else await platformItem.TextLabels.SetAsync(null);

				await platformItem.UpdateConnectorsAsync();

				Target.RequestUpdate();
			}

			// After every platform is rebuilt, the first one is centred; Platforms can be empty
			// here, so it may be null.
			await SetToCenterOverrideAsync(Platforms.FirstOrDefault(), null, null);
		}
	}
}
