/*
 * Holds up to 28 tooth renderers, seven per quadrant, with each tooth's file path, load-time and
 * current local matrices and an optional EditableTeethmaster record per slot. InitializeAsync
 * empties every slot and fills each one through LoadToothAsync, which searches teethmaster entries
 * and several folders for mesh, XML and matrix files. It then starts collision and
 * gingiva-deformation analysis. Tooth moves rerun collision tests and, with Symmetry on, are
 * mirrored onto the same-file partner across the midline. Save, lock and restore methods turn
 * World matrices into local ones against the jaw matrices and write them out. The static
 * AsyncLocks LockG and DeformerG guard the shared collections.
 */
using Core3D_WinRT;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.LibraryReaders;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.Popups;
using Dental.VisLib.Core;
using Dental.VisLib.LibraryReaders.Items;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using Nito.AsyncEx;
using System.Collections.Immutable;
using System.Drawing;
using System.Linq;
using System.Numerics;
using System.Xml.Linq;

using Color = System.Drawing.Color;

using static Dental.VisLibPP.Extensions2;

namespace Dental.VisLib.Renderer;

public partial class Teeth
{
    /// <summary>
    /// Optional per-slot record of file path and matrix. The constructor registers this set as its
    /// TeethSet, and most uses go through a null-conditional access.
    /// </summary>
    readonly protected EditableTeethmaster Teethmaster;
    /// <summary>
    /// Count of non-null slots. The chain built in the constructor keeps it current, and
    /// DisposeCoreAsync and InitializeAsync also set it to 0 directly.
    /// </summary>
    public readonly Property<int> LoadedTeeth;

    protected readonly D3DApp Target;

    /// <summary>
    /// One deformer per gingiva object, guarded by DeformerG. BeginDeformationsAsync(gingiva) fills
    /// it, and the EndDeformationsAsync overloads empty it.
    /// </summary>
    readonly private Dictionary<eDentalObject, GingivaDeformer> _gingivaDeformers = new();

    /// <summary>
    /// Renderers whose collideable meshes have been requested: every member of every candidate pair
    /// of a loaded interactive tooth. ComputeCollidableTeeth rebuilds the set and
    /// EndCollisionsAsync releases it.
    /// </summary>
    readonly private HashSet<RendererBase> _collidableTeeth = new();

    /// <summary>
    /// Pairs whose overlap passed CollisionThreshold. ComputeCollisionsAsync drops the pairs of the
    /// renderer that moved before CollideTeethPairAsync adds new ones, so the list holds the latest
    /// result for each tested renderer.
    /// </summary>
    readonly private List<TeethPair> _collisions = new();

    /// <summary>
    /// Colliders registered from outside. EnumerateCollisionPairs pairs opposite-side ones with
    /// teeth of the other jaw and same-side ones with teeth of the same jaw.
    /// </summary>
    readonly private HashSet<RendererBase> _collisionsAddonOppositeSide = new();
    readonly private HashSet<RendererBase> _collisionsAddonSameSide = new();

    /// <summary>
    /// Recomputed on each read; a renderer that sits in both sets appears once.
    /// </summary>
    private IEnumerable<RendererBase> CollisionsAddon => _collisionsAddonOppositeSide.Union(_collisionsAddonSameSide);

    /// <summary>
    /// Switch read by ComputeCollisionsAsync and ComputeCollidableTeeth. InitializeAsync turns it
    /// off while loading and restores it afterwards.
    /// </summary>
    protected bool CollisionAnalysis = true;

    public bool ExtCollisionAnalysis => CollisionAnalysis;

    /// <summary>
    /// One entry per slot: null for an empty slot, otherwise the negation of the tooth's Unused
    /// flag. LoadToothAsync and DeleteToothAsync set it, and DisposeCoreAsync and InitializeAsync
    /// reset it to null.
    /// </summary>
    public readonly ImmutableArray<Property<bool?>> TeethState;

    /// <summary>
    /// Source and destination both start at the given folder; LoadToothAsync and
    /// ExternalizeFilePathsAsync may later move them to the library root. Every derived property
    /// built here reads AllTeeth.Version first, so replacing a slot re-evaluates it.
    /// </summary>
    public Teeth(LTSFolder path, D3DApp target, EditableTeethmaster teethmaster)
    {
        LoadedTeeth = new(TypeSafeChain.Get<int>(c =>
        {
            // capture dependencies
            AllTeeth.Version.ChainValue(c);

            // Example: teeth loaded in slots for 11, 12 and 21 give 3.
            return AllTeeth.Sum(r => r != null ? 1 : 0);
        }));

        _source = path;
        _destination = path;
        Target = target;
        Teethmaster = teethmaster;

        // A change runs AfterSymmetryChangedAsync, which acts only when the value becomes true.
        Symmetry = new(new AsyncPropertyCA<bool>(AfterSymmetryChangedAsync, null, false, false));

        // Pushes the new value to every loaded tooth; teeth loaded later copy SnapToObject.Value
        // in LoadToothAsync.
        SnapToObject = new(new PropertyCA<bool>((enforce, code, self) =>
        {
            var snap = self.Value;

            // Synchronous Lock inside a non-async callback, so whoever changes SnapToObject must
            // not already hold LockG.
            using (LockG.Lock())
            {
                foreach (var t in AllTeeth.ToArray())
                {
                    if (t != null)
                        t.SnapToObject = snap;
                }
            }
        }, null, false));

        // While Edited is true and messages aren't suppressed, a saving-required popup is shown
        // and its id kept in _editedPopupID; otherwise that popup is removed through the id.
        Edited = new(new PropertyCA<bool>(() =>
        {
            if (Edited.Value && !_suppressMessages)
                _editedPopupID = D3DApp.AddPopup(Resources.GetString("ToothManager_SavingRequired"), -1);
            else
                D3DApp.RemovePopup(ref _editedPopupID);

            // A null tooth argument marks this set-level change, unlike the per-tooth changes
            // forwarded in LoadToothAsync. The second delegate turns a requested true into false
            // while the teethmaster is flagged empty.
            OnEditedChanged(null);
        }, (value, self) => value && !(teethmaster?.EmptyTeethmaster ?? false), false));

        if (Teethmaster != null)
            Teethmaster.TeethSet = this;

        // 28 handles, one per AllTeeth slot.
        var states = new Property<bool?>[28];
        for (var i = 0; i < states.Length; i++)
            states[i] = new Property<bool?>();

        TeethState = ImmutableArray.Create(states);

        // Reads each tooth's Edited through the chain, so a change on a single tooth also
        // re-evaluates this property.
        AnyToothEdited = new(TypeSafeChain.Get<bool>(c =>
        {
            AllTeeth.Version.ChainValue(c);

            return AllTeeth.Any(r => r != null && r.Edited.ChainValue(c));
        }));

        // Same pattern as AnyToothEdited, over WithHoles.
        AnyToothWithHoles = new(TypeSafeChain.Get<bool>(c =>
        {
            AllTeeth.Version.ChainValue(c);

            return AllTeeth.Any(r => r != null && r.WithHoles.ChainValue(c));
        }));

        // Highest position (1 to 7) among modified teeth in slots 0 to 13, which are sides 1 and
        // 2; 0 when none is modified. Example: modified teeth 13 and 25 give 5.
        MaxNumberModifiedUpperTooth = new(TypeSafeChain.Get<int>(c =>
        {
            AllTeeth.Version.ChainValue(c);

            var max = 0;
            var index = 0;
            for (var side = 1; side <= 2; ++side)
            {
                for (var tooth = 1; tooth <= 7; ++tooth)
                {
                    var t = AllTeeth[index++];
                    if (t != null && t.IsModified.ChainValue(c))
                        max = Math.Max(max, tooth);
                }
            }

            return max;
        }));

        // Same scan from slot 14, covering the lower sides 3 and 4.
        MaxNumberModifiedLowerTooth = new(TypeSafeChain.Get<int>(c =>
        {
            AllTeeth.Version.ChainValue(c);

            var max = 0;
            var index = 14;
            for (var side = 1; side <= 2; ++side)
            {
                for (var tooth = 1; tooth <= 7; ++tooth)
                {
                    var t = AllTeeth[index++];
                    if (t != null && t.IsModified.ChainValue(c))
                        max = Math.Max(max, tooth);
                }
            }

            return max;
        }));

        // A change reapplies interactivity to every slot through UpdateEditingStateAsync.
        Editable = new(new AsyncPropertyCA<bool>(UpdateEditingStateAsync, null, true, false));

        // True as soon as a loaded tooth has an empty counterpart across the midline of its jaw,
        // or a counterpart loaded from a different file path (compared case-insensitively).
        IsTeethmasterAsymmetric = new(TypeSafeChain.Get<bool>(c =>
        {
            AllTeeth.Version.ChainValue(c);

            var index = 0;
            for (var side = 1; side <= 4; ++side)
            {
                for (var tooth = 1; tooth <= 7; ++tooth)
                {
                    var t = AllTeeth[index++];

                    if (t != null)
                    {
                        // Swaps side 1 with 2 and 3 with 4. Example: side 3 tooth 4 gives oSide 4
                        // and oIndex 3 + 21 = 24.
                        var oSide = ((side - 1) ^ 1) + 1;
                        var oIndex = tooth - 1 + 7 * (oSide - 1);

                        var oT = AllTeeth[oIndex];

                        if (oT == null)
                            return true;

                        // The indexer throws for a renderer without an entry; LoadToothAsync adds
                        // a path for every tooth it installs.
                        if (!string.Equals(_filePaths[t], _filePaths[oT], StringComparison.OrdinalIgnoreCase))
                            return true;
                    }
                }
            }

            return false;
        }));
    }

    private async Task EndCollisionsAsync()
    {
        using (await LockG.LockAsync())
        {
            foreach (var tooth in AllTeeth.ToArray())
                if (tooth != null)
                    await tooth.Colliding.SetAsync(false);

            foreach (var tooth in CollisionsAddon.Union(_patchSameSide.Values))
                await tooth.Colliding.SetAsync(false);

            _collisions.Clear();

            // Object handles are gathered before the sets are cleared because the release call at
            // the end needs them.
            var dobs = _collidableTeeth.Select(t => t.CurrentDentalObject).ToList();
            _collidableTeeth.Clear();

            foreach (var r in CollisionsAddon)
                dobs.Add(r.CurrentDentalObject);

            _collisionsAddonOppositeSide.Clear();
            _collisionsAddonSameSide.Clear();

            _patchSameSide.Clear();
            // Bumped so dependants of the version property see that the patch map was emptied.
            _patchSameSideVersion.Set(_patchSameSideVersion.Value + 1);

            await Tools.ReleaseCollideableMeshes(dobs).WaitUntilFinished();
        }

        // The summary flags are reset after the lock is released.
        HasCollidingUpperJawTeeth.Set(false);
        HasCollidingLowerJawTeeth.Set(false);
        HasCollidingUpperTeeth.Set(false);
        HasCollidingLowerTeeth.Set(false);
        HasCollidingUpperTeethLowerJaw.Set(false);
        HasCollidingLowerTeethUpperJaw.Set(false);
    }
    /// <summary>
    /// Releases one renderer's collideable mesh. It does nothing for null or for a renderer that
    /// was never made collidable, and it leaves recorded pairs and add-on sets alone.
    /// </summary>
    private async Task EndCollisionsAsync(RendererBase? t)
    {
        if (t == null) return;
        using (await LockG.LockAsync())
        {
            if (!_collidableTeeth.Contains(t)) return;

            var dobs = t.CurrentDentalObject;
            _collidableTeeth.Remove(t);

            await Tools.ReleaseCollideableMeshes([dobs]).WaitUntilFinished();
        }
    }

    /// <summary>
    /// Requests collideable meshes for all collidable teeth and all add-on colliders with cell size
    /// TeethCollisionCellsize, then waits for every request.
    /// </summary>
    private async Task BeginCollisionsAsync()
    {
        // write into _collidableTeeth 
        ComputeCollidableTeeth();

        // ComputeCollidableTeeth takes LockG synchronously, so it runs before this async hold.
        // Called inside it, it would wait on a lock this method already holds.
        using (await LockG.LockAsync())
        {
            var tasks = _collidableTeeth
                .Select(t => Tools.RequestCollideableMeshAsync(t.CurrentDentalObject, TeethCollisionCellsize, -0.2f, true));

            await tasks
                .Union(CollisionsAddon.Select(r => Tools.RequestCollideableMeshAsync(r.CurrentDentalObject, TeethCollisionCellsize, -0.2f, true)))
                .WhenAllNonNull();
        }
    }

    /// <summary>
    /// Returns at once when the value is unchanged, so repeated calls neither re-request nor
    /// release meshes.
    /// </summary>
    public async Task SetExtCollisionAnalysisAsync(bool value)
    {
        if (value == CollisionAnalysis) return;

        CollisionAnalysis = value;
        if (value)
            await BeginCollisionsAsync();
        else
            await EndCollisionsAsync();
    }

    /// <summary>
    /// Static, so every Teeth instance shares one lock over AllTeeth and the collision collections.
    /// Nito's AsyncLock isn't reentrant, so code holding it must not take it again.
    /// </summary>
    protected readonly static AsyncLock LockG = new();
    /// <summary>
    /// Incremented whenever the patch map is emptied or gains an entry.
    /// </summary>
    readonly private Property<int> _patchSameSideVersion = new();
    /// <summary>
    /// Maps a dental object to the renderer recorded in its place when it collides with a tooth of
    /// the same jaw; AddPatch fills it.
    /// </summary>
    readonly private Dictionary<eDentalObject, RendererBase> _patchSameSide = new();
    /// <summary>
    /// Mesh path per tooth: first as found at load time, then relative to the library root after
    /// ExternalizeFilePathsAsync. Equal paths, compared case-insensitively, mark mirror partners.
    /// </summary>
    readonly private Dictionary<EditableMeshRenderer, string> _filePaths = new(28);
    /// <summary>
    /// Current local matrix per tooth, updated when edits are locked in;
    /// ComputeGlobalTransformation builds World from it.
    /// </summary>
    protected readonly Dictionary<EditableMeshRenderer, Matrix4x4> LocalTransformations = new(28);
    /// <summary>
    /// Matrix each tooth had when loaded; ComputeDefaultTransformation uses it to place gingiva
    /// curves.
    /// </summary>
    protected readonly Dictionary<EditableMeshRenderer, Matrix4x4> DefaultTransformations = new(28);

    /// <summary>
    /// Null marks an empty slot. Example: tooth 23 (side 2, position 3) lives in slot 9.
    /// </summary>
    protected readonly ObservableArray<EditableMeshRenderer?> AllTeeth = new(28);
    private LTSFolder? _destination;
    private bool _showLJ = true;
    private bool _showUJ = true;
    /// <summary>
    /// When true, slots use the fixed Mapping handles; otherwise LoadToothAsync creates a new core
    /// object per tooth.
    /// </summary>
    protected bool FixedHandles = true;
    /// <summary>
    /// The fixed tooth objects by slot, index tooth - 1 + 7 * (side - 1); side and tooth give the
    /// tooth number, e.g. side 2 tooth 3 is tooth 23.
    /// </summary>
    protected static readonly eDentalObject[] Mapping =
    [
        eDentalObject.Tooth11_UMesh, eDentalObject.Tooth12_UMesh, eDentalObject.Tooth13_UMesh, eDentalObject.Tooth14_UMesh, eDentalObject.Tooth15_UMesh, eDentalObject.Tooth16_UMesh, eDentalObject.Tooth17_UMesh,
        eDentalObject.Tooth21_UMesh, eDentalObject.Tooth22_UMesh, eDentalObject.Tooth23_UMesh, eDentalObject.Tooth24_UMesh, eDentalObject.Tooth25_UMesh, eDentalObject.Tooth26_UMesh, eDentalObject.Tooth27_UMesh,
        eDentalObject.Tooth31_UMesh, eDentalObject.Tooth32_UMesh, eDentalObject.Tooth33_UMesh, eDentalObject.Tooth34_UMesh, eDentalObject.Tooth35_UMesh, eDentalObject.Tooth36_UMesh, eDentalObject.Tooth37_UMesh,
        eDentalObject.Tooth41_UMesh, eDentalObject.Tooth42_UMesh, eDentalObject.Tooth43_UMesh, eDentalObject.Tooth44_UMesh, eDentalObject.Tooth45_UMesh, eDentalObject.Tooth46_UMesh, eDentalObject.Tooth47_UMesh,
    ];
    /// <summary>
    /// Folder searched for mesh, XML and TFM files alongside _destination, which is where TFM files
    /// are written.
    /// </summary>
    private LTSFolder _source;
    /// <summary>
    /// Jaw matrices from the teethmaster or the occlusion TFM files, or identity when neither
    /// exists. Each is appended after a tooth's local matrix.
    /// </summary>
    private Matrix4x4? _upperM;
    private Matrix4x4? _lowerM;

    /// <summary>
    /// Re-tests one moved renderer against its candidate partners, then rebuilds all Colliding
    /// flags and summary properties from the full pair list. It returns early for null, when
    /// analysis is off, when the renderer isn't interactive, or when no slot is loaded.
    /// </summary>
    private async Task ComputeCollisionsAsync(RendererBase? source, bool cancellable = true)
    {
        if (source == null) return;

        if (!ExtCollisionAnalysis) return;
        if (!source.IsInteractive.Value) return;

        using (await LockG.LockAsync())
        {
            if (AllTeeth.All(t => t == null)) return;

            // forget the current collions with (upper/lower changed)
            _collisions.RemoveAll(t => t.First == source || t.Second == source);

        }

        // Runs outside LockG because CollideTeethPairAsync takes the lock itself to record each
        // hit. Every slot's candidate list is walked, but only pairs that contain source are
        // tested.
        for (var toothA = 0; toothA < 28; toothA++)
        {
            await CollideToothAsync(toothA, source, cancellable);
        }

        bool hasCollidingUpperJawTeeth = false;
        bool hasCollidingLowerJawTeeth = false;

        bool hasCollidingUpperTeeth = false;
        bool hasCollidingLowerTeeth = false;

        bool hasCollidingUpperTeethLowerJaw = false;
        bool hasCollidingLowerTeethUpperJaw = false;

        using (await LockG.LockAsync())
        {
            var allTeeth = AllTeeth.ToArray();

            for (var toothA = 0; toothA < allTeeth.Length; toothA++)
            {
                var t = allTeeth[toothA];

                if (t == null) continue;

                // A renderer that is in no recorded pair gets Colliding cleared. If IsVisible is
                // false it is redrawn with Style.Invisible, since being in a collision can keep a
                // hidden jaw's tooth shown.
                bool find = false;

                foreach (var collision in _collisions)
                {
					find |= (t == collision.First);
					find |= (t == collision.Second);
				}

                if (!find)
                {
					var shouldHide = !t.IsVisible;

					await t.Colliding.SetAsync(false);

                    if (shouldHide)
						await t.RefreshToStyle(Style.Invisible, true);
				}
            }

            foreach (var r in CollisionsAddon.Union(_patchSameSide.Values))
            {
                bool find = false;

                foreach (var collision in _collisions)
                {
                    find |= (r == collision.First);
                    find |= (r == collision.Second);
                }

                if (!find)
                {
                    var shouldHide = !r.IsVisible;

                    await r.Colliding.SetAsync(false);

                    if (shouldHide)
                        await r.RefreshToStyle(Style.Invisible, true);
                }
            }

            // Both partners of every pair are flagged Colliding. Two teeth set the same-jaw tooth
            // flags. A tooth against a non-tooth renderer is classified by the jaws of both
            // objects; for example, an upper tooth against a lower-jaw collider sets
            // HasCollidingUpperTeethLowerJaw.
            foreach (var collision in _collisions)
            {
                await collision.First.Colliding.SetAsync(true);
                await collision.Second.Colliding.SetAsync(true);

                if (collision.First is EditableMeshRenderer)
                {
                    if (collision.Second is EditableMeshRenderer)
                    {
                        if (collision.First.CurrentDentalObject.IsUpper() && collision.Second.CurrentDentalObject.IsUpper())
                            hasCollidingUpperTeeth = true;

                        if (collision.First.CurrentDentalObject.IsLower() && collision.Second.CurrentDentalObject.IsLower())
                            hasCollidingLowerTeeth = true;
                    }
                    else
                    {
                        if (collision.First.CurrentDentalObject.IsUpper() && collision.Second.CurrentDentalObject.IsUpper())
                            hasCollidingUpperJawTeeth = true;

                        if (collision.First.CurrentDentalObject.IsLower() && collision.Second.CurrentDentalObject.IsLower())
                            hasCollidingLowerJawTeeth = true;

                        if (collision.First.CurrentDentalObject.IsUpper() && collision.Second.CurrentDentalObject.IsLower())
                            hasCollidingUpperTeethLowerJaw = true;

                        if (collision.First.CurrentDentalObject.IsLower() && collision.Second.CurrentDentalObject.IsUpper())
                            hasCollidingLowerTeethUpperJaw = true;
                    }
                }
            }
        }

        // Published after the lock is released. Every flag is overwritten, so one whose last pair
        // disappeared drops back to false.
        HasCollidingUpperJawTeeth.Set(hasCollidingUpperJawTeeth);
        HasCollidingLowerJawTeeth.Set(hasCollidingLowerJawTeeth);
        HasCollidingUpperTeeth.Set(hasCollidingUpperTeeth);
        HasCollidingLowerTeeth.Set(hasCollidingLowerTeeth);
        HasCollidingUpperTeethLowerJaw.Set(hasCollidingUpperTeethLowerJaw);
        HasCollidingLowerTeethUpperJaw.Set(hasCollidingLowerTeethUpperJaw);
    }
    /// <summary>
    /// Tests all candidate pairs of one slot in parallel; pairs without source return without work.
    /// Source's matrix conversion is set before its Ext matrices are read in each pair test.
    /// </summary>
    private async Task CollideToothAsync(int toothA, RendererBase source, bool cancellable = false)
    {
        source.SetMatrixConversion(0f);

        await EnumerateCollisionPairs(toothA)
            .Select(pair => CollideTeethPairAsync(source, pair.First, pair.Second, cancellable))
            .WhenAllNonNull();
    }

    /// <summary>
    /// m maps the other renderer's object space into source's object space: System.Numerics
    /// multiplies row vectors, so a point passes through another.ExtFromObjectToScreen first. A
    /// fast test gates the full test, and only the full test's colliding fractions decide.
    /// </summary>
    private async Task CollideTeethPairAsync(RendererBase source, RendererBase tA, RendererBase tB, bool cancellable = false)
    {
        if (tA == source || tB == source)
        {
            var another = tA == source ? tB : tA;

            another.SetMatrixConversion(0f);
            var m = another.ExtFromObjectToScreen * source.ExtFromScreenToObject;

            var fast = await Tools.CollideMeshesFast(source.CurrentDentalObject, another.CurrentDentalObject, m, cancellable);

            if (fast.Cancelled) return;

            if (fast.FastCollisionResult)
            {
                var slow = await Tools.CollideMeshes(source.CurrentDentalObject, another.CurrentDentalObject, m, cancellable);

                // Either fraction is enough. With CollisionThreshold 0.01, fractions 0.005 and
                // 0.02 record a pair, while 0.005 and 0.008 don't.
                if (slow.CollidingFraction1 > CollisionThreshold || slow.CollidingFraction2 > CollisionThreshold)
                {
                    using (await LockG.LockAsync())
                    {
                        var patchKey = tB.CurrentDentalObject;

                        if (!patchKey.HasFlag(eDentalObject.DentalImplantAssembly) && _patchSameSide.ContainsKey(patchKey))
                        {
                            var other = tA.CurrentDentalObject;

                            if (other.IsLower() && patchKey.IsLower() || other.IsUpper() && patchKey.IsUpper())
                                tB = _patchSameSide[patchKey];
                        }

                        _collisions.Add(new TeethPair(tA, tB));
                    }
				}
            }
        }
    }

    /// <summary>
    /// Rebuilds _collidableTeeth from the candidate pairs of every loaded interactive tooth,
    /// add-ons included. It takes LockG synchronously, so callers must not hold it.
    /// </summary>
    private void ComputeCollidableTeeth()
    {
        if (!ExtCollisionAnalysis) return;

        using (LockG.Lock())
        {
            if (AllTeeth.All(t => t == null)) return;

            _collidableTeeth.Clear();
          
            for (var toothA = 0; toothA < 28; toothA++)
            {
                var tA = AllTeeth[toothA];

                if (tA == null) continue;
                if (!tA.IsInteractive.Value) continue;

                foreach (var pair in EnumerateCollisionPairs(toothA))
                {
                    _collidableTeeth.Add(pair.First);
                    _collidableTeeth.Add(pair.Second);
                }
            }
        }
    }
	
	public async Task ShowCollisionAddonAsync()
	{
		foreach (var r in CollisionsAddon.Union(_patchSameSide.Values))
			await r.RefreshToStyle(new Style());
	}

	/// <summary>
	/// Yields the candidate pairs that start at slot toothA. Tooth partners come only from higher
	/// slots, so each tooth pair is produced once; the add-on colliders that fit toothA's jaw
	/// follow. Tooth pairs are yielded only when both slots are loaded.
	/// </summary>
	private IEnumerable<TeethPair> EnumerateCollisionPairs(int toothA)
    {
        int sideA = toothA / 7;
        // Swaps quadrant indices 2 and 3, so quadrants 1, 2, 3 and 4 map to 0, 1, 3 and 2. The
        // antagonist quadrant on the same side (1 and 4, 2 and 3) is then always 2 away.
        if (sideA >= 2) sideA ^= 1;

        int posA = toothA % 7;

        for (int toothB = toothA + 1; toothB < 28; toothB++)
        {
            int sideB = toothB / 7;
            if (sideB >= 2) sideB ^= 1;

            int posB = toothB % 7;

            bool test = false;

            // A difference of 0 (same quadrant) or 2 (antagonist on the same side) pairs
            // neighbours within one position. A difference of 1 or 3 (across the midline or
            // diagonal) pairs only the two central teeth. Example: slot 2 (13) and slot 23 (43)
            // pair, slot 0 (11) and slot 7 (21) pair, slot 1 (12) and slot 8 (22) don't.
            switch (Math.Abs(sideA - sideB))
            {
                case 0:
                case 2:
                    test = Math.Abs(posA - posB) <= 1;
                    break;

                case 1:
                case 3:
                    test = (posA == 0) && (posB == 0);
                    break;
            }

            if (test)
            {
                var tA = AllTeeth[toothA];
                var tB = AllTeeth[toothB];

                if (tA != null && tB != null)
                    yield return new TeethPair(tA, tB);
            }
        }

        var tAA = AllTeeth[toothA];

        // Upper slots get lower opposite-side add-ons and upper same-side add-ons; lower slots get
        // the reverse.
        if (sideA is 0 or 1)
        {
            foreach (var othersR in _collisionsAddonOppositeSide)
            {
                if (othersR.CurrentDentalObject.IsLower())
                    yield return new TeethPair(tAA!, othersR);
            }

            foreach (var othersR in _collisionsAddonSameSide)
            {
                if (othersR.CurrentDentalObject.IsUpper())
                    yield return new TeethPair(tAA!, othersR);
            }
        }

        if (sideA is 2 or 3)
        {
            foreach (var othersR in _collisionsAddonOppositeSide)
            {
                if (othersR.CurrentDentalObject.IsUpper())
                    yield return new TeethPair(tAA!, othersR);
            }

            foreach (var othersR in _collisionsAddonSameSide)
            {
                if (othersR.CurrentDentalObject.IsLower())
                    yield return new TeethPair(tAA!, othersR);
            }
        }

    }
    /// <summary>
    /// Affects the saving-required popup on later Edited changes and is copied to each tooth as it
    /// loads; teeth already loaded keep their earlier value.
    /// </summary>
    public bool SuppressMessages
    {
        get => _suppressMessages;
        set => _suppressMessages = value;
    }

    /// <summary>
    /// Bakes the placement of every loaded tooth whose object is listed as retained into its core
    /// object, then merges all teeth into the jaw meshes in the same target space. Returns whether
    /// every bake succeeded.
    /// </summary>
    public async Task<bool> RetainCoreObjectsAsync()
    {
        HashSet<EditableMeshRenderer> objectsToRetain = [];

        var finalTeethUpperJaw = D3DApp.GetUpperRetainedTeeth?.Invoke() ?? [];
        var finalTeethLowerJaw = D3DApp.GetLowerRetainedTeeth?.Invoke() ?? [];

        // Union of both jaws' lists; an unset delegate contributes an empty list.
        var retainDO = finalTeethUpperJaw.Union(finalTeethLowerJaw).ToArray();

        // The lower model scan renderer is preferred and the upper one used when it is missing.
        // The chosen renderer's screen-to-object matrix becomes the target space for both steps
        // below.
        var rMaster = await RendererFactory.GetDentalRendererForAsync(Target, eDentalObject.ModelScanLowerJaw, eDentalObject.ModelScanLowerJaw);
        var rModelScan = await RendererFactory.GetDentalRendererForAsync(Target, eDentalObject.ModelScanUpperJaw, eDentalObject.ModelScanUpperJaw);

        var upperJawModelRenderer = (rMaster ?? rModelScan)!;
        upperJawModelRenderer.SetMatrixConversion(0f);

        var m = upperJawModelRenderer.ExtFromScreenToObject;

        using (await LockG.LockAsync())
        {
            foreach (var t in AllTeeth.ToArray())
            {
                if (t != null && retainDO.Contains(t.CurrentDentalObject))
                {
                    objectsToRetain.Add(t); 
                }
            }
        }

        // True only if every send succeeded; the combine step runs regardless and doesn't change
        // the result.
        bool status = true;

        status &= await objectsToRetain.Select(o => SendToCoreAsync(o, m)).WhenAllNonNull().TotalStatus();

        await CombineTeethIntoTeethmasterAsync(m);

        return status;
    }

    private bool _suppressMessages;

    bool _teethEdited = false;

    /// <summary>
    /// Transforms the tooth's core object by its object-to-screen matrix times m, orients its
    /// normals outward and marks it for saving. The || chain stops at the first failing call, and
    /// then the object is not added to DoSaves. RetainCoreObject is set before any of this.
    /// </summary>
    private static async Task<bool> SendToCoreAsync(EditableMeshRenderer r, Matrix4x4 m)
    {
        if (r == null) return false;

        r.SetMatrixConversion(0f);
        r.RetainCoreObject = true; 

        var src = r.CurrentDentalObject;

        var task = new DispatchedParallelTask(
            t =>
            {
                if (
                    t.FailTaskIf(API.transform(
                        (ulong)src,
                        (r.ExtFromObjectToScreen * m).ToArray()), "transform", src)
                    || t.FailTaskIf(API.orientNormalsOutward(
                        (ulong)src), "orientNormalsOutward", src)
                    || t.FailTaskIf(API.setDoSave(
                        (ulong)src,
                        true), "setDoSave", src)
                    )
                    return;
                t.DoSaves.Add(src);
            },
            new[] { src });

        return await task.WaitUntilFinishedAndReportStatus();
    }

    /// <summary>
    /// Set by SetChangesAsync when it receives a non-empty change list, cleared by InitializeAsync.
    /// </summary>
    public bool TeethEdited => _teethEdited;

    /// <summary>
    /// Clearing Edited first removes the saving popup through its change callback before the teeth
    /// go.
    /// </summary>
    public async Task DisposeAsync()
    {
        Edited.Set(false);
        await DisposeCoreAsync();
    }

    /// <summary>
    /// Deformers and collision meshes are released before the teeth they refer to are disposed.
    /// Each slot is nulled before its renderer is awaited, so the slot no longer offers a renderer
    /// that is being disposed.
    /// </summary>
    public virtual async Task DisposeCoreAsync()
    {
        await EndDeformationsAsync();
        await EndCollisionsAsync();

        using (await LockG.LockAsync())
        {
            for (var index = 0; index < 28; index++)
            {
                var t = AllTeeth[index];

                AllTeeth[index] = null;

                await (t?.DisposeAsync()).AwaitIfNonNull();
            }
        }

        LoadedTeeth.Set(0);
        foreach (var handle in TeethState)
            handle.Set(null);
    }

    public event EventHandler<EditableMeshRenderer?>? EditedChanged;

    /// <summary>
    /// Empty slots are deleted from the teethmaster. Loaded ones write their TFM (only for a
    /// non-empty teethmaster), update their teethmaster entry and save themselves. A failing tooth
    /// is marked edited and failed and the loop carries on. Then the teethmaster is saved, paired
    /// mirrors copy their partner, and Edited ends up equal to the overall failure flag.
    /// </summary>
    public async Task SaveAtOverviewAsync()
    {
        EditableMeshRenderer?[] localTeeth;
        // Works on a snapshot, so the lock isn't held across the file writes.
        using (await LockG.LockAsync()) localTeeth = AllTeeth.ToArray();

        if (28 != localTeeth.Length) return;

        var failure = false;

        var index = 0;

        for (var side = 1; side <= 4; ++side)
        {
            for(var tooth = 1; tooth <= 7; ++tooth)
            {

                var t = localTeeth[index++];

                if (t == null)
                {
                    Teethmaster?.Delete(side, tooth);
                    continue;
                }

                try
                {
                    if (Teethmaster?.EmptyTeethmaster == false)
                        await TFM.WriteAsync(_destination, t.SaveTFMAtFile, LocalTransformations[t]);

                    Teethmaster?.Overwrite(side, tooth, LocalTransformations[t], _filePaths[t]);

                    await t.SaveAsync(false);
                }
                catch
                {
                    t.Edited.Set(true);
                    t.SetFailed(true);
                    failure = true;
                }
            }
        }

        if (Teethmaster != null)
        {

            if (!await Teethmaster.SaveAsync())
                failure = true;

        }

        index = 0;

        for (var side = 1; side <= 4; ++side)
        {
            for (var tooth = 1; tooth <= 7; ++tooth)
            {
                var tA = localTeeth[index++];

                if (tA != null && tA.IsPaired.Value)
                {
                    // Mirror slot in the same jaw. Example: side 3 tooth 5 gives oS 3 and oI 4 +
                    // 21 = 25, the slot of tooth 45.
                    var oS = (side - 1) ^ 1;
                    oS = (oS + 1) - 1;
                    var oT = tooth - 1;
                    var oI = oT + 7 * oS;

                    var tB = localTeeth[oI];

                    if (tB != null && tB.IsPaired.Value)
                    {
                        // Only a partner that is unused or in context takes the copy, so the used
                        // tooth of a pair is the one copied from.
                        if (tB.Unused.Value || tB.Context.Value)
                        {
                            await tB.CopyOfAsync(tA, oI);
                        }
                    }
                    
                }
            }
        }

        // SetFailed shows a popup for success as well as for failure.
        Edited.Set(failure);
        SetFailed(failure);
    }

    /// <summary>
    /// Resets slots, matrices, paths and states, loads the jaw matrices and every slot, rewrites
    /// paths relative to the library root, then starts collisions and deformations and installs the
    /// manipulation callbacks.
    /// </summary>
    public virtual async Task InitializeAsync()
    {
        _teethEdited = false;

        using (await LockG.LockAsync())
        {
            for (var index = 0; index < 28; index++)
            {
                AllTeeth[index] = null;
            }
            LocalTransformations.Clear();
            DefaultTransformations.Clear();
            _filePaths.Clear();
        }

        LoadedTeeth.Set(0);

        foreach (var handle in TeethState)
            handle.Set(null);

        await OnToothObjects.Instance.LoadAsync();

        // Teethmaster matrices come first, then the occlusion TFM files in _source, then identity.
        _lowerM = Teethmaster?.LowerM ?? await TFM.ReadAsync(_source, "TransUKInOcclusion.tfm") ?? Matrix4x4.Identity;
        _upperM = Teethmaster?.UpperM ?? await TFM.ReadAsync(_source, "TransOKInOcclusion.tfm") ?? Matrix4x4.Identity;

        // Both analyses are off while slots load, so LoadToothAsync neither starts a deformer nor
        // runs collision work per tooth. Both are restored and started once for the whole set
        // afterwards.
        var restoreDeformations = DeformationAnalysis;
        var restoreCollisions = CollisionAnalysis;

        DeformationAnalysis = false;
        CollisionAnalysis = false;

        // Reset so that, once a slot loads from a teethmaster path, later teethmaster entries
        // without a path stay empty.
        _preventAutoLoad = false;

        // Viewer and clinic modes load without a substitute folder.
        var subst = Teethmaster?.Path;
        switch (Resources.AppModeProperty.Value)
        {
            case EAppMode.ToothManagerClinic:
            case EAppMode.StudyViewer:
            case EAppMode.StudyViewerRaltarenGDC:

                subst = null;
                break;
        }

        for (var side = 1; side <= 4; ++side)
        {
            for (var tooth = 1; tooth <= 7; ++tooth)
            {
                // justLoad is the negation of Recover: without recovery, teethmaster entries
                // without a file path leave their slot empty.
                await LoadToothAsync(side, tooth, string.Empty, _source, false, !Recover, subst);
            }
        }

        // Makes the loaded paths relative to the library root before analysis starts.
        await ExternalizeFilePathsAsync();

        await EditableMeshRenderer.DropGingivaComputationAsync();

        DeformationAnalysis = restoreDeformations;
        CollisionAnalysis = restoreCollisions;

        await BeginCollisionsAsync();
        await BeginDeformationsAsync();    

        // InstallCallbacks ignores empty slots.
        using (await LockG.LockAsync())
        {
            foreach (var t in AllTeeth.ToArray())
                InstallCallbacks(t);
        }
    }

    /// <summary>
    /// Loads one slot from a chosen file by passing its path relative to the folder two levels up.
    /// Example: ...\Set\UpperJaw\13.stl yields UpperJaw\13.stl; the + 1 skips the separator.
    /// </summary>
    public Task LoadToothAsync(int side, int tooth, LTSFile file)
    {
        var path = file.Path;

        path = Legacy.GetDirectoryName(path);
        path = Legacy.GetDirectoryName(path);

        return LoadToothAsync(side, tooth, file.Path[(path.Length + 1)..], _source, false, !Recover);
    }

    /// <summary>
    /// Adopts new jaw matrices only when the teethmaster has both and at least one differs, then
    /// marks every tooth and the set edited. World matrices aren't recomputed here.
    /// </summary>
    public void UpdateTeethmasterMatrices()
    {
        var lowerM = Teethmaster?.LowerM;
        var upperM = Teethmaster?.UpperM;

        if (!lowerM.HasValue || !upperM.HasValue) return;

        if (lowerM == _lowerM && upperM == _upperM) return;

        _upperM = upperM;
        _lowerM = lowerM;

        using (LockG.Lock())
        {
            foreach (var tooth in AllTeeth.Where(r => r != null))
                tooth!.Edited.Set(true);
        }

        Edited.Set(true);
    }

    /// <summary>
    /// Returns null when the jaw is skipped, no file is found, the editing path check fails or an
    /// exception is logged. A missing library root throws instead, because that check sits before
    /// the try.
    /// </summary>
    protected async Task<EditableMeshRenderer?> LoadToothAsync(int side, int tooth, string stlFileName, LTSFolder source, bool setEditingFlag = false, bool justLoad = true, LTSFolder? substitute = null)
    {
        var libraryRoot = await GetRootLibraryFolderAsync();

        // A substitute outside the root first switches the root to the installed packages folder
        // and, if it is still outside, to the substitute's grandparent. _rootLibraryFolder is
        // static, so the change holds for every instance.
        if (substitute != null && libraryRoot != null)
        {
            if (!DataStorage.IsParentOf(libraryRoot, substitute))
            {
                libraryRoot = _rootLibraryFolder = await DataStorage.GetInstalledPackagesFolderAsync();  
            }

            if (!DataStorage.IsParentOf(libraryRoot, substitute))
            {
                var par = await substitute.GetParentAsync();
                par = par != null ? await par.GetParentAsync() : null;

                if (par != null)
                    libraryRoot = _rootLibraryFolder = par;
            }
        }

        _rootLibraryFolder ??= libraryRoot;

        if (_rootLibraryFolder == null)
            throw new Exception("Teeth *** Cannot initialize library folder.");

        // We need to skip the interactive objects that have colliding objects at the opposite site
        var skipLowerJaw = false;
        var skipUpperJaw = false;

        foreach(var colObj in _collisionsAddonOppositeSide)
        {
            if (colObj.CurrentDentalObject.IsLower())
                skipLowerJaw = true;

            if (colObj.CurrentDentalObject.IsUpper())
                skipUpperJaw = true;

            await colObj.RefreshToStyle(new());
        }

        // Sides 1 and 2 form the upper jaw and sides 3 and 4 the lower.
        if (side <= 2 && skipUpperJaw) return null;

        if (side >= 3 && skipLowerJaw) return null;

        try
        {

            LTSFile? stlFile = null;
			ToothDescriptor? info = null;

            if (Teethmaster != null)
            {
                info = Teethmaster.Query(side, tooth);

                // A teethmaster entry without a file leaves the slot empty when only loading, or
                // once an earlier slot came from a teethmaster path.
                if (info?.FilePath == null)
                {
                    if (justLoad || _preventAutoLoad)
                        return null;
                }

            }

            if (info?.FilePath is string filePath)
            {
                // From here on, entries without a path are not auto-loaded.
                _preventAutoLoad = true;

                // Compressed .stc name of the same file, tried when the listed file is missing.
                string localFilePath = Legacy.GetFilePathWithoutExtension(filePath) + ".stc";

                var am = Resources.AppModeProperty.Value;

                if (await DataStorage.IsFilePresent(_rootLibraryFolder, filePath))
                {
                    string fullPath = DataStorage.MakeFolderPath(_rootLibraryFolder.Path) + filePath;

                    // Accepted only without a source, when the full path contains the source path
                    // case-insensitively, or in clinic mode. Acceptance moves source and _source
                    // to the library root and _destination to the file's grandparent folder.
                    if (source == null || fullPath.ToLowerInvariant().Contains(source.Path.ToLowerInvariant()) || am == EAppMode.ToothManagerClinic)
                    {
                        stlFileName = filePath; // take stl as fallback

                        source = _rootLibraryFolder!;
                        _source = _rootLibraryFolder!;
                        await SetDestinationFromFilePathAsync(fullPath);

                        stlFile = await source.TryGetFileAsync(stlFileName);
                    }
                }
                else if (await DataStorage.IsFilePresent(_rootLibraryFolder, localFilePath))
                {
                    string fullPath = DataStorage.MakeFolderPath(_rootLibraryFolder.Path) + localFilePath;

                    if (source == null || fullPath.ToLowerInvariant().Contains(source.Path.ToLowerInvariant()) || am == EAppMode.ToothManagerClinic)
                    {
                        stlFileName = localFilePath; // stc/ltc as we found it

                        source = _rootLibraryFolder!;
                        _source = _rootLibraryFolder!;
                        await SetDestinationFromFilePathAsync(fullPath);

                        stlFile = await source.TryGetFileAsync(stlFileName);
                    }
                }
            }


            // Fallback search order: _destination, then source, first with the plain name and then
            // with the .stc name. stlFileName keeps the plain form even when the .stc file is
            // found, so XML and TFM names derive from it.
            if (stlFile == null)
            {
                if (Teethmaster != null) Edited.Set(true);
                // If json does not include the filepath
                // We assume it already has been correctly loaded as part of sub folder so building
                // the local file path
                var localPath = stlFileName;

                if (string.IsNullOrEmpty(localPath))
                {
                    // Example: side 1 tooth 3 looks for UpperJaw\3.stl.
                    localPath = $"{(side <= 2 ? "UpperJaw" : "LowerJaw")}\\{tooth}.stl";
                }

                var localPathCompressed = Legacy.GetFilePathWithoutExtension(localPath) + ".stc";

                if (stlFile == null
                    && await DataStorage.IsFilePresent(_destination, localPath))
                {
                    stlFile = await _destination.GetFileAsync(localPath);
                    if (stlFile != null)
                        stlFileName = localPath;
                }

                if (stlFile == null
                    && await DataStorage.IsFilePresent(source, localPath))
                {
                    stlFile = await source.GetFileAsync(localPath);
                    if (stlFile != null)
                        stlFileName = localPath;
                }

                if (stlFile == null
                    && await DataStorage.IsFilePresent(_destination, localPathCompressed))
                {
                    stlFile = await _destination.GetFileAsync(localPathCompressed);
                    if (stlFile != null)
                        stlFileName = localPath;
                }

                if (stlFile == null
                    && await DataStorage.IsFilePresent(source, localPathCompressed))
                {
                    stlFile = await source.GetFileAsync(localPathCompressed);
                    if (stlFile != null)
                        stlFileName = localPath;
                }

                localPath = stlFileName;

                // Reached only when no name was passed in and the first search found nothing.
                if (string.IsNullOrEmpty(localPath))
                {
                    // all teeth of C1 are not select, therefor look also for the old name (also for other folders)
                    localPath = $"{(side <= 2 ? "UpperJaw" : "LowerJaw")}\\{tooth + 10 * side}.stl";

                    localPathCompressed = Legacy.GetFilePathWithoutExtension(localPath) + ".stc";

                    if (stlFile == null
                        && await DataStorage.IsFilePresent(_destination, localPath))
                    {
                        stlFile = await _destination.GetFileAsync(localPath);
                        if (stlFile != null)
                            stlFileName = localPath;
                    }

                    if (stlFile == null
                        && await DataStorage.IsFilePresent(source, localPath))
                    {
                        stlFile = await source.GetFileAsync(localPath);
                        if (stlFile != null)
                            stlFileName = localPath;
                    }

                    if (stlFile == null
                        && await DataStorage.IsFilePresent(_destination, localPathCompressed))
                    {
                        stlFile = await _destination.GetFileAsync(localPathCompressed);
                        if (stlFile != null)
                            stlFileName = localPath;
                    }

                    if (stlFile == null
                        && await DataStorage.IsFilePresent(source, localPathCompressed))
                    {
                        stlFile = await source.GetFileAsync(localPathCompressed);
                        if (stlFile != null)
                            stlFileName = localPath;
                    }
                }
            }

            if (stlFile is LTSFile sFile)
            {
                var filePathXML = Legacy.GetFilePathWithoutExtension(stlFileName) + ".xml";
                var filePathTfm = Legacy.GetFilePathWithoutExtension(stlFileName) + ".tfm";

                if (Teethmaster != null)
                {
                    // Without a teethmaster path, the stored name is the found file's path
                    // relative to _source.
                    if (info?.FilePath == null)
                        stlFileName = stlFile.Path.Replace(_source.Path + "\\", "");
                }

                if (setEditingFlag)
                {
                    // Editing requires source to lie under both the library root and _source. The
                    // stored name then gets source's path relative to the root as a prefix.
                    if (!(DataStorage.IsParentOf(_rootLibraryFolder, source) && DataStorage.IsParentOf(_source, source)))
                    {
                        await MessageBox.ShowOkAsync(Resources.GetString("Message_ToothEditor_ToothPathErrorTitle"),
                                                     Resources.GetString("Message_ToothEditor_ToothPathError"));
                        return null;
                    }

                    var sourcePath = source.Path + "\\";
                    var rootLibraryPath = _rootLibraryFolder.Path + "\\";
                    sourcePath = sourcePath.Replace(rootLibraryPath, string.Empty);
                    stlFileName = sourcePath + stlFileName;
                }

                var newTooth = await Target.GeometryManager.ReadAsync(stlFile.Path, Target, () => new EditableMeshRenderer(Target), false);

                // Side followed by position, e.g. 23.
                newTooth.Name = $"{side}{tooth}";

                eDentalObject toothHandle;

                if (FixedHandles)
                {
                    // Slot order matches AllTeeth, so each slot always gets the same core object.
                    toothHandle = Mapping[tooth - 1 + 7 * (side - 1)];
                }
                else
                {
                    var createdHandle = await Tools.CreateObjectAsync(eDentalObject.MeshRenderer);

                    if (createdHandle.IsNull())
                        return null;

                    toothHandle = createdHandle;
                }

                newTooth.CurrentDentalObject = toothHandle;

                // The uploaded mesh is marked not to be saved; SendToCoreAsync is where saving
                // gets switched on.
                await Tools.UploadMeshToCoreAsync(newTooth, true);
                await Tools.DoNotSave(new[] { toothHandle }).WaitUntilFinished();

                const float editingCelledge = 0.3f;

                // Casts a ray from 0.3 units up the Z axis straight down along -Z onto the mesh.
                // The hit point, if any, becomes LibraryPivotPoint; without a hit the pivot is
                // left as it was.
                var anchor = new DispatchedParallelTaskS<Vector3>(
                    t =>
                    {
                        if (t.FailTaskIf(API.projectOnMesh(
                            (ulong)toothHandle,
                            new Vector3(0f, 0f, editingCelledge).ToArray(),
                            new Vector3(0f, 0f, -1f).ToArray(), out var dist, out var hit), "projectOnMesh", toothHandle))
                            return;

                        t.SetTaskResult(hit.ToVector3());

                    },
                    new[] { toothHandle });

                var lpp = await anchor.WaitUntilFinishedAndGetResult();
                if (lpp != null)
                    newTooth.LibraryPivotPoint = lpp.Value;

                // Dictionary.Add throws for a duplicate key; the renderer was just created, so its
                // key is new.
                _filePaths.Add(newTooth, stlFileName);

                // Slot index handed to the XML parser; equals index computed below.
                var number = tooth - 1 + ((side - 1) * 7);

                var loadedXML = false;

                // XML lookup order: the substitute folder's jaw subfolder, then _destination, then
                // source. The first file that exists and isn't empty wins.
                if (!loadedXML && substitute != null)
                {
                    substitute = await substitute!.TryGetFolderAsync(side <= 2 ? "UpperJaw" : "LowerJaw");
                    if (substitute != null)
                        loadedXML |= await LoadXMLAsync(substitute, Legacy.GetFileName(filePathXML), newTooth, number);
                }

                if (!loadedXML)
                    loadedXML = await LoadXMLAsync(_destination, filePathXML, newTooth, number);

                if (!loadedXML)
                    await LoadXMLAsync(source, filePathXML, newTooth, number);

                // Matrix precedence: teethmaster entry, TFM in _destination, TFM in source, then
                // GetDefaultMatrix. Only a teethmaster matrix leaves the entry unwritten. A TFM
                // marks the set edited, the fallback does so only with a teethmaster, and only the
                // fallback sets OrientationFallback.
                var m = Matrix4x4.Identity;
                var loadedM = false;
                var overwrite = true;

                if (info != null)
                {
                    m *= info.Matrix;
                    loadedM = true;
                    overwrite = false;
                }

                if (!loadedM && await TFM.ReadAsync(_destination, filePathTfm) is Matrix4x4 mA)
                {
                    m *= mA;
                    loadedM = true;
                    Edited.Set(true);
                }

                if (!loadedM && await TFM.ReadAsync(source, filePathTfm) is Matrix4x4 mB)
                {
                    m *= mB;
                    loadedM = true;
                    Edited.Set(true);
                }

                if (!loadedM)
                {
                    m = GetDefaultMatrix(side, tooth);

                    if (Teethmaster != null) Edited.Set(true);
                    newTooth.OrientationFallback = true;
                }
                else
                    newTooth.OrientationFallback = false;

                // Both maps start equal; later edits change LocalTransformations only.
                LocalTransformations.Add(newTooth, m);
                DefaultTransformations.Add(newTooth, m);
                if (overwrite) Teethmaster?.Overwrite(side, tooth, m, _filePaths[newTooth]);

                newTooth.SnapToObject = SnapToObject.Value;
                newTooth.ReferenceDentalObject = side <= 2 ? eDentalObject.MasterModelUpperJaw : eDentalObject.MasterModelLowerJaw;
                newTooth.SaveAtFolder = _destination;
                newTooth.SaveXMLAtFile = Legacy.GetFilePathWithoutExtension(stlFile.Path) + ".xml";
                newTooth.SaveTFMAtFile = Legacy.GetFilePathWithoutExtension(stlFile.Path) + ".tfm";
                newTooth.SaveSTLAtFile = stlFile.Path;
                // Each finished move reruns collision analysis for this tooth.
                newTooth.AfterMovingAsync.Add(async (e) => { await ComputeCollisionsAsync(e); });
                // Manipulations are reported and the tooth flagged modified only while history
                // management is on; SetChangesAsync turns it off during a restore.
                newTooth.AfterManipulated += (s, e) =>
                {
                    if (ExtHistoryManagement)
                    {
                        ManipulatedTooth?.Invoke(this, e);
                        e?.SetModified();
                    }
                };
                newTooth.SelectedByClick.Add(e => SelectedByClick.InvokeAsync(e));

                newTooth.EditedChanged += (s, e) => OnEditedChanged(e);

                // The tooth is placed first so that its gingiva line is computed in place. A tooth
                // that the computation leaves edited marks the set edited.
                if (ComputeGingiva)
                {
                    newTooth.World = ComputeGlobalTransformation(newTooth, side);
                    await newTooth.EnsureGingivaLineExistsAsync(false);
                    if (newTooth.Edited.Value) Edited.Set(true);
                }


                newTooth.SuppressMessages = SuppressMessages;

                await UpdateToothPropertiesAsync(side, tooth, newTooth);

                int index;
                int pairIndex;
                EditableMeshRenderer? oldTooth;
                EditableMeshRenderer? pairedTooth;

                // Installs the tooth and reads the mirror slot under one lock.
                using (await LockG.LockAsync())
                {
                    index = (side - 1) * 7 + tooth - 1;
                    oldTooth = AllTeeth[index];

                    AllTeeth[index] = newTooth;

                    // Keeps the position and swaps side 1 with 2 or 3 with 4. Example: index 9
                    // (tooth 23) pairs with index 2 (tooth 13).
                    var pairSide = (side - 1) ^ 1;

                    pairIndex = index % 7 + pairSide * 7;
                    pairedTooth = AllTeeth[pairIndex];
                }

                switch (Resources.AppModeProperty.Value)
                {
                    case EAppMode.ToothManagerClinic:
                    case EAppMode.StudyViewer:
                    case EAppMode.StudyViewerRaltarenGDC:
                        // In viewer and clinic modes, a mirror loaded from the same STL path makes
                        // both teeth paired: the tooth on side 2 or 3 becomes unused and its
                        // partner used. Different files unpair both.
                        if (pairedTooth != null)
                        {
                            if (string.Equals(newTooth.SaveSTLAtFile, pairedTooth.SaveSTLAtFile, StringComparison.OrdinalIgnoreCase))
                            {
                                var isUpperJaw = (side == 2 || side == 3);
                                await newTooth.Unused.SetAsync(isUpperJaw, fromCode: true);
                                await pairedTooth.Unused.SetAsync(!isUpperJaw, fromCode: true);
                                pairedTooth.IsPaired.Set(true);
                                newTooth.IsPaired.Set(true);
                            }
                            else
                            {
                                await pairedTooth.Unused.SetAsync(false, fromCode: true);
                                await newTooth.Unused.SetAsync(false, fromCode: true);
                                pairedTooth.IsPaired.Set(false);
                                newTooth.IsPaired.Set(false);
                            }
                        }
                        
                        break;
                    // Other modes don't pair: both teeth end up used and unpaired.
                    default:
                        if (pairedTooth != null)
                        {
                            await pairedTooth.Unused.SetAsync(false, fromCode: true);
                            pairedTooth.IsPaired.Set(false);
                        }
                        await newTooth.Unused.SetAsync(false, fromCode: true);
                        newTooth.IsPaired.Set(false);
                        break;
                }
                // An empty mirror slot gets null.
                TeethState[index].Set(!newTooth.Unused.Value);
                TeethState[pairIndex].Set(pairedTooth != null ? !pairedTooth.Unused.Value : default(bool?));

                // The replaced tooth's gingiva deformer is ended, its collision mesh released and
                // the tooth disposed. A deformer for the new tooth's gingiva is started only while
                // deformation analysis is on.
                if (oldTooth != null)
                {
                    await EndDeformationsAsync(oldTooth.ReferenceDentalObject);
                    await EndCollisionsAsync(oldTooth);
                    await oldTooth.DisposeAsync();
                }

                if(DeformationAnalysis)
                    await BeginDeformationsAsync(newTooth.ReferenceDentalObject);

                if (setEditingFlag)
                {
                    newTooth.Edited.Set(true);
                }

                return newTooth;
            }
        }

        
        catch (Exception ex)
        {
            // Errors while loading are logged and the call returns null.
            RunningLog.Instance.LogException(ex);
        }

        return null;
    }

    /// <summary>
    /// Fallback pose: rotate -90° about Z, flip upper teeth 180° about X, then translate by
    /// position. Tooth 1 gives x = -1.25 and y = 0.5^0.8 * 6.66 ≈ 3.83; tooth 7 gives x ≈ -37.7 and
    /// y ≈ 29.8; z is 4.5 for upper and -4.5 for lower. Left and right get the same matrix, and
    /// ComputeGlobalTransformation mirrors sides 1 and 4.
    /// </summary>
    static private Matrix4x4 GetDefaultMatrix(int side, int tooth)
    {
        var M = Matrix4x4.CreateRotationZ(-MathF.PI / 2f);

        if (side <= 2)//upperjaw
        {
            M *= Matrix4x4.CreateRotationX(MathF.PI);
        }

        M *= Matrix4x4.CreateTranslation(new Vector3(-MathF.Pow(tooth, 1.75f) * 1.25f, MathF.Pow((tooth - 1) + 0.5f, 0.8f) * 6.66f, side <= 2 ? 4.5f : -4.5f));

        return M;
    }

    public event EventHandler<EditableMeshRenderer>? ManipulatedTooth;

    /// <summary>
    /// Builds World from the local matrix, a mirror for sides 1 and 4, then the jaw matrix. A side
    /// of -1 means look the tooth up in AllTeeth; a tooth in no slot throws.
    /// </summary>
    protected Matrix4x4 ComputeGlobalTransformation(EditableMeshRenderer t, int side = -1)
    {
        if (-1 == side)
        {
            var index = 0;
            for (var s = 1; s <= 4; ++s)
            {
                for (var i = 1; i <= 7; ++i)
                {
                    if (t == AllTeeth[index++])
                    {
                        side = s;
                    }
                }
            }

            if (-1 == side) throw new IndexOutOfRangeException(nameof(side));
        }

        var M = LocalTransformations[t];

        // The mirror axis comes from transforming Y by the inverse of _upperM for side 1 or of
        // _lowerM for side 4. The largest absolute component picks the negated axis, and ties fall
        // to Z. Example: (0.1, 0.9, 0.2) negates Y through M22.
        if (side is 1 or 4)
        {
            var invUpperM = _lowerM?.InvertM() ?? Matrix4x4.Identity;
            var invLowerM = _upperM?.InvertM() ?? Matrix4x4.Identity;
            var flipM = Matrix4x4.Identity;

            var connectorDir = Vector3.TransformNormal(Vector3.UnitY, side <= 2 ? invLowerM : invUpperM);

            var ax = Math.Abs(connectorDir.X);
            var ay = Math.Abs(connectorDir.Y);
            var az = Math.Abs(connectorDir.Z);

            if (ay > ax && ay > az)
                flipM.M22 = -1f;
            else if (ax > ay && ax > az)
                flipM.M11 = -1f;
            else
                flipM.M33 = -1f;

            M *= flipM;
        }

        var w = M;

        // Upper teeth are flagged UpsideDown and placed by _upperM, lower teeth by _lowerM; a
        // missing jaw matrix counts as identity.
        if (side <= 2)
        {
            t.UpsideDown = true;
            w *= _upperM ?? Matrix4x4.Identity;
        }
        else
        {
            w *= _lowerM ?? Matrix4x4.Identity;
        }

        return w;
    }

    /// <summary>
    /// Same construction as ComputeGlobalTransformation but from the load-time matrix, so gingiva
    /// curves are placed where the tooth started. It also sets UpsideDown on upper teeth.
    /// </summary>
    private Matrix4x4 ComputeDefaultTransformation(EditableMeshRenderer t, int side = -1)
    {
        if (-1 == side)
        {
            var index = 0;
            for (var s = 1; s <= 4; ++s)
            {
                for (var i = 1; i <= 7; ++i)
                {
                    if (t == AllTeeth[index++])
                    {
                        side = s;
                    }
                }
            }

            if (-1 == side) throw new IndexOutOfRangeException(nameof(side));
        }

        var M = DefaultTransformations[t];

        if (side is 1 or 4)
        {
            var invUpperM = _lowerM?.InvertM() ?? Matrix4x4.Identity;
            var invLowerM = _upperM?.InvertM() ?? Matrix4x4.Identity;
            var flipM = Matrix4x4.Identity;

            var connectorDir = Vector3.TransformNormal(Vector3.UnitY, side <= 2 ? invLowerM : invUpperM);

            var ax = Math.Abs(connectorDir.X);
            var ay = Math.Abs(connectorDir.Y);
            var az = Math.Abs(connectorDir.Z);

            if (ay > ax && ay > az)
                flipM.M22 = -1f;
            else if (ax > ay && ax > az)
                flipM.M11 = -1f;
            else
                flipM.M33 = -1f;

            M *= flipM;
        }

        var w = M;

        if (side <= 2)
        {
            t.UpsideDown = true;
            w *= _upperM ?? Matrix4x4.Identity;
        }
        else
        {
            w *= _lowerM ?? Matrix4x4.Identity;
        }

        return w;
    }

    /// <summary>
    /// Drops the file name and its folder. Example: C:\Lib\Set\UpperJaw\13.stl gives C:\Lib\Set. An
    /// empty path leaves _destination unchanged.
    /// </summary>
    private async Task SetDestinationFromFilePathAsync(string filePath)
    {
        if (string.IsNullOrEmpty(filePath)) return;

        filePath = filePath[..filePath.LastIndexOf('\\')];
        filePath = filePath[..filePath.LastIndexOf('\\')];

        _destination = await LTSFolder.GetFolderFromPathAsync(filePath);
    }

    /// <summary>
    /// False when the file is missing or empty; otherwise the tooth parses the root element with
    /// its slot number.
    /// </summary>
    private static async Task<bool> LoadXMLAsync(LTSFolder? folder, string file, EditableMeshRenderer tooth, int number)
    {
        if (!await DataStorage.IsFilePresent(folder, file)) return false;

        var text = await DataStorage.ReadTextFileAsync(folder, file, true, false, default);

        if (string.IsNullOrEmpty(text)) return false;

        await tooth.ParseXMLAsync(XDocument.Parse(text).Root, number);

        return true;
    }

    /// <summary>
    /// Reapplies mode-dependent state to one tooth: tool type, visibility, World (unless
    /// doNotRestoreMatrices), interactivity and display flags, the app's editing mode and
    /// teethmaster visibility.
    /// </summary>
    protected async Task UpdateToothPropertiesAsync(int side, int tooth, EditableMeshRenderer? t, bool doNotRestoreMatrices = false)
    {
        if (t == null) return;

        var am = Resources.AppModeProperty.Value;

        using (await DeformerG.LockAsync())
        {
            // Deformable grab when any gingiva deformer holds the tooth, rigid otherwise.
            t.CurrentToolObject = _gingivaDeformers.Any(gd => gd.Value.HasTooth(t)) ? eToolObject.GrabDeformable : eToolObject.GrabRigid;
        }

        await t.RefreshToStyle();

        var overviewM = Matrix4x4.Identity;

        if (side <= 2)
        {
            // Shown when not editing or in assembly mode, and only while its jaw is shown.
            await t.RefreshToStyle(new Style((!EditMode || AssemblyMode) && ShowUJ));

            // Overview lays the jaws side by side: upper teeth turned 180° about X and Z and moved
            // 50 units to -X, lower teeth moved 50 units to +X.
            if (OverviewMode)
            {
                overviewM = Matrix4x4.CreateRotationX(-MathF.PI);
                overviewM *= Matrix4x4.CreateRotationZ(MathF.PI);
                overviewM *= Matrix4x4.CreateTranslation(-50f, 0f, 0f);
            }
        }
        else
        {
            await t.RefreshToStyle(new Style((!EditMode || AssemblyMode) && ShowLJ));

            if (OverviewMode)
                overviewM = Matrix4x4.CreateTranslation(50f, 0f, 0f);
        }

        // Edit mode shows the tooth at identity, other modes at its global placement; the overview
        // offset is appended in both.
        if (!doNotRestoreMatrices)
            t.World = (EditMode ? Matrix4x4.Identity : ComputeGlobalTransformation(t, side)) * overviewM;

        await t.Context.SetAsync(false);

        await UpdateToothInteractivityAsync(tooth, t);

        // The only place that raises the flag apart from the public setter.
        if (t.IsInteractive.Value)
            _hasMoveableTeeth = true;

        t.FixedNeighbor.Set(tooth == 8);
        t.SelectByClick.Set(OverviewMode);
        await t.DisplayContent.SetAsync(EditMode);
        await t.ForceDisplayContent.SetAsync(OverviewMode);
        await t.RefreshToStyle(Style.OnlyGrabbable);
        t.UseZShadow.Set(false);

        if (!EditMode && Target != null)
        {
            var editingMode = D3DApp.TranslationRotation;

            // Viewer and clinic modes force read-only editing.
            if (am is EAppMode.StudyViewer or EAppMode.ToothManagerClinic or EAppMode.StudyViewerRaltarenGDC)
                editingMode = D3DApp.ReadOnly;

            await Target.EditingMode.SetAsync(editingMode);
        }

        // The teethmaster is fixed and visible only in assembly mode.
        if (Teethmaster != null)
        {
            await Teethmaster.SetFixedAsync(AssemblyMode);
            await Teethmaster.SetVisibleAsync(AssemblyMode);
            await Teethmaster.SetShowLJAsync(_showLJ);
            await Teethmaster.SetShowUJAsync(_showUJ);
        }
    }

    /// <summary>
    /// Interactive needs a used tooth, Editable on and overview off, plus assembly mode, edit mode
    /// or a position within MoveableRange. With MoveableRange 7, every position from 1 to 7 passes
    /// that last term.
    /// </summary>
    private async Task UpdateToothInteractivityAsync(int tooth, EditableMeshRenderer? t)
    {
        if (t == null) return;

        await t.IsInteractive.SetAsync((AssemblyMode || EditMode || tooth <= MoveableRange) && !OverviewMode && !t.Unused.Value && Editable.Value);
        await t.IsEditable.SetAsync(EditMode && Editable.Value);
    }

    private async Task UpdateEditingStateAsync()
    {
        using (await LockG.LockAsync())
        {
            var index = 0;
            for (var side = 1; side <= 4; ++side)
            {
                for (var tooth = 1; tooth <= 7; ++tooth)
                {
                    await UpdateToothInteractivityAsync(tooth, AllTeeth[index++]);
                }
            }
        }
    }

    /// <summary>
    /// Turns each edited tooth's World into a new local matrix, saves it and updates the
    /// teethmaster and the same-file mirror. Slots are read one at a time under the lock, which
    /// isn't held across saves.
    /// </summary>
    public async Task LockTeethAfterEditing()
    {
        var changed = false;
        var index = 0;

        for (var side = 1; side <= 4; ++side)
        {
            for (var tooth = 1; tooth <= 7; ++tooth)
            {
                EditableMeshRenderer? t;

                using (await LockG.LockAsync())
                {
                    t = AllTeeth[index++];
                }

                if (t == null) continue;

                var world = t.World;

                // Teeth at identity World, unused teeth and teeth in context are skipped.
                if (world.IsIdentity || t.Unused.Value || t.Context.Value) continue;

                var tM = LocalTransformations[t];

                // The new local matrix is the inverse of World times the old one, except for teeth
                // on a fallback orientation and in study viewer mode, where the old one is kept.
                if (!t.OrientationFallback && Resources.AppModeProperty.Value != EAppMode.StudyViewer)
                    tM = world.InvertM() * tM;

                Dental.VisLibPP.Extensions.Fix(ref tM);

                LocalTransformations[t] = tM;
                Teethmaster?.Overwrite(side, tooth, tM, _filePaths[t]);

                await t.SaveAsync(true);

                if (Teethmaster?.EmptyTeethmaster == false)
                    await TFM.WriteAsync(_destination, t.SaveTFMAtFile, tM);

                changed = true;

                var oSide = 1 + ((side - 1) ^ 1);
                int oIndex;
                EditableMeshRenderer? oT;

                using (await LockG.LockAsync())
                {
                    oIndex = tooth - 1 + (oSide - 1) * 7;
                    oT = AllTeeth[oIndex];
                }

                // A paired mirror loaded from the same file takes the same local matrix and is
                // refreshed through CopyOfAsync.
                if (oT == null || !string.Equals(_filePaths[t], _filePaths[oT], StringComparison.OrdinalIgnoreCase) || !oT.IsPaired.Value)
                    continue;

                LocalTransformations[oT] = tM;
                Teethmaster?.Overwrite(oSide, tooth, tM, _filePaths[oT]);

                await oT.CopyOfAsync(t, oIndex);
            }
        }

        // The teethmaster is saved once, and only if some tooth changed.
        if (changed && Teethmaster != null)
            await Teethmaster.SaveAsync();
    }

    /// <summary>
    /// Ends the deformer of the tooth's gingiva and releases its collision mesh before clearing the
    /// slot, its matrices and path and disposing it. The deformer isn't restarted here.
    /// </summary>
    public async Task DeleteToothAsync(EditableMeshRenderer t)
    {
        if (t == null) return;

        await EndDeformationsAsync(t.ReferenceDentalObject);
        await EndCollisionsAsync(t);

        int index;
        using (await LockG.LockAsync())
        {
            index = AllTeeth.IndexOf(t);
            AllTeeth[index] = null;
            LocalTransformations.Remove(t);
            DefaultTransformations.Remove(t);
            _filePaths.Remove(t);
            await t.DisposeAsync();
        }

        TeethState[index].Set(null);
    }

    /// <summary>
    /// Assembly placements become local matrices first, so the save writes them.
    /// </summary>
    public async Task SaveAtAssemblyAsync()
    {
        LockTeethAfterAssembly();

        await SaveAtOverviewAsync();
    }

    /// <summary>
    /// Acts only in assembly mode with both jaw matrices set. It takes LockG synchronously, which
    /// is why SaveAtAssemblyAsync calls it before the async save.
    /// </summary>
    private void LockTeethAfterAssembly()
    {
        if (!_lowerM.HasValue || !_upperM.HasValue) return;

        if (!AssemblyMode) return;

        using (LockG.Lock())
        {
            var invUpperM = _lowerM.Value.InvertM();
            var invLowerM = _upperM.Value.InvertM();
            var index = 0;

            for (var side = 1; side <= 4; ++side)
            {
                for (var tooth = 1; tooth <= 7; ++tooth)
                {
                    var t = AllTeeth[index++];
                    if (t == null)
                    {
                        Teethmaster?.Delete(side, tooth);
                        continue;
                    }

                    // Removes the jaw matrix: sides 1 and 2 multiply by invLowerM (the inverse of
                    // _upperM), sides 3 and 4 by invUpperM (the inverse of _lowerM).
                    var tM = t.World;

                    if (side <= 2)
                    {
                        tM *= invLowerM;
                    }
                    else
                    {
                        tM *= invUpperM;
                    }

                    // Mirror for sides 1 and 4, chosen as in ComputeGlobalTransformation. Negating
                    // one axis is its own inverse, so applying it again undoes it.
                    if ((side is 1 or 4))
                    {
                        var flipM = Matrix4x4.Identity;

                        var connectorDir = Vector3.TransformNormal(Vector3.UnitY, side <= 2 ? invLowerM : invUpperM);

                        var ax = Math.Abs(connectorDir.X);
                        var ay = Math.Abs(connectorDir.Y);
                        var az = Math.Abs(connectorDir.Z);

                        if (ay > ax && ay > az)
                            flipM.M22 = -1f;
                        else if (ax > ay && ax > az)
                            flipM.M11 = -1f;
                        else
                            flipM.M33 = -1f;

                        tM *= flipM;
                    }

                    Dental.VisLibPP.Extensions.Fix(ref tM);

                    var oldM = LocalTransformations[t];
                    // Only a changed matrix updates LocalTransformations.
                    if (tM != oldM)
                    {
                        LocalTransformations[t] = tM;
                        Teethmaster?.Overwrite(side, tooth, oldM, _filePaths[t]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Aligns each loaded tooth, or only the selected ones when the list isn't empty, against the
    /// UpperTeethmaster for sides 1 and 2 or the LowerTeethmaster for sides 3 and 4. Does nothing
    /// without a teethmaster.
    /// </summary>
    public async Task FineAlignAsync(IList<EditableMeshRenderer>? selectedTeeth)
    {
        if (Teethmaster == null) return;

        var index = 0;

        for (var side = 1; side <= 4; ++side)
        {
            for (var tooth = 1; tooth <= 7; ++tooth)
            {
                EditableMeshRenderer? t;

                using (await LockG.LockAsync())
                {
                    t = AllTeeth[index++];

                    if (t == null) continue;
                }

                if (selectedTeeth?.Any() == true && !selectedTeeth.Contains(t)) continue;

                var opposite = side <= 2 ? Teethmaster.UpperTeethmaster : Teethmaster.LowerTeethmaster;

                t.SetMatrixConversion(0f);
                opposite.SetMatrixConversion(0f);

                // m maps tooth object space into the reference's object space and invM maps back,
                // so an alignment md found in reference space becomes m * md * invM in tooth
                // space.
                var m = t.ExtFromObjectToScreen * opposite.ExtFromScreenToObject;
                var invM = opposite.ExtFromObjectToScreen * t.ExtFromScreenToObject;

                var moving = t.CurrentDentalObject;
                var reference = opposite.CurrentDentalObject;

                var md = await new DispatchedParallelTaskS<Matrix4x4>(
                    t =>
                    {
                        t.PreventFetching = true;

                        // Alignment runs on a temporary copy made from the moving object and
                        // transformed by m; the tooth changes only when the result is applied
                        // below.
                        using (var copy = new TemporaryDentalCopy(t, eDentalObject.MeshRenderer, moving))
                        {
                            if (
                                 t.FailTaskIf(API.transform(
                                    copy.Cast, m.ToArray()), "transform", copy.Handle)
                                || t.FailTaskIf(API.alignMeshes(
                                    (ulong)reference, copy.Cast,
                                    1.5f, out var md), "alignMeshes", copy.Handle)
                                )
                                return;

                            t.SetTaskResult(md.ToMatrix4x4());
                        }
                    },
                    new[] {reference, moving}).WaitUntilFinishedAndGetResult();
                
                // Without a result, the tooth and Edited stay untouched.
                if (md.HasValue)
                {
                    await t.ApplyTransformationAsync(m * md.Value * invM);
                    Edited.Set(true);
                }
            }
        }
    }

    /// <summary>
    /// History snapshot: one World per slot, identity for an empty slot; SetChangesAsync reads it
    /// back by index.
    /// </summary>
    public List<Matrix4x4> GetChanges()
    {
        var states = new List<Matrix4x4>(28);

        using (LockG.Lock()) states.AddRange(AllTeeth.Select(t => t?.World ?? Matrix4x4.Identity));

        return states;
    }

    /// <summary>
    /// Restores World matrices by slot. A null or empty list puts every tooth at its global
    /// placement; otherwise the list needs an entry at every loaded slot index. History management
    /// is off for the duration, so the restore isn't reported as new manipulations.
    /// </summary>
    public async Task SetChangesAsync(IList<Matrix4x4> changes)
    {
        List<Task> vTasks = new(), cTasks = new(), dTasks = new();

        bool saveState, resetUJ, resetLJ;

        using (await LockG.LockAsync())
        {
            _teethEdited = changes != null && changes.Count != 0;

            saveState = ExtHistoryManagement;
            ExtHistoryManagement = false;

            var identity = changes == null || changes.Count == 0;
            // A jaw's flag stays true while all its teeth match their global placement; the
            // deformers receive both flags after the restore.
            resetUJ = true; 
            resetLJ = true;
            var index = 0;
            for (var side = 1; side <= 4; ++side)
            {
                for (var tooth = 1; tooth <= 7; ++tooth)
                {
                    var t = AllTeeth[index];

                    if (t != null)
                    {
                        var defT = ComputeGlobalTransformation(t, side);
                        t.World = identity ? defT : changes[index];

                        if (!identity && defT != changes[index])
                        {
                            if (side <= 2)
                                resetUJ = false;
                            else
                                resetLJ = false;
                        }

                        // Modified follows whether the tooth sits off its global placement.
                        if (t.World == defT)
                            t.ResetModified();
                        else
                            t.SetModified();

                        t.SetMatrixConversion(0f);
                        vTasks.Add(t.RefreshToStyle(new Style()));
                    }
                    ++index;
                }
            }

            // The tasks are created under LockG but each first awaits LockG itself, so they
            // proceed only after this block ends; awaiting them inside the block would deadlock.
            if (CollisionAnalysis)
                cTasks.AddRange(AllTeeth.Where(t => t != null).Select(t => ComputeCollisionsAsync(t, false)));
        }

        if (DeformationAnalysis)
        {
            using (await DeformerG.LockAsync())
                dTasks.AddRange(_gingivaDeformers.Select(d => d.Value?.ProcessAsync(AllTeeth.ToArray() as IEnumerable<EditableMeshRenderer>, false)));
        }

        await vTasks.WhenAllNonNull();
        await cTasks.WhenAllNonNull();
        await dTasks.WhenAllNonNull();

        if (DeformationAnalysis)
        {
            using (await DeformerG.LockAsync())
            {
                foreach (var deformer in _gingivaDeformers)
                    deformer.Value?.AfterRestoration(resetUJ, resetLJ);
            }
        }

        // Restores the earlier history setting.
        ExtHistoryManagement = saveState;
    }

    /// <summary>
    /// Reruns collision and deformation analysis on the current matrices without changing them.
    /// </summary>
    public async Task AfterRestorationAsync()
    {
        List<Task> cTasks = new(), dTasks = new();

        using (await LockG.LockAsync())
        {
            if (CollisionAnalysis)
                cTasks.AddRange(AllTeeth.Where(t => t != null).Select(t => ComputeCollisionsAsync(t, false)));
        }

        if (DeformationAnalysis)
        {
            using (await DeformerG.LockAsync())
                dTasks.AddRange(_gingivaDeformers.Select(d => d.Value?.ProcessAsync(AllTeeth.ToArray() as IEnumerable<EditableMeshRenderer>, false)));
        }

        await cTasks.WhenAllNonNull();
        await dTasks.WhenAllNonNull();
    }
    private bool _preventAutoLoad;
    /// <summary>
    /// Static: one library root for all instances, set by GetRootLibraryFolderAsync and
    /// LoadToothAsync.
    /// </summary>
    private static LTSFolder? _rootLibraryFolder;

    public readonly Property<bool> SnapToObject;

    /// <summary>
    /// Acts only when Symmetry turns on. Every tooth off its global placement is mirrored onto its
    /// partner, the mirrored partners go through the deformers, and a popup reports it. Nothing
    /// happens when every tooth sits at its global placement.
    /// </summary>
    private async Task AfterSymmetryChangedAsync()
    {
        if (!Symmetry.Value) return;

        var forced = new List<EditableMeshRenderer>();
        var hasBeenChanged = false;

        var idx = 0;
        for (var side = 1; side <= 4; ++side)
        {
            for (var tooth = 1; tooth <= 7; ++tooth)
            {
                var t = AllTeeth[idx++];

                if (t != null)
                {
                    var m = ComputeGlobalTransformation(t, side);

                    if (t.World != m)
                    {
                        var f = await MirrorizeAsync(t);

                        if (f != null)
                            forced.Add(f);

                        hasBeenChanged = true;
                    }

                }
            }
        }

        if (!hasBeenChanged) return;

        var forcedRenderers = forced.ToArray() as IEnumerable<EditableMeshRenderer>;

        using (await DeformerG.LockAsync())
        {
            await _gingivaDeformers.Select(deformer => deformer.Value?.ProcessAsync(forcedRenderers, false)).WhenAllNonNull();
        }

        await Target.OnAfterManipulatedAsync();

        D3DApp.AddPopup(Resources.GetString("Message_TeethPlacement_SymmetryEnforced"), 5000);
    }
    public readonly Property<bool> Edited;

    protected void OnEditedChanged(EditableMeshRenderer? e)
    {
        EditedChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Redraws every loaded tooth in its current style under LockG.
    /// </summary>
    public async Task RefreshStyleAsync()
    {
        using (await LockG.LockAsync())
        {
            var index = 0;
            for (var side = 1; side <= 4; ++side)
            {
                for (var tooth = 1; tooth <= 7; ++tooth)
                {
                    var t = AllTeeth[index++];
                    if (t != null)
                    {
                        await t.RefreshToStyle();
                    }
                }
            }
        }
    }

    /// <summary>
    /// The argument only picks the popup text; a popup is shown either way.
    /// </summary>
    public void SetFailed(bool failed)
    {
        D3DApp.AddPopup(Resources.GetString(failed ? "ToothManager_SavingFailed" : "ToothManager_SavingSucceeded"), 5000);
    }

    public readonly Property<bool> AnyToothEdited;

    public readonly Property<bool> AnyToothWithHoles;

    public readonly Property<int> MaxNumberModifiedUpperTooth;

    public readonly Property<int> MaxNumberModifiedLowerTooth;

    public readonly Property<bool> IsTeethmasterAsymmetric;

    public readonly AsyncProperty<bool> Symmetry;

    public readonly AsyncProperty<bool> Editable;

    public bool ShowLJ => _showLJ;

    /// <summary>
    /// Shows or hides lower teeth (sides 3 and 4), and colliding teeth stay visible. With no slot
    /// loaded it returns without updating the teethmaster.
    /// </summary>
    async public Task SetShowLJAsync(bool value)
	{
		if (_showLJ == value) return;
		
		_showLJ = value;

        var index = 0;
        using (await LockG.LockAsync())
        {
            if (AllTeeth.All(t => t == null)) return;

            for (var side = 1; side <= 4; ++side)
            {
                for (var tooth = 1; tooth <= 7; ++tooth)
                {
                    var t = AllTeeth[index++];

                    if (t != null)
                    {
                        if (side > 2)
                            await t.RefreshToStyle(new Style(value || t.Colliding.Value));
                    }
                }
            }
        }

        if (Teethmaster != null)
        {
            await Teethmaster.SetShowLJAsync(_showLJ);
            await Teethmaster.SetShowUJAsync(_showUJ);
        }
    }
	public bool ShowUJ => _showUJ;

    /// <summary>
    /// Shows or hides upper teeth (sides 1 and 2), and colliding teeth stay visible. With no slot
    /// loaded it returns without updating the teethmaster.
    /// </summary>
    async public Task SetShowUJAsync(bool value)
	{
        if (_showUJ == value) return;

        _showUJ = value;

		var index = 0;
        using (await LockG.LockAsync())
        {
            if (AllTeeth.All(t => t == null)) return;

            for (var side = 1; side <= 4; ++side)
            {
                for (var tooth = 1; tooth <= 7; ++tooth)
                {
                    var t = AllTeeth[index++];

                    if (t != null)
                    {
                        if (side < 3)
                            await t.RefreshToStyle(new Style(value || t.Colliding.Value));
                    }
                }
            }
        }

        if (Teethmaster != null)
        {
            await Teethmaster.SetShowLJAsync(_showLJ);
            await Teethmaster.SetShowUJAsync(_showUJ);
        }
    }
	

	public bool HasMoveableTeeth
	{
		get => _hasMoveableTeeth;
		set => _hasMoveableTeeth = value;
	}
    /// <summary>
    /// Gates the ManipulatedTooth report on tooth manipulation; SetChangesAsync clears it while
    /// restoring.
    /// </summary>
    protected bool HistoryManagement;

    public bool ExtHistoryManagement
	{
		get => HistoryManagement;
		set => HistoryManagement = value;
	}

	/// <summary>
	/// When set, LoadToothAsync places each tooth and ensures its gingiva line.
	/// </summary>
	protected bool ComputeGingiva;
    /// <summary>
    /// Edit mode shows teeth at identity and makes them editable.
    /// </summary>
    protected bool EditMode;
    private int _editedPopupID;
    /// <summary>
    /// Without Recover, InitializeAsync fills only slots that have a teethmaster path.
    /// </summary>
    protected bool Recover;
    private bool _hasMoveableTeeth;
    /// <summary>
    /// Assembly mode makes teeth interactive and visible and fixes and shows the teethmaster.
    /// </summary>
    protected bool AssemblyMode;
    public bool OverviewMode { get; protected set; }

    public readonly AsyncEventHandler<EditableMeshRenderer> SelectedByClick = new();

    /// <summary>
    /// Set by ComputeCollisionsAsync. The first two cover tooth-to-tooth contact in one jaw, the
    /// next two a tooth against a non-tooth renderer of its own jaw, and the last two contact
    /// across jaws.
    /// </summary>
    public readonly Property<bool> HasCollidingUpperTeeth = new Property<bool>();
    public readonly Property<bool> HasCollidingLowerTeeth = new Property<bool>();
    public readonly Property<bool> HasCollidingUpperJawTeeth = new Property<bool>();
    public readonly Property<bool> HasCollidingLowerJawTeeth = new Property<bool>();

    public readonly Property<bool> HasCollidingUpperTeethLowerJaw = new Property<bool>();
    public readonly Property<bool> HasCollidingLowerTeethUpperJaw = new Property<bool>();

    /// <summary>
    /// Registers a collider that is tested against the other jaw's teeth; LoadToothAsync also skips
    /// loading teeth of the collider's jaw. Meshes are requested at the next BeginCollisionsAsync.
    /// </summary>
    public void AddCollidersOppositeSide(RendererBase r)
    {
        if (r == null)
            return;

        _collisionsAddonOppositeSide.Add(r);
    }

    public void AddCollidersSameSide(RendererBase r)
    {
        if (r == null)
            return;

        _collisionsAddonSameSide.Add(r);
    }

    /// <summary>
    /// Later pairs involving e1 and a tooth of the same jaw record e2's renderer instead. Returns
    /// silently when either renderer is missing; a second AddPatch for the same e1 throws, as
    /// Dictionary.Add does for duplicates.
    /// </summary>
    public void AddPatch(eDentalObject e1, eDentalObject e2)
    {
        var r1 = Target.GetRenderer<RendererBase>(e1);
        var r2 = Target.GetRenderer<RendererBase>(e2);

        if (r1 == null || r2 == null)
        {
            return;
        }

        _patchSameSide.Add(e1, r2);

        _patchSameSideVersion.Set(_patchSameSideVersion.Value + 1);
    }

    /// <summary>
    /// Upper yields the loaded teeth of sides 1 and 2; otherwise those of sides 3 and 4.
    /// </summary>
    public List<RendererBase> GetTeeth(bool upper)
    {
        var teeth = new List<RendererBase>();

        using (LockG.Lock())
        {
            var index = 0;
            for (var side = 1; side <= 4; ++side)
            {
                for (var tooth = 1; tooth <= 7; ++tooth)
                {
                    var t = AllTeeth[index++];
                    if (t != null)
                    {
                        if ((side >= 3) || upper)
                        {
                            if (!((side > 2) & upper) )
                                teeth.Add(t);
                        }
                    }
                }
            }
        }

        return teeth;
    }

    /// <summary>
    /// Copy of all 28 slots, empty ones as null.
    /// </summary>
    public EditableMeshRenderer[] GetAllTeeth()
    {
        using (LockG.Lock())
            return AllTeeth.ToArray(); 
    }

    /// <summary>
    /// Finds r's slot and reapplies its properties without resetting World. It takes LockG
    /// synchronously for each slot, so callers must not hold it.
    /// </summary>
    public async Task RestoreStyleAsync(RendererBase r)
    {
        var index = 0;
        for (var side = 1; side <= 4; ++side)
        {
            for (var tooth = 1; tooth <= 7; ++tooth)
            {
                EditableMeshRenderer? t;

                using (LockG.Lock())
                {
                    t = AllTeeth[index++];
                }

                if (r == t)
                {
                    await UpdateToothPropertiesAsync(side, tooth, t, true);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Starts one deformer per distinct gingiva referenced by a moveable tooth, then hooks deformer
    /// processing to the end of every manipulation.
    /// </summary>
    async private Task BeginDeformationsAsync()
    {
        // write into MoveableTeeth, FixedTeeth
        using (await LockG.LockAsync())
            await MoveableTeeth
                .Select(t => t.ReferenceDentalObject)
                .Distinct()
                .Select(BeginDeformationsAsync)
                .WhenAllNonNull();

        Target.AfterManipulationStoppedAsync.Add(Target_SelectionManipulatedAsync);
    }

    /// <summary>
    /// Rebuilds the deformer of one gingiva. Any old one is ended and the gingiva mesh made
    /// collideable (returning early on failure). Then each moveable or fixed-neighbour tooth on
    /// that gingiva contributes its Equator curve, or its Gingiva Line when it has none, placed by
    /// its load-time transformation.
    /// </summary>
    private async Task BeginDeformationsAsync(eDentalObject gingiva)
    {
        await EndDeformationsAsync(gingiva);

        var teeth = MoveableTeeth.Union(FixedTeeth).Where(t => t.ReferenceDentalObject == gingiva).ToList();

        if (!await Tools.RequestCollideableMeshAsync(gingiva, 5.0f, 0f, true))
            return;

        List<Vector3> gingivaPolylines = [];
        List<int> gingivaCounts = [];

        foreach (var t in teeth)
        {
            var M = ComputeDefaultTransformation(t);

            var equator = await t.GetCurveAsync("Equator", false) ?? await t.GetCurveAsync("Gingiva Line", false);
            if (equator != null)
            {
                var pts = equator.GetOriginalPoints();
                var tPts = pts.Select(pt => Vector3.Transform(pt, M)).ToList();
                gingivaPolylines.AddRange(tPts);
                // Counts are in floats, three per point: a 40-point curve adds 120.
                gingivaCounts.Add(pts.Count * 3);
            }
        }

        var gingivaDeformer = new GingivaDeformer(Target.GetRenderer<DentalMeshRenderer>(gingiva)!, this);

        var gingvaTask = new DispatchedParallelTask(
            t =>
            {
                if (
                    t.FailTaskIf(API.computeGingivaDeformationVertices(
                        (ulong)gingiva,
                        gingivaPolylines.CombineUniformIntoArray(pt => pt.ToArray()),
                        gingivaCounts.ToArray(), DeformROIRadius, out var ids, out var counts, out var rois), "computeGingivaDeformationVertices", gingiva)
                    )
                    return;

                // counts holds, in teeth order, how many ids of the result belong to each tooth,
                // and p walks the ids slice by slice. Example: counts 12 and 9 give ids[0..12] and
                // ids[12..21].
                int index = 0, p = 0;

                foreach (var tooth in teeth)
                {
                    var c = counts[index++];

                    var sub = ids[p..(p + c)];

                    tooth.ControlIndices = sub.ToList();
                    p += c;
                }

                gingivaDeformer.ROIIndices = rois?.ToList() ?? [];
            },
            new[] { gingiva });

        await gingvaTask.WaitUntilFinishedAndReportStatusEx();

        foreach (var t in teeth)
            gingivaDeformer.AddTooth(t);

        // Added to the map under DeformerG only after BeginAsync completes.
        await gingivaDeformer.BeginAsync();

        using (await DeformerG.LockAsync())
            _gingivaDeformers.Add(gingiva, gingivaDeformer);
    }

    const float DeformROIRadius = 5f;

    /// <summary>
    /// Deferred queries evaluated on each use; both need a renderer for the tooth's gingiva.
    /// </summary>
    IEnumerable<EditableMeshRenderer> MoveableTeeth => AllTeeth.Where(t => t != null && t.IsInteractive.Value && Target.GetRenderer<DentalMeshRenderer>(t.ReferenceDentalObject) != null);
    IEnumerable<EditableMeshRenderer> FixedTeeth => AllTeeth.Where(t => t != null && !t.IsInteractive.Value && t.FixedNeighbor.Value && Target.GetRenderer<DentalMeshRenderer>(t.ReferenceDentalObject) != null);

    protected bool DeformationAnalysis = true;

    /// <summary>
    /// Runs when any manipulation stops: each distinct deformer controller among the manipulated
    /// teeth processes all of them.
    /// </summary>
    static private async Task Target_SelectionManipulatedAsync(RendererBase[] e)
    {
        var casted = e.OfType<EditableMeshRenderer>().ToArray();

        await casted
            .Select(c => c.GingivaDeformController).Distinct()
            .Select(d => d?.ProcessAsync(casted, true))
            .WhenAllNonNull();
    }

    /// <summary>
    /// Unhooks the manipulation handler before ending the deformers.
    /// </summary>
    async private Task EndDeformationsAsync()
    {
        Target.AfterManipulationStoppedAsync.Remove(Target_SelectionManipulatedAsync);

        using (await DeformerG.LockAsync())
        {
            await _gingivaDeformers.Select(d => d.Value?.EndAsync()).WhenAllNonNull();

            _gingivaDeformers.Clear();
        }
    }

    /// <summary>
    /// Removes the gingiva's deformer from the map before awaiting its end.
    /// </summary>
    async private Task EndDeformationsAsync(eDentalObject gingiva)
    {
        using (await DeformerG.LockAsync())
        {
            if (!_gingivaDeformers.ContainsKey(gingiva)) return;

            var deformer = _gingivaDeformers[gingiva];

            _gingivaDeformers.Remove(gingiva);

            await (deformer?.EndAsync()).AwaitIfNonNull();
        }

    }

    /// <summary>
    /// Viewer and clinic modes use the project folder each time without caching. Other modes use
    /// the cached static root, or build it once from an optional package's install location plus
    /// library\.
    /// </summary>
    public static async Task<LTSFolder?> GetRootLibraryFolderAsync()
    {
        switch (Resources.AppModeProperty.Value)
        {
            case EAppMode.StudyViewer:
            case EAppMode.ToothManagerClinic:
            case EAppMode.StudyViewerRaltarenGDC:
                return DataStorage.ProjectFolder.Value;
        }

        if (_rootLibraryFolder != null)
            return _rootLibraryFolder;

        var location = await OptionalPackages.GetInstalledLocationAsync("Dental.Libraries.Solbenor");

        return _rootLibraryFolder = await LTSFolder.GetFolderFromPathAsync(Legacy.CombinePaths(location.Path, "library\\"));
    }

    /// <summary>
    /// Runs only when _source lies under the library root. Each stored path becomes relative to the
    /// root, the root becomes the source, and _destination becomes the folder two levels above the
    /// last path. Example: with folder paths C:\Lib\ and C:\Lib\Set\, UpperJaw\13.stl becomes
    /// Set\UpperJaw\13.stl and the destination C:\Lib\Set.
    /// </summary>
    public async Task ExternalizeFilePathsAsync()
    {
        if (_rootLibraryFolder == null) return;
        if (_source == null) return;
        if (!DataStorage.IsParentOf(_rootLibraryFolder, _source)) return;

        var sourcePath = DataStorage.MakeFolderPath(_source.Path);
        var rootLibraryPath = DataStorage.MakeFolderPath(_rootLibraryFolder.Path);

        var setSource = false;
        var lastFullPath = string.Empty;

        using (await LockG.LockAsync())
        {
            foreach (var t in AllTeeth.ToArray())
            {
                if (t == null) continue;

                setSource = true;

                if (!_filePaths.ContainsKey(t)) continue;

                var path = _filePaths[t];

                if (!path.StartsWith(sourcePath, StringComparison.OrdinalIgnoreCase))
                    path = sourcePath + path;

                lastFullPath = path;

                path = path.Replace(rootLibraryPath, string.Empty);

                if (_filePaths[t] != path)
                {
                    _filePaths[t] = path;

                    // A changed path marks the set edited when a teethmaster records paths.
                    if (Teethmaster != null)
                        Edited.Set(true);
                }
            }
        }

        // Source switches only when some slot is loaded; with no path seen, the destination stays
        // as it was.
        if (setSource)
            _source = _rootLibraryFolder;

        await SetDestinationFromFilePathAsync(lastFullPath);
    }

    const int MoveableRange = 7;

    /// <summary>
    /// TeethCollisionCellsize is passed with every tooth and add-on collideable mesh request.
    /// CollisionThreshold is the fraction either mesh must exceed for a pair to be recorded.
    /// </summary>
    public const float TeethCollisionCellsize = 0.3f, GingivaCollisionCellsize = 5f, CollisionThreshold = 0.01f, PullAwayDistance = 100f;

    struct TeethPair
    {
        public readonly RendererBase First;
        public readonly RendererBase Second;

        public TeethPair(RendererBase first, RendererBase second)
        {
            First = first;
            Second = second;
        }
    }

    /// <summary>
    /// Any manipulation marks the tooth edited; with Symmetry on it is also mirrored onto its
    /// partner.
    /// </summary>
    protected virtual void InstallCallbacks(EditableMeshRenderer? t)
    {
        if(t != null)
            t.ManipulatedAsync.Add(async e =>
            {
                e.Edited.Set(true);

                if (!Symmetry.Value)
                    return;

                await MirrorizeAsync(e);
            });
    }
    /// <summary>
    /// Mirrors e onto its partner using both global placements, reports the partner as manipulated
    /// and returns it; null when e has no same-file partner.
    /// </summary>
    async private Task<EditableMeshRenderer?> MirrorizeAsync(EditableMeshRenderer e)
    {
        var mirror = GetMirrorOf(e);

        if (mirror == null)
            return null;

        await mirror.MirrorOfAsync(e, ComputeGlobalTransformation(e), ComputeGlobalTransformation(mirror));

        ManipulatedTooth?.Invoke(this, mirror);

        return mirror;
    }
    /// <summary>
    /// The partner holds the same position across the midline of the same jaw (side 1 with 2, 3
    /// with 4) and must be loaded from the same file, compared case-insensitively. Otherwise the
    /// result is null, as for a tooth in no slot.
    /// </summary>
    public EditableMeshRenderer? GetMirrorOf(EditableMeshRenderer? t)
    {
        var index = 0;
        for (var side = 1; side <= 4; ++side)
        {
            for (var tooth = 1; tooth <= 7; ++tooth)
            {
                if (AllTeeth[index++] == t)
                {
                    var o_side = (side - 1) ^ 1;
                    o_side = (o_side + 1) - 1;
                    var o_tooth = tooth - 1;
                    var o_index = o_tooth + 7 * o_side;

                    var oT = AllTeeth[o_index];

                    if (oT != null && string.Equals(_filePaths[t], _filePaths[oT], StringComparison.OrdinalIgnoreCase))
                    {
                        return oT;
                    }

                    return null;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Same search as GetMirrorOf, returning the partner's slot index or -1.
    /// </summary>
    public int GetIndexOfMirrorOf(EditableMeshRenderer? t)
    {
        var index = 0;
        for (var side = 1; side <= 4; ++side)
        {
            for (var tooth = 1; tooth <= 7; ++tooth)
            {
                if (AllTeeth[index++] == t)
                {
                    var o_side = (side - 1) ^ 1;
                    o_side = (o_side + 1) - 1;
                    var o_tooth = tooth - 1;
                    var o_index = o_tooth + 7 * o_side;

                    var oT = AllTeeth[o_index];

                    if (oT != null && string.Equals(_filePaths[t], _filePaths[oT], StringComparison.OrdinalIgnoreCase))
                    {
                        return o_index;
                    }

                    return -1;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Static lock over _gingivaDeformers, separate from LockG.
    /// </summary>
    protected readonly static AsyncLock DeformerG = new();

    /// <summary>
    /// Merges loaded teeth, transformed by m, into per-jaw meshes: teeth past the side's pocket
    /// range go to the fixed mesh, the rest to the unused mesh, and every tooth to the teethmaster
    /// mesh. Lists gather sides 1 and 2, are exported and cleared at side 2, then gather sides 3
    /// and 4 and are exported at side 4.
    /// </summary>
    public async Task CombineTeethIntoTeethmasterAsync(Matrix4x4 m)
    {
        var verticesFixed = new List<System.Numerics.Vector3>();
        var indicesFixed = new List<int>();

        var verticesUnused = new List<System.Numerics.Vector3>();
        var indicesUnused = new List<int>();

        var verticesTeethmaster = new List<System.Numerics.Vector3>();
        var indicesTeethmaster = new List<int>();

        var index = 0;


        for (var side = 1; side <= 4; ++side)
        {
         
            // Example: a range of 3 puts positions 4 to 7 in the fixed mesh and 1 to 3 in the
            // unused mesh. An unset delegate gives 0, so every tooth counts as fixed.
            var toothToStartFixedTeeth = D3DApp.GetIndividualPocketsRangeBySide?.Invoke(side) ?? 0;

            for (var tooth = 1; tooth <= 7; ++tooth)
            {
                var t = AllTeeth[index];

                if (t != null)
                {
                    t.SetMatrixConversion(0f);

                    if (tooth > toothToStartFixedTeeth)
                        AddVerticesAndIndices(verticesFixed, indicesFixed, t.ExtVertices.Select(v => v.Position), t.ExtFromObjectToScreen * m, t.ExtIndices);
                    else
                        AddVerticesAndIndices(verticesUnused, indicesUnused, t.ExtVertices.Select(v => v.Position), t.ExtFromObjectToScreen * m, t.ExtIndices);

                    AddVerticesAndIndices(verticesTeethmaster, indicesTeethmaster, t.ExtVertices.Select(v => v.Position), t.ExtFromObjectToScreen * m, t.ExtIndices);
                }
                index++;
            }

            // A range of 8 clears the whole unused list, including teeth added from the jaw's
            // earlier side.
            if (toothToStartFixedTeeth == 8)
            {
                verticesUnused.Clear();
                indicesUnused.Clear();
            }
            
            await ExportMeshIfNecessaryAsync(side, verticesFixed, indicesFixed, ComputeFixedMesh);
            await ExportMeshIfNecessaryAsync(side, verticesUnused, indicesUnused, ComputeUnusedMesh);
            await ExportMeshIfNecessaryAsync(side, verticesTeethmaster, indicesTeethmaster, ComputeTeethmasterMesh);
        }
    }

    /// <summary>
    /// Appends transformed vertices and shifts the new indices past the existing vertices. Example:
    /// with 100 vertices present, triangle 0, 1, 2 becomes 100, 101, 102. Without indices, each new
    /// vertex gets its own index in order.
    /// </summary>
    private static void AddVerticesAndIndices(List<System.Numerics.Vector3> vertices, List<int> indices, IEnumerable<System.Numerics.Vector3> verticesToAdd, Matrix4x4 m, IEnumerable<int>? indicesToAdd)
    {
        var oldV = vertices.Count;
        var ii = indices.Count;

        vertices.AddRange(m.IsIdentity ? verticesToAdd : verticesToAdd.Select(v => Vector3.Transform(v, m)));

        var numVToAdd = vertices.Count - oldV;

        if (indicesToAdd == null)
        {
            for (var i = 0; i < numVToAdd; ++i)
            {
                indices.Add(i + oldV);
            }
        }
        else
        {
            indices.AddRange(indicesToAdd.Select(ind => ind + oldV));
        }

        var ex = Vector3.UnitX;
        var ey = Vector3.UnitY;
        var ez = Vector3.UnitZ;

        // Compares the handedness of the axes before and after m. A mirroring m flips it, and
        // swapping the second and third index of each new triangle then keeps the winding
        // consistent. The new indices must come in triples.
        if ((Vector3.Dot(Extensions2.PatchedCross(ex, ey), ez) < 0f) != (Vector3.Dot(Extensions2.PatchedCross(Vector3.TransformNormal(ex, m), Vector3.TransformNormal(ey, m)), Vector3.TransformNormal(ez, m)) < 0f))
        {
            for (var i = ii; i < indices.Count; i += 3)
            {
                var temp = indices[i + 1];

                indices[i + 1] = indices[i + 2];
                indices[i + 2] = temp;
            }
        }
    } 

    /// <summary>
    /// Builds the fixed meshes from the core meshes of the Mapping objects past each side's
    /// moveable range. An antagonist side instead destroys its jaw's fixed mesh, which takes effect
    /// only on even sides.
    /// </summary>
    public static async Task CombineFixedTeethIntoTeethmasterAsync()
    {
        var vertices = new List<System.Numerics.Vector3>();
        var indices = new List<int>();

        for (var side = 1; side <= 4; ++side)
        {
            if (D3DApp.IsAntagonistSide?.Invoke(side) ?? false)
            {
                await KillMeshIfNecessaryAsync(side, ComputeFixedMesh);

                continue;
            }

            var toothToStartFixedTeeth = D3DApp.GetMoveableRangeBySide?.Invoke(side) ?? 0;

            for (var tooth = toothToStartFixedTeeth + 1; tooth <= 7; ++tooth)
            {
                var t = Mapping[tooth - 1 + 7 * (side - 1)];

                if (Extensions.ExistsInSm(t))
                {
                    var meshData = await Tools.GetMesh(t).WaitUntilFinishedAndGetResult();

                    if (null != meshData)
                    {
                        // Core vertices arrive as one flat coordinate list, split here into
                        // triples.
                        var v = meshData.Vertices!.SplitByIntoArray(3, v => v.ToVector3()).ToList();

                        AddVerticesAndIndices(vertices, indices, v, System.Numerics.Matrix4x4.Identity, meshData.Faces);
                    }
                }
            }

            await ExportMeshIfNecessaryAsync(side, vertices, indices, ComputeFixedMesh);
        }
    }

    /// <summary>
    /// Only even sides export, so sides 1 and 2 make up the upper mesh and 3 and 4 the lower.
    /// Nothing is sent when both lists are empty or f gives a null handle. Clearing after side 2
    /// lets the lower jaw start empty.
    /// </summary>
    static async private Task ExportMeshIfNecessaryAsync(int side, List<System.Numerics.Vector3> vertices, List<int> indices, Func<int, eDentalObject> f)
    {
        if (side % 2 == 0)
        {
            if (vertices.Count == 0 && indices.Count == 0) return;

            var dObject = f(side);

            if (!dObject.IsNull())
                await Tools.SetMesh(dObject,
                    vertices.CombineUniformIntoArray(v => v.ToArray()),
                    indices.ToArray(), true).WaitUntilFinishedAndReportStatusEx();
        }

        if (2 == side)
        {
            vertices.Clear();
            indices.Clear();
        }
    }

    /// <summary>
    /// Only even sides act: the jaw's object from f is destroyed unless the handle is null.
    /// </summary>
    private static async Task KillMeshIfNecessaryAsync(int side, Func<int, eDentalObject> f)
    {
        if (side % 2 == 0)
        {
            var dObject = f(side);

            if (!dObject.IsNull())
                await Tools.Destroy(new[] { dObject }).WaitUntilFinishedAndReportStatusEx();
        }
    }

    /// <summary>
    /// Side 2 maps to the upper and side 4 to the lower implant assembly object; any other side
    /// gets the default value.
    /// </summary>
    static private eDentalObject ComputeFixedMesh(int side)
    {
        var dObject = default(eDentalObject);

        switch (side)
        {
            case 2:
                dObject = eDentalObject.DentalImplantUpperJawAssembly;
                break;

            case 4:
                dObject = eDentalObject.DentalImplantLowerJawAssembly;
                break;
        }

        return dObject;
    }

    /// <summary>
    /// Same side mapping as ComputeFixedMesh, for the unused assembly objects.
    /// </summary>
    private static eDentalObject ComputeUnusedMesh(int side)
    {
        var dObject = default(eDentalObject);

        switch (side)
        {
            case 2:
                dObject = eDentalObject.DentalImplantUpperJawAssemblyUnused;
                break;

            case 4:
                dObject = eDentalObject.DentalImplantLowerJawAssemblyUnused;
                break;
        }

        return dObject;
    }

    /// <summary>
    /// Same side mapping as ComputeFixedMesh, for the teethmaster objects.
    /// </summary>
    private static eDentalObject ComputeTeethmasterMesh(int side)
    {
        var dObject = default(eDentalObject);

        switch (side)
        {
            case 2:
                dObject = eDentalObject.DentalImplantUpperJawTeethmaster;
                break;

            case 4:
                dObject = eDentalObject.DentalImplantLowerJawTeethmaster;
                break;
        }

        return dObject;
    }
}
