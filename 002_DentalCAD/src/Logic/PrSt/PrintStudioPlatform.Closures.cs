/*
 * Holds the callbacks for one print platform and its core. cnb has small stateless helpers: a
 * matrix fallback, a null test, box/index pairing, predicates that split items by whether their
 * indication is in BulkIndications, and item-field readers. A cnc instance is bound to one
 * platform (aigv) and its core (parent), and both must be assigned before any method runs. Its
 * callbacks fold per-plunger lists into platform properties, keep heating rate and press
 * temperature in step with the press-program parameter array, apply leveling on and off, and tag
 * each renderer before refreshing its style.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Numerics;
using System.Xml.Serialization;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Newtonsoft.Json;
using static System.MathF;

namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioPlatform {
	private sealed partial class cnb {
		/// <summary>
		/// A missing matrix counts as no transform. For example, null gives Matrix4x4.Identity.
		/// </summary>
		internal Matrix4x4 aife(Matrix4x4? mat) {
			var a = mat;
			return a.HasValue ? a.GetValueOrDefault() : Matrix4x4.Identity;
		}

		internal bool aiff(eDentalObject t) => t.IsNull();
		/// <summary>
		/// The index is ignored, and the matrix comes back unchanged.
		/// </summary>
		internal Matrix4x4 aifg(Matrix4x4 r, int i) => r;
		/// <summary>
		/// Pairs a bounding box with its position so the position survives sorting or filtering;
		/// aifv reads it back.
		/// </summary>
		internal af<QuickBoundingBox, int> aifu(QuickBoundingBox bb, int idx) => new af<QuickBoundingBox, int>(bb, idx);
		internal int aifv(af<QuickBoundingBox, int> t) => t.idx;
		/// <summary>
		/// aifw and aifx are exact complements over the same set, so every item satisfies exactly
		/// one of them.
		/// </summary>
		internal bool aifw(PrintStudioItem pi) => BulkIndications.Contains(pi.Indication.Value);
		internal bool aifx(PrintStudioItem pi) => !BulkIndications.Contains(pi.Indication.Value);
		/// <summary>
		/// The handle is cast to long first and then to ulong, so the handle's long conversion sets
		/// the numeric key.
		/// </summary>
		internal ulong aify(PrintStudioItem pi) => (ulong)(long)pi.MeshHandle.Value;
		/// <summary>
		/// ToArray copies the converted world matrix into an array, so later changes to the
		/// renderer do not change the returned sequence.
		/// </summary>
		internal IEnumerable<float> aifz(PrintStudioItem pi) => pi.MeshRendererWorld.Value.Cvt().ToArray();
		internal float aiga(PrintStudioItem pi) => pi.RectangularLevelNoNull;
		internal eDentalObject aigb(PrintStudioItem pi) => pi.MeshHandle.Value;
		/// <summary>
		/// Reads the first three elements only, so p needs at least three entries or indexing
		/// throws.
		/// </summary>
		internal Vector3 aigt(float[] p) => new Vector3(p[0], p[1], p[2]);
	}

	private sealed partial class cnc {
		public PrintStudioPlatform aigv;
		public PrintStudioCore parent;
		public cnc() {}
		internal PrintStudioPlunger aigw() => new PrintStudioPlunger(aigv);
		/// <summary>
		/// AssignedItems is true if the platform has its own items or any plunger reports assigned
		/// items. enforce: false is passed to Set.
		/// </summary>
		internal void aigx() { aigv.AssignedItems.Set(aigv.Items.Any() || aigv.Plungers.Any(plu => plu.AssignedItems.Value), enforce: false); }
		/// <summary>
		/// Slot 2 of the press-program parameters is the heating rate, as aihj reads it, and
		/// conservative programs take 5 off. For example, parameters with 60 in slot 2 give 60, or
		/// 55 when conservative. Arrays of length 2 or less return 0. A null array makes the lifted
		/// comparison false, so it falls through to 0 plus the offset.
		/// </summary>
		internal int aigy(string pressProgram, bool isPressProgramConservative) {
			var parameters = aigv.ProvidePressProgramParameters(pressProgram);
			if (parameters?.Length <= 2) return 0;
			return (parameters?[2].AsInt() ?? 0) + (isPressProgramConservative ? -5 : 0);
		}

		/// <summary>
		/// Slot 1 is the press temperature. A null array or one of length 1 or less gives 0.
		/// </summary>
		internal int aigz(string pressProgram) {
			var parameters = aigv.ProvidePressProgramParameters(pressProgram);
			if (parameters?.Length <= 1) return 0;
			return parameters?[1].AsInt() ?? 0;
		}

		/// <summary>
		/// Shows a one-based position, so the first platform is "1". A platform missing from the
		/// list gives IndexOf -1, which shows as "0".
		/// </summary>
		internal string aiha() => (1 + parent.Platforms.IndexOf(aigv)).ToString();
		internal AsyncProperty<CorelessMeshRenderer> aihb() => aigv._outputFinalMesh;
		/// <summary>
		/// Reacts to the leveling toggle. All work runs inside parent.Updating(), and the read lock
		/// on PlatformsGate covers only the if/else that follows it.
		/// </summary>
		internal async Task aihc(AsyncProperty<bool> self) {
			using (parent.Updating()) {
				using (await parent.PlatformsGate.LockReadAsync())
				if (self.Value) {
					// This platform widens its own inputs before the core widens and repositions
					// all platforms.
					await aigv.WidenInputsAsync();

					await parent.WidenInputsAndReposition();
				}
				else {
					// Accrual history is cleared on every platform before inputs are narrowed.
					foreach (var ps in parent.Platforms)
						ps.SubAccrualHistory.Clear();

					await parent.NarrowInputs();

					// After narrowing, each platform that has a rectangular level is moved up the
					// Y axis by that level. A level of 2 gives a translation of (0, 2, 0).
					foreach (var ps in parent.Platforms)
						if (ps.RectangularLevel.Value.AsNullableFloat() is { } rlv)
							await ps.TransformAsync(Matrix4x4.CreateTranslation(new(0, rlv, 0)));
				}

				// This runs after the read lock has been released but still inside the Updating
				// scope.
				if (parent.RefreshAfterLevelingChanged.Value) {
					await parent.RefreshMapNowOrLater();
				}
			}
		}

		/// <summary>
		/// Chooses the actual configuration from the setup. Each case clears ActualPressProgram
		/// before SetActualPressProgram so the program is chosen again. Setup values without a case
		/// leave everything as it is.
		/// </summary>
		internal void aihd(bool enforce, bool code, UIPropertyBase<ESetup> self) {
			switch (self.Value) {
				case ESetup.OneH:
					aigv.ActualConfiguration.Set("100g");
					aigv.ActualPressProgram.Set(string.Empty);
					aigv.SetActualPressProgram();
					break;
				case ESetup.TwoH:
					aigv.ActualConfiguration.Set(
						aigv.PlungerSetup.Value == 1 ? "200g" : "200g Trixpress");
					aigv.ActualPressProgram.Set(string.Empty);
					aigv.SetActualPressProgram();
					break;
				case ESetup.Default:
					aigv.ActualConfiguration.Set(aigv.Configuration.Value);
					aigv.ActualPressProgram.Set(string.Empty);
					aigv.SetActualPressProgram();
					break;
			}
		}

		/// <summary>
		/// Any change to the flag, whatever its new value, resets HeatingRate to its default.
		/// </summary>
		internal void aihe(bool enforce, bool code, Property<bool> self) =>
			aigv.HeatingRate.Set(aigv.DefaultHeatingRate.Value);

		/// <summary>
		/// Only edits not made by code write back into slot 2 of the press program, and only when
		/// that slot exists. The text mirror is updated in either case.
		/// </summary>
		internal void aihf(bool enforce, bool code, UIPropertyBase<int> self) {
			if (!code) {
				var parameters = aigv.ProvidePressProgramParameters(null);
				if (parameters != null && parameters.Length > 2) {
					parameters[2] = self.Value.ToString();
					aigv.SetPressProgramParameters(parameters);
				}
			}
			aigv.HeatingRateText.Set(self.Value.ToString());
		}

		/// <summary>
		/// Text that is not an integer is stored as a heating rate of 0.
		/// </summary>
		internal void aihg(bool enforce, bool code, UIPropertyBase<string> self) =>
			aigv.HeatingRate.Set(self.Value.AsInt() ?? 0);

		/// <summary>
		/// The same pattern as aihf, but for press temperature in slot 1.
		/// </summary>
		internal void aihh(bool enforce, bool code, UIPropertyBase<int> self) {
			if (!code) {
				var parameters = aigv.ProvidePressProgramParameters(null);
				if (parameters != null && parameters.Length > 1) {
					parameters[1] = self.Value.ToString();
					aigv.SetPressProgramParameters(parameters);
				}
			}
			aigv.PressTemperatureText.Set(self.Value.ToString());
		}

		/// <summary>
		/// Text that is not an integer gives a press temperature of 0.
		/// </summary>
		internal void aihi(bool enforce, bool code, UIPropertyBase<string> self) =>
			aigv.PressTemperature.Set(self.Value.AsInt() ?? 0);

		/// <summary>
		/// When the press program changes, rate and temperature are reloaded from its parameters.
		/// Arrays of length 2 or less leave everything as it is, including the backup.
		/// </summary>
		internal void aihj(bool enforce, bool fromCode, Property<string> self) {
			var parameters = aigv.ProvidePressProgramParameters(null);
			if (parameters == null || parameters.Length <= 2) return;

			aigv.HeatingRate.Set(parameters[2].AsInt() ?? 0);
			aigv.PressTemperature.Set(parameters[1].AsInt() ?? 0);

			// An undo entry is recorded only when a previous program was remembered, so the first
			// assignment adds no undo step.
			if (!string.IsNullOrWhiteSpace(aigv.ActualPressProgramBackup))
				PrintStudioCore.Instance.UndoRedo3.BackupData(new[] { aigv }, Resources.GetString("UndoRedo_Platform_ModifyPP", aigv.DisplayName.Value));

			// Remembers the new program so the next change can be undone.
			aigv.ActualPressProgramBackup = self.Value;
		}

		internal Task aihk() => aigv.DestroyImplAsync(false);
		internal Task aihl() => aigv.AddPlungerImplAsync(false);

		/// <summary>
		/// Null entries are filled with the material's maximum wax weight, or 0 if it has none. For
		/// example, [2, null] with a maximum of 3.5 gives 5.5.
		/// </summary>
		internal void aihm(IList<float?> list) {
			var massMaximumOverride = MoldingWTDLPL.Instance.GetMaxWaxWeight4Material(aigv.MultiTeethItemsMaterial.Value) ?? 0;
			aigv.MassMaximum.Set(list.Sum(f => f ?? massMaximumOverride));
		}

		internal void aihn(IList<float> list) =>
			aigv.SingleToothItemsMassUsage.Set(list.Sum(f => f));
		internal void aiho(IList<float> list) =>
			aigv.SingleToothItemsExactMassUsage.Set(list.Sum(f => f));

		/// <summary>
		/// Works like aigx, but the plunger flags come from the list.
		/// </summary>
		internal void aihp(IList<bool> state) =>
			aigv.AssignedItems.Set(aigv.Items.Any() || state.Any(b => b));

		/// <summary>
		/// The first entry wins. An empty list gives an empty string.
		/// </summary>
		internal void aihq(IList<string> list) =>
			aigv.Material.Set(list.FirstOrDefault() ?? string.Empty);

		internal void aihr(IList<string> list) =>
			aigv._group1.Set(list.FirstOrDefault() ?? string.Empty);

		/// <summary>
		/// This and the other flag aggregators are true if any plunger reports the condition. An
		/// empty list gives false.
		/// </summary>
		internal void aihs(IList<bool> list) =>
			aigv._overhangsDetected1.Set(list.Any(b => b));

		internal void aiht(IList<bool> list) =>
			aigv._airBubblesDetected1.Set(list.Any(b => b));

		internal void aihu(IList<bool> list) =>
			aigv._collisionsDetected1.Set(list.Any(b => b));

		internal void aihv(IList<bool> list) =>
			aigv._partialCollisionsDetected1.Set(list.Any(b => b));

		internal void aihw(IList<bool> list) =>
			aigv._seamLineCollisionsDetected1.Set(list.Any(b => b));

		internal void aihx(IList<bool> list) =>
			aigv._narrowConnectorDetected1.Set(list.Any(b => b));

		internal void aihy(IList<bool> list) =>
			aigv._badConnectorDetected1.Set(list.Any(b => b));

		internal void aihz(IList<bool> list) =>
			aigv._notReady1.Set(list.Any(b => b));

		internal void aiia(IList<bool> list) =>
			aigv.PlungerCollisionsDetected.Set(list.Any(b => b));

		internal void aiib(IList<bool> list) =>
			aigv._hasUncontrolledPrepLine1.Set(list.Any(b => b));

		/// <summary>
		/// Only the number of entries counts; their values are ignored.
		/// </summary>
		internal void aiic(
			IList<bool> list) {
			aigv.PlungerSetup.Set(list.Count);
		}

		internal void aiid(IList<bool> list) =>
			aigv._coreChanges1.Set(list.Any(b => b));

		/// <summary>
		/// Imbalance is the spread of values whose flag is false. For example, (2,false),
		/// (5,false), (9,true) gives 5 − 2 = 3. A single value or an empty list gives 0.
		/// </summary>
		internal void aiie(IList<Tuple<float, bool>> list) {
			var nums = list.Where(pair => !pair.Item2).Select(pair => pair.Item1).ToList();

			if (nums.Any()) {
				var (min, max) = (float.MaxValue, float.MinValue);

				foreach (float n in nums) {
					var num = (float?)n;
					(min, max) = (Min(min, num ?? float.MaxValue), Max(max, num ?? float.MinValue));
				}

				aigv.Imbalance.Set(max - min);
			}
			else {
				aigv.Imbalance.Set(0);
			}
		}

		/// <summary>
		/// Same computation as aiie, but it writes ExactImbalance.
		/// </summary>
		internal void aiif(IList<Tuple<float, bool>> list) {
			var nums = list.Where(pair => !pair.Item2).Select(pair => pair.Item1).ToList();

			if (nums.Any()) {
				var (min, max) = (float.MaxValue, float.MinValue);

				foreach (float n in nums) {
					var num = (float?)n;
					(min, max) = (Min(min, num ?? float.MaxValue), Max(max, num ?? float.MinValue));
				}

				aigv.ExactImbalance.Set(max - min);
			}
			else {
				aigv.ExactImbalance.Set(0);
			}
		}

		/// <summary>
		/// Unlike aihm, null entries count as 0 here.
		/// </summary>
		internal void aiig(IList<float?> list) =>
			aigv.MultiTeethItemsMassUsage.Set(list.Sum(f => f ?? 0));

		internal void aiih(IList<float> list) =>
			aigv.MultiTeethItemsExactMassUsage.Set(list.Sum());

		/// <summary>
		/// One material string goes to both the multi-teeth material and the direct UI material.
		/// </summary>
		internal void aiii(IList<string> list) {
			var mat = list.FirstOrDefault() ?? string.Empty;
			aigv.MultiTeethItemsMaterial.Set(mat);
			aigv.DirectMaterialUI.Set(mat);
		}

		internal void aiij(IList<string> list) =>
			aigv._group2.Set(list.FirstOrDefault() ?? string.Empty);

		internal void aiik(IList<string> list) =>
			aigv.DirectToothColor.Set(list.FirstOrDefault() ?? string.Empty);

		internal void aiil(IList<bool> list) =>
			aigv._overhangsDetected2.Set(list.Any(b => b));

		internal void aiim(IList<bool> list) =>
			aigv._airBubblesDetected2.Set(list.Any(b => b));

		internal void aiin(IList<bool> list) =>
			aigv._collisionsDetected2.Set(list.Any(b => b));

		internal void aiio(IList<bool> list) =>
			aigv._partialCollisionsDetected2.Set(list.Any(b => b));

		internal void aiip(IList<bool> list) =>
			aigv._seamLineCollisionsDetected2.Set(list.Any(b => b));

		internal void aiiq(IList<bool> list) =>
			aigv._narrowConnectorDetected2.Set(list.Any(b => b));

		internal void aiir(IList<bool> list) =>
			aigv._badConnectorDetected2.Set(list.Any(b => b));

		internal void aiis(IList<bool> list) =>
			aigv._notReady2.Set(list.Any(b => b));

		internal void aiit(IList<bool> list) =>
			aigv._hasUncontrolledPrepLine2.Set(list.Any(b => b));

		internal void aiiu(IList<bool> list) =>
			aigv._coreChanges2.Set(list.Any(b => b));

		internal void aiiv(IList<string> list) =>
			aigv.MultiTeethItemsMaterialUI.Set(list.FirstOrDefault() ?? string.Empty);

		internal void aiiw(IList<string> list) =>
			aigv.MultiTeethItemsMaterialColor.Set(list.FirstOrDefault() ?? string.Empty);

		internal void aiix(IList<string> list) =>
			aigv.MultiTeethItemsManufacturerUI.Set(list.FirstOrDefault() ?? string.Empty);

		internal AsyncProperty<eDentalObject> aiiy() => aigv.MeshHandle;

		/// <summary>
		/// Registers the handle's source with a localized label that uses the one-based platform
		/// index. The call does not block, so the method returns an already completed task.
		/// </summary>
		internal Task aiiz(eDentalObject o) {
			StateMachine.Instance.SetSourceOfHandleNoBlock(o, Resources.GetString("Message_PS_UnionOnPlatformX", (aigv.PlatformIndex + 1)));
			return Task.CompletedTask;
		}

		internal AsyncProperty<MaterialCylindersRenderer> aija() => aigv.SupportStructuresCylinders;

		/// <summary>
		/// Each accessor/initializer pair tags its renderer with a tool object and a one-based
		/// platform data path, then refreshes its style from the negated late-merge flag.
		/// </summary>
		internal Task aijb(MaterialCylindersRenderer n) {
			n.CurrentToolObject = eToolObject.ActiveBuilding;
			n.DataPath = Resources.GetString("Message_PS_OnPlatformX", (aigv.PlatformIndex + 1));
			return n.RefreshToStyle(new(!parent.LatePlatformMerge.Value));
		}

		internal AsyncProperty<MaterialConesRenderer> aijc() => aigv.SupportStructuresCones;

		internal Task aijd(MaterialConesRenderer n) {
			n.CurrentToolObject = eToolObject.ActiveBuilding;
			n.DataPath = Resources.GetString("Message_PS_OnPlatformX", (aigv.PlatformIndex + 1));
			return n.RefreshToStyle(new(!parent.LatePlatformMerge.Value));
		}

		internal AsyncProperty<MaterialSpheresRenderer> aije() => aigv.SupportStructuresSpheres;

		internal Task aijf(MaterialSpheresRenderer n) {
			n.CurrentToolObject = eToolObject.ActiveBuilding;
			n.DataPath = Resources.GetString("Message_PS_OnPlatformX", (aigv.PlatformIndex + 1));
			return n.RefreshToStyle(new(!parent.LatePlatformMerge.Value));
		}

		internal AsyncProperty<GlyphsRenderer> aijg() => aigv.SupportStructuresOverhangGlyphs;

		/// <summary>
		/// Read-only decorations also get the style flag set when the core has a united mesh.
		/// </summary>
		internal Task aijh(GlyphsRenderer n) {
			n.CurrentToolObject = eToolObject.FibsWarningString;
			n.DataPath = Resources.GetString("Message_PS_OnPlatformX", (aigv.PlatformIndex + 1));
			n.Readonly = true;
			n.IsDecoration = true;
			return n.RefreshToStyle(new(!parent.LatePlatformMerge.Value || parent.HasUnitedMesh));
		}

		internal AsyncProperty<CorelessMeshRenderer> aiji() => aigv.UnitedMesh;

		/// <summary>
		/// The united mesh also takes short serialization and this platform's attribute information
		/// before refresh.
		/// </summary>
		internal Task aijj(CorelessMeshRenderer n) {
			n.CurrentToolObject = eToolObject.EditMeshObject;
			n.DataPath = Resources.GetString("Message_PS_OnPlatformX", (aigv.PlatformIndex + 1));
			n.ShortSerialization = true;
			n.AttributeInformation = aigv.AttributeInformation;
			return n.RefreshToStyle(new(!parent.LatePlatformMerge.Value));
		}

		internal AsyncProperty<CorelessMeshRenderer> aijk() => aigv.TextLabels;

		internal Task aijl(CorelessMeshRenderer n) {
			n.CurrentToolObject = eToolObject.CadSupportStructuresText;
			n.DataPath = Resources.GetString("Message_PS_OnPlatformX", (aigv.PlatformIndex + 1));
			n.Readonly = true;
			return n.RefreshToStyle(new(!parent.LatePlatformMerge.Value || parent.HasUnitedMesh));
		}

		internal AsyncPropertyA<CorelessMeshRenderer> aijm() => aigv.PlungerRings;

		internal Task aijn(CorelessMeshRenderer n) {
			n.CurrentToolObject = eToolObject.Orientation;
			n.DataPath = Resources.GetString("Message_PS_OnPlatformX", (aigv.PlatformIndex + 1));
			n.Readonly = true;
			return n.RefreshToStyle(new(!parent.LatePlatformMerge.Value || parent.HasUnitedMesh));
		}

		internal AsyncPropertyA<IInstancedRenderer> aijo() => aigv.SupportPlatforms;

		/// <summary>
		/// Support platforms are read-only and marked as minuend bodies. aijr does the same for the
		/// geometry-shader renderer.
		/// </summary>
		internal Task aijp(IInstancedRenderer n) {
			n.CurrentToolObject = eToolObject.AccuracySphereOptions;
			n.DataPath = Resources.GetString("Message_PS_OnPlatformX", (aigv.PlatformIndex + 1));
			n.Readonly = true;
			n.MinuendBody = true;
			return n.RefreshToStyle(new(!parent.LatePlatformMerge.Value || parent.HasUnitedMesh));
		}

		internal AsyncPropertyA<IGeometryShaderRenderer> aijq() => aigv.SupportPlatforms2;

		internal Task aijr(IGeometryShaderRenderer n) {
			n.CurrentToolObject = eToolObject.AccuracySphereOptions;
			n.DataPath = Resources.GetString("Message_PS_OnPlatformX", (aigv.PlatformIndex + 1));
			n.Readonly = true;
			n.MinuendBody = true;
			return n.RefreshToStyle(new(!parent.LatePlatformMerge.Value || parent.HasUnitedMesh));
		}
	}
}
