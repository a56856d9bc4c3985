/*
 * Runs an interactive mesh-cutting step in which each entry of _pairs names a source object, up to
 * two output objects and a ready flag, and the user shapes a vertex segmentation on the source
 * before cutting it. Choosing an entry builds an EditableMeshRenderer from the core mesh, uploads
 * a tool copy, sets the camera and computes a first segmentation, which becomes an outline line
 * renderer plus a texture-lookup highlight on the mesh. The selection commands, direct vertex
 * editing and outline edits all feed new index arrays through ContinueWithSegmentationAsync. That
 * method replaces the line renderer and, as a side effect, resets both _segment0 and
 * _defaultSegment0, so callers that want to keep the default save it first and put it back
 * afterwards. CutCmd hands the segmentation to the core cutter, rebuilds _pairs, and every edit is
 * written to history through CollectParameters and read back in RestoreToolStateAsync.
 */
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.CAD.Tools;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib;
using Dental.VisLib.Messages;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using Microsoft.UI.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Numerics;
using System.Reflection.Metadata;
using System.Threading;
using System.Threading.Tasks;
using Vortice.DXGI;
using Vortice.Mathematics;
using static Dental.Utils.Resources;
using static System.Math;
using static System.Numerics.Vector3;
using static System.Numerics.Vector4;
using static System.Runtime.InteropServices.CollectionsMarshal;
using Color = Vortice.Mathematics.Color;
using Point = System.Drawing.Point;
using Vector3 = System.Numerics.Vector3;
using StyleManager = Dental.VisLibPP.Managing.StyleManager;
using Style = Dental.VisLibPP.XMLUtils.Style;
using static Dental.CAD.History.HistoryExtensions;
using Dental.CAD.History;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml.Media;
using Windows.UI;
using System.Timers;
using Windows.Foundation;
using Dental.VisLibPP.DirectX._2D;
using Microsoft.UI.Xaml;
using Vortice.Direct3D11;
using Newtonsoft.Json.Linq;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Controls;
using System.Diagnostics.CodeAnalysis;
#nullable enable annotations
#pragma warning disable CS8605

namespace Dental.CAD.ViewModels
{
    /// <summary>
    /// Each adapter tuple holds the object to cut (Item1), two output objects (Item2, Item3),
    /// either of which may be null per IsNull, and a user-set ready flag (Item4); tuples are
    /// immutable, so any change to the flag replaces the whole entry in _pairs.
    /// </summary>
    public class UniCutVM : FlipControlledVMBase<Tuple<
        eDentalObject,
        eDentalObject, 
        eDentalObject,
        bool>>
    {
        #region HISTORY TAGS
        /// <summary>
        /// Keys under which CollectParameters stores state and RestoreToolStateAsync reads it back;
        /// if a value changes, parameters saved under the old key are no longer found on restore.
        /// </summary>
        public const string TagIndex = "Index";
        public const string TagSegment0 = "Json_Segment0";
        public const string TagDefaultSegment0 = "Json_DefaultSegment0";
        public const string TagAllInOneXLowerM = "Json_AllInOneXLowerM";
        #endregion

        #region FIELDS
        /// <summary>
        /// Mesh renderer for the tool copy of the selected source; it is replaced only in
        /// SwitchToMeshRendererAsync, which also tears down the previous one.
        /// </summary>
        private RendererBase? _activeMeshRenderer = null;
        /// <summary>
        /// Outline renderer built from the current segmentation; it is replaced only in
        /// SwitchToLineRendererAsync, which also resets both segment arrays.
        /// </summary>
        private DentalLineRenderer? _activeLineRenderer = null;
        #endregion

        #region STATE VARIABLES
        
        /// <summary>
        /// Indices into the active mesh renderer's vertices that are currently selected; it is null
        /// whenever no line renderer is active.
        /// </summary>
        private int[]? _segment0 = null;
        /// <summary>
        /// Segmentation that was handed to the line renderer when it was created; SelectAuto
        /// reapplies it. Every switch of line renderer overwrites it, which is why the commands
        /// save and restore it around ContinueWithSegmentationAsync.
        /// </summary>
        private int[]? _defaultSegment0 = null;
        /// <summary>
        /// Id of the two-colour lookup texture registered in OnShowAsync and released in
        /// OnHideAsync; UpdateSegmentationMask binds it to the mesh renderer.
        /// </summary>
        private uint _textureID = 0;
        #endregion

        #region PROPERTIES
        /// <summary>
        /// True when the selected entry has at least one null output, set at the end of
        /// ContinueWithSelectionAsync.
        /// </summary>
        public readonly UIPropertyS<bool> TrimmingMode;
        /// <summary>
        /// Set to false by UpdateMatchesAsync while any listed entry still needs a real cut; it is
        /// registered both as a step condition and as a switch condition.
        /// </summary>
        public readonly UIPropertyS<bool> NecessaryCutsDone;
        /// <summary>
        /// While true, the user edits the segmentation as a vertex selection in the 3D view, and
        /// every command is disabled through the negated property built in the constructor.
        /// </summary>
        public readonly AsyncUIPropertyS<bool> EditDirectly;
        public readonly UIPropertyS<EMode> SelectionMode;
        /// <summary>
        /// Mirrors Item4 of the selected entry; its change callback writes the value back into
        /// _pairs.
        /// </summary>
        public readonly AsyncUIPropertyS<bool> IsMeshReady;
        /// <summary>
        /// Logical AND of every entry's ready flag, recomputed on demand.
        /// </summary>
        public readonly UIPropertyS<bool> AreAllMeshesReady;
        /// <summary>
        /// View matrix kept from showing an all-in-one scan for an upper target, reused when the
        /// same scan is shown for a lower target; it is also saved to and restored from history.
        /// </summary>
        private Matrix4x4? _allInOneXLowerM = null;

        #endregion
        #region INTERNAL TYPES

        /// <summary>
        /// Only Inverted makes the SelectionMode callback turn on the renderer's inverted selection
        /// mode; Normal and Undefined both turn it off.
        /// </summary>
        public enum EMode
        {
            Undefined = -1,
            Normal = 0,
            Inverted
        }

        #endregion
        #region CONSTANTS
        /// <summary>
        /// Amount passed to the core erode and dilate calls, both for SegmentLess/SegmentMore and
        /// for the initial trimming segmentation.
        /// </summary>
        public const float MorphologyStep = 1;
        #endregion

        #region CONSTRUCTOR
        /// <summary>
        /// Backing list for the adapter, returned directly by GetAdapterDataOnce, so entry
        /// replacements here reach the UI list.
        /// </summary>
        private readonly ObservableCollection<Tuple<
            eDentalObject,
            eDentalObject,
            eDentalObject,
            bool>> _pairs = new();
        public UniCutVM()
            : this(CtorArgs.Default)
        {
        }

        /// <summary>
        /// Every command is enabled only through the shared `editing` property, which is the
        /// negation of EditDirectly, so all of them lock while direct editing is on.
        /// </summary>
        public UniCutVM(CtorArgs args)
            : base(args)
        {
            EditDirectly = new(UID(nameof(EditDirectly)),
                new AsyncUIPropertyCA<bool>(OnEditDirectlyChangedAsync));
            var editing = new Property<bool>(AutoCompute.Get(EditDirectly, a => !a));

            TrimmingMode = new(UID(nameof(TrimmingMode)));
            FlipCmd = new AsyncRelayCommand(RCCA(nameof(FlipCmd), false, false),
                new(true, editing), FlipImplAsync);
            CutCmd = new AsyncRelayCommand(RCCA(nameof(CutCmd), false, false),
                new(true, editing), CutImplAsync);
            SelectAll = new AsyncRelayCommand(RCCA(nameof(SelectAll), false, false),
                new(true, editing), SelectAllImplAsync);
            SelectAuto = new AsyncRelayCommand(RCCA(nameof(SelectAuto), false, false),
                new(true, editing), SelectAutoImplAsync);
            SelectInvert = new AsyncRelayCommand(RCCA(nameof(SelectInvert), false, false),
                new(true, editing), SelectInvertImplAsync);
            SelectNone = new AsyncRelayCommand(RCCA(nameof(SelectNone), false, false),
                new(true, editing), SelectNoneImplAsync);
            SuggestFromOrientation = new AsyncRelayCommand(RCCA(nameof(SuggestFromOrientation), false, false),
                new(true, editing), SuggestFromOrientationImplAsync);
            SegmentLess = new AsyncRelayCommand(RCCA(nameof(SegmentLess), false, true),
                new(true, editing), SegmentLessImplAsync);
            SegmentMore = new AsyncRelayCommand(RCCA(nameof(SegmentMore), false, true),
                new(true, editing), SegmentMoreImplAsync);
            // Aggregate is seeded with true, so an empty _pairs yields true; one entry with Item4
            // false makes the whole value false.
            AreAllMeshesReady = new(UID(nameof(AreAllMeshesReady)), UIAutoCompute.Get(() => _pairs.Aggregate(true, (current, p) => current && p.Item4)));
            IsMeshReady = new(UID(nameof(IsMeshReady)), new AsyncUIPropertyCA<bool>(OnIsMeshReadyChangedAsync));
            NecessaryCutsDone = new(UID(nameof(NecessaryCutsDone)));
            // Completing the step depends on cuts done, all meshes ready and direct editing being
            // off; switching away depends on cuts done and direct editing being off.
            AddCondition(NecessaryCutsDone);
            AddCondition(AreAllMeshesReady);
            AddCondition(editing);
            AddCanSwitchCondition(NecessaryCutsDone);
            AddCanSwitchCondition(editing);

            // The callback maps the enum onto the renderer's boolean InvertedSelectionMode,
            // comparing against Inverted only.
            SelectionMode = new(UID(nameof(SelectionMode)), 
                new UIPropertyCA<EMode>((_, _, self) => 
                    App.Current.D3DMain.InvertedSelectionMode.Set(self.ReadonlyValue ==
                                                                  EMode.Inverted)));
        }
        /// <summary>
        /// Rewrites the ready flag of the entry at the adapter's selected index. ElementAtOrDefault
        /// gives null for an index outside the list (including -1), in which case nothing is
        /// replaced, but AreAllMeshesReady is still recomputed.
        /// </summary>
        private async Task MarkMeshAsReadyAsync(bool self)
        {
            int index = Adapter.SelectedIndex.Value;
            var elem = _pairs.ElementAtOrDefault(index);
            if (elem != null)
            {
                // A new tuple is needed because Tuple items are read-only; assigning through the
                // indexer lets the observable collection report the replacement.
                _pairs[index] = new(elem.Item1, elem.Item2, elem.Item3, self);
            }
            AreAllMeshesReady.UpdateSelfAndDependent();
        }
        #endregion
        #region METHODS
        #region ACTIONS
        #region FlipCmd
        public IRelayCommand FlipCmd { get; }
        /// <summary>
        /// Flips the normals of the source object in the core, rebuilds the view from the flipped
        /// mesh while keeping the current selection, and records a history item that includes core
        /// state.
        /// </summary>
        private async Task FlipImplAsync()
        {
            var selValue = Adapter.SelectedItem.Value;

            if (selValue != null)
            {
                // Both arrays are captured before the rebuild, because switching renderers resets
                // them to null and then to the passed segmentation.
                var segment0 = _segment0;
                var defaultSegment0 = _defaultSegment0;
                eDentalObject from = selValue.Item1;

                _ = await VisLib.Core.Tools.FlipNormals([from], true).WaitUntilFinishedAndReportStatusEx();

                // Passing the captured selection skips the orientation-based segmentation, so the
                // user's selection survives; restoring the default afterwards keeps SelectAuto
                // pointing at the earlier automatic result.
                await ContinueWithSelectionAsync(selValue, segment0);
                _defaultSegment0 = defaultSegment0;

                await SaveHistoryAsync(
                    Dental.Utils.Extensions.FormatResourceStringWithValues("UniCut_HistoryItem_FlipOrientation",
                        null,
                        [from.DisplayName()]), saveCoreState: true);
            }
        }
        #endregion

        #region CutCmd
        public IRelayCommand CutCmd { get; }
        /// <summary>
        /// The busy region stays open until the method returns, because the `using` disposes it at
        /// the end of the method.
        /// </summary>
        private async Task CutImplAsync()
        {
            using var super = new BusyMessage.RegionByResource("UniCut_Process_Cutting");

            var selValue = Adapter.SelectedItem.Value;

            if (selValue != null)
            {
                eDentalObject from = selValue.Item1;
                var to1 = selValue.Item2;
                var to2 = selValue.Item3;
                // Cuts the tool copy shown in the mesh renderer along the current selection and
                // outline object, writing into the two outputs; the result is a success flag.
                var result = await Tools.Tools.CutAndRefineMesh(
                    _activeMeshRenderer.CurrentDentalObject,
                    _segment0,
                    _activeLineRenderer.CurrentDentalObject,
                    to1,
                    to2).WaitUntilFinishedAndReportStatusEx();
                // destroy1 is true when only the second output is set and it is a different
                // object, for example from A, to1 null, to2 B; the source is then removed because
                // the result lives in B.
                var destroy1 = to1.IsNull() && (to2 != from);
                // destroy2 is the mirror case (to1 set to another object, to2 null). With to1 = A
                // = from and to2 null, both flags stay false, so the source is trimmed in place
                // and kept.
                var destroy2 = to2.IsNull() && (to1 != from);
                // destroy3 covers two real outputs that both differ from the source, for example A
                // cut into B and C.
                var destroy3 = !to1.IsNull() && to1 != from && !to2.IsNull() && to2 != from;
                if (to1.IsNull() || to2.IsNull())
                {
                    if (destroy1 || destroy2)
                        await VisLib.Core.Tools.Destroy([from]).WaitUntilFinished();
                }

                if (destroy3)
                    await VisLib.Core.Tools.Destroy([from]).WaitUntilFinished();

                // On success the jaw-cut flags are raised; ContinueWithOrientationAsync reads them
                // to decide on trimming for functional impressions.
                if(result)
                {
                    var core = BalticCore.Instance;
                    if (from.IsUpper())
                        core.CutUpperJaw.Set(true);
                    if (from.IsLower())
                        core.CutLowerJaw.Set(true);

                    // When new objects were produced or the source was removed, the entry list is
                    // rebuilt; UpdateMatchesAsync drops entries whose outputs now exist, so the
                    // selection moves to the first remaining entry, or to null if none remain.
                    if ((!to1.IsNull() && !to2.IsNull()) || destroy1 || destroy2)
                    {
                        await UpdateSlotMatchesAsync(true, true);

                        await UpdateMatchesAsync();

                        selValue = _pairs.FirstOrDefault();
                    }

                    // Rebuilds the view for the (possibly new) selection with a freshly computed
                    // segmentation, since null is passed.
                    await ContinueWithSelectionAsync(selValue, null);
                    // The history text follows the same cases as the destroy flags: TrimMesh2
                    // names the source and the non-null output, TrimMesh names only the source for
                    // an in-place trim, and CutMesh names all three.
                    if (to1.IsNull() || to2.IsNull())
                    {
                        if (destroy1)
                        {
                            await SaveHistoryAsync(
                                Dental.Utils.Extensions.FormatResourceStringWithValues("UniCut_HistoryItem_TrimMesh2",
                                    null,
                                    [
                                        from.DisplayName(), 
                                        to2.DisplayName()
                                    ]), saveCoreState: true);
                        }
                        else
                        {
                            if (destroy2)
                            {
                                await SaveHistoryAsync(
                                    Dental.Utils.Extensions.FormatResourceStringWithValues("UniCut_HistoryItem_TrimMesh2",
                                        null,
                                        [
                                            from.DisplayName(), 
                                            to1.DisplayName()
                                        ]), saveCoreState: true);
                            }
                            else
                            {
                                await SaveHistoryAsync(
                                    Dental.Utils.Extensions.FormatResourceStringWithValues("UniCut_HistoryItem_TrimMesh",
                                        null,
                                        [
                                            from.DisplayName()
                                        ]), saveCoreState: true);
                            }
                        }
                    }
                    else
                    {
                        await SaveHistoryAsync(
                            Dental.Utils.Extensions.FormatResourceStringWithValues("UniCut_HistoryItem_CutMesh",
                                null,
                                [
                                    from.DisplayName(), 
                                    to1.DisplayName(), 
                                    to2.DisplayName()
                                ]), saveCoreState: true);
                    }

                    UpdateText();
                }
            }
        }
        #endregion
        #region SelectAll
        public IRelayCommand SelectAll { get; }
        /// <summary>
        /// Selects every vertex index from 0 to the vertex count minus one. A segmentation whose
        /// length equals NumVertices is treated as trimming by ContinueWithSegmentationAsync, which
        /// then draws the object's boundary instead of an outline.
        /// </summary>
        private async Task SelectAllImplAsync()
        {
            var r = _activeMeshRenderer;
            if(r != null)
            {
                int[] newSegment = 
                    Enumerable.Range(0, r.ExtVertices.Length).ToArray();

                // The default is saved and restored because switching the line renderer overwrites
                // it with the new selection.
                int[]? defaultSegment0 = _defaultSegment0;
                await ContinueWithSegmentationAsync(r, r.CurrentDentalObject, newSegment);
                _defaultSegment0 = defaultSegment0;

                await SaveHistoryAsync("UniCut_HistoryItem_SelectAll");
            }
        }
        #endregion
        #region SelectNone
        public IRelayCommand SelectNone { get; }
        /// <summary>
        /// Applies an empty selection. If the core returns no outline or the factory gives no
        /// DentalLineRenderer, ContinueWithSegmentationAsync changes nothing, and _segment0 keeps
        /// its previous value.
        /// </summary>
        private async Task SelectNoneImplAsync()
        {
            var r = _activeMeshRenderer;
            if (r != null)
            {
                int[] newSegment = 
                    [];

                int[]? defaultSegment0 = _defaultSegment0;
                await ContinueWithSegmentationAsync(r, r.CurrentDentalObject, newSegment);
                _defaultSegment0 = defaultSegment0;

                await SaveHistoryAsync("UniCut_HistoryItem_SelectNone");
            }
        }
        #endregion
        #region SelectAuto
        public IRelayCommand SelectAuto { get; }
        /// <summary>
        /// Reapplies the segmentation saved when the current line renderer was created; this
        /// expects _defaultSegment0 to be non-null.
        /// </summary>
        private async Task SelectAutoImplAsync()
        {
            var r = _activeMeshRenderer;
            if (r != null)
            {
                int[] newSegment = _defaultSegment0!;

                int[]? defaultSegment0 = _defaultSegment0;
                await ContinueWithSegmentationAsync(r, r.CurrentDentalObject, newSegment);
                _defaultSegment0 = defaultSegment0;

                await SaveHistoryAsync("UniCut_HistoryItem_SelectAuto");
            }
        }
        #endregion
        #region SelectInvert
        public IRelayCommand SelectInvert { get; }
        /// <summary>
        /// Selects the complement of the current selection; for example, with 5 vertices and
        /// _segment0 {0, 1}, the result is {2, 3, 4}. Except also drops duplicates, and _segment0
        /// must be non-null.
        /// </summary>
        private async Task SelectInvertImplAsync()
        {
            var r = _activeMeshRenderer;
            if (r != null)
            {
                int[] newSegment = 
                    Enumerable.Range(0, r.ExtVertices.Length).
                        Except(_segment0!).ToArray();

                int[]? defaultSegment0 = _defaultSegment0;
                await ContinueWithSegmentationAsync(r, r.CurrentDentalObject, newSegment);
                _defaultSegment0 = defaultSegment0;

                await SaveHistoryAsync("UniCut_HistoryItem_SelectInvert");
            }
        }
        #endregion
        #region SuggestFromOrientation
        public IRelayCommand SuggestFromOrientation { get; }
        /// <summary>
        /// Recomputes the segmentation from scratch by passing no segmentation, with allowAll set
        /// so that a null or empty result falls back to every vertex. Trimming is requested when
        /// one output equals the source and the other is null; without a selection, all three
        /// objects are the zero value.
        /// </summary>
        private async Task SuggestFromOrientationImplAsync()
        {
            var r = _activeMeshRenderer;
            if (r != null)
            {
                var selValue = Adapter.SelectedItem.Value;
                eDentalObject from = selValue?.Item1 ?? 0,
                    to1 = selValue?.Item2 ?? 0,
                    to2 = selValue?.Item3 ?? 0;

                int[]? defaultSegment0 = _defaultSegment0;

                await ContinueWithOrientationAsync(r, r.CurrentDentalObject, 
                    (from == to1 && to2.IsNull()) || 
                    (from == to2 && to1.IsNull()), null, true);
                
                _defaultSegment0 = defaultSegment0;

                // For an all-in-one source with an upper target, the current global view turned by
                // π about the Y axis is kept as the matrix that SwitchToMeshRendererAsync later
                // applies when the scan is shown for a lower target.
                if (from == eDentalObject.AllInOne_UMesh && 
                    (to1.HasFlag(eDentalObject.Upper_Teeth_UMesh) ||
                     to2.HasFlag(eDentalObject.Upper_Teeth_UMesh)))
                    _allInOneXLowerM = App.Current.D3DMain.GlobalView.View * Matrix4x4.CreateRotationY(MathF.PI);

                await SaveHistoryAsync("UniCut_HistoryItem_Suggest");
            }
        }
        #endregion
        #region SegmentLess
        public IRelayCommand SegmentLess { get; }
        /// <summary>
        /// Shrinks the selection by one morphology step through the core; a null result keeps the
        /// current selection.
        /// </summary>
        private async Task SegmentLessImplAsync()
        {
            var r = _activeMeshRenderer;
            if (r != null)
            {
                int[]? defaultSegment0 = _defaultSegment0;
                int[]? newSegment = _segment0;
                newSegment = await Tools.Tools.ErodeMeshRegionAsync(r.CurrentDentalObject, newSegment, MorphologyStep) ?? newSegment;
                await ContinueWithSegmentationAsync(r, r.CurrentDentalObject, newSegment);
                _defaultSegment0 = defaultSegment0;
                
                // The history save runs on the thread pool and is not awaited, so the command
                // finishes before the item is written; the name argument is forwarded unchanged to
                // HistoryManager.
                _ = Task.Run(() => SaveHistoryAsync(
                    "UniCut_HistoryItem_SegmentMorphology",
                    name: $"{nameof(_segment0)}##wait##NO_ONE_WILL_MATCH_THIS STRING"));
            }
        }
        #endregion
        #region SegmentMore
        public IRelayCommand SegmentMore { get; }
        /// <summary>
        /// Grows the selection by one morphology step, following the same flow as
        /// SegmentLessImplAsync.
        /// </summary>
        private async Task SegmentMoreImplAsync()
        {
            var r = _activeMeshRenderer;
            if (r != null)
            {
                int[]? defaultSegment0 = _defaultSegment0;
                int[]? newSegment = _segment0;
                newSegment = await Tools.Tools.DilateMeshRegionAsync(r.CurrentDentalObject, newSegment, MorphologyStep) ?? newSegment;
                await ContinueWithSegmentationAsync(r, r.CurrentDentalObject, newSegment);
                _defaultSegment0 = defaultSegment0;
                
                _ = Task.Run(() => SaveHistoryAsync(
                    "UniCut_HistoryItem_SegmentMorphology",
                    name: $"{nameof(_segment0)}##wait##NO_ONE_WILL_MATCH_THIS STRING"));
            }
        }
        #endregion
        #endregion

        #region INIT
        /// <summary>
        /// Sets up the step: clears the selection, registers the lookup texture, rebuilds the
        /// entries with every ready flag cleared, selects the first entry if one exists, and
        /// subscribes to outline edits. OnHideAsync undoes these steps.
        /// </summary>
        public override async Task OnShowAsync()
        {
            var target = App.Current.D3DMain;
            await base.OnShowAsync();

            await Adapter.SelectedIndex.SetAsync(-1);
            // Style colours with built-in fallbacks; colour2 is also used as the direct-edit
            // selection colour.
            var color1 = StyleManager.Instance.GetColor("UniCut:Color1",
                new Color(78, 112, 60));
            var color2 = StyleManager.Instance.GetColor("UniCut:Color2",
                new Color(60, 75, 112));
            _textureID = await target.TextureManager.
                RegisterAsync(() =>
                {
                    // A 100×1 lookup strip: texels 0 to 50 take colour1 (for i = 50, 2 × 50 = 100
                    // is not greater than 100) and texels 51 to 99 take colour2.
                    var texData = new int[100];
                    for (int i = 0; i < 100; ++i)
                        texData[i] = i * 2 > 100 ? color2.ToRgba() : color1.ToRgba();
                    DX_Texture2D<int> tex = new(target.ImmediateContext,
                        Format.R8G8B8A8_UNorm, 100, 1);
                    tex.Upload(texData);
                    return tex;
                });

            await UpdateMatchesAsync();
            if (_pairs.Any())
            {
                // Ready flags are reset on every show, even though UpdateMatchesAsync carried them
                // over from the previous list.
                for (int i = 0; i < _pairs.Count; i++)
                    _pairs[i] =
                        new(_pairs[i].Item1, _pairs[i].Item2, _pairs[i].Item3, false);

                await Adapter.SelectedIndex.SetAsync(0);
            }

            // Must stay paired with the Remove in OnHideAsync, otherwise outline edits would keep
            // reaching this instance after the step is hidden.
            DentalLineRenderer.ContentChangedAsync.Add(ContentChangedAsync);
            SelectionMode.Set(EMode.Normal);
        }

        /// <summary>
        /// Rebuilds _pairs from input slot 0 and the output list, which must hold exactly two
        /// outputs per input (with 3 inputs, 6 outputs); any other count gives an empty list. Null
        /// inputs and inputs of a jaw marked as antagonist are skipped, and so are entries whose
        /// required outputs already exist. NecessaryCutsDone is left true only if no remaining
        /// entry needs a cut.
        /// </summary>
        private async Task UpdateMatchesAsync()
        {
            bool isLowerJawAntagonist = DataManager.Instance.GetConditionValue("antagonistlowerjaw");
            bool isUpperJawAntagonist = DataManager.Instance.GetConditionValue("antagonistupperjaw");
            eDentalObject[] slot0 = ConvertInputSlotWithNull(0, ETernary.Yes, false).ToArray();
            eDentalObject[] slot1 = OutputsWithNull.ToArray();
            NecessaryCutsDone.Set(true);

            var newPairs = new List<Tuple<
                eDentalObject,
                eDentalObject,
                eDentalObject,
                bool>>();
            if (slot1.Length == slot0.Length * 2)
            {
                for (int index = 0; index < slot0.Length; index++)
                {
                    var input0 = slot0[index];
                    if (input0.IsNull())
                        continue;
                    if (input0.IsLower() && isLowerJawAntagonist)
                        continue;
                    if (input0.IsUpper() && isUpperJawAntagonist)
                        continue;

                    // Input index i maps to outputs 2i and 2i+1; for example, input 1 pairs with
                    // outputs 2 and 3.
                    var output0 = slot1[index * 2];
                    var output1 = slot1[index * 2 + 1];
                    // A cut is needed when both outputs are set, or when a single set output
                    // differs from the input. An entry with both outputs null, or whose only
                    // output equals the input, is still listed but does not clear
                    // NecessaryCutsDone.
                    bool necessaryCut0 = !output0.IsNull() && !output1.IsNull();
                    bool necessaryCut1 = !output0.IsNull() && input0 != output0 && output1.IsNull();
                    bool necessaryCut2 = !output1.IsNull() && input0 != output1 && output0.IsNull();

                    // Entries whose needed outputs already exist in the scene manager are treated
                    // as done and left out of the list.
                    if (necessaryCut0 && output0.ExistsInSm() && output1.ExistsInSm())
                        continue;
                    if (necessaryCut1 && output0.ExistsInSm())
                        continue;
                    if (necessaryCut2 && output1.ExistsInSm())
                        continue;

                    if (necessaryCut0 || necessaryCut1 || necessaryCut2)
                        NecessaryCutsDone.Set(false);

                    // The ready flag is carried over by position in the old list, not by matching
                    // objects, so it can move to a different entry when earlier entries drop out.
                    var elem = _pairs.ElementAtOrDefault(newPairs.Count);
                    bool isReady = elem?.Item4 ?? false;
                    newPairs.Add(new(input0, output0, output1, isReady));
                }
            }

            await _pairs.UIAddRangeAsync(newPairs, true, true);
            AreAllMeshesReady.UpdateSelfAndDependent();
            Adapter.SelectedItem.UpdateSelfAndDependent();
            // With no entries left, the expert interaction is marked as skippable.
            SkipExpertInteraction.Set(!newPairs.Any());
        }

        /// <summary>
        /// Handles edits to the outline: chooses a history text from the edit source and action (it
        /// stays empty for other combinations), re-segments the mesh inside the edited polyline
        /// starting from the current selection, and adds a history item. This calls HistoryManager
        /// directly, so it does not check IsRestoring the way SaveHistoryAsync does.
        /// </summary>
        protected async Task ContentChangedAsync(
            DentalLineRenderer.ContentChangedArgs args)
        {
            var message = string.Empty;

            if (args.Source.HasFlag(eDentalObject.Contour))
                switch (args.Action)
                {
                    case EActionTaken.Changed:
                        message = "HistoryItem_Move_Point";
                        break;
                    case EActionTaken.Added:
                        message = "HistoryItem_Add_Point";
                        break;
                    case EActionTaken.Deleted:
                        message = "HistoryItem_Delete_Point";
                        break;
                }
            else if (args.Source.HasFlag(eDentalObject.ContourRegion))
            {
                message = "HistoryItem_Move_Region";
            }

            var segmentation = _segment0;
            var r0 = _activeMeshRenderer;
            var r1 = _activeLineRenderer;
            // Re-segmentation needs an existing selection and both renderers; otherwise only the
            // history item is added.
            if (_segment0 != null && r0 is {} && r1 is {})
            {
                var newSegmentation =
                    await Tools.Tools.SegmentInsidePolylineWithErosion(r0.CurrentDentalObject,
                        r1.CurrentDentalObject, segmentation)
                        .WaitUntilFinishedAndGetResultEx();
                if (newSegmentation != null)
                {
                    // Only _segment0 and the mask change here; the line renderer is not replaced,
                    // so _defaultSegment0 keeps its value.
                    _segment0 = newSegmentation;
                    UpdateSegmentationMask(r0, newSegmentation);
                }
            }

            await HistoryManager.AddHistoryItemAsync(this, message, CollectParameters());
        }

        /// <summary>
        /// Turning direct editing on hands _segment0 to the renderer's sticky custom vertex
        /// selection, shown in colour2. Turning it off reads the selected vertices before selection
        /// is cleared and applies them through ContinueWithSegmentationAsync without saving the
        /// default, so the edited selection also becomes _defaultSegment0. Both branches need an
        /// active mesh renderer.
        /// </summary>
        private async Task OnEditDirectlyChangedAsync(bool enforce, bool code,
            AsyncUIPropertyBase<bool> self)
        {
            RendererBase? r = _activeMeshRenderer;
            var l = _activeLineRenderer;
            var target = App.Current.D3DMain;

            if (self.ReadonlyValue)
            {
                var color2 = StyleManager.Instance.GetColor("UniCut:Color2",
                    new Color(60, 75, 112));
                target.SelectionColor.Set(color2.ToRgba());
                
                #pragma warning disable CS4014
                
                r!.HighlightVertices([], 1, -1);
                await target.VertexSelectionMethod.SetAsync(
                    D3DApp.EVertexSelectionMethod.Custom);
                target.StickySelection.Set(true);
                target.VertexSelectionRenderer.Set(r);
                target.SetSelectedVertices(_segment0!);
                
                #pragma warning restore CS4014
            }
            else
            {
                // This must run before SetSelectedVertices(null!) below, which resets the
                // selection being read.
                int[] result = target.GetSelectedVertices().ToArray();
                #pragma warning disable CS4014
                await target.VertexSelectionMethod.SetAsync(D3DApp.EVertexSelectionMethod.NoSelection);
                target.StickySelection.Set(false);
                target.VertexSelectionRenderer.Set(null!);
                target.SetSelectedVertices(null!);
                await ContinueWithSegmentationAsync(r!, r!.CurrentDentalObject, result);
                target.SelectionColor.Set(unchecked((int)0xFF0000FF));
                #pragma warning restore CS4014
            }

            if (l != null)
            {
                // The line renderer's style is refreshed with the negated flag, so it is styled
                // one way during direct editing and the other way otherwise.
                await l.RefreshToStyle(new(!self.ReadonlyValue));
            }
        }

        /// <summary>
        /// Forwards the new value into the selected entry of _pairs.
        /// </summary>
        private async Task OnIsMeshReadyChangedAsync(bool enforce, bool code,
            AsyncUIPropertyBase<bool> self)
        {
            await MarkMeshAsReadyAsync(self.ReadonlyValue);
        }
        
        /// <summary>
        /// Tears down in dependency order: unsubscribe from outline edits, remove the line
        /// renderer, then the mesh renderer (whose own line-renderer switch then finds nothing to
        /// do), and only then release the texture those renderers referenced.
        /// </summary>
        public override async Task OnHideAsync()
        {
            var target = App.Current.D3DMain;
            target.ToCenterOverride = null;
            DentalLineRenderer.ContentChangedAsync.Remove(ContentChangedAsync);
            await SwitchToLineRendererAsync(null, null, null);
            // Passing a null renderer destroys the core tool object and clears the camera centre
            // override.
            await SwitchToMeshRendererAsync(null, 0, false, 0, null);
            target.TextureManager.DeleteAndDispose(ref _textureID);
            SelectionMode.Set(EMode.Normal);
            await base.OnHideAsync();
        }
        #endregion

        #region
        /// <summary>
        /// Slot 0 is the input slot read by UpdateMatchesAsync; hiding it (and slot -1) leaves only
        /// the tool copy and the outline visible.
        /// </summary>
        public override Style GetStyle(int slot, eDentalObject o)
        {
            if (slot == 0 || slot == -1)
                return Style.Invisible;
            return base.GetStyle(slot, o);
        }

        /// <summary>
        /// The switch methods tag the mesh renderer UniCutLine and the outline renderer UniCutMesh,
        /// so the mesh gets the plain visible style and the outline gets the grabbable style.
        /// </summary>
        public override Style GetStyle(eToolObject o)
        {
            return o switch
            {
                eToolObject.UniCutLine => Style.Visible,
                eToolObject.UniCutMesh => Style.GrabbableVisible,
                _ => base.GetStyle(o)
            };
        }

        protected override ObservableCollection<Tuple<eDentalObject, eDentalObject, eDentalObject, bool>> GetAdapterDataOnce() => _pairs;
        /// <summary>
        /// Each change of selection rebuilds the view with a segmentation computed from
        /// orientation, since null is passed.
        /// </summary>
        protected override Task AdapterCallbackImplAsync(Tuple<eDentalObject, eDentalObject, eDentalObject, bool>? selValue, int selIndex)
            => ContinueWithSelectionAsync(selValue, null);
        /// <summary>
        /// An index outside 0..maxIndex-1 gives the not-cutting text, unless maxIndex is -1, in
        /// which case the range check is skipped and selValue must be non-null. Examples: A with
        /// (null, B) gives "X to Y" for A and B; A with (A, null) gives "X" for A; A with (B, C)
        /// gives "X to Y and Z".
        /// </summary>
        protected override string AdapterText(Tuple<eDentalObject, eDentalObject, eDentalObject, bool>? selValue, int selIndex, int maxIndex)
        {
            if (maxIndex != -1 && (selIndex < 0 || selIndex >= maxIndex))
                return GetString("UniCut_NotCutting");
            var (from, to1, to2, _) = selValue!;

            return to1.IsNull() || to2.IsNull()
                    ? to1.IsNull() && to2 != from 
                        ? GetString("UniCut_CuttingXtoY", 
                            from.DisplayName(),
                            to2.DisplayName())
                        : to2.IsNull() && to1 != from 
                            ? GetString("UniCut_CuttingXtoY", 
                                from.DisplayName(),
                                to1.DisplayName())
                            : GetString("UniCut_CuttingX", 
                                from.DisplayName())
                : GetString("UniCut_CuttingXtoYandZ", 
                    from.DisplayName(),
                    to1.DisplayName(),
                    to2.DisplayName());
        }

        public override bool AllowReiteration => false;
        public override bool AllowNoSelection => false;
        
        public override void AfterInitialization()
        {
            base.AfterInitialization();

            GetNameAndIcon("SymbolImage_UniCut");
        }

        /// <summary>
        /// Rebuilds the view for an entry: syncs IsMeshReady with the entry's flag, copies the
        /// source mesh from the core into a new EditableMeshRenderer and switches to it. The given
        /// segmentation is used if non-null; otherwise SwitchToMeshRendererAsync computes one. A
        /// null entry switches to no renderer.
        /// </summary>
        private async Task ContinueWithSelectionAsync(
            Tuple<
                eDentalObject,
                eDentalObject,
                eDentalObject, 
                bool>? selValue, 
            int[]? segmentation2Use)
        {
            int index = Adapter.SelectedIndex.Value;
            if (index >= 0 && index < _pairs.Count)
            {
                // Setting IsMeshReady fires its callback, which writes the same flag back into the
                // entry.
                await IsMeshReady.SetAsync(_pairs[index].Item4);
            }
            var target = App.Current.D3DMain;
            RendererBase? r = null;
            eDentalObject from = 0, to1 = 0, to2 = 0;

            if (selValue != null)
            {
                from = selValue.Item1;
                to1 = selValue.Item2;
                to2 = selValue.Item3;

                var data = await VisLib.Core.Tools.GetMesh(from).WaitUntilFinishedAndGetResultEx();
                var unpacked = VisLib.Extensions.ConvertFromCore(data);
                r = new EditableMeshRenderer(target)
                {
                    CurrentToolObject = eToolObject.UniCutLine,
                    SuppressMessages = true,
                    ExtVertices = unpacked.Item1.ToArray(),
                    ExtIndices = unpacked.Item2.ToArray()
                };
                // Buffers are filled before the renderer is added to the view list in
                // SwitchToMeshRendererAsync.
                r.FillBuffers();
            }

            // The target passed on is the output that is not the source: to1 null gives to2, to2
            // null gives to1, and with both set it is to2 when to1 equals the source, else to1.
            // For example, A with (A, B) gives B.
            await SwitchToMeshRendererAsync(r, from,
                (from == to1 && to2.IsNull()) ||
                (from == to2 && to1.IsNull()), 
                to1.IsNull() ? to2 :
                to2.IsNull() ? to1 :
                from == to1 ? to2 : to1,
                segmentation2Use);

            TrimmingMode.Set(to1.IsNull() || to2.IsNull());
            
            #pragma warning disable CS4014
            // The slider image key is built from the three object values and is not awaited.
            StepSequence.Instance.CurrentStep.ContentSlider?.
                ShowSliderImage($"UniCut,{from},{to1},{to2}");
            #pragma warning restore CS4014
        }
        /// <summary>
        /// Replaces the active mesh renderer atomically and does nothing if it is the same
        /// instance. It first removes the line renderer, whose outline belongs to the old mesh. The
        /// old mesh's core tool object is destroyed and the renderer removed and disposed. A new
        /// renderer is added, centred, given a core tool object carrying the source's jaw flags,
        /// uploaded, and viewed from a suggested camera before the first segmentation is computed.
        /// </summary>
        private async Task SwitchToMeshRendererAsync(
            RendererBase? set,
            eDentalObject @do,
            bool trimming,
            eDentalObject to,
            int[]? segmentation2Use)
        {
            var old = Interlocked.Exchange(ref _activeMeshRenderer, set);
            if (old == set)
                return;
            await SwitchToLineRendererAsync(null, null, null);
            var target = App.Current.D3DMain;

            #pragma warning disable CS4014
            if (old != null)
            {
                var tmp = old.CurrentDentalObject;
                if (!tmp.IsNull()) 
                    await VisLib.Core.Tools.Destroy([tmp]).WaitUntilFinishedAndReportStatusEx();
                await target.VList.RemoveAsync(old);
            }
            await Dental.Utils.Extensions.SafeDisposeAsync(ref old);

            if (set != null)
            {
                target.VList.Add(set);
                set.CurrentToolObject = eToolObject.UniCutLine;
                await set.RefreshToStyle();
                target.ToCenterOverride = -set.CentroidW;

                var r = set;
                // The tool object combines ToolData with the upper and/or lower jaw flag taken
                // from the source object.
                r.CurrentDentalObject = 
                    await VisLib.Core.Tools.CreateObjectAsync(
                        eDentalObject.ToolData |
                        (@do.IsLower() ? eDentalObject.Lower_Teeth_UMesh : 0) |
                        (@do.IsUpper() ? eDentalObject.Upper_Teeth_UMesh : 0));
                var m = set.CurrentDentalObject;
                // If the core returns a null object, the mesh is shown but no upload, camera
                // change or segmentation follows.
                if (!m.IsNull())
                {
                    await VisLib.Core.Tools.UploadMeshToCoreAsync(set);

                    var inAllInOne = @do == eDentalObject.AllInOne_UMesh;
                    var showAllInOneAsUpper = inAllInOne && to.HasFlag(eDentalObject.Upper_Teeth_UMesh);
                    var showAllInOneAsLower = inAllInOne && to.HasFlag(eDentalObject.Lower_Teeth_UMesh);

                    Matrix4x4 m44 = await VisLib.Core.Tools.SuggestJawMeshViewEx(
                        new List<eDentalObject>() {m},
                        inAllInOne);
                    var allInOneScan = DataManager.Instance.AllInOneScan;
                    // For an all-in-one scan with an upper target, the unrotated suggested view is
                    // stored first, then turned by π about Z (and first about Y when the data is
                    // an all-in-one scan). A lower target reuses the stored matrix when one
                    // exists, so it depends on an upper view having been stored earlier, restored,
                    // or set by SuggestFromOrientation.
                    if (showAllInOneAsUpper)
                    {
                        _allInOneXLowerM = m44;
                        if (allInOneScan)
                            m44 *= Matrix4x4.CreateRotationY(MathF.PI);
                        m44 *= Matrix4x4.CreateRotationZ(MathF.PI);
                    }

                    if (showAllInOneAsLower)
                    {
                        if (_allInOneXLowerM.HasValue)
                            m44 = _allInOneXLowerM.Value;
                    }

                    var vs = target.GlobalView;
                    vs.View = m44;
                    vs.CenterCamera();

                    // select auto or compute new 
                    await ContinueWithOrientationAsync(set, m, trimming, segmentation2Use);
                }
            }
            else
                target.ToCenterOverride = default(Vector3?);
            #pragma warning restore CS4014
        }
        /// <summary>
        /// Produces the first segmentation for a mesh: the given one if non-null, otherwise every
        /// vertex eroded by one step when trimming, or the core's bottom segmentation when not. For
        /// a functional impression that is not an all-in-one scan, trimming is forced on unless the
        /// source's jaw has not been cut yet. A null result is dropped unless allowAll turns null
        /// or empty into every vertex.
        /// </summary>
        private async Task ContinueWithOrientationAsync(
            RendererBase r, eDentalObject @do, 
            bool trimming, int[]? segmentation2Use, 
            bool allowAll = false)
        {
            if (DataManager.Instance.FunctionalImpression &&
                !DataManager.Instance.AllInOneScan)
            {
                trimming = true;
                var core = BalticCore.Instance;
                if (@do.IsUpper() && !core.CutUpperJaw.Value)
                    trimming = false;

                if (@do.IsLower() && !core.CutLowerJaw.Value)
                    trimming = false;
            }

            int[]? segmentation = segmentation2Use;
            #pragma warning disable CS4014
            if (segmentation == null)
            {
                if (trimming)
                {
                    // trimming requires all vertices not being cut
                    segmentation = Enumerable.Range(0, r.NumVertices).ToArray();
                    // Eroding the full set leaves a selection smaller than the vertex count, so
                    // ContinueWithSegmentationAsync draws an outline rather than the whole
                    // boundary; the erosion may also return null.
                    segmentation = await Tools.Tools.ErodeMeshRegionAsync(r.CurrentDentalObject, segmentation, MorphologyStep);
                }
                else
                {
                    segmentation = await Tools.Tools.
                        SegmentMeshBottom(r).
                            WaitUntilFinishedAndGetResultEx();
                }
            }

            if (allowAll)
            {
                if (segmentation == null || segmentation.Length == 0)
                {
                    segmentation = Enumerable.Range(0, r.NumVertices).ToArray();
                }
            }

            if (segmentation != null)
            {
                await ContinueWithSegmentationAsync(r, @do, segmentation);
            }
            #pragma warning restore CS4014
        }
        /// <summary>
        /// Turns a segmentation into an outline and makes it current. When the count equals
        /// NumVertices it is treated as trimming and the core computes the object's boundary;
        /// otherwise it computes the outline of the selected region. For example, on a 1000-vertex
        /// mesh, 1000 indices give the boundary and 600 give an outline. Without an outline, or if
        /// the factory gives no DentalLineRenderer, nothing changes.
        /// </summary>
        private async Task ContinueWithSegmentationAsync(
            RendererBase r,
            eDentalObject @do,
            int[] segmentation)
        {
            var target = App.Current.D3DMain;
            bool trimming = segmentation.Length == r.NumVertices;

            eDentalObject? outline = trimming
                ? await Tools.Tools.ComputeBoundary(@do, true).WaitUntilFinishedAndGetResultEx()
                : await Tools.Tools.ComputeOutline(@do, segmentation, true).WaitUntilFinishedAndGetResultEx();

            if (outline.HasValue)
            {
                var l = await RendererFactory.GetDentalRendererForAsync(target, outline.Value, @do);
                if (l is DentalLineRenderer castL)
                {
                    await SwitchToLineRendererAsync(castL, segmentation, r);
                }
            }
        }

        /// <summary>
        /// Replaces the active line renderer atomically and does nothing for the same instance.
        /// Removing the old one destroys its core object and clears both segment arrays. Adding a
        /// new one sets both arrays to the given segmentation and paints it on the mesh. Both
        /// arrays are written here, so they follow the line renderer's lifetime.
        /// </summary>
        private async Task SwitchToLineRendererAsync(DentalLineRenderer? set, int[]? segmentation, RendererBase? mesh)
        {
            var old = Interlocked.Exchange(ref _activeLineRenderer, set);
            if (old == set)
                return;

            var target = App.Current.D3DMain;

            if (old != null)
            {
                var tmp = old.CurrentDentalObject;
                if (!tmp.IsNull()) 
                    await VisLib.Core.Tools.Destroy([tmp]).WaitUntilFinishedAndReportStatusEx();
                await target.VList.RemoveAsync(old);
                _segment0 = null;
                _defaultSegment0 = null;
            }
            await Dental.Utils.Extensions.SafeDisposeAsync(ref old);

            if (set != null)
            {
                target.VList.Add(set);
                _segment0 = segmentation;
                _defaultSegment0 = segmentation;
                // A non-null renderer reaches this method only from ContinueWithSegmentationAsync,
                // which always passes a non-null array.
                UpdateSegmentationMask(mesh, segmentation!);
                set.CurrentToolObject = eToolObject.UniCutMesh;
                await set.RefreshToStyle();
            }
        }

        /// <summary>
        /// Binds the lookup texture and highlights the given vertices on the mesh; a null renderer
        /// is ignored.
        /// </summary>
        private void UpdateSegmentationMask(RendererBase? r, int[]? segmentation)
        {
            if (r != null)
            {
                r.LookupTextureID = _textureID;
                r.GrayscaleOnTexture = false;
                r.HighlightVertices(segmentation!, 1, 0);
            }
        }

        /// <summary>
        /// Snapshot for history: the selected index, copies of both segment arrays (null saved as
        /// empty), and the stored all-in-one matrix. ToArray makes new arrays, so later edits do
        /// not alter saved items.
        /// </summary>
        private Dictionary<string, object?> CollectParameters()
        {
            Dictionary<string, object?> result;
            var content = _segment0;
            result = new()
            {
                { TagIndex, AdapterSelectedIndex.ReadonlyValue },

                { TagSegment0, content?.ToArray() ?? [] },
                { TagDefaultSegment0, _defaultSegment0?.ToArray() ?? [] },

                { TagAllInOneXLowerM, _allInOneXLowerM },
            };
            return result;
        }

        /// <summary>
        /// Does nothing while history is being restored, so state rebuilt during a restore adds no
        /// new entries.
        /// </summary>
        private async Task SaveHistoryAsync(string id, bool saveCoreState = false, string? name = null)
        {
            if (HistoryManager.Instance.IsRestoring)
                return;
            await HistoryManager.AddHistoryItemAsync(this, id, CollectParameters(), saveCoreState, name);
        }

        /// <summary>
        /// Reads the saved index (0 by default), both segment arrays and the all-in-one matrix.
        /// With both arrays present it selects the saved entry, which rebuilds the renderers, then
        /// reapplies the saved selection and finally the saved default, which the switch had
        /// overwritten. Otherwise it forces selection of the first entry.
        /// </summary>
        protected override async Task RestoreToolStateAsync(
            RestoreToolStateMessage e)
        {
            e.ParseSafely<int>(TagIndex, out var index, 
                0, Conversions.AsInt);
            e.ParseSafely<int[]>(TagSegment0, out var segment0);
            e.ParseSafely<int[]>(TagDefaultSegment0, out var defaultSegment0);
            e.ParseSafely<Matrix4x4>(TagAllInOneXLowerM, out var m);
            // Assigned before any selection change, because SwitchToMeshRendererAsync reads it
            // when choosing the camera for a lower target.
            _allInOneXLowerM = m;


            if (segment0 != null && defaultSegment0 != null)
            {
                await Adapter.SelectedIndex.SetAsync(index);
                _segment0 = segment0;
                // Needs the mesh renderer that the preceding index change created.
                await ContinueWithSegmentationAsync(_activeMeshRenderer!, _activeMeshRenderer!.CurrentDentalObject, segment0);
                _defaultSegment0 = defaultSegment0;
            }
            else
            {
                await Adapter.SelectedIndex.SetAsync(0, enforce: true);
            }
        }

        #endregion
        #endregion
    }
}
