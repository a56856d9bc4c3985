/*
 * Keeps a layout's plungers balanced by mass and handles layout-wide tasks: duplicating the single
 * platform, computing or deleting support structures, patching presets, moving item files between
 * folders, and checking material names. BalanceAsync groups plungers that may share items. It then
 * searches encoded item-to-plunger assignments for the one whose least-filled plunger is fullest,
 * and moves only the items whose plunger changes. Permutations builds the per-batch patterns the
 * search combines, and the two Decode overloads turn an encoded assignment back into loads or
 * plunger indices. Most other methods loop over Platforms, then resync the shared Used or Unlocked
 * preset collections from what the platforms report.
 */
namespace Dental.CAD.Logic.PrSt
{
	using System.Numerics;
	using Microsoft.UI;
	using Microsoft.UI.Dispatching;
	using Microsoft.UI.Xaml;
	using Microsoft.UI.Xaml.Controls;
	using Microsoft.UI.Xaml.Media;
	using Newtonsoft.Json;
	using OxyPlot;
	using Windows.Foundation;
	using Dental.Utils;
	using Dental.Utils.Core;
	using Dental.Utils.MVVM;
	using Dental.Utils.MVVM.ManagedProperties;
	using Dental.VisLibPP.Application3D;
	using Dental.VisLibPP.Core;
	using Dental.VisLibPP.Managing;
	using static Dental.Utils.BusyMessage;

	public partial class PrintStudioCore : SerializedPropertyChangedBase, IAsyncInitializable, IPrintStudioChecked
	{
		/// <summary>
		/// Skipped in rectangular mode, and in expert mode unless enforce is true. A group whose
		/// current assignment already overloads a plunger ends the whole pass, not just that group.
		/// </summary>
		public async Task BalanceAsync(bool enforce = false) {
			if (Rectangular.Value || !enforce && SettingsStoreCAD.ExpertModeProperty.Value)
				return;
			var allPlungers = Platforms.Source.SelectMany(pla => pla.Plungers.Source).ToArray();
			var processed = new bool[allPlungers.Length];
			var plus = new List<PrintStudioPlunger>();
			// Each unprocessed plunger with a maximum mass seeds a group. A later plunger joins
			// when it has the same material and color and either sits on the same parent or both
			// parents hold no items. Joined plungers are marked processed so they never seed a
			// group of their own.
			for (int i = 0; i < allPlungers.Length; i++) {
				if (processed[i])
					continue;
				var plu1 = allPlungers[i];
				var pluMax = plu1.MassMaximum.Value;
				if (pluMax is null)
					continue;
				plus.Clear();
				plus.Add(plu1);
				for (int j = i + 1; j < allPlungers.Length; j++) {
					var plu2 = allPlungers[j];
					if ((plu1.Parent != plu2.Parent && (plu1.Parent.Items.Any() || plu2.Parent.Items.Any()))
						|| !string.Equals(plu1.Material.Value, plu2.Material.Value)
						|| !string.Equals(plu1.MaterialColor.Value, plu2.MaterialColor.Value))
						continue;
					plus.Add(plu2);
					processed[j] = true;
				}
				int np = plus.Count;  // "np" stands for "number of plungers"
				if (np == 1)
					continue;
				var items = plus.SelectMany(plu => plu.Items.Source).ToArray();
				{
					float[] use = new float[np];  // "use" = "used masses"
					float max = (float)pluMax;
					// Ascending order makes item 0 the lightest and the last item the heaviest; a
					// null mass counts as 0.
					items = [.. items.ToList().OrderBy(pi => pi.MassWithConnector.Value ?? 0)];  // sort in ascending order
					// Weights are fractions of the seed plunger's maximum, which serves as the
					// limit for every plunger in the group, so a load reaching 1 hits the limit.
					var weights = items.Select(pi => (pi.MassWithConnector.Value ?? 0) / max).ToArray();
					int ni = items.Length;

					// cfg: configuration. For instance, 'cfgA = {9, 13, 10, 5, 2, 12, 8, 1, 11, 4, 7, 0, 6, 3}'
					//	means the 0th item is put into 9th plunger, the 1st item is put into a 13th plunger, etc.

					var bestP = BigInteger.Zero;  // "P" stands for "properity"
					// Encodes the current assignment as a base-np number. Walking from the
					// heaviest item to the lightest and appending each owner's index puts item 0
					// in the lowest digit, the one Decode reads first. An item whose owner is not
					// in the group counts as plunger 0.
					for (int index = 0; index < items.Length; index++) {
						var pi = items[items.Length - 1 - index];
						int plIndex = 0;  // plunger index
						for (int idx = 0; idx < plus.Count; idx++) {
							if (pi.OwnerPlu.Value != plus[idx])
								continue;
							plIndex = idx;
							break;
						}
						bestP *= np;
						bestP += plIndex;
					}
					// Decode returns 2 for any overload, so a value above 1 means the existing
					// layout already breaks the limit.
					var bestV = Decode(bestP, np, ni, weights, use);  // "V" stands for "violation"
					if (bestV > 1) {
						RunningLog.Instance.WriteLine("Unexpected balancing input: the original configuration violates the mass condition.");
						return;
					}

					// Brute-force candidate cfg's are built batch by batch: each batch of np items takes one of
					// the nPerm patterns, called "batchPerm" (a batch of permutations).

					var batchPerms = Permutations(np);
					// This is ceil(ni / np), and it is 0 only when the group has no items.
					int nBatches = ni / np + (ni % np > 0 ? 1 : 0);
					if (nBatches == 0)
						continue;
					int nPerm = batchPerms.Count;

					// Duplications are possible in brute-force permutations because "a second item can be put into a plunger
					// that already has a first item".

					var nBatchConfigs = BigInteger.Pow(nPerm, nBatches - 1);  // "Batch configurations"

					// The first batch is fixed as 0, 1, ..., np-1 in the highest digits. This puts
					// the np heaviest items one per plunger, the heaviest in plunger 0, so
					// relabeled plungers are not searched twice. Only the remaining nBatches - 1
					// batches vary.
					var firstP = BigInteger.Zero;
					for (int j = 0; j < np; j++) {
						firstP *= np;
						firstP += j;
					}

					var rand = new Random();
					var maxNumTrials = new BigInteger(2000);  // "maximum number of trials"
					// Taking random steps in [1, incrRange] averages about
					// nBatchConfigs/maxNumTrials, so roughly 2000 candidates are tried whatever
					// the size of the space. The +1 keeps the range above zero when nBatchConfigs
					// is small.
					var incrRange = 2 * nBatchConfigs / maxNumTrials + 1;
					// formula: numTrials ≈ (maxBCfg - minBCfg) / incrRange + 1 < maxNumTrials

					for (var bCfg = BigInteger.Zero; bCfg < nBatchConfigs; bCfg += rand.NextBigInteger(incrRange) + 1) {
						// Read in base nPerm, bCfg picks one pattern per remaining batch, and its
						// digits are appended below the fixed batch. Trace with np = 2, ni = 3:
						// firstP is binary 01, and if bCfg picks [1,0], only its first entry fits.
						// That gives 011 = 3, which decodes to item 0 → 1, item 1 → 1, item 2 → 0.
						int itmIdx = np;  // item index
						var currentP = firstP;
						var cfg = bCfg;

						for (int b = 0; b < nBatches - 1; b++) {
							var permIdx = (int)(cfg % nPerm);
							cfg /= nPerm;
							var batchPerm = batchPerms[permIdx];

							foreach (var p in batchPerm) {
								if (itmIdx >= ni) {
									/// This break clause is crucial because <see cref="ni"/> can be
									/// smaller than <see cref="itmIdx"/>.
									break;
								}
								currentP *= np;
								currentP += p;
								itmIdx++;
							}
						}

						var currentV = Decode(currentP, np, ni, weights, use);
						// Only a strictly lower violation replaces the best, so the current
						// assignment stays unless some candidate beats it, and on ties the earlier
						// candidate wins.
						if (currentV >= bestV)
							continue;
						bestP = currentP;
						bestV = currentV;
					}
					// After decoding, indices[i] is the position in plus of the plunger that item
					// i should end up in.
					var indices = new int[ni];
					Decode(bestP, np, ni, indices);
					for (int index = 0; index < items.Length; index++) {
						var pi = items[index];
						var toPlu = plus[indices[index]];
						var fromPlu = pi.OwnerPlu.Value;
						if (toPlu == fromPlu)
							continue;
						// Unassigning first lets AssignItemAsync give the item to its target
						// plunger; items already in place are left untouched.
						await UnassignItemAsync(pi, true);
						await AssignItemAsync(toPlu, pi, true);
					}
				}
			}
		}

		/// <summary>
		/// Lists index sequences of length 'k' whose entries range from 0 to 'k' - 1. A sequence is only
		/// extended while its prefix holds at most 'maxNumDuplicates' pairs of repeated entries.
		/// </summary>
		private List<int[]> Permutations(int k, int maxNumDuplicates = 0) {
			var perms = new List<int[]>();
			for (int i = 0; i < k; i++) {
				var cloneRes = new List<int[]>();
				int len = i + 1;
				for (int j = 0; j < k; j++) {
					if (perms.Count == 0) {
						cloneRes.Add([j]);
						continue;
					}
					foreach (var resI in perms) {
						var cloneResI = new int[len];
						resI.CopyTo(cloneResI, 0);
						cloneResI[i] = j;
						// Duplicates are counted only in the prefix resI, not with the new entry
						// j, so the last position may repeat an earlier one. With maxNumDuplicates
						// 0, every earlier position is distinct.
						int numDuplicates = 0;
						for (int a = 0; a < i; a++)
							for (int b = a + 1; b < i; b++)
								if (resI[a] == resI[b])
									numDuplicates++;
						if (numDuplicates > maxNumDuplicates)
							continue;
						cloneRes.Add(cloneResI);
					}
				}
				perms = cloneRes;
			}
			return perms;
		}

		/// <summary>
		/// Returns the largest free fraction, 1 - load, over the group's plungers, so a lower value
		/// means the lightest plunger is fuller. Any load reaching 1 returns 2 at once. Example:
		/// loads 0.6 and 0.9 give max(0.4, 0.1) = 0.4. The use array is scratch space, reset on
		/// each call.
		/// </summary>
		private float Decode(BigInteger cfg, int np, int ni, float[] weights, float[] use) {
			for (int i = 0; i < np; i++)
				use[i] = 0;
			for (int i = 0; i < ni; i++) {
				var p = (int)(cfg % np);  // P number
				cfg /= np;
				use[p] += weights[i];
				if (use[p] >= 1)  // violates the mass condition
					return 2;
			}
			var maxV = 0f;
			foreach (var u in use)
				maxV = Math.Max(maxV, 1 - u);
			return maxV;
		}

		/// <summary>
		/// Reads digits lowest first, as the other overload does, so indices[i] matches item i in
		/// the sorted order.
		/// </summary>
		private void Decode(BigInteger cfg, int np, int ni, int[] indices) {
			for (int i = 0; i < ni; i++) {
				var p = (int)(cfg % np);  // P number
				cfg /= np;
				indices[i] = p;
			}
		}

		/// <summary>
		/// Rebalancing runs only while the layout has not been created.
		/// </summary>
		public Task AfterSetupManipulationAsync() => LayoutCreated.Value ? Task.CompletedTask : BalanceAsync();

		/// <summary>
		/// Acts only when there is exactly one platform. The copy is made by serializing that
		/// platform to JSON and populating a new one, with rendering suspended and a busy region
		/// held throughout.
		/// </summary>
		public async Task DuplicatePlatformAsync() {
			var plas = Platforms.Source.ToArray();
			if (plas.Length != 1)
				return;
			using (new D3DApp.SuspendRenderingRegion(_target, false)) {
				using (new RegionByResource("PrintStudio_Region_DuplicatingPlatform", false)) {
					var src = plas[0];
					var dst = new PrintStudioPlatform(this);
					var s = JsonConvert.SerializeObject(src);
					await dst.PopulateAsync(s);
					// Items on the copied platform and on its plungers all pass through
					// AfterDuplicatingItemAsync before the platform is added.
					foreach (var pi in dst.Items.Source)
						await AfterDuplicatingItemAsync(pi);
					foreach (var pla in dst.Plungers.Source)
						foreach (var pi in pla.Items.Source)
							await AfterDuplicatingItemAsync(pi);
					await Platforms.UIAddAsync(dst);
					await SyncConfigurationAsync(true);
					await RefreshToStyleAsync(visible: true);
					await dst.AfterAutomaticLayoutAsync();
					// Every item on every platform refreshes its renderer with updated counts, not
					// only items in the copy.
					foreach (var pla in Platforms.Source)
						foreach (var pi in pla.EnumItems(false))
							pi.UpdateRenderer(updateCounts: true);
					await InteractWithPlatformPlungerAsync(PlatformIdx.Value, PlungerIdx.Value);
					await LayoutModifiedAsync.InvokeAsync();
				}
			}
		}

		/// <summary>
		/// Clears the copied mesh handle without raising its callback, then reassigns the item,
		/// marks analysis as done and rebuilds its collider.
		/// </summary>
		private async Task AfterDuplicatingItemAsync(PrintStudioItem pi) {
			await pi.MeshHandle.SetAsync(eDentalObject.Null, callCallback: false);
			await pi.AssignAsync();
			await pi.AnalysisIsPerformed.SetAsync(true);
			await ComputeColliderAsync(pi);
		}

		/// <summary>
		/// Each platform appends the presets it uses to the running lists, and these lists then
		/// become the Used collections.
		/// </summary>
		public async Task ComputeAllAsync(SupportStructuresRequest req) {
			StyleManager.Instance.ClearInfoMappings();
			var runningSSPresets = new List<SupportStructurePreset>();
			var runningSPPresets = new List<SupportPlatformPreset>();
			var runningCPresets = new List<CarvingPreset>();
			foreach (var pla in Platforms.Source) {
				await pla.ComputeSSAsync(runningSSPresets, req);
				await pla.ComputeSPAsync(runningSPPresets, req);
				await pla.ComputeCAsync(runningCPresets, req);
			}
			await UsedSSPresets.SyncCollectionAsync(runningSSPresets);
			await UsedSPPresets.SyncCollectionAsync(runningSPPresets);
			await UsedCPresets.SyncCollectionAsync(runningCPresets);

			// Include Overhangs
			runningSSPresets.Add(Overhangs);
			// Overhangs is appended only after UsedSSPresets is synced, and PreparationArea after
			// that. So the plain collection has neither, the second has Overhangs, and the third
			// has both.
			await UsedSSPresetsWithOverhangs.SyncCollectionAsync(runningSSPresets);

			// Include Overhangs and PreparationArea
			runningSSPresets.Add(PreparationArea);
			await UsedSSPresetsWithOverhangsPreparationArea.SyncCollectionAsync(runningSSPresets);
		}

		public async Task ComputeSPAsync(SupportStructuresRequest req) {
			var runningSPPresets = new List<SupportPlatformPreset>();
			foreach (var pla in Platforms.Source)
				await pla.ComputeSPAsync(runningSPPresets, req);
			await UsedSPPresets.SyncCollectionAsync(runningSPPresets);
		}

		public async Task ComputeCAsync(SupportStructuresRequest req) {
			var runningCPresets = new List<CarvingPreset>();
			foreach (var pla in Platforms.Source)
				await pla.ComputeCAsync(runningCPresets, req);
			await UsedCPresets.SyncCollectionAsync(runningCPresets);
		}

		public async Task UpdateMaterialsAsync() {
			var preset = await UsedSSPresets.FromUIAsync();
			foreach (var pla in Platforms.Source)
				pla.UpdateMaterials(preset);
		}

		public void MarkToUpdate() {
			foreach (var pla in Platforms.Source)
				pla.MarkToUpdate();
		}

		public async Task ForceToUpdateAsync() {
			foreach (var pla in Platforms.Source)
				await pla.ForceToUpdateAsync();
		}

		/// <summary>
		/// Clears the preset remapping and sets the overhang and stability flags to true before
		/// platforms delete their supports. The collections end in the state ComputeAllAsync gives
		/// with no platform presets: empty, Overhangs, and Overhangs plus PreparationArea.
		/// </summary>
		public async Task DeleteAllSupportsAsync(SupportStructuresRequest req) {
			lock (_remappingPresets) {
				_remappingPresets.Clear();
			}
			HasUnsupportedOverhangs.Set(true);
			ModifiedOverhangPointsSet.Set(true);
			ModifiedStabilitiesPointsSet.Set(true);
			foreach (var pla in Platforms.Source)
				await pla.DeleteAllSupportsAsync(req);
			StyleManager.Instance.ClearInfoMappings();
			await UsedSSPresets.UIClearAsync();
			await UsedSPPresets.UIClearAsync();
			await UsedCPresets.UIClearAsync();
			await UsedSSPresetsWithOverhangs.UIClearAsync();
			await UsedSSPresetsWithOverhangs.UIAddAsync(Overhangs);
			await UsedSSPresetsWithOverhangsPreparationArea.UIClearAsync();
			await UsedSSPresetsWithOverhangsPreparationArea.UIAddAsync(Overhangs);
			await UsedSSPresetsWithOverhangsPreparationArea.UIAddAsync(PreparationArea);
		}

		public void SetPresetToDefault() {
			foreach (var pla in Platforms.Source)
				pla.SetPresetToDefault();
		}

		/// <summary>
		/// When old is given under a different name, _remappingPresets is rebuilt under its lock so
		/// that names leading to the old name now lead to the new one.
		/// </summary>
		public async Task PatchAsync(SupportStructurePreset? old, SupportStructurePreset @new) {
			HighlightPreset.Set(@new.Name);
			var unlocked = await SupportStructurePresetManager.Instance.GetUnlockedData();
			UnlockedPresets.SyncCollection(unlocked);
			if (old is not null) {
				if (!string.Equals(old.Name, @new.Name)) {
					var newPairs = new Dictionary<string, string>();
					bool found = false;
					lock (_remappingPresets) {
						// Search _remappingPresets such that old.Name == pair.Value
						foreach (var pair in _remappingPresets) {
							// A pair keyed by the old name is replaced by one running from the end
							// of its chain to the new name. It is skipped when that end already is
							// the new name.
							if (string.Equals(pair.Key, old.Name)) {
								var mapTo = pair.Value;
								while (_remappingPresets.ContainsKey(mapTo)) // <- there could be a deep chain of pairs
									mapTo = _remappingPresets[mapTo];
								if (!string.Equals(mapTo, @new.Name))
									newPairs.Add(mapTo, @new.Name);
								found = true;
							}
							else if (string.Equals(pair.Value, old.Name)) {
								// Example: with A → B, renaming B to C yields A → C. A pair that
								// would map the new name to itself is dropped.
								if (!string.Equals(pair.Key, @new.Name))
									newPairs.Add(pair.Key, @new.Name);
								found = true;
							}
							else {
								newPairs.Add(pair.Key, pair.Value);
							}
						}
						_remappingPresets.Clear();
						foreach (var pair in newPairs) {
							_remappingPresets.Add(pair.Key, pair.Value);
						}
						// Add if not found
						if (!found) {
							// When no pair mentions the old name, old → new is recorded directly.
							_remappingPresets.Add(old.Name, @new.Name);
						}
					}
				}
			}
			// Platforms are patched even when old is null or the name is unchanged.
			foreach (var pla in Platforms.Source)
				pla.Patch(old, @new);
		}

		/// <summary>
		/// Works like the support-structure overload, but without highlighting or remapping.
		/// </summary>
		public async Task PatchAsync(SupportPlatformPreset? old, SupportPlatformPreset @new) {
			var unlocked = await SupportPlatformPresetManager.Instance.GetUnlockedData();
			UnlockedSPPresets.SyncCollection(unlocked);
			foreach (var pla in Platforms.Source)
				pla.Patch(old, @new);
		}

		public async Task PatchAsync(CarvingPreset? old, CarvingPreset @new) {
			var unlocked = await CarvingPresetManager.Instance.GetUnlockedData();
			UnlockedCPresets.SyncCollection(unlocked);
			foreach (var pla in Platforms.Source)
				pla.Patch(old, @new);
		}

		/// <summary>
		/// Acts only for rectangular layouts outside import, and only for items without a balancing
		/// mass. Assigning moves files from the watched folder to the working folder; unassigning
		/// moves them back.
		/// </summary>
		public async Task MoveFilesAsync(PrintStudioItem pi, bool assign) {
			if (!Rectangular.Value || AfterImport.Value || pi.BalancingMass.Value is not null)
				return;

			var fromFolder = await (assign ? PrintStudioStatics.GetWatchedFolderAsync() : PrintStudioStatics.GetWorkingFolderAsync());
			var toFolder = await (assign ? PrintStudioStatics.GetWorkingFolderAsync() : PrintStudioStatics.GetWatchedFolderAsync());
			// In both directions this ends up as the watched folder.
			var ignoreFolder = assign ? fromFolder : toFolder;
			// Nothing moves when both folders resolve to the same path, compared ignoring case.
			if (string.Equals(fromFolder.Path, toFolder.Path, StringComparison.OrdinalIgnoreCase))
				return;

			// The item's main file and its companion files move together (see ReplaceFileClosure).
			var closure = new ReplaceFileClosure { pi = pi, fromFolder = fromFolder, owner = this, ignoreFolder = ignoreFolder, toFolder = toFolder, assign = assign };
			await InSafeSectionAsync(closure.MoveFilesAsync);
		}

		public async Task UpdateRingsAsync() {
			foreach (var pla in Platforms.Source)
				await pla.UpdateRingsAsync(true);
		}

		/// <summary>
		/// Returns mat when it is known for the current mode, otherwise an empty string.
		/// </summary>
		public string ValidateMaterial(string mat) {
			if (Rectangular.Value) {
				var appMode = PrintingWTDLPL.Transform(Resources.AppModeProperty.Value).ToString();
				var wt = PrintingWTDLPL.Instance.Item?
					.GetWorkTypes()
					.Where(wt => string.Equals(wt.ShortName, appMode, StringComparison.OrdinalIgnoreCase));
				var materials = wt?.SelectMany(p => p.GetMaterialsAssociated()).Distinct();
				// "is not false" also returns empty when no work types are available (null). All
				// is true for an empty material set, so that case returns empty too.
				if (materials?.All(m => !string.Equals(m.DisplayName, mat)) is not false)
					return string.Empty;
			}
			else {  // 'Molding'
				// Molding mode accepts mat only when Traverse finds it, signalled by a non-null
				// Item1.
				var tuple = MoldingWTDLPL.Instance.Traverse(mat);
				if (tuple.Item1 is null)
					return string.Empty;
			}
			return mat;
		}
	}
}
