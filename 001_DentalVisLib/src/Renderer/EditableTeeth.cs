/*
 * Extends Teeth into a tooth editor. It keeps 28 tooth renderers in AllTeeth, arranged as four
 * sides of seven with index (side - 1) * 7 + tooth - 1; sides 1–2 are the upper jaw and 3–4 the
 * lower. It tracks which tooth is shown and sets every renderer's context flag, style and World
 * matrix, together with the six teethmaster pendants. The mode setters change a flag and call
 * UpdateTeethPropertiesAsync, while the shown-tooth setter and ShowContext call
 * UpdateShownToothAsync; both walk all renderers while holding the lock reached through
 * Teeth.LockG. Editing operations act on one tooth or on all of them and carry the change to the
 * pendant on the paired side (1↔2, 3↔4). Rotate, mirror, flip and copy then rerun
 * UpdateTeethPropertiesAsync and, for a single tooth, UpdateShownToothAsync.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.XMLUtils;
using System;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Renderers;
using Newtonsoft.Json.Linq;

namespace Dental.VisLib.Renderer;

public class EditableTeeth : Teeth
{
    //Accessors
    public bool ExtEditMode => EditMode;
    /// <summary>
    /// Returns at once when the value is unchanged; otherwise stores it and refreshes every tooth's
    /// properties so the new mode reaches the renderers.
    /// </summary>
    public async Task SetExtEditModeAsync(bool value)
    {
        if (this.EditMode == value) return;
        this.EditMode = value;
        await this.UpdateTeethPropertiesAsync();
    }

    //The main logic of this class: update teeth properties whenever possible
    private async Task UpdateTeethPropertiesAsync()
    {
        // The lock is held for the whole pass, so the tooth loop and the pendant matrices are
        // updated as one step relative to other holders of Teeth.LockG.
        using (await Teeth.LockG.LockAsync())
        {
            // i runs 0..27 alongside side 1..4 and tooth 1..7, so AllTeeth[i] is always the
            // renderer for that side and tooth; e.g. side 2, tooth 3 reads index 9.
            for (int i = 0, side = 1; side <= 4; ++side)
                for (int tooth = 1; tooth <= 7; ++tooth)
                    await UpdateToothPropertiesAsync(side, tooth, AllTeeth[i++], doNotRestoreMatrices: true);//as teethmaster can overrule world matrices, updating the world matrix here makes no sense

            //Update state of solbenor pendants
            Matrix4x4 uM = Matrix4x4.Identity;
            if (OverviewMode)
            {
                // Uses System.Numerics row vectors, so the X half turn applies first, then the Z
                // half turn, then the shift; the two half turns combine into a half turn about Y,
                // so (1,0,0) ends at (-51,0,0) and (0,0,1) at (-50,0,-1).
                uM = Matrix4x4.CreateRotationX(-MathF.PI);//Upper Teethmaster moved to the left
                uM *= Matrix4x4.CreateRotationZ(MathF.PI);
                uM *= Matrix4x4.CreateTranslation(-50, 0, 0);
            }

            // Outside overview mode both matrices stay identity, which also clears any offset that
            // an earlier overview pass or context view left on the pendants.
            Matrix4x4 lM = Matrix4x4.Identity;
            if (OverviewMode)
                lM = Matrix4x4.CreateTranslation(50, 0, 0);//Lower Teethmaster moved to the right

            // Only the upper and lower teethmaster are made non-interactive; gingiva and covers
            // just receive the matching upper or lower matrix, and a missing Teethmaster or
            // pendant is skipped.
            RendererBase r = this.Teethmaster?.UpperTeethmaster; if (r != null) { r.World = uM; await r.IsInteractive.SetAsync(false); }
            r = this.Teethmaster?.LowerTeethmaster; if (r != null) { r.World = lM; await r.IsInteractive.SetAsync(false); }
            r = this.Teethmaster?.UpperGingiva; if (r != null) r.World = uM;
            r = this.Teethmaster?.LowerGingiva; if (r != null) r.World = lM;
            r = this.Teethmaster?.UpperCover; if (r != null) r.World = uM;
            r = this.Teethmaster?.LowerCover; if (r != null) r.World = lM;
        }
    }

    private int _showTooth = -1;
    public int ShowTooth => this._showTooth;
    public async Task SetShowToothAsync(int value, bool zShadowState) //if only this parameter was public settable directly, event could be fired from memory (i.e. without change)
    {
        // Clamps to 0..27, so 30 becomes 27 and -5 becomes 0; the initial -1 can never be set
        // again here, and an equal value returns without a refresh.
        value = Math.Max(Math.Min(value, 27), 0);
        if (this._showTooth == value) return;
        this._showTooth = value;

        await this.UpdateShownToothAsync(zShadowState);
    }

    /// <summary>
    /// Set by InstallCallbacks from any tooth's SelectedCurveChanged event; IsCurveAvailable and
    /// IsClosedCurve are derived from it.
    /// </summary>
    public readonly Utils.MVVM.ManagedProperties.Property<CurveRenderer> SelectedCurve = new(null);

    //All other features of the tooth editor rely on which tooth is shown
    public readonly Utils.MVVM.ManagedProperties.Property<EditableMeshRenderer> ShownTooth = new(null);

    public EditableTeeth(LTSFolder path, D3DApp target, EditableTeethmaster teethmaster) : base(path, target, teethmaster)
    {
        // A curve counts as available only when one is selected and its Name is empty.
        this.IsCurveAvailable = new(AutoCompute.Get<bool, CurveRenderer>(this.SelectedCurve, sc => sc != null && sc.Name.Length == 0));
        // Reads SelectedCurve and then that curve's Closed through the chain, giving false while
        // nothing is selected.
        this.IsClosedCurve = new(AsyncTwoWayTypeSafeChain.Get<bool>(c =>
        {
            var curve = this.SelectedCurve.ChainValue(c);
            if (curve == null) return false;
            return curve.Closed.ChainValue(c);
        }));
        this.Recover = true;
        this.CollisionAnalysis = false;
        this.DeformationAnalysis = false;
        this.ComputeGingiva = true;
        this.FixedHandles = false;
        // The callback reruns UpdateShownToothAsync with the shown tooth's current UseZShadow, or
        // false when no tooth is shown, so toggling context keeps the shadow state.
        this.ShowContext = new(new AsyncPropertyCA<bool>(
            () => this.UpdateShownToothAsync(this.ShownTooth.Value?.UseZShadow.Value ?? false),
            null,
            true,
            false));
    }

    public override async Task InitializeAsync()
    {
        // The factory result is cast with as, so a renderer of another type leaves _OKET null and
        // every later OKET update is skipped; the OKET style is applied before base initialization
        // runs.
        var r = await RendererFactory.GetToolRendererForAsync(this.Target, eToolObject.OKET, eDentalObject.None);
        this._OKET = r as OKETRenderer;
        await this.UpdateOKETVisibilityAsync();
        await base.InitializeAsync();
    }

    private async Task UpdateShownToothAsync(bool zShadowState)
    {
        var appMode = Resources.AppModeProperty.Value;
        // Context mode needs the EditData or Superimpose app mode and ShowContext set; otherwise
        // no tooth is marked as context.
        bool contextMode = (appMode == EAppMode.EditData || appMode == EAppMode.Superimpose) && ShowContext.Value;

        EditableMeshRenderer? selection = null;
        EditableMeshRenderer? context1 = null;
        EditableMeshRenderer? context2 = null;

        using (await Teeth.LockG.LockAsync())
        {
            // An index outside 0..27 or an empty slot means no tooth is shown; then no tooth
            // becomes context, though the selected slot is still picked by index.
            bool noShownTooth = this._showTooth < 0 || this._showTooth >= 28 || AllTeeth[this._showTooth] == null;

            for (int i = 0; i < 28; ++i)
            {
                bool isSelected = i == this._showTooth;

                bool showAsContext = contextMode && !noShownTooth;
                if (showAsContext)
                {
                    // Teeth are grouped in blocks of seven. In the same block only direct
                    // neighbours qualify. In the pendant block (block XOR 1, so 0↔1 and 2↔3) only
                    // the first tooth qualifies, and only when the shown tooth is itself first.
                    // E.g. shown 8 gives context 7 and 9, shown 7 gives 0 and 8, and shown 6 gives
                    // only 5.
                    int showAsContext_IIndex = i / 7;
                    int showAsContext_ShowToothIndex = this._showTooth / 7;
                    if (showAsContext_IIndex == showAsContext_ShowToothIndex) // Col 10 and Col 20 or Col 30 with Col 40
                        showAsContext = Math.Abs(i - this._showTooth) == 1; //Row 1 and Row 2 connected
                    else if (showAsContext_IIndex == (showAsContext_ShowToothIndex ^ 1)) // Col 10 With Col 30 or Col 20 with Col 40
                        showAsContext = (i % 7 == 0) && (this._showTooth % 7 == 0);//Row 1 with Row 1 (like canine)
                    else
                        showAsContext = false;
                }

                var t = AllTeeth[i];
                if (isSelected) selection = t;
                if (showAsContext)
                {
                    // The first match fills context1 and later ones fill context2, so the lower
                    // index comes first; a null renderer taken into context1 is replaced by the
                    // next match.
                    if (context1 == null) context1 = t; else context2 = t;
                }
                if (t != null)
                {
                    // With context mode and edit mode together, every tooth's World is cleared
                    // first; the selected and context teeth get their relative matrices after the
                    // loop.
                    if (contextMode && this.ExtEditMode)
                        t.World = Matrix4x4.Identity;
                    
                    await t.Context.SetAsync(showAsContext);
                    t.CurrentToolObject = isSelected ? eToolObject.EditMesh : eToolObject.None;
                    // The style is built from isSelected || showAsContext, so the selected tooth
                    // and its context teeth share one style and all other teeth get the other.
                    await t.RefreshToStyle(new Style(isSelected || showAsContext));
                }

                if (isSelected)
                {
                    // The new tooth's z-shadow is set before ShownTooth changes, and the previous
                    // tooth's shadow is cleared only afterwards; reselecting the same tooth keeps
                    // its shadow, and a null slot makes ShownTooth null.
                    var previous = this.ShownTooth.Value;
                    t?.UseZShadow.Set(zShadowState);
                    this.ShownTooth.Set(t);
                    if (previous != t) previous?.UseZShadow.Set(false);//Do this _after_ we set the world into the renderers
                }
            }

            if (selection != null && contextMode)
            {
                //Put selected tooth in center, undo Teethmaster transform to make teethmaster visuals look good
                selection.World = Matrix4x4.Identity;
                // The selected tooth's World is reset before its global transform is taken. The
                // inverse is then applied to the context teeth and to all six pendants, so they
                // keep their placement relative to the selected tooth.
                var invSelectionM = this.ComputeGlobalTransformation(selection, -1).InvertM();
                //context1 might be null for weird borders, showByIndex might not be > 0
                if (context1 != null) {
                    var globalM1 = this.ComputeGlobalTransformation(context1, -1);
                    context1.World = globalM1 * invSelectionM; //context selection should be in same place relative to shown item
                }
                if (context2 != null) {
                    var globalM2 = this.ComputeGlobalTransformation(context2, -1);
                    context2.World = globalM2 * invSelectionM; //context selection should be in same place relative to shown item
                }

                // In this view upper and lower pendants use the same inverse, unlike the separate
                // matrices of overview mode.
                Matrix4x4 uM = invSelectionM;
                Matrix4x4 lM = invSelectionM;
                
                RendererBase r = this.Teethmaster?.UpperTeethmaster; if (r != null) r.World = uM;
                r = this.Teethmaster?.LowerTeethmaster; if (r != null) r.World = lM;
                r = this.Teethmaster?.UpperGingiva; if (r != null) r.World = uM;
                r = this.Teethmaster?.LowerGingiva; if (r != null) r.World = lM;
                r = this.Teethmaster?.UpperCover; if (r != null) r.World = uM;
                r = this.Teethmaster?.LowerCover; if (r != null) r.World = lM;
            }
        }
    }


    public readonly Utils.MVVM.ManagedProperties.Property<bool> IsCurveAvailable;

    public EditableMeshRenderer this[int i]
    {
        // Takes a two-digit tooth number and converts it through TranslateToothIndex before
        // reading under the lock; e.g. 21 reads slot 7.
        get { using (Teeth.LockG.Lock()) return AllTeeth[TranslateToothIndex(i)]; }
    }

    //Accessors
    public bool ExtOverviewMode => OverviewMode;
    public async Task SetExtOverviewModeAsync(bool value)
    {
        if (this.OverviewMode == value) return;
        this.OverviewMode = value;
        await this.UpdateTeethPropertiesAsync();
    }

    //Accessors
    public bool ExtAssemblyMode => AssemblyMode;
    public async Task SetExtAssemblyModeAsync(bool value)
    {
        if (this.AssemblyMode == value) return;
        // AssemblyMode and Symmetry receive the same value in one expression; AssemblyMode must be
        // assigned before UpdateOKETVisibilityAsync reads it, and collision analysis follows the
        // new mode.
        await (this.Symmetry.SetAsync(this.AssemblyMode = value));
        await this.UpdateTeethPropertiesAsync();
        await this.SetExtCollisionAnalysisAsync(value);
        await this.UpdateOKETVisibilityAsync();
    }

    private OKETRenderer? _OKET;
    private async Task UpdateOKETVisibilityAsync()
    {
        if (this._OKET == null) return;
        // The style flag is true only when assembly mode and _isOKETVisible both hold.
        await this._OKET.RefreshToStyle(new Style((this.AssemblyMode) && this._isOKETVisible));
    }

    private bool _isOKETVisible = false;
    /// <summary>
    /// Stores the flag and reapplies the OKET style; the flag has an effect only while assembly
    /// mode is on.
    /// </summary>
    public async Task SetIsOKETVisibleAsync(bool value)
    {
        if (this._isOKETVisible == value) return;
        this._isOKETVisible = value;
        await this.UpdateOKETVisibilityAsync();
    }

    protected override void InstallCallbacks(EditableMeshRenderer? t)
    {
        // Null renderers are ignored, so ReplaceTooth can pass the result of a load that returned
        // nothing.
        if (t == null) return;
        t.SelectedCurveChanged += (s, e) => this.SelectedCurve.Set(e);
        t.Manipulated += (s, e) =>
        {
            // Manipulations mark the event argument's Edited flag only in edit or overview mode,
            // and never in assembly mode, even if edit mode is also on.
            if (this.AssemblyMode) return; //Edited should be clear!
            if (this.EditMode || this.OverviewMode)
                e.Edited.Set(true); //only in editing any changes mean the teeth are modified (else e.g. panzoom, etc.)
        };
        base.InstallCallbacks(t);
    }

    /// <summary>
    /// Compares by reference over all 28 slots and returns -1 when the renderer is not held; a null
    /// argument matches the first empty slot.
    /// </summary>
    public int GetIndexOf(EditableMeshRenderer selectedTooth)
    {
        using (Teeth.LockG.Lock())
        {
            for (int i = 0; i < 28; ++i)
            {
                if (AllTeeth[i] == selectedTooth)
                    return i;
            }
            return -1;
        }
    }

    public override async Task DisposeCoreAsync()
    {
        // Hides the OKET renderer before dropping the reference, then disposes the base.
        if (this._OKET != null) await this._OKET.RefreshToStyle(Style.Invisible);
        this._OKET = null;
        await base.DisposeCoreAsync();
    }

    public readonly AsyncProperty<bool> IsClosedCurve;

    public readonly AsyncProperty<bool> ShowContext;

    public async Task ReplaceTooth(string stlFileName, LTSFolder? source)
    {
        using (new BusyMessage.RegionByResource("Message_ToothEditor_Replace"))
        {
            EditableMeshRenderer? r1 = null, r2 = null;

            // Position and sides come from _showTooth: e.g. 9 gives tooth 3, side1 2 and side2 1,
            // so slots 9 and 2 are replaced as a pair.
            int tooth = (_showTooth % 7 + 1);
            int side1 = (_showTooth / 7 + 1);
            int side2 = ((_showTooth / 7) ^ 1) + 1;
            if (source != null)
            {
                // With a source folder the shown side is loaded first, and the pendant is loaded
                // only when that load returns a renderer; without a source both teeth of the pair
                // are deleted.
                r1 = await this.LoadToothAsync(side1, tooth, stlFileName, source, setEditingFlag: true, justLoad: false, substitute: null);
                if (r1 != null) r2 = await this.LoadToothAsync(side2, tooth, stlFileName, source, setEditingFlag: true, justLoad: false, substitute: null);
                await this.ExternalizeFilePathsAsync();
            }
            else
            {
                EditableMeshRenderer t1, t2;
                // The two renderers are read while the lock is held, and deleted after it is
                // released.
                using (await Teeth.LockG.LockAsync())
                {
                    t1 = AllTeeth[(side1 - 1) * 7 + tooth - 1];
                    t2 = AllTeeth[(side2 - 1) * 7 + tooth - 1];
                }
                await this.DeleteToothAsync(t1);
                await this.DeleteToothAsync(t2);
            }
            //Since Teeth have changed, GingivaReMatching should be redone
            await EditableMeshRenderer.DropGingivaComputationAsync();
            using (await Teeth.LockG.LockAsync())
            {
                // Restyles every tooth so only the shown slot gets the selected style, and
                // republishes ShownTooth because the slot may now hold a new renderer or none.
                for (int i = 0; i < 28; ++i)
                {
                    bool isSelected = (i == _showTooth);
                    var t = AllTeeth[i];
                    if (t != null) await t.RefreshToStyle(new Style(isSelected));
                    if (isSelected) this.ShownTooth.Set(t);
                }
            }
            // Callbacks go only to the freshly loaded renderers; nulls from a skipped or failed
            // load are ignored.
            InstallCallbacks(r1);
            InstallCallbacks(r2);
            this.Edited.Set(true);
        }
    }

    public static int TranslateToothIndex(int i)
    {
        // The tens digit picks the side (1..4) and the units digit the position. E.g. 18 gives j =
        // 7, capped to 6, index 6; 21 gives j = 0, index 7; 34 gives j = 3, index 17.
        int j = (i - 1) % 10;
        j = Math.Min(j, 6); //06 transform in 76
        return ((i / 10) - 1) * 7 + j;
    }

    /// <summary>
    /// Walks the same side and tooth order as a linear search. A found tooth is visible when its
    /// jaw is shown (sides 1–2 through ShowUJ, 3–4 through ShowLJ) or when it collides; a renderer
    /// that is not found is invisible.
    /// </summary>
    public Style GetStyle(RendererBase r)
    {
        int i = 0;
        for (int s = 1; s <= 4; ++s)
        {
            for (int t = 1; t <= 7; ++t)
            {
                var x = this.AllTeeth[i++];
                if (x == r)
                {
                    if (this.ShowUJ && s <= 2) return Style.Visible;
                    if (this.ShowLJ && s >= 3) return Style.Visible;
                    if (x.Colliding.Value) return Style.Visible;
                    return Style.Invisible;
                }
            }
        }
        return Style.Invisible;
    }

    public async Task SaveTFMAsync(LTSFolder f)
    {
        int index = 0;
        for (int side = 1; side <= 4; side++)
            for (int tooth = 1; tooth <= 7; tooth++)
            {
                EditableMeshRenderer? t = this.AllTeeth[index++];
                if (t != null)
                {
                    var d = f;
                    // Each tooth's local transformation goes into UpperJaw for sides 1–2 or
                    // LowerJaw for sides 3–4, under its SaveTFMAtFile name; a tooth whose
                    // subfolder is missing is skipped without an error.
                    d = await d.TryGetFolderAsync(side <= 2 ? "UpperJaw" : "LowerJaw");
                    if (d != null) await TFM.WriteAsync(d, t.SaveTFMAtFile.GetFileName(), this.LocalTransformations[t]);
                }
            }
    }

    //Intersect the gingiva with each tooth to create its gingiva line or equator
    public async Task ExtractGingivaAsync()
    {
        using (new BusyMessage.RegionByResource("Teeth_Operation_ExtractingGingiva"))
        {
            int index = 0;
            for (int side = 1; side <= 4; side++)
            {
                // The gingiva mesh is loaded once per side from the project folder, upper for
                // sides 1–2 and lower for 3–4; a null result skips every tooth of that side.
                var gingiva = await this.Target.GeometryManager.GetGeometryAsync(Legacy.CombinePaths(DataStorage.ProjectFolder.Value!, side <= 2 ? "UpperGingiva.stl" : "LowerGingiva.stl"), this.Target);
                for (int tooth = 1; tooth <= 7; tooth++)
                {
                    var t = this.AllTeeth[index++];
                    // Unused and context teeth are left out here and filled from their pendant in
                    // the second pass.
                    if (t != null && !t.Unused.Value && !t.Context.Value && gingiva != null)
                    {
                        // m moves the tooth mesh into the gingiva's space for the intersection,
                        // and its inverse brings the resulting points back into the tooth's own
                        // frame.
                        var m = ComputeGlobalTransformation(t, side);
                        var mInv = m.InvertM();

                        var task = new DispatchedParallelTaskC<Vector3[]?>((task) =>
                        {
                            using var gHandle = new TemporaryDentalHandle(task, eDentalObject.Mesh);
                            using var tHandle = new TemporaryDentalHandle(task, eDentalObject.Mesh);

                            // The || chain stops at the first call that FailTaskIf reports and
                            // returns without setting a result.
                            if (task.FailTaskIf(Core3D_WinRT.API.setMesh(gHandle.Cast, gingiva.Vertices.CombineUniformIntoArray(v => v.Position.ToArray()), gingiva.Indices.ToArray()), "setMesh", gHandle.Handle)
                             || task.FailTaskIf(Core3D_WinRT.API.setMesh(tHandle.Cast, t.ExtVertices.CombineUniformIntoArray(v => v.Position.ToArray()), t.ExtIndices), "setMesh", tHandle.Handle)
                             || task.FailTaskIf(Core3D_WinRT.API.transform(tHandle.Cast, m.ToArray()), "transform", tHandle.Handle)
                             || task.FailTaskIf(Core3D_WinRT.API.meshIntersectionLines(gHandle.Cast, tHandle.Cast, out var outPolylines, out var outPolylineCounts), "meshIntersectionLines", gHandle.Handle))
                                return;

                            //Take longest intersection curve
                            if (!outPolylineCounts.Any()) { task.SetTaskResult(null); return; }
                            int maxLength = outPolylineCounts.Max();
                            // The polyline counts are lengths into one flat array, and the loop
                            // keeps the segment whose length equals the maximum. On ties the last
                            // one wins. A tooth without an intersection line is skipped.
                            float[] outPolylinesMax = new float[0];
                            // E.g. counts [6, 9, 9] give a maximum of 9; k moves through 0, 6 and
                            // 15, and the kept slice is outPolylines[15..24].
                            int k = 0; foreach (var l in outPolylineCounts)
                            {
                                if (l == maxLength) outPolylinesMax = outPolylines[k..(k + l)];
                                k += l;
                            }

                            using var hHandle = new TemporaryDentalHandle(task, eDentalObject.Polyline);

                            // The chosen line is passed to setPolyline together with the tooth
                            // handle and 0.1f, and the processed points are read back as flat
                            // floats with getPolyline.
                            if (task.FailTaskIf(Core3D_WinRT.API.setPolyline(hHandle.Cast, tHandle.Cast, 0.1f, outPolylinesMax), "setPolyline", tHandle.Handle)
                             || task.FailTaskIf(Core3D_WinRT.API.getPolyline(hHandle.Cast, out var result), "getPolyline", hHandle.Handle))
                                return;

                            // Floats are grouped in threes into Vector3 values and moved by mInv
                            // into tooth coordinates; e.g. 12 floats give 4 points.
                            task.SetTaskResult(result.SplitByIntoArray(3, (f) => Vector3.Transform(f.ToVector3(), mInv)).ToArray());
                        }).WaitUntilFinishedAndGetResultEx();

                        var r = await task; if (r != null && r.Any())
                        {
                            // The Gingiva Line curve is preferred, and Equator is fetched, or
                            // generated, only when it is absent; the tooth and the whole set are
                            // marked edited even if neither curve is returned.
                            var c1 = await t.GetCurveAsync("Gingiva Line") ?? await t.GetCurveAsync("Equator", canGenerate: true);
                            var c = c1; if (c != null) await c.SetPointsAsync(r);
                            t.Edited.Set(true);
                            this.Edited.Set(true);
                        }
                    }
                }
            }

            //If one is context or unused take the equator from his pendant
            index = 0;
            // Runs after the extraction loop, so the pendants have already been processed; the
            // pendant side ((side - 1) ^ 1) + 1 maps 1↔2 and 3↔4.
            for (int side = 1; side <= 4; side++)
                for (int tooth = 1; tooth <= 7; tooth++)
                {
                    EditableMeshRenderer? t = this.AllTeeth[index++];
                    if (t != null)
                    {
                        if (t.Unused.Value || t.Context.Value)
                        {
                            int otherSide = ((side - 1) ^ 1) + 1;
                            var otherT = this.AllTeeth[(tooth - 1) + (otherSide - 1) * 7];
                            if (otherT != null)
                            {
                                var c1 = await t.GetCurveAsync("Gingiva Line") ?? await t.GetCurveAsync("Equator", canGenerate: true);
                                var c = c1;
                                var c2 = await otherT.GetCurveAsync("Gingiva Line") ?? await otherT.GetCurveAsync("Equator", canGenerate: true);
                                var otherC = c2;
                                if (c != null && otherC != null) await c.SetPointsAsync(otherC.GetOriginalPoints());//use original points here (only if existent)
                            }
                        }
                    }
                }
        }
    }

    //Rotate single tooth [-inf, inf] * 90deg -> except unused and paired teeth because they would not be synchronised
    public async Task RotateImplAsync(int axis, int delta, bool all)
    {
        using (new D3DApp.SuspendRenderingRegion(this.Target))
        {
            EditableMeshRenderer? focusOn = this.ShownTooth.Value;
            //Rotate truely selected items
            {
                int index = 0;
                for (int side = 1; side <= 4; side++)
                    for (int tooth = 1; tooth <= 7; tooth++)
                    {
                        EditableMeshRenderer? t = this.AllTeeth[index++];
                        // Only teeth that are not unused turn, either all of them or just the
                        // shown one. World becomes delta quarter turns about X, Y or Z for axis 1,
                        // 2 or 3, so delta -1 on axis 3 gives −90° about Z. Any other axis leaves
                        // World unchanged but still saves.
                        if (t != null) if (all || t == focusOn) if (!t.Unused.Value) {
                            switch (axis)
                            {
                                case 1: t.World = Matrix4x4.CreateRotationX(MathF.PI / 2 * delta); break;
                                case 2: t.World = Matrix4x4.CreateRotationY(MathF.PI / 2 * delta); break;
                                case 3: t.World = Matrix4x4.CreateRotationZ(MathF.PI / 2 * delta); break;
                            }
                            await t.SaveAsync(true);
                        }
                    }
            }
            //Sync dementing teeth (those that shall camouflage the gap of unused teeth)
            {
                int index = 0;
                for (int side = 1; side <= 4; side++)
                    for (int tooth = 1; tooth <= 7; tooth++)
                    {
                        EditableMeshRenderer? t = this.AllTeeth[index++];
                        if (t != null)
                        {
                            // An unused, paired tooth copies from its pendant. With all set it
                            // copies from its own pendant; otherwise it copies only when that
                            // pendant is the shown tooth.
                            if (t.Unused.Value && t.IsPaired.Value)
                            {
                                int otherSide = ((side - 1) ^ 1) + 1;
                                var otherT = this.AllTeeth[(tooth - 1) + (otherSide - 1) * 7];
                                if (otherT != null)
                                {
                                    if (all || otherT == focusOn)
                                        await t.CopyOfAsync((all ? otherT : focusOn!), index); //copy transformation (local & world), refresh World
                                }
                            }
                        }
                    }
            }
            await this.UpdateTeethPropertiesAsync(); //also refreshes the world transform
            // A rotation of all teeth keeps the layout UpdateTeethPropertiesAsync set; a
            // single-tooth rotation reapplies the shown-tooth view with the same z-shadow state.
            if (!all) await this.UpdateShownToothAsync(focusOn?.UseZShadow.Value ?? false);
        }
    }

    //Mirrors a tooth [X not affected] -> except unused and paired teeth because they would not be synchronised
    public async Task MirrorAsync()
    {
        using (new D3DApp.SuspendRenderingRegion(this.Target))
        {
            var focusOn = this.ShownTooth.Value;
            //Mirror truely ShowTooth only (can't mirror others because would not be visible properly in teethmaster)
            {
                int index = 0;
                for (int side = 1; side <= 4; side++)
                    for (int tooth = 1; tooth <= 7; tooth++)
                    {
                        EditableMeshRenderer? t = this.AllTeeth[index++];
                        if (t != null) if (t == focusOn) if (!t.Unused.Value) {
                            // A scale of -1 on Y reverses triangle winding, so the normals are
                            // flipped with it to keep face orientation consistent.
                            t.World = Matrix4x4.CreateScale(1, -1, 1);
                            t.FlipNormals();
                            await t.SaveAsync(true);
                        }
                    }
            }
            //Sync dementing teeth (those that shall camouflage the gap of unused teeth)
            {
                int index = 0;
                for (int side = 1; side <= 4; side++)
                    for (int tooth = 1; tooth <= 7; tooth++)
                    {
                        EditableMeshRenderer? t = this.AllTeeth[index++];
                        if (t != null)
                        {
                            if (t.Unused.Value && t.IsPaired.Value)
                            {
                                int otherSide = ((side - 1) ^ 1) + 1;
                                var otherT = this.AllTeeth[(tooth - 1) + (otherSide - 1) * 7];
                                if (otherT != null) if (otherT == focusOn) await t.CopyOfAsync(focusOn, index); //copy transformation (local & world), refresh World
                            }
                        }
                    }
            }
            await this.UpdateTeethPropertiesAsync(); //also refreshes the world transform
            await this.UpdateShownToothAsync(focusOn?.UseZShadow.Value ?? false);
        }
    }

    //Flips the normal of each face of the shown tooth (impacting even mirror-flipped teeth)
    public async Task FlipAsync()
    {
        using (new D3DApp.SuspendRenderingRegion(this.Target))
        {
            var focusOn = this.ShownTooth.Value;
            //Flip truely ShowTooth only
            {
                int index = 0;
                for (int side = 1; side <= 4; side++)
                    for (int tooth = 1; tooth <= 7; tooth++)
                    {
                        EditableMeshRenderer? t = this.AllTeeth[index++];
                        // Unlike mirroring, only the normals are flipped and no transformation is
                        // set before saving.
                        if (t != null) if (t == focusOn) if (!t.Unused.Value)
                        {
                            t.FlipNormals();
                            await t.SaveAsync(true);
                        }
                    }
            }
            //Sync dementing teeth (those that shall camouflage the gap of unused teeth)
            {
                int index = 0;
                for (int side = 1; side <= 4; side++)
                    for (int tooth = 1; tooth <= 7; tooth++)
                    {
                        EditableMeshRenderer? t = this.AllTeeth[index++];
                        if (t != null)
                        {
                            if (t.Unused.Value && t.IsPaired.Value)
                            {
                                int otherSide = ((side - 1) ^ 1) + 1;
                                var otherT = this.AllTeeth[(tooth - 1) + (otherSide - 1) * 7];
                                if (otherT != null) if (otherT == focusOn) await t.CopyOfAsync(focusOn, index); //copy transformation (local & world), refresh World
                            }
                        }
                    }
            }
            await this.UpdateTeethPropertiesAsync(); //also refreshes the world transform
            await this.UpdateShownToothAsync(focusOn?.UseZShadow.Value ?? false);
        }
    }

    //Copy the pendant on the other side into the shown tooth, refresh all diagrams that depend on it
    public async Task CopyAsync()
    {
        using (new D3DApp.SuspendRenderingRegion(this.Target))
        {
            // The shown index is split into side and tooth and then recombined, so index equals
            // ShowTooth for 0..27. E.g. 16 gives side 3 and tooth 3, with the pendant on side 4 at
            // index 23.
            int toSetup = this.ShowTooth;
            int side = (toSetup / 7) + 1;
            int tooth = (toSetup % 7) + 1;
            int index = (tooth - 1) + ((side - 1) * 7);
            var t = this.AllTeeth[index];
            if (t == null) return;
            // Copying stops without any update when either tooth of the pair is missing or paired.
            if (t.IsPaired.Value) return;
            int otherSide = ((side - 1) ^ 1) + 1;
            var otherT = this.AllTeeth[(tooth - 1) + (otherSide - 1) * 7];
            if (otherT == null) return;
            if (otherT.IsPaired.Value) return;
            //Copy to data to update
            await t.CopyContentOfAsync(otherT, index);
            await t.SaveAsync(true);
            await this.UpdateTeethPropertiesAsync();
            await this.UpdateShownToothAsync((t.UseZShadow.Value));
        }
    }
}
