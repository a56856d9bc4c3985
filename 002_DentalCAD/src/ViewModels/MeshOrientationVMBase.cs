using Dental.CAD.History;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils;
using Dental.Utils.BrandManagement;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using System.Numerics;

namespace Dental.CAD.ViewModels;

public abstract class MeshOrientationVMBase : FlipJawsVMBase
{
    #region Attributes

    /// <summary>
    /// Result of what is sent to the renderers during refresh passes
    /// for the upper mesh. _lastLowerM is computed from it.
    /// </summary>
    private Matrix4x4 _lastLowerM;
    private Matrix4x4 _lastUpperM;

    /// <summary>
    /// Special flag to avoid updates when changes are made in bulk.
    /// </summary>
    protected bool Freezing = false;

    /// <summary>
    /// Special flag to signal whether subclasses should perform operations
    /// that might be needed at the very end.
    /// </summary>
    protected bool FinalFreezing = false;

    #region The UI state

    protected SingleRangeParameter RotateX;
    protected SingleRangeParameter RotateY;
    protected SingleRangeParameter RotateZ;
    protected SingleRangeParameter MoveX;
    protected SingleRangeParameter MoveY;
    protected SingleRangeParameter MoveZ;
    protected SingleRangeParameter ActualBiteOpening;
    protected SingleRangeParameter FacialMeshOpacity;

    #endregion
    #region Computed properties

    protected readonly Property<bool> CanFreeze;
    protected readonly Property<bool> HasFacialMesh;

    #endregion
    #region UI properties

    public readonly UIPropertyS<bool> CanOpenBite;
    public readonly UIProperty<bool> IsFacialVisEnabled;

    #endregion
    #endregion
    #region Helper Methods

    protected abstract IEnumerable<eDentalObject> GetMeshes();

    /// <summary>
    /// Any object that is not lower, the upper jaw included, gets the upper matrix.
    /// </summary>
    private Matrix4x4 GetTransformationForMesh(eDentalObject o) => o.IsLower() ? _lastLowerM : _lastUpperM;

    protected virtual void ResetTransformations()
    {
        _lastUpperM = Matrix4x4.Identity;
        _lastLowerM = Matrix4x4.Identity;
    }

    /// <summary>
    /// This drops the bite-opening delta from the lower jaw until the next refresh recomputes it.
    /// </summary>
    protected virtual void SetLowerTransformationEqualToUpper()
    {
        _lastLowerM = _lastUpperM;
    }

    #endregion

    #region UI Accessors for GestureAreaView

    public IRelayCommand FreezeCmd { get; }

    public SingleRangeParameter[] BindingLeftRightRot => [RotateX];
    public SingleRangeParameter[] BindingUpDownRot => [RotateY];
    public SingleRangeParameter[] BindingAroundRot => [RotateZ];
    public SingleRangeParameter[] BindingForBackwards => [MoveX];
    public SingleRangeParameter[] BindingLeftRight => [MoveY];
    public SingleRangeParameter[] BindingUpDown => [MoveZ];

    public SingleRangeParameter[] BindingBiteOpening => [ActualBiteOpening];
    /// <summary>
    /// This only holds a value when WithBiteOpening is true. Otherwise the array contains null.
    /// </summary>
    public SingleRangeParameter[] BindingFacialMeshOpacity => [FacialMeshOpacity!];

    #endregion

    #region Construction

    protected MeshOrientationVMBase(ToolViewModelBase.CtorArgs args)
    : base(args)
    {
        // Both matrices must be identity before any slider callback can call
        // GetTransformationForMesh.
        ResetTransformations();

        // This is a bit awkward here but rather than being hard-coded
        // in the past derivations we give the ability for derivations
        // to override the default values here.
        HistoryMoveLeftRight = "HistoryItem_MoveLeftRight";

        HistoryMoveForBackwards = "HistoryItem_MoveForBackwards";
        HistoryMoveUpDown = "HistoryItem_MoveUpDown";
        HistoryRotateUpDown = "HistoryItem_RotateUpDown";
        HistoryRotateLeftRight = "HistoryItem_RotateLeftRight";
        HistoryRotateAround = "HistoryItem_RotateAround";
        HistoryBiteOpening = "HistoryItem_BiteOpening";

        string movementUnit = Dental.Utils.Resources.GetString("Unit_MM");
        string rotationUnit = Dental.Utils.Resources.GetString("Unit_DEG");

        AsyncEventHandler<IValueParameter>.TargetDelegate UpdateSelfAndDependentAndRefreshView =
            async (IValueParameter value) =>
            {
                CanFreeze?.UpdateSelfAndDependent();

                // This also runs when FreezeTransformationAsync zeroes the sliders. In that case
                // only CanFreeze is updated, and the single refresh happens at the end of the
                // freeze.
                if (Freezing)
                    return;

                await RefreshViewAsync();

                // While a slider is held during a drag, the view refreshes on every change, but
                // history is only recorded once it is released.
                if (value.Hold)
                    return;

                // A parameter matching none of the sliders leaves history empty, and an empty id
                // is still passed to AddHistoryItemAsync.
                string history = string.Empty;
                if (value == MoveX) history = HistoryMoveForBackwards!;
                if (value == MoveY) history = HistoryMoveLeftRight!;
                if (value == MoveZ) history = HistoryMoveUpDown!;
                if (value == RotateX) history = HistoryRotateLeftRight!;
                if (value == RotateY) history = HistoryRotateUpDown!;
                if (value == RotateZ) history = HistoryRotateAround!;

                await AddHistoryItemAsync(history);
            };

        SettingsManager manager = SettingsManager.Instance;
        MoveX = new(DefaultPrefix(args) + TagForBack, manager.GetNumericParameter(ParForBack, this), min: -10, max: 10, value: 0, step: 0.1F)
        {
            Unit = movementUnit,
            DisplayName = string.Empty
        };
        MoveX.ValueChangedAsync.Add(UpdateSelfAndDependentAndRefreshView);
        RegisterParameter(MoveX);

        MoveY = new(DefaultPrefix(args) + TagLeftRight, manager.GetNumericParameter(ParLeftRight, this), min: -10, max: 10, value: 0, step: 0.1F)
        {
            Unit = movementUnit,
            DisplayName = string.Empty
        };
        MoveY.ValueChangedAsync.Add(UpdateSelfAndDependentAndRefreshView);
        RegisterParameter(MoveY);

        MoveZ = new(DefaultPrefix(args) + TagUpDown, manager.GetNumericParameter(ParUpDown, this), min: -10, max: 10, value: 0, step: 0.1F)
        {
            Unit = movementUnit,
            DisplayName = string.Empty
        };
        MoveZ.ValueChangedAsync.Add(UpdateSelfAndDependentAndRefreshView);
        RegisterParameter(MoveZ);

        RotateX = new(DefaultPrefix(args) + TagLeftRightRot, manager.GetNumericParameter(ParLeftRightRot, this), min: -10, max: 10, value: 0, step: 0.1F)
        {
            Unit = rotationUnit,
            DisplayName = string.Empty
        };
        RotateX.ValueChangedAsync.Add(UpdateSelfAndDependentAndRefreshView);
        RegisterParameter(RotateX);

        RotateY = new(DefaultPrefix(args) + TagUpDownRot, manager.GetNumericParameter(ParUpDownRot, this), min: -10, max: 10, value: 0, step: 0.1F)
        {
            Unit = rotationUnit,
            DisplayName = string.Empty
        };
        RotateY.ValueChangedAsync.Add(UpdateSelfAndDependentAndRefreshView);
        RegisterParameter(RotateY);

        RotateZ = new(DefaultPrefix(args) + TagAroundRot, manager.GetNumericParameter(ParAroundRot, this), min: -10, max: 10, value: 0, step: 0.1F)
        {
            Unit = rotationUnit,
            DisplayName = string.Empty
        };
        RotateZ.ValueChangedAsync.Add(UpdateSelfAndDependentAndRefreshView);
        RegisterParameter(RotateZ);

        if (WithBiteOpening)
        {
            ActualBiteOpening = new(DefaultPrefix(args) + "@UCAT_BiteOpening", manager.GetNumericParameter(ENumericParameterEnum.OcclusionalPlane_BiteOpening, this), min: -10, max: 10, value: 0, step: 0.1F)
            {
                Unit = movementUnit
            };
            ActualBiteOpening.ValueChangedAsync.Add(async (value) =>
            {
                CanFreeze?.UpdateSelfAndDependent();

                if (Freezing)
                    return;

                await RefreshViewAsync();

                if (value.Hold)
                    return;

                // Unlike the other sliders, the bite-opening history id is formatted with the
                // current value.
                List<float> values = [ ActualBiteOpening.Value ];
                string id = HistoryBiteOpening!.FormatResourceStringWithValues(values);

                await AddHistoryItemAsync(id);
            });
            RegisterParameter(ActualBiteOpening);
        }

        manager = SettingsManager.Instance;
        // Opacity is clamped to the range 0 to 1 and defaults to 0.
        FacialMeshOpacity = new(DefaultPrefix(args) + "@FacialMeshOpacity", manager.GetNumericParameter(ENumericParameterEnum.FacialMeshOpacity, this), min: 0, max: 1, value: 0, step: 0.01F)
        {
            Unit = movementUnit
        };
        FacialMeshOpacity.ValueChangedAsync.Add(async (value) => { await SetFacialMeshOpacityAsync(); });
        RegisterParameter(FacialMeshOpacity);

        CanFreeze = new(AutoCompute.Get(ComputeCanFreeze));
        HasFacialMesh = new(new(null, false));
        // The facial controls appear only when a face mesh renderer was found and the brand
        // feature flag is on.
        IsFacialVisEnabled = new(UID("IsFacialVisEnabled"), UIAutoCompute.Get(HasFacialMesh, (a) => a && BrandConfig.GetBrandConfigBooleanValue("Feature_FacialVis")));

        FreezeCmd = new AsyncRelayCommand(
            RCCA("FreezeCmd"),
            new(true, CanFreeze),
            () => FreezeTransformationAsync(false));
        // Opening the bite needs at least two meshes, an upper and a lower, and requires the
        // bite-opening slider to exist, which it does only when WithBiteOpening is true.
        CanOpenBite = new(UID("CanOpenBite"), UIAutoCompute.Get(() => GetMeshes().Count() >= 2 && ActualBiteOpening != null));
    }

    private async Task SetFacialMeshOpacityAsync()
    {
        var target = App.Current.D3DMain;
        var r = target.GetRenderer<RendererBase>(eDentalObject.FacialScan_UTexMesh);

        if (r != null)
            await r.RefreshToStyle(new Style() { Opacity = FacialMeshOpacity.Value });
    }


    /// <summary>
    /// The 0.01 threshold ignores float noise around zero, so freezing is offered only for a real
    /// offset. Bite opening counts only when this tool owns it, matching what
    /// FreezeTransformationAsync applies.
    /// </summary>
    protected virtual bool ComputeCanFreeze() => MoveX?.Value.Abs() > 0.01f
                                              || MoveY?.Value.Abs() > 0.01f
                                              || MoveZ?.Value.Abs() > 0.01f
                                              || RotateX?.Value.Abs() > 0.01f
                                              || RotateY?.Value.Abs() > 0.01f
                                              || RotateZ?.Value.Abs() > 0.01f
                                              || (ActualBiteOpening != null && !ExternalBiteOpening && ActualBiteOpening.Value.Abs() > 0.01f);

    #endregion
    #region Standard View

    public string? HistoryMoveForBackwards { get; set; }
    public string? HistoryMoveLeftRight { get; set; }
    public string? HistoryMoveUpDown { get; set; }
    public string? HistoryRotateLeftRight { get; set; }
    public string? HistoryRotateUpDown { get; set; }
    public string? HistoryRotateAround { get; set; }
    public string? HistoryBiteOpening { get; set; }

    public override void ResetToStandardView()
    {
        base.ResetToStandardView();

        // Most mesh orientation tools should be looking at the occlusal plane
        // for orientation.
        PreferredView = D3DApp.EViewProjection.TopView;
    }

    public override Style GetRefinedStyle(eToolObject o)
    {
        // Handle Hover...
        Style res = o == eToolObject.Hover
                    ? new() { CanGrab = true }
                    : base.GetRefinedStyle(o);

        return res;
    }

    protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e)
    {
        await base.RestoreToolStateAsync(e);

        CanFreeze.UpdateSelfAndDependent();
        await RefreshViewAsync();
    }
    protected override async Task<bool> ExecuteCoreAsync()
    {
        // Do not think that because some instances
        // already limit themselves to safely saving
        // value that the call below actually performs
        // mutations on the mesh.
        bool status = await FreezeTransformationAsync(true);

        // The attribute is added only after every mesh and object freeze succeeded.
        if(status)
        {
            // Do not delete this line of code even if it
            // appears there are some state attributes of
            // the "current exposable" which might look
            // related. The code above changes the mesh
            // and this is the attribute that should be set.
            StateMachine.Instance.AddAttribute("occlpos");
        }

        return status;
    }
    public override async Task UninitializeAsync(bool cleanupVisualization)
    {
        // Remove highlighting...
        foreach (var o in GetMeshes())
        {
            var r = App.Current.D3DMain.GetRenderer<RendererBase>(o);

            if (r == null)
                continue;

            // Leaving the tool throws away any unfrozen preview. The renderer worlds are reset and
            // the mesh data stays unchanged.
            ResetWorld(r);

            if (HighlightPendingChanges)
            {
                r.CurrentToolObject = eToolObject.NULL;
                await r.RefreshToStyle(null);
            }
        }

        await base.UninitializeAsync(cleanupVisualization);
    }

    #endregion
    #region Virtual parameters

    /// <summary>
    /// Returns true if bite opening parameter should be a part of the UI.
    /// </summary>
    public virtual bool WithBiteOpening => true;

    /// <summary>
    /// If this property returns false, the bite opening will NOT
    /// be a part of the results. This will be the case when bite
    /// opening is handled by a separate tool. The main motivation
    /// for setting this property to false is when the bite opening
    /// transformations must be executed before an "isometric
    /// transformation" is applied.
    /// </summary>
    public virtual bool ExternalBiteOpening => false;

    #region Tags

    public virtual string TagForBack => "OKETForBackwards";
    public virtual string TagLeftRight => "OKETLeftRight";
    public virtual string TagUpDown => "OKETUpDown";

    public virtual string TagLeftRightRot => "OKETLeftRightRot";
    public virtual string TagUpDownRot => "OKETUpDownRotRot";
    public virtual string TagAroundRot => "OKETAroundRot";

    #endregion
    #region Sliders mapped into Settings Manager

    public virtual ENumericParameterEnum ParAroundRot { get => ENumericParameterEnum.OcclusionalPlane_SliderAroundRotation; }
    public virtual ENumericParameterEnum ParUpDownRot { get => ENumericParameterEnum.OcclusionalPlane_SliderUpDownRotation; }
    public virtual ENumericParameterEnum ParLeftRightRot { get => ENumericParameterEnum.OcclusionalPlane_SliderLeftRightRotation; }

    public virtual ENumericParameterEnum ParUpDown { get => ENumericParameterEnum.OcclusionalPlane_SliderUpDown; }
    public virtual ENumericParameterEnum ParLeftRight { get => ENumericParameterEnum.OcclusionalPlane_SliderLeftRight; }
    public virtual ENumericParameterEnum ParForBack { get => ENumericParameterEnum.OcclusionalPlane_SliderForBackwards; }
    #endregion

    #endregion
    #region Virtual Methods

    #region Actions to be taken when freezing

    protected virtual Task AddHistoryItemAsync(string id) => HistoryManager.AddHistoryItemAsync(this, id);
    protected virtual Task ApplyObjectsTransformationAsync() => Task.CompletedTask;
    protected virtual Task<bool> FreezeObjectsTransformationAsync(bool final) => Task.FromResult(true);

    #endregion

    #endregion

    public override async Task OnShowAsync()
    {
        await base.OnShowAsync();

        CanOpenBite.UpdateSelfAndDependent();
    }

    public override async Task OnVisibilityChanged(bool show)
    {
        await base.OnVisibilityChanged(show);

        if (show)
        {
            var target = App.Current.D3DMain!;
            var meshExists = StateMachine.Instance.GetExistenceProperty(eDentalObject.FacialScan_UTexMesh);

            if (meshExists.Value)
            {
                var r = await RendererFactory.GetDentalRendererForAsync(target, eDentalObject.FacialScan_UTexMesh);

                bool hasFaceMesh = r != null;
                // HasFacialMesh is only ever set to a value here, and only when the face mesh
                // exists. Otherwise it keeps its initial false.
                HasFacialMesh!.Set(hasFaceMesh, false, true, true);
                await SetFacialMeshOpacityAsync();
            }
        }
    }
    protected virtual Matrix4x4 ComputeTransformation()
    {
        // Sliders hold degrees, but the Matrix4x4 rotation factories take radians.
        float degreeToRad = 0.017453292F; // pi / 180

        float rx = RotateX.Value * degreeToRad;
        float ry = RotateY.Value * degreeToRad;
        float rz = RotateZ.Value * degreeToRad;

        // With System.Numerics row-vector order the X rotation is applied first, then Y, then Z.
        // Reordering these factors changes the resulting pose for any non-zero combination of
        // angles.
        Matrix4x4 rot = Matrix4x4.CreateRotationX(rx) * Matrix4x4.CreateRotationY(ry) * Matrix4x4.CreateRotationZ(rz);
        // Setting the translation after composing the rotations means the move is applied after
        // rotating, in world axes, and is not itself rotated. Slider values go straight in as
        // units, so 1.5 on MoveX is a shift of 1.5 along X.
        rot.Translation = new(MoveX.Value, MoveY.Value, MoveZ.Value);

        return rot;
    }

    /// <summary>
    /// The problem is about the way the occlusal plane slider works.
    /// It deals with rotations and translations including how they should
    /// apply to the upper and lower jaws. It assumes that a rotation is
    /// applied around the center of the model (which does not need to be
    /// the case). And, worse, it assumes that a position at X unit in space
    /// is equal to taking an angle of degree (X / metric circle) of this
    /// circumference. It can only work out of true units like millimeters.
    /// </summary>
    protected Matrix4x4 ComputeDeltaTransformation()
    {
        if (ActualBiteOpening == null)
            return Matrix4x4.Identity;

        float boValue = ActualBiteOpening.Value;
        if (Math.Abs(boValue) < 0.001F)
            return Matrix4x4.Identity;

        // Bite opening is modelled as a rotation about the Y axis through this fixed pivot, not as
        // a straight move. The pivot is about 98.8 mm from the origin, so its circumference is
        // about 620.8 mm and adj is about 0.58 degrees per mm. For example, a slider value of 2 mm
        // gives a hinge angle of about 1.16 degrees.
        Vector3 center = new(-92, 0, 36);
        Vector3 axis = Vector3.UnitY;
        float circ = center.Length() * 2 * MathF.PI;
        float adj = 360 / circ; // seems everybody is using this which converts mm to degrees...
        // Translating by -center, rotating, then translating back turns the hinge about the pivot
        // instead of the origin. This relies on System.Numerics row-vector order, where the
        // leftmost matrix is applied first.
        Matrix4x4 lRot = Matrix4x4.CreateTranslation(-center)
                         * Matrix4x4.CreateFromAxisAngle(axis, 0.017453292F * boValue * adj)
                         * Matrix4x4.CreateTranslation(center);
        return lRot;
    }
    private async Task ApplyMeshesTransformationAsync(Matrix4x4 m)
    {
        _lastUpperM = m;
        // The lower jaw gets the shared transform followed by the hinge delta, so only the lower
        // mesh opens. When bite opening is absent or under 0.001, the delta is identity and both
        // jaws move together.
        _lastLowerM = m * ComputeDeltaTransformation();

        foreach (var o in GetMeshes())
        {
            var r = App.Current.D3DMain.GetRenderer<RendererBase>(o);

            if (r == null)
                continue;

            // In the presence of flipping, the world will also
            // have to account for a flipping transformation.
            var rm = GetTransformationForMesh(o);
            SetWorld(r, rm);

            if (HighlightPendingChanges)
            {
                bool state = r.IsVisible;
                // Meshes with an identity transform are not highlighted, so after a freeze or with
                // zero sliders nothing shows as pending.
                r.CurrentToolObject = rm.IsIdentity ? eToolObject.NULL : eToolObject.Osai;
                await r.RefreshToStyle(new(state));
            }

            if (ConstantStyleRefresh)
            {
                await r.RefreshToStyle(null);
            }
        }
    }

    protected async Task RefreshViewAsync()
    {
        await ApplyMeshesTransformationAsync(ComputeTransformation());
        await ApplyObjectsTransformationAsync();
    }

    protected async Task<bool> FreezeTransformationAsync(bool final)
    {
        bool status = true;

        foreach (var o in GetMeshes())
        {
            // The transform must be read before ResetTransformations runs further down, which sets
            // both stored matrices back to identity.
            var m = GetTransformationForMesh(o);

            // If no visualization for this particular eDentalObject...
            if (o.IsNull())
                continue;

            // Each mesh is transformed on its own and the statuses are combined with &=. One
            // failure makes the whole freeze report false, but the other meshes are still
            // transformed.
            status &= await VisLib.Core.Tools.Transform(m, [o], false).WaitUntilFinishedAndReportStatus();
            PostFreeze(o, m);
        }

        status &= await FreezeObjectsTransformationAsync(final);
        // The transform is now baked into the mesh data, so the preview matrices must go back to
        // identity. Otherwise the same offset would be applied a second time on the next refresh.
        ResetTransformations();

        CanFreeze?.UpdateSelfAndDependent();

        // Remove highlighting...
        foreach (var o in GetMeshes())
        {
            var r = App.Current.D3DMain.GetRenderer<RendererBase>(o);

            if (r == null)
                continue;

            // The renderer world transforms are always cleared, even when a mesh transform failed.
            // This avoids showing the offset on top of geometry that may already carry it.
            ResetWorld(r);

            if (HighlightPendingChanges)
            {
                r.CurrentToolObject = eToolObject.NULL;
                await r.RefreshToStyle(null);
            }
        }

        // On failure the sliders keep their values, so the pending change stays visible and can be
        // frozen again.
        if (status == false)
            return false;

        try
        {
            // While Freezing is set, the slider handlers skip their refresh and history entries.
            // Zeroing six or seven sliders then costs one refresh below instead of one each, and
            // adds no history items. The finally block clears the flag even if a step throws.
            Freezing = true;
            FinalFreezing = final;

            await RotateX.SetValueAsync(0, true);
            await RotateY.SetValueAsync(0, true);
            await RotateZ.SetValueAsync(0, true);
            await MoveX.SetValueAsync(0, true);
            await MoveY.SetValueAsync(0, true);
            await MoveZ.SetValueAsync(0, true);
            // When bite opening is handled externally, its value is not part of the frozen result.
            // It is therefore left in place rather than zeroed.
            if (ActualBiteOpening != null && !ExternalBiteOpening)
            {
                await ActualBiteOpening.SetValueAsync(0, true);
            }

            CanFreeze?.UpdateSelfAndDependent();
            // The sliders are now zero, so this recomputes identity matrices and redraws the
            // meshes at their newly frozen positions.
            await RefreshViewAsync();

            await AfterFreezingAsync();
        }
        finally
        {
            Freezing = false;
            FinalFreezing = false;
        }

        return true;
    }

    /// <summary>
    /// Called after the transformation of a mesh has been frozen.
    /// </summary>
    protected virtual void PostFreeze(eDentalObject o, Matrix4x4 m) { }

    /// <summary>
    /// Called when we call SetWorldTransform on a renderer.
    /// </summary>
    protected virtual void SetWorld(RendererBase r, Matrix4x4 m) => r.SetWorldTransform(m);

    /// <summary>
    /// Called when we call ResetWorldTransform on a renderer.
    /// </summary>
    protected virtual void ResetWorld(RendererBase r) => r.ResetWorldTransform();

    /// <summary>
    /// Flipping is turned off because the world transform set here has no flip component.
    /// </summary>
    protected override bool DisableFlipping => true;

    protected virtual bool HighlightPendingChanges => false;

    protected virtual bool ConstantStyleRefresh => false;

    protected virtual Task AfterFreezingAsync() => Task.CompletedTask;
}
