/*
 * A view model for a step where the user reorients jaw meshes, either by dragging them in the 3D
 * view or with 90-degree rotation buttons, and picks a target CAD from the export library. Each
 * rotation is folded into _runningMatrix with its translation dropped, and ComputeTransformation
 * returns that matrix. Freezing is enabled only once that matrix is no longer identity.
 * OnShowAsync resets the rotation, picks a view projection from which jaws are present, syncs the
 * CAD index from the shared collection's GUID and hooks the after-interaction callback;
 * OnHideAsync undoes these. PostFreeze folds each frozen matrix into the collection's lower or
 * upper jaw matrix.
 */
using Dental.CAD.Messages;
using Dental.CAD.Logic.Encode;
using Dental.CAD.ViewModels.CuTr;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Library;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Widget;
using Dental.VisLibPP.XMLUtils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using static Dental.VisLibPP.Application3D.D3DApp;

namespace Dental.CAD.ViewModels.Encode
{
    public class EncodeValidationVM : CTTransformMeshesVM
    {
        #region Single Instance

        public readonly EncodeTeethOVM TeethVM;

        #endregion

        #region Bindable

        public override bool WithBiteOpening => false;
        
        #endregion

        #region Additional Data

        /// <summary>
        /// While true, ComputeTransformation returns identity whatever _runningMatrix holds. It is
        /// set only around the base OnShowAsync call.
        /// </summary>
        private bool _skipDirectly;
        
        #endregion

        #region Initialization and Clean-Up

        /// <summary>
        /// Index into TargetCADs. Its change action resolves the CAD through GetTargetCAD, stores
        /// that CAD's Id in the shared collection and records a history item. An index of -1 or one
        /// past the end stores Guid.Empty.
        /// </summary>
        public readonly AsyncUIPropertyS<int> SelectedCADIndex;
        
        #endregion

        #region Construction, Destruction, and Serialization

        private
        EncodeValidationVM()
            : this(CtorArgs.Default) { }
        private readonly SafeAsyncDisposedHandle<ArcWidget> _widget = new SafeAsyncDisposedHandle<ArcWidget>();
        /// <summary>
        /// The accumulated rotation. It stays rotation-only because CallbackAsync zeroes its
        /// translation and the buttons multiply in only pure rotations.
        /// </summary>
        private Matrix4x4 _runningMatrix = Matrix4x4.Identity;

        public readonly ObservableCollection<ExportCAD> TargetCADs = [];

        /// <summary>
        /// This flag and _onlyLowerJaw are both false when both jaws are present or when neither
        /// is, and that case gives the free view.
        /// </summary>
        private readonly Property<bool> _onlyUpperJaw = new Property<bool>();

        private readonly Property<bool> _onlyLowerJaw = new Property<bool>();
        
        public 
        EncodeValidationVM(CtorArgs args)
            : base(args)
        {
            TeethVM = new EncodeTeethOVM
            {
                IsNested = true
            };

            TargetCADs.UIAddRange(LibraryLoader.Current.ExportCADLibrary?.ExportCADList);
            // Refreshed after the list is filled, because the reset command's enablement depends
            // on CanFreeze.
            CanFreeze.UpdateSelfAndDependent();

            SelectedCADIndex = new AsyncUIPropertyS<int>(
                UID(nameof(SelectedCADIndex)), 
                new AsyncUIPropertyCA<int>((_, _, _) =>
                {
                    var dentalArch = GetTargetCAD();
                    // With no valid selection, dentalArch is null and the shared GUID becomes
                    // Guid.Empty.
                    AbutmentCollection.Instance.SelectedTargetCADGuid.Set(dentalArch?.Id ?? Guid.Empty);

                    return AddHistoryItemAsync("Encode_History_TargetSelected".FormatResourceStringWithValues(null, new[] { dentalArch?.DisplayInformation }));
                }));

            RotateOxPlusCmd  = new AsyncRelayCommand(RCCA(nameof(RotateOxPlusCmd)), null, this.RotateOxPlusImplAsync);
            RotateOxMinusCmd = new AsyncRelayCommand(RCCA(nameof(RotateOxMinusCmd)), null, this.RotateOxMinusImplAsync);

            RotateOyPlusCmd  = new AsyncRelayCommand(RCCA(nameof(RotateOyPlusCmd)), null, this.RotateOyPlusImplAsync);
            RotateOyMinusCmd = new AsyncRelayCommand(RCCA(nameof(RotateOyMinusCmd)), null, this.RotateOyMinusImplAsync);

            RotateOzPlusCmd  = new AsyncRelayCommand(RCCA(nameof(RotateOzPlusCmd)), null, this.RotateOzPlusImplAsync);
            RotateOzMinusCmd = new AsyncRelayCommand(RCCA(nameof(RotateOzMinusCmd)), null, this.RotateOzMinusImplAsync);

            ResetCmd = new AsyncRelayCommand(RCCA(nameof(ResetCmd)), new AsyncRelayCommand.CA(true, CanFreeze), this.ResetImplAsync);
        }

        public override async Task
        OnShowAsync()
        {
            // The rotation is reset before the base show, so leftover rotation from an earlier
            // visit is never shown.
            _runningMatrix = Matrix4x4.Identity;
            TeethVM.UpdateConnections();

            _skipDirectly = true;
            await base.OnShowAsync();
            _skipDirectly = false;
            
            // Example: meshes that are all upper give TopView, all lower give BottomView, and a
            // mix gives Free.
            var meshes = ConvertInputSlot(0).ToArray();
            var hasLower = meshes.Any(mesh => mesh.IsLower()); 
            var hasUpper = meshes.Any(mesh => mesh.IsUpper());

            _onlyUpperJaw.Set(hasUpper && !hasLower);
            _onlyLowerJaw.Set(!hasUpper && hasLower);
            
            var view = EViewProjection.Free;
            if (_onlyUpperJaw.Value) view = EViewProjection.TopView;
            if (_onlyLowerJaw.Value) view = EViewProjection.BottomView;

            PreferredView = view;
            D3DApp target = App.Current.D3DMain;
            target.SetViewProjection(view);
            
            await _widget.SetAsync(null!);

            // Runs after the base show, so the index reflects whatever GUID the shared collection
            // holds at that point.
            await SyncTargetAsync();

            var rs = ConvertInputSlotR(0).ToArray();
            foreach (var r in rs) 
                await r.IsInteractive.SetAsync(true);
            // Registered here and removed in OnHideAsync with the same method group, so each
            // show/hide pair leaves no handler behind.
            target.AfterInteractionMadeAsync.Add(this.CallbackAsync);

            target.Constraints.Set(EConstraints.Proximity | EConstraints.Soft);
            target.Pivot.Set(EPivot.Origin);
            target.HideArrows.Set(value: true);
        }

        /// <summary>
        /// Undoes OnShowAsync: renderers stop being interactive, the callback is removed, and
        /// constraints, pivot and arrows return to their defaults before the base hide runs.
        /// </summary>
        public override async Task
        OnHideAsync()
        {
            var rs = ConvertInputSlotR(0).ToArray();
            foreach (var r in rs) 
                await r.IsInteractive.SetAsync(false);
            D3DApp target = App.Current.D3DMain;
            target.AfterInteractionMadeAsync.Remove(this.CallbackAsync);
            target.Constraints.Set(EConstraints.Default);
            target.Pivot.Set(EPivot.Undefined);
            target.HideArrows.Set(value: false);
            
            await _widget.DisposeAsync();

            await base.OnHideAsync();
        }
        #endregion


        #region Mesh Transformations

        /// <summary>
        /// The base code reads this as the current transform; during base OnShowAsync it is forced
        /// to identity.
        /// </summary>
        protected override Matrix4x4 
        ComputeTransformation()
            => _skipDirectly ? Matrix4x4.Identity : _runningMatrix;
        
        /// <summary>
        /// Clears the local rotation along with whatever the base resets.
        /// </summary>
        protected override void
        ResetTransformations()
        {
            base.ResetTransformations();
            _runningMatrix = Matrix4x4.Identity;
        }
        
        /// <summary>
        /// Freezing, and therefore ResetCmd, is available only after some rotation has accumulated.
        /// </summary>
        protected override bool 
        ComputeCanFreeze() => !_runningMatrix.IsIdentity;

        protected override bool
        CanHideOnOrientation => false;
        #endregion

        #region Buttons
        protected override async Task
        InitializeAsync()
        {
            await base.InitializeAsync();

            await this.TeethVM.CodeInitializeAsync();
        }

        /// <summary>
        /// The chosen CAD GUID is stored in the collection and in the settings only when the base
        /// execute reports success.
        /// </summary>
        protected override async Task<bool> ExecuteCoreAsync()
        {
            var valid = await base.ExecuteCoreAsync();

            if (valid)
            {
                var dentalArch = GetTargetCAD();
                var guid = dentalArch?.Id ?? Guid.Empty;
                AbutmentCollection.Instance.SelectedTargetCADGuid.Set(guid);
                SettingsStoreCAD.EncodeTargetCAD = guid;
            }
            return valid;
        }

        protected override async Task
        RestoreToolStateAsync(RestoreToolStateMessage e)
        {
            // The index is derived again from the collection's GUID after the base restore, so the
            // selection matches the restored state.
            await base.RestoreToolStateAsync(e); 
            await SyncTargetAsync();
        }

        /// <summary>
        /// Right-multiplying in System.Numerics row-vector order applies m after the jaw's existing
        /// transform. An object that is neither upper nor lower changes neither matrix.
        /// </summary>
        protected override void
        PostFreeze(
            eDentalObject o, 
            Matrix4x4 m)
        {
            base.PostFreeze(o, m);

            var collection = AbutmentCollection.Instance;
            if (o.IsLower()) collection.LowerM.Set(collection.LowerM.Value * m);
            if (o.IsUpper()) collection.UpperM.Set(collection.UpperM.Value * m);
        }

        public override Style
        GetRefinedStyle(
            int slot, 
            eDentalObject o)
        {
            Style style = base.GetRefinedStyle(slot, o);
            // The sign flips the Z rotation: +90 degrees for upper objects and -90 degrees for
            // lower ones.
            float offset = o.IsUpper() ? 1 : -1;

            // Only slot 0 gets a custom style; other slots, and slot-0 objects that are neither
            // jaw, keep the base style.
            if (slot == 0)
            {
                // Row-vector order, so rotation Y by 90 degrees is applied first, then Z by ±90
                // degrees. Zeroing the translation keeps the matrix rotation-only.
                var trans = (
                 Matrix4x4.CreateRotationY(MathF.PI / 2) *
                 Matrix4x4.CreateRotationZ(offset * MathF.PI / 2))with 
                 { Translation = Vector3.Zero };

                // With a single choice the centroid world is identity and the group spread flag is
                // off; otherwise lower objects get trans plus a Z quarter-turn, and upper objects
                // also get an X half-turn.
                bool single = HasSingleChoice.Value;
                if (o.IsLower())
                {
                    return new Style
                    {
                        Opacity = style.Opacity,
                        CanGrab = true,
                        WorldAtCentroid = single ? Matrix4x4.Identity :trans * Matrix4x4.CreateRotationZ(MathF.PI / 2),
                        GroupSpread = new Tuple<bool, RendererBase[]>(!single, ConvertInputSlotR(0, ETernary.Other).ToArray()),
                        RemoveDiffuseBlend = true,
                        Emissive = XMLColor.Black
                    };
                }
                else if (o.IsUpper())
                {
                    return new Style
                    {
                        Opacity = style.Opacity,
                        CanGrab = true,
                        WorldAtCentroid = single ? Matrix4x4.Identity : trans * Matrix4x4.CreateRotationZ(MathF.PI / 2) * Matrix4x4.CreateRotationX(MathF.PI),
                        GroupSpread = new Tuple<bool, RendererBase[]>(!single, ConvertInputSlotR(0, ETernary.Other).ToArray()),
                        RemoveDiffuseBlend = true,
                        Emissive = XMLColor.Black
                    };
                }
            }

            return style;
        }

        public override Style 
        GetRefinedStyle(eToolObject o) 
            => o == eToolObject.Trackball ? null! : base.GetRefinedStyle(o);

        protected override bool
        ConstantStyleRefresh => true;
        #endregion

        #region Live Changes

        /// <summary>
        /// Re-applies the view projection chosen in OnShowAsync from the jaw flags. ResetImplAsync
        /// calls this too.
        /// </summary>
        protected override Task
        AfterFreezingAsync()
        {
            EViewProjection view = EViewProjection.Free;
            if (_onlyUpperJaw.Value) view = EViewProjection.TopView;
            if (_onlyLowerJaw.Value) view = EViewProjection.BottomView;

            App.Current.D3DMain.SetViewProjection(view);

            return base.AfterFreezingAsync();
        }
        #endregion

        #region Auxillary

        private async Task
        SyncTargetAsync()
        {
            // Reads the shared GUID and selects the matching CAD. When no CAD matches,
            // GetTargetCAD treats an out-of-range index as no selection.
            var guid = AbutmentCollection.Instance.SelectedTargetCADGuid.Value;
            await this.SelectedCADIndex.SetAsync(this.TargetCADs.IndexOf(t => t.Id == guid));
        }


        private ExportCAD? 
        GetTargetCAD()
        {
            // A bounds check instead of direct indexing, so -1 or a stale index after the list
            // changes yields null rather than an exception.
            var i = this.SelectedCADIndex.Value;
            ExportCAD? target = null;
            if (i >= 0 && i < TargetCADs.Count)
                target = TargetCADs[i];
            return target;
        }
        #endregion

        /// <summary>
        /// Runs after each interaction. An empty argument array does nothing.
        /// </summary>
        private Task 
        CallbackAsync(RendererBase[] args)
        {
            var root = args.FirstOrDefault();
            if (root == null!)
                return Task.CompletedTask;

            // Replaces the accumulated matrix rather than multiplying into it, taking the first
            // renderer's full visible world without post effects. Translation is then dropped, so
            // dragging can only rotate.
            _runningMatrix = root.VisibleWorldWithoutPostEffects; 
            _runningMatrix.Translation = Vector3.Zero;
            // The root's own matrices are reset so the rotation is held only in _runningMatrix.
            root.World = Matrix4x4.Identity;
            root.CurrentMoveWorld = Matrix4x4.Identity;
            root.PostWorld = Matrix4x4.Identity;
            _runningMatrix.Fix();

            CanFreeze.UpdateSelfAndDependent();

            return RefreshViewAsync();
        }

        /// <summary>
        /// Only World is written; CurrentMoveWorld and PostWorld are left untouched.
        /// </summary>
        protected override void
        SetWorld(
            RendererBase r, 
            Matrix4x4 m)
            => r.World = m;

        protected override void
        ResetWorld(RendererBase r) => r.World = Matrix4x4.Identity;

        /// <summary>
        /// Right-multiplication applies arg after the current rotation. Example: pressing the
        /// X-plus button twice gives a 180-degree turn about X.
        /// </summary>
        private async Task
        AddTransformationAsync(Matrix4x4 arg)
        {
            _runningMatrix = _runningMatrix * arg;
            _runningMatrix.Fix();
            CanFreeze.UpdateSelfAndDependent();

            await RefreshViewAsync();
        }

        #region Relay Commands

        public IRelayCommand RotateOxPlusCmd   { get; }
        public IRelayCommand RotateOxMinusCmd  { get; }

        public IRelayCommand RotateOyPlusCmd   { get; }
        public IRelayCommand RotateOyMinusCmd  { get; }

        public IRelayCommand RotateOzPlusCmd   { get; }
        public IRelayCommand RotateOzMinusCmd  { get; }
        public IRelayCommand ResetCmd          { get; }
        
        /// <summary>
        /// Each button adds a quarter-turn of ±π/2 about a single axis.
        /// </summary>
        private Task 
        RotateOxPlusImplAsync()
        => AddTransformationAsync(Matrix4x4.CreateRotationX(MathF.PI / 2));
        private Task 
        RotateOxMinusImplAsync()
        => AddTransformationAsync(Matrix4x4.CreateRotationX(-MathF.PI / 2));
        private Task 
        RotateOyPlusImplAsync()
        => AddTransformationAsync(Matrix4x4.CreateRotationY(MathF.PI / 2));
        private Task 
        RotateOyMinusImplAsync()
        => AddTransformationAsync(Matrix4x4.CreateRotationY(-MathF.PI / 2));
        private Task 
        RotateOzPlusImplAsync()
        => AddTransformationAsync(Matrix4x4.CreateRotationZ(MathF.PI / 2));
        private Task 
        RotateOzMinusImplAsync()
        => AddTransformationAsync(Matrix4x4.CreateRotationZ(-MathF.PI / 2));

        /// <summary>
        /// Clears only the local rotation (base ResetTransformations is not called here), disables
        /// freezing, refreshes, and restores the jaw-based view through AfterFreezingAsync.
        /// </summary>
        private async Task
        ResetImplAsync()
        {
            _runningMatrix = Matrix4x4.Identity;
            CanFreeze.UpdateSelfAndDependent();

            await RefreshViewAsync();
            await AfterFreezingAsync();
        }
        #endregion
    }
}
