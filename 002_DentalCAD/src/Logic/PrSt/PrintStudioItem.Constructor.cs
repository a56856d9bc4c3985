/*
 * Builds the managed properties of a print-studio item, which Newtonsoft can create from JSON. The
 * constructor creates stored inputs first, then derived values through AutoCompute, UIAutoCompute
 * and UIMultiChain, which take their source properties when they are built. So each source must
 * already be assigned when its dependants are created. Several derived values also read the shared
 * PrintStudioCore flags Rectangular and AfterImport. Linked-property registrations, commands and a
 * selection watcher are set up along the way. AttachProperties comes last and receives the
 * finished property objects.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.Multi;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.MVVM.SearchHost;
using Dental.VisLib;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers.Primitive;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Newtonsoft.Json;
using Nito.AsyncEx;
using System.Numerics;
using Vortice.Mathematics;
using Windows.UI;
using Dental.Utils.JSONUtils;

namespace Dental.CAD.Logic.PrSt {

	public partial class PrintStudioItem : TileItem, IDirectSearchable, IPrintStudioChecked {

		/// <summary>
		/// Newtonsoft calls this constructor when it deserializes an item. With no argument, desc
		/// is null, so Source starts null and SourcePath starts with a null path.
		/// </summary>
		[JsonConstructor]
		public PrintStudioItem(LTSFile? desc = null) {
			// The shared singleton, read once. Its Rectangular, AfterImport and SelectedItems feed
			// several derived properties below.
			PrintStudioCore core;

			// The four externally stored array properties are created first, because HasCI and
			// HasOpenBoundaries read them further down.
			PreparationAreaEx = new PropertyA<int>(PropertyExtensions.NonNullArrayProperty<int>()) {
				IsExternallyStored = true,
			};
			PreparationLineA = new PropertyA<Vector3>(PropertyExtensions.NonNullArrayProperty<Vector3>()) {
				IsExternallyStored = true,
			};
			PreparationLineExA = new PropertyA<Vector4>(PropertyExtensions.NonNullArrayProperty<Vector4>()) {
				IsExternallyStored = true,
			};
			OpenBoundariesEx = new PropertyA<int>(PropertyExtensions.NonNullArrayProperty<int>()) {
				IsExternallyStored = true,
			};

			core = PrintStudioCore.Instance;

			ConstrainedMode = new(null);
			// The connector renderers redraw with RefreshToStyle() whenever the collection
			// changes. The validator rejects null entries.
			_connectors = new(new(Dental.VisLib.Extensions.GetRenderersPropertyCallback(() => _connectors, true, x => x.RefreshToStyle()),
				Dental.VisLib.Extensions.GetPropertyANonNullValidator<CorelessMeshRenderer>()));
			// Uses the same style-refresh callback as the connector list, but with no null
			// validator, since it holds a single renderer.
			_connector = new(new(Dental.VisLib.Extensions.GetRendererPropertyCallback(() => _connector, true, x => x.RefreshToStyle())));
			MultiTeeth = new(UID(nameof(MultiTeeth)));
			BitmapFilePath = new(UID(nameof(BitmapFilePath)));
			HasBadPrepLine = new(UID(nameof(HasBadPrepLine)));
			// True only when both preparation arrays have entries. For example, 10 line points
			// with no extended points gives false.
			HasCI = new(AutoCompute.Get(PreparationLineA, PreparationLineExA,
				(Vector3[] v3s, Vector4[] v4s) => (v3s.Length > 0 && v4s.Length > 0)));
			// Rectangular or multi-teeth mode suppresses the warning whatever HasCI is. Otherwise
			// the warning shows exactly when HasCI is false.
			NoCIWarning = new(UID(nameof(NoCIWarning)),
				UIAutoCompute.Get(HasCI, core.Rectangular, MultiTeeth, (hasCI, rectangular, multiTeeth) => {
					if (rectangular || multiTeeth)
						return false;
					return !hasCI;
				}));
			NewItem = new(null);
			CustomOrientation = new(null);
			IndividualDefaultScale = new(null);
			IndividualDefaultOffset = new(null);
			IndividualScale = new(null);
			IndividualOffset = new(null);
			MainHandle = new(null);
			CoreChanges = new(null);
			PrintOnSurface = new(new(null, false));
			DataCorruption = new(null);
			OverriddenSkipItem = new(null);
			// The command body only awaits OnClickAsync, so all click behaviour lives there.
			ClickCmd = new AsyncRelayCommand(RCCA("ClickCmd"), null, async () => {
				await OnClickAsync();
			});
			ConnectorPointBackup = new(null);
			AxisPointBackup = new(null);
			ConnectorPointsBackup = new(null);
			AxisPointsBackup = new(null);
			TooLongConnector = new(null);
			TooShortConnector = new(null);
			BadAngleConnector = new(null);
			ForcedConnectorMin = new(null);
			ForcedConnectorMax = new(null);
			ForcedConnectorBounds = new(null);
			OwnerPlu = new(new(null, null));
			OwnerPla = new(new(null, null));
			// Extra information is shown only outside rectangular mode and only after an import.
			ShowAdditionalInfo = new(UID(nameof(ShowAdditionalInfo)), UIAutoCompute.Get(core.Rectangular,
				core.AfterImport, (rectangular, afterImport) => {
				return !rectangular && afterImport;
			}));
			// ShowLine3, ShowLine4 and ShowLine5 share the same rule: each is hidden in
			// rectangular mode and shown otherwise.
			ShowLine3 = new(UID(nameof(ShowLine3)),
				UIAutoCompute.Get(core.Rectangular, (rectangular) => {
				return !rectangular;
			}));
			ShowLine4 = new(UID(nameof(ShowLine4)),
				UIAutoCompute.Get(core.Rectangular, (rectangular) => {
				return !rectangular;
			}));
			ShowLine5 = new(UID(nameof(ShowLine5)),
				UIAutoCompute.Get(core.Rectangular, (rectangular) => {
				return !rectangular;
			}));
			OverhangsDetected = new(UID(nameof(OverhangsDetected)));
			AirBubblesDetected = new(UID(nameof(AirBubblesDetected)));
			CollisionsDetected = new(UID(nameof(CollisionsDetected)));
			PartialCollisionsDetected = new(UID(nameof(PartialCollisionsDetected)));
			SeamLineCollisionsDetected = new(UID(nameof(SeamLineCollisionsDetected)));
			NarrowConnectorDetected = new(UID(nameof(NarrowConnectorDetected)));
			PlungerCollisionsDetected = new(UID(nameof(PlungerCollisionsDetected)));
			HasUncontrolledPrepLine = new(UID(nameof(HasUncontrolledPrepLine)));
			// PlatformNr and PlungerNr take the number of the owning platform, or else of the owning
			// plunger. With no owner, both are empty.
			PlatformNr = new(UID(nameof(PlatformNr)), UIMultiChain.Get(OwnerPla_Value, OwnerPla_P_PlatformNr, OwnerPlu_Value, OwnerPlu_P_PlatformNr, SelectOwnerNr));
			// Uses the same selector as PlatformNr, but reads the owners' plunger numbers instead
			// of their platform numbers.
			PlungerNr = new(UID(nameof(PlungerNr)), UIMultiChain.Get(OwnerPla_Value, OwnerPla_P_PlungerNr, OwnerPlu_Value, OwnerPlu_P_PlungerNr, SelectOwnerNr));
			// The item number is the 1-based position in the owner's item list.
			ItemNr = new(UID(nameof(ItemNr)), UIAutoCompute.Get(OwnerPla, OwnerPlu, ItemPositionText));
			// Address is the item's key: platform, plunger and item number joined by backslashes,
			// or "-" when PlatformNr is "-".
			Address = new(UID(nameof(Address)), UIAutoCompute.Get(PlatformNr, PlungerNr, ItemNr,
				(platformNr, plungerNr, itemNr) => {
					// A "-" platform makes the whole address "-", whatever the plunger and item
					// numbers are.
					if ("-".Equals(platformNr))
						return "-";
					return CombineAddress(platformNr, plungerNr, itemNr);
				})) {
				Key = true,
			};
			Indication = new(UID(nameof(Indication)));
			// Maps the indication to a unit size, for example Regular gives 1000. An enum value
			// outside the three cases throws NotSupportedException during recomputation.
			Units = new(UID(nameof(Units)), UIAutoCompute.Get(Indication, (type) => type switch {
				EIndication.Small => 500.0F,
				EIndication.Regular => 1000.0F,
				EIndication.Large => 2000.0F,
				_ => throw new NotSupportedException(),
			}));
			OverriddenInsertionDirection = new(null);
			// With no override, the insertion direction defaults to the +Z unit vector.
			InsertionDirection = new(new(null, Vector3.UnitZ));
			IsSingleActionButtonEnabled = new(UID(nameof(IsSingleActionButtonEnabled)));
			// Watches the UI view of the core's selected items and calls OnSelectedProjectsChanged
			// when it changes.
			_selectedProjectsCW = new(core.SelectedItems.Result.UI, OnSelectedProjectsChanged);
			OpenFolderCmd = new AsyncRelayCommand(RCCA("OpenFolderCmd"), null, OpenFolderAsync);
			// DefaultScaling and Scaling both start at 1. At that scale VolumeWithoutConnector
			// equals Volume.
			DefaultScaling = new(UID(nameof(DefaultScaling)), new(null, 1.0F));
			Scaling = new(UID(nameof(Scaling)), new(null, 1.0F));
			InsertionDirectionFactor = new(null);
			PlungerPointBackup = new(null);
			// The element type allows null, but the validator rejects null entries. PlungersPoints
			// below uses the same rule.
			PlungersPointsBackup = new(new(Dental.VisLib.Extensions.GetPropertyANonNullValidator<Vector3?>(), null));
			PlungerPoint = new(UID(nameof(PlungerPoint)));
			PlungersPoints = new(UID(nameof(PlungersPoints)), new UIPropertyCA<Vector3?[]>(Dental.VisLib.Extensions.GetPropertyANonNullValidator<Vector3?>(), null));
			RotationRadius = new(null);
			OriginalCenter = new(null);
			OriginalScaling = new(null);
			Computed = new(null);
			// The print angle defaults to 90 and AnalysisMinD defaults to 1. Their change
			// callbacks ignore the values passed in and only check AnalysisIsPerformed, which is
			// assigned later in this constructor.
			AnalysisPrintAngle = new(new(async (_, _) => {
				if (!AnalysisIsPerformed.Value)
					await PerformAnalysisAsync();
			}, null, 90.0F));
			AnalysisMinD = new(new(async (_, _) => {
				if (!AnalysisIsPerformed.Value)
					await PerformAnalysisAsync();
			}, null, 1.0F));
			Volume = new(null);
			// Divides the volume by the cube of the scaling. For example, Volume 2000 at Scaling 2
			// gives 2000 / 8 = 250. A null volume stays null.
			VolumeWithoutConnector = new(AutoCompute.Get(Volume, Scaling,
				(volume, scaling) => volume is null ? null : (volume / (scaling * scaling * scaling))));
			MassOnlyConnector = new(UID(nameof(MassOnlyConnector)), new(null, 0.054852206F));
			// A null volume gives a null mass. Multi-teeth items get a fixed 1. Otherwise the mass
			// comes from ComputeMass on the connector-less volume. So this mass is null exactly
			// when VolumeWithoutConnector is null.
			MassWithConnector = new(UID(nameof(MassWithConnector)), UIAutoCompute.Get(VolumeWithoutConnector, MultiTeeth,
				(volumeMm3, multiTeeth) => {
					if (volumeMm3 is null)
						return null;
					if (multiTeeth)
						return 1.0F;
					return ComputeMass(volumeMm3);
				}));
			// Its second callback runs after each change. While BalancingMass is null, it copies
			// the new mass into CorrectedMassWithoutConnector. Both fields are initialised in
			// their declarations, so they already exist here.
			MassWithoutConnector = new(AutoCompute.Get(VolumeWithoutConnector, (volumeMm3) => {
				if (volumeMm3 is null)
					return null;
				return ComputeMass(volumeMm3);
			}, (_, _, property) => {
				if (BalancingMass.Value is null)
					CorrectedMassWithoutConnector.Set(property.Value);
			}));
			// Shows "?g" until a mass exists. Rectangular items show the volume rounded up, and
			// others show the mass. A value below 500 or above 2000 gets the "(!) " prefix. For
			// example, mass 1234.6 gives "1235g", while rectangular volume 2000.2 gives "(!)
			// 2001g". The ! on the volume relies on mass being non-null only when the volume is
			// non-null.
			DisplaySize = new(AutoCompute.Get(MassWithConnector, VolumeWithoutConnector, core.Rectangular, (massWithConnector, volumeWithoutConnector, rectangular) => {
				string preStr;
				float value;

				if (massWithConnector is null)
					return "?g";

				if (rectangular)
					value = (float) Math.Ceiling(volumeWithoutConnector!.Value);
				else
					value = massWithConnector.Value;
				if (value < 500 || value > 2000)
					preStr = "(!) ";
				else
					preStr = string.Empty;
				return string.Format("{0}{1:F0}g", preStr, value);
			}));
			// Both render transforms start as the identity matrix.
			MeshRendererWorld = new(new(null, JSONMatrix.Identity));
			MeshRendererPostWorld = new(new(null, JSONMatrix.Identity));
			SkipItem = new(null);
			AlreadyPrinted = new(null);
			// Material starts as an empty string, and each change goes through
			// PackValidateCallback.
			Material = new(UID(nameof(Material)), new(PackValidateCallback, string.Empty));
			// Recomputes when either the material or the work-type runtime version changes. The
			// version value itself is ignored. An unknown material shows its raw name followed by
			// " (?)".
			MaterialUI = new(AutoCompute.Get(Material, MoldingWTDLPL.Instance.RuntimeVersion, (material, _) => {
				Dental.Utils.WorkTypes.Json.Material? mtInfo;

				if (material is null)
					return null;
				mtInfo = MoldingWTDLPL.Instance.Traverse(material).Item1;
				return mtInfo is null ? $"{material} (?)" : mtInfo.DisplayNameMUL;
			}));
			M = new(null);
			CI_M = new(null);
			// Tooth colour starts empty. An empty colour makes MissingMaterials true once an item
			// is imported outside rectangular mode.
			ToothColor = new(UID(nameof(ToothColor)), new(PackUpdateCallback_Internal, string.Empty));
			ToothHardness = new(UID(nameof(ToothHardness)));
			// Holds the file handed to the constructor. SourcePath below starts from that file's
			// path.
			Source = new(new(null, desc));
			// A new path looks the source file up again, and the main handle follows the source.
			SourcePath = new(new(async (_, _) => {
				await UpdateSourceAsync();
				MainHandle.Set(Source.Value);
			}, PackUpdateCallback, desc?.Path));
			// Registers MainHandle, Source and DataCorruption as linked to SourcePath, and
			// SourcePath as linked to Scaling.
			Dental.Utils.Extensions.AddLinkedProperty(SourcePath, MainHandle);
			Dental.Utils.Extensions.AddLinkedProperty(SourcePath, Source);
			Dental.Utils.Extensions.AddLinkedProperty(SourcePath, DataCorruption);
			Dental.Utils.Extensions.AddLinkedProperty(Scaling, SourcePath);
			ConnectorA = new(null);
			ConnectorB = new(null);
			ConnectorsB = new(new(Dental.VisLib.Extensions.GetPropertyANonNullValidator<Vector3>(), null));
			// Both arrow renderers are marked Uncopyable. Their callback refreshes renderers
			// without the style step used for connectors.
			_arrows1 = new(new(Dental.VisLib.Extensions.GetRendererPropertyCallback(() => _arrows1, true))) {
				Uncopyable = true,
			};
			_arrows2 = new(new(Dental.VisLib.Extensions.GetRendererPropertyCallback(() => _arrows2, true))) {
				Uncopyable = true,
			};
			// Shares MaterialUI's triggers, so it also follows runtime-version changes.
			ManufacturerUI = new(AutoCompute.Get(Material, MoldingWTDLPL.Instance.RuntimeVersion, GetMaterialManufacturerProtected));
			ConnectorPoint = new(UID(nameof(ConnectorPoint)));
			ConnectorPointXML = new(UID(nameof(ConnectorPointXML)));
			ConnectorPoints = new(UID(nameof(ConnectorPoints)));
			ConnectorPointsXML = new(UID(nameof(ConnectorPointsXML)));
			AxisPoints = new(UID(nameof(AxisPoints)));
			AxisPoint = new(UID(nameof(AxisPoint)));
			AxisPointXML = new(UID(nameof(AxisPointXML)));
			// Multi-teeth items count as not ready while they have no connector points. Single
			// items count as not ready while either the connector point or the axis point is null.
			NotReady = new(UID(nameof(NotReady)),
				UIAutoCompute.Get(ConnectorPoint, AxisPoint, ConnectorPoints, MultiTeeth,
				(connectorPoint, axisPoint, connectorPoints, multiTeethVal) => {
					if (multiTeethVal)
						return connectorPoints.Length == 0;
					return connectorPoint is null || axisPoint is null;
				}));
			// MeshHandleAsync runs through the core-object callback. The handle is Uncopyable, so
			// copies of the item do not carry it.
			MeshHandle = new(new(Dental.VisLib.Extensions.GetCoreObjectPropertyCallback(() => MeshHandle, false, MeshHandleAsync, true))) {
				Uncopyable = true,
			};
			// Combines the collision flags with the three address parts, so FormatViolationResult
			// can name where the item sits.
			ItemIssues = new(AutoCompute.Get(CollisionsDetected, PartialCollisionsDetected, PlatformNr, PlungerNr, ItemNr, FormatViolationResult));
			// Switching this flag to true runs the analysis. It is created after MeshHandle,
			// AnalysisPrintAngle and AnalysisMinD so the link registrations below can reference
			// all four.
			AnalysisIsPerformed = new(new(async (_, _) => {
				if (AnalysisIsPerformed.Value)
					await PerformAnalysisAsync();
			}));
			Dental.Utils.Extensions.AddLinkedProperty(MeshHandle, AnalysisIsPerformed);
			Dental.Utils.Extensions.AddLinkedProperty(AnalysisPrintAngle, AnalysisIsPerformed);
			Dental.Utils.Extensions.AddLinkedProperty(AnalysisMinD, AnalysisIsPerformed);
			Dental.Utils.Extensions.AddLinkedProperty(AnalysisIsPerformed, OverhangsDetected);
			Dental.Utils.Extensions.AddLinkedProperty(AnalysisIsPerformed, AirBubblesDetected);
			CylinderHandle = new(new(Dental.VisLib.Extensions.GetCoreObjectPropertyCallback(() => CylinderHandle, false)));
			CylindersHandles = new(new(Dental.VisLib.Extensions.GetCoreObjectsPropertyCallback(() => CylindersHandles, false),
				Dental.VisLib.Extensions.GetPropertyANonNullValidator<eDentalObject>()));
			TransformedHandle = new(new(Dental.VisLib.Extensions.GetCoreObjectPropertyCallback(() => TransformedHandle, false)));
			// Gives "[CB]" whenever BalancingMass is set. Otherwise it gives "[!]" with no source
			// path, or the bare file name, for example "case12.stl" becomes "[case12]".
			DisplayName = new(UID(nameof(DisplayName)), UIAutoCompute.Get(SourcePath, BalancingMass, (source, balancingMass) => {
				string? fileName;

				if (balancingMass is null) {
					if (source is null)
						fileName = "!";
					else {
						fileName = Path.GetFileNameWithoutExtension(source);
					}
				}
				else
					fileName = "CB";
				return string.Format("[{0}]", fileName);
			}));
			UnassignCmd = new AsyncRelayCommand(RCCA("UnassignCmd"), null, UnassignImplAsync);
			OpenMeshEditorCommand = new AsyncRelayCommand(RCCA("OpenMeshEditorCommand"), null, OpenMeshEditorImplAsync);
			// Builds tooltip text from the six connector fields. The ! operators pass possible
			// nulls straight on to CreateToolTipConnectorText.
			ConnectorIssues = new(AutoCompute.Get(TooLongConnector, TooShortConnector, BadAngleConnector, ForcedConnectorMin, ForcedConnectorMax, ForcedConnectorBounds,
				(tooLongConnector, tooShortConnector, badAngleConnector, forcedConnectorMin, forcedConnectorMax, forcedConnectorBounds) => {
					return CreateToolTipConnectorText(tooLongConnector!, tooShortConnector!, badAngleConnector!, forcedConnectorMin!, forcedConnectorMax!, forcedConnectorBounds!);
				}));
			// Joining the three texts turns a null into an empty string. So the flag is true as
			// soon as any one of them has text.
			BadConnectorDetected = new(UID(nameof(BadConnectorDetected)), UIAutoCompute.Get(TooLongConnector, TooShortConnector, BadAngleConnector,
				(tooLongConnector, tooShortConnector, badAngleConnector) => {
					return !string.IsNullOrEmpty(tooLongConnector + tooShortConnector + badAngleConnector);
				}));
			// Only reported after an import and outside rectangular mode. It is then true when
			// either the material or the tooth colour is empty.
			MissingMaterials = new(AutoCompute.Get(Material, ToothColor, core.Rectangular, core.AfterImport,
				(material, toothColor, rectangular, afterImport) => {
				bool hasMaterial;

				hasMaterial = !String.IsNullOrEmpty(material);
				return !rectangular && afterImport && (!hasMaterial || String.IsNullOrEmpty(toothColor));
			}));
			// FilterString and ColorHex give the text and colour of the item's state: computing, not
			// ready, missing materials, then ready. CanAssign checks no source, missing materials,
			// reduced, then not computed. A null Volume means "not computed".
			FilterString = new(UID(nameof(FilterString)), UIAutoCompute.Get(MissingMaterials, Volume, Computed, Source, InfoText));
			ColorHex = new(UID(nameof(ColorHex)), UIAutoCompute.Get(MissingMaterials, Volume, Computed, Source, InfoColor));
			CanAssign = new(AutoCompute.Get(MissingMaterials, Volume, Computed, Source, (missingMaterials, volume, reduced, desc) => {
				if (desc is null)
					return false;
				if (missingMaterials)
					return false;
				if (reduced)
					return false;
				if (volume is null)
					return false;
				return true;
			}));
			// An empty path gives an empty string, and a missing material gives only the file
			// name. Otherwise the material and the file name are joined on two lines with CRLF.
			HelpName = new(UID(nameof(HelpName)), UIAutoCompute.Get(MaterialUI, SourcePath, (material, path) => {
				if (string.IsNullOrEmpty(path))
					return string.Empty;
				if (string.IsNullOrEmpty(material))
					return string.IsNullOrEmpty(path) ? "?" : System.IO.Path.GetFileNameWithoutExtension(path);
				return material + "\r\n" + (string.IsNullOrEmpty(path) ? "?" : System.IO.Path.GetFileNameWithoutExtension(path));
			}));
			// Hands the item to the handler of ModifyMaterialImplAsync, which opens the material
			// selection.
			ModifyMaterialCmd = new AsyncRelayCommand(RCCA("ModifyMaterialCmd"), null, InvokeModifyMaterialAsync);
			// Without both connector ends the connector-less mass is used. Otherwise the connector
			// length vector B - A goes into the mass. A null Volume gives a null mass.
			ExactMassWithConnector = new(UID(nameof(ExactMassWithConnector)),
				UIAutoCompute.Get(VolumeWithoutConnector, ConnectorA, ConnectorB, (volume, connectorA, connectorB) => {
					if (connectorA is null || connectorB is null)
						return ComputeMass(volume);
					return ComputeWeightWC(volume, connectorA, connectorB);
				}));
			// The printed tooltip is rebuilt from AlreadyPrinted each time that value changes.
			PrintedTag = new(AutoCompute.Get(AlreadyPrinted, (alreadyPrinted) => {
				return CreateToolTipPrint(alreadyPrinted);
			}));
			// The tag colours and help text are read once, when the item is built, and are fixed
			// values after that.
			PrintedTagColor = new(new(null, StyleManager.Instance.GetColor("Builder:PrintItem:Printed").ToHexString()));
			PrintedTagTextColor = new(new(null, StyleManager.Instance.GetColor("Builder:PrintItem:PrintedText").ToHexString()));
			PrintedTagHelp = new(new(null, Dental.Utils.Resources.GetString("PrintStudio_Tag_Printed_Help")));
			// An item counts as assigned when it has either a platform owner or a plunger owner.
			IsAssigned = new(UID(nameof(IsAssigned)), UIAutoCompute.Get(OwnerPla, OwnerPlu, (platform, plunger) => {
				return platform is not null || plunger is not null;
			}));
			DeleteCmd = new AsyncRelayCommand(RCCA("DeleteCmd"), null, DisposeImplAsync);
			// Looks for a material property whose short name matches "PressProgramsGroup",
			// ignoring case. A null material or no match gives null.
			PressProgramsGroup = new(AutoCompute.Get(Material, MoldingWTDLPL.Instance.RuntimeVersion, (material, _) => {
				Dental.Utils.WorkTypes.Json.MaterialProperty? mtInfo;

				if (material is null)
					return null;
				mtInfo = MoldingWTDLPL.Instance.Traverse(material).Item2.FirstOrDefault(o => string.Equals(o.ShortName, "PressProgramsGroup", StringComparison.OrdinalIgnoreCase));
				return mtInfo is null ? null : mtInfo.Value;
			}));
			// True when the externally stored open-boundary array has at least one entry.
			HasOpenBoundaries = new(AutoCompute.Get(OpenBoundariesEx, (v) => v.Length > 0));
			// Runs last, so every listed property exists by now. The list includes fields
			// initialised in their declarations, such as Orientation, BalancingMass and
			// StartingIndex.
			AttachProperties(
				ConstrainedMode, MultiTeethExactMassUsage, HasCI, NewItem, CustomOrientation, IndividualDefaultScale, IndividualDefaultOffset, IndividualScale, IndividualOffset,
				MainHandle, CoreChanges, PrintOnSurface, DataCorruption,
				OverriddenSkipItem, TooLongConnector, TooShortConnector, BadAngleConnector, ForcedConnectorMin, ForcedConnectorMax, ForcedConnectorBounds,
				OwnerPlu, OwnerPla, InsertionDirectionFactor, PlungerPointBackup, PlungersPointsBackup, RotationRadius, OriginalCenter, OriginalScaling, Computed,
				AnalysisPrintAngle, AnalysisMinD, Volume, MassWithoutConnector, DisplaySize, MeshRendererWorld, MeshRendererPostWorld, SkipItem, AlreadyPrinted,
				MaterialUI, Source, SourcePath, ConnectorA, ConnectorB, ConnectorsB, _arrows1, _arrows2,
				ManufacturerUI, MeshHandle, ItemIssues, AnalysisIsPerformed, CylinderHandle, CylindersHandles, TransformedHandle,
				ConnectorIssues, MissingMaterials, ColorHex, CanAssign, PrintedTag, PrintedTagColor, PrintedTagTextColor, PrintedTagHelp, PressProgramsGroup,
				OverriddenInsertionDirection, InsertionDirection, HasOpenBoundaries, Orientation, BalancingMass, PreparationAreaEx, PreparationLineA, PreparationLineExA,
				OpenBoundariesEx, StartingIndex);
		}

		public readonly Property<float> MultiTeethExactMassUsage = new(null);
		/// <summary>
		/// Written by MassWithoutConnector's change callback only while BalancingMass is null.
		/// </summary>
		public readonly Property<float?> CorrectedMassWithoutConnector = new(null);

		/// <summary>
		/// These lists are serialised through JsonProperty. Each factory lambda supplies a default
		/// element, which is 0 or a zero vector.
		/// </summary>
		[JsonProperty]
		public readonly ManagedList<int> ToothNumbers = new ManagedList<int>(() => 0);

		[JsonProperty]
		public readonly ManagedList<Vector3> PreparationLine = new ManagedList<Vector3>(() => new Vector3());

		[JsonProperty]
		public readonly ManagedList<Vector4> PreparationLineEx = new ManagedList<Vector4>(() => new Vector4());

		[JsonProperty]
		public readonly ManagedList<int> Segmentation = new ManagedList<int>(() => 0);

		[JsonProperty]
		public readonly ManagedList<int> PreparationArea = new ManagedList<int>(() => 0);

		[JsonProperty]
		public readonly ManagedList<int> OpenBoundaries = new ManagedList<int>(() => 0);

		/// <summary>
		/// Field initialisers run before the constructor body, so Orientation, BalancingMass and
		/// StartingIndex are already usable inside the constructor.
		/// </summary>
		[JsonProperty]
		public readonly Property<EOrientation> Orientation = new(new(null, EOrientation.Automatic));
		[JsonProperty]
		public readonly Property<float?> BalancingMass = new(null);
		[JsonProperty]
		public readonly Property<int?> StartingIndex = new(null);

		/// <summary>
		/// The collider volume starts at -1. The file, overhang and air-bubble lists start empty
		/// for each new item.
		/// </summary>
		private long _colliderVolume = -1;
		private readonly List<LTSFile> _extFiles = new List<LTSFile>();
		private readonly List<int> _overhang = new List<int>();
		private readonly List<int> _airBubbles = new List<int>();
	}
}
