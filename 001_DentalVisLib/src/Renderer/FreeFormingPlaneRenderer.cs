/*
 * Shows a brush disc for free-form editing, sized from brush radius and strength and placed where
 * the surface was hit. SetModeAsync stores the brush values, and the mode change picks a tool
 * object and restyles. UpdateDiscAsync fetches and caches a disc mesh per tool id from
 * API.drawBrushMesh, colors its vertices by mode and builds the model matrix. DirectMove aligns
 * the disc to a hit normal at the hit point; before any move the disc is placed from the view. It
 * draws only while free forming is allowed or in ext hit-test mode, and is never hit-tested
 * itself.
 */
namespace Dental.VisLib.Renderer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Numerics;
    using System.Threading.Tasks;
    using Core3D_WinRT;
    using VisLib.Core;
    using VisLibPP;
    using VisLibPP.Application3D;
    using VisLibPP.Core;
    using VisLibPP.DirectX;
    using VisLibPP.DirectX.Buffers;
    using VisLibPP.DirectX.Controls;
    using VisLibPP.Renderers;
    using VisLibPP.XMLUtils;
    using Vortice.Mathematics;
    using Utils;
    using Utils.MVVM.ManagedProperties;

    public class FreeFormingPlaneRenderer : DentalMeshRenderer, IFreeFormingRender
    {
        public readonly AsyncProperty<EFreeFormingMode> FreeFormingMode;

        public readonly Property<bool> CanFreeform;

        /// <summary>
        /// Disc meshes keyed by tool id: 0 for Smooth, 1 for Flatten, the brush id otherwise; each
        /// is fetched from the API only once.
        /// </summary>
        private readonly Dictionary<uint, MeshData> _dictDiscMeshes;

        private uint _brushId;

        private float _discRadius;

        /// <summary>
        /// uint.MaxValue marks that no disc has been loaded yet, so the first UpdateDiscAsync sets
        /// the mesh and builds its buffers.
        /// </summary>
        private uint _lastMeshLoaded;

        /// <summary>
        /// Placement from the last DirectMove; while null, UpdateDiscAsync places the disc from the
        /// view instead.
        /// </summary>
        private Matrix4x4? _lastWorld;

        /// <summary>
        /// Scale and offset of the disc, kept so DirectMove can combine it with a new placement.
        /// </summary>
        private Matrix4x4 _model;

        private float _strength;

        public FreeFormingPlaneRenderer(eDentalObject handle, eDentalObject refHandle, D3DApp target)
            : base(handle, refHandle, target)
        {
            this._lastMeshLoaded = uint.MaxValue;
            this.CanFreeform = new Property<bool>(new PropertyCA<bool>(target.RequestUpdate));
            this.FreeFormingMode =
                new AsyncProperty<EFreeFormingMode>(new AsyncPropertyCA<EFreeFormingMode>(this.AfterFreeFormingModeChangedAsync));
            this._dictDiscMeshes = new Dictionary<uint, MeshData>();

            base.HasLocalTransparency = true;
            this._lastWorld = null;
        }

        /// <summary>
        /// Add and Remove share one tool object, Flatten and Smooth each have their own, and any
        /// other mode leaves it unchanged before the restyle.
        /// </summary>
        public async Task AfterFreeFormingModeChangedAsync()
        {
            switch (this.FreeFormingMode.Value)
            {
                case EFreeFormingMode.Add:
                case EFreeFormingMode.Remove:
                    {
                        base.CurrentToolObject = eToolObject.RENDER_OBJ_FREE_FORMING;
                        break;
                    }

                case EFreeFormingMode.Flatten:
                    {
                        base.CurrentToolObject = eToolObject.RENDER_OBJ_FREE_FORMING_FLATTENING_COLOR_MAP;
                        break;
                    }

                case EFreeFormingMode.Smooth:
                    {
                        base.CurrentToolObject = eToolObject.RENDER_OBJ_FREE_FORMING_SMOOTHING_COLOR_MAP;
                        break;
                    }
            }

            await this.RefreshToStyle(null, false);
        }

        public async Task<bool> SetModeAsync(
            EFreeFormingMode mode,
            uint brushID,
            float brushSize,
            float strength,
            eDentalObject[] colliders)
        {
            // Returns false and does nothing when brush id, size, strength and mode are all
            // unchanged.
            if (this._brushId == brushID
                && this._discRadius == brushSize
                && this._strength == strength
                && this.FreeFormingMode.Value == mode)
            {
                return false;
            }

            // The mode is set first because UpdateDiscAsync reads it to pick the tool id and
            // colors.
            await this.FreeFormingMode.SetAsync(mode);
            
            this._brushId = brushID;
            this._discRadius = brushSize;
            this._strength = strength;

            await this.UpdateDiscAsync();

            return await Task.FromResult(true);
        }

        /// <summary>
        /// Nothing is loaded here; the mesh arrives through UpdateDiscAsync.
        /// </summary>
        public override Task<string> LoadObjectAsync()
        {
            return Task.FromResult(string.Empty);
        }

        protected override void DoRenderPossiblyTransparentParts()
        {
            if (this.Mesh == null)
            {
                return;
            }

            base.SetMatrixConversion(-100, true);

            var refHandle = ReferenceDentalObject;
            var refRenderer = this.Target.GetRenderer<DentalGumAndTeethRenderer>(refHandle);
            // A fully visible reference gum renderer that allows free forming is needed to draw,
            // unless ext hit-test mode is on; a missing reference renderer does not block drawing.
            if (refRenderer != null)
            {
                if (!refRenderer.IsVisibleCompletely || !refRenderer.CanFreeform.Value)
                {
                    if (!this.Target.ExtHitTestMode)
                    {
                        return;
                    }
                }
            }

            if (!this.CanFreeform.Value && !this.Target.ExtHitTestMode)
            {
                return;
            }

            base.DrawBuffers(null);
        }

        /// <summary>
        /// Chooses the tool id from the mode, fetches and caches its mesh if needed, rebuilds
        /// colors and buffers only when the id changes, then sets the model and world matrices.
        /// </summary>
        private async Task UpdateDiscAsync()
        {
            uint currentToolId;
            switch (this.FreeFormingMode.Value)
            {
                case EFreeFormingMode.Smooth:
                    currentToolId = 0;
                    break;
                case EFreeFormingMode.Flatten:
                    currentToolId = 1;
                    break;
                default:
                    currentToolId = this._brushId;
                    break;
            }

            if (!this._dictDiscMeshes.ContainsKey(currentToolId))
            {
                // The mesh is built on a dispatched task and awaited; a failed drawBrushMesh
                // leaves the result null.
                MeshData? result = await new  DispatchedParallelTaskC<MeshData>(delegate (DispatchedParallelTaskC<MeshData> t)
                {
                    MeshData? value = default;
                    if (t.FailTaskIf(API.drawBrushMesh(currentToolId, 20u, 30u, out value), "drawBrushMesh"))
                    {
                        return;
                    }

                    t.SetTaskResult(value);
                },
                (IEnumerable<eDentalObject>?)null,
                (IEnumerable<eDentalObject>?)null,
                (IEnumerable<eDentalObject>?)null,
                threadUnsafe: false,
                (string?)null,
                failIfCannotStart: false,
                (string?)null).WaitUntilFinishedAndGetResult();
                // Without a mesh the method returns before touching the matrices, and nothing is
                // cached, so a later call retries.
                if ((MeshData?)null == result)
                {
                    return;
                }
                this._dictDiscMeshes.Add(currentToolId, result!);
            }

            var mesh = this._dictDiscMeshes[currentToolId];
            // Add and Remove share one color map, so switching between them with the same brush id
            // needs no recoloring.
            if (this._lastMeshLoaded != currentToolId)
            {
                this.Mesh = mesh;
                this.UpdateFalseColors();
                this.UpdateBuffers();
                this._lastMeshLoaded = currentToolId;
            }

            // E.g. strength 15 in Remove mode gives 1 - 0.01 = 0.99; strength 0 in Remove mode
            // gives -0.01, which is negative and adds the offset below.
            var vertexDisplacement = this._strength / 15.0f;
            var changeDirection = this.FreeFormingMode.Value == EFreeFormingMode.Remove ? -0.01f : 0.01f;
            vertexDisplacement += changeDirection;
            Matrix4x4 scaleTransformation = Matrix4x4.CreateScale(
                this._discRadius,
                this._discRadius,
                currentToolId > 1 ? vertexDisplacement : 0.3f * this._discRadius);
            var offsetTransformation = Matrix4x4.Identity;
            if (vertexDisplacement < 0)
            {
                offsetTransformation = Matrix4x4.CreateTranslation(0, 0, -1.0f);
            }

            // System.Numerics matrices use row vectors, so the offset is applied before the scale.
            this._model = offsetTransformation * scaleTransformation;
            // Without a stored hit placement, the disc is flipped about X and put into the frame
            // of the inverted view at Position.
            this.World = this._model * (this._lastWorld ?? (Matrix4x4.CreateRotationX(-(float)Math.PI) * Extensions2.InvertM(this.Target.GetViewOf(this.Position).View)));
            RequestUpdate();
        }

        /// <summary>
        /// Builds one RGBA color per vertex from its Z value, since vertices are stored as
        /// consecutive x, y, z triples.
        /// </summary>
        private void UpdateFalseColors()
        {
            float[] vertices = this.Mesh!.Vertices;
            var vertexCount = vertices.Count() / 3;
            this.FalseColors = new uint[vertexCount];
            Color4 color = Colors.White;
            for (var i = 0; i < vertexCount; ++i)
            {
                float mapVal = vertices[3 * i + 2];
                switch (this.FreeFormingMode.Value)
                {
                    case EFreeFormingMode.Add:
                        color = this.MapAddRemoveColor(mapVal);
                        break;
                    case EFreeFormingMode.Remove:
                        color = this.MapAddRemoveColor(mapVal);
                        break;
                    case EFreeFormingMode.Smooth:
                        color = this.MapSmoothingColor(mapVal);
                        break;
                    case EFreeFormingMode.Flatten:
                        color = this.MapFlatteningColor(mapVal);
                        break;
                    default:
                        break;
                }

                this.FalseColors[i] = color.ToRgba();
            }
        }

        /// <summary>
        /// Seven bands of width 0.14 on Z; e.g. 0.5 falls in the fourth band and gives Black.
        /// </summary>
        private Color4 MapSmoothingColor(float mapVal)
        {
            if (mapVal < 0.14f)
            {
                return Colors.Black;
            }

            if (mapVal < 0.28f)
            {
                return Colors.DarkGray;
            }

            if (mapVal < 0.42f)
            {
                return Colors.White;
            }

            if (mapVal < 0.56f)
            {
                return Colors.Black;
            }

            if (mapVal < 0.7f)
            {
                return Colors.White;
            }

            if (mapVal < 0.84f)
            {
                return Colors.Black;
            }

            return Colors.White;
        }

        private Color4 MapFlatteningColor(float mapVal)
        {
            if (mapVal < 0.14f)
            {
                return Colors.White;
            }

            if (mapVal < 0.28f)
            {
                return Colors.Black;
            }

            if (mapVal < 0.42f)
            {
                return Colors.White;
            }

            if (mapVal < 0.56f)
            {
                return Colors.Black;
            }

            if (mapVal < 0.7f)
            {
                return Colors.White;
            }

            if (mapVal < 0.84f)
            {
                return Colors.DarkGray;
            }

            return Colors.Black;
        }

        /// <summary>
        /// Same banding as the other maps, running from Violet below 0.14 to Red at 0.84 and above.
        /// </summary>
        private Color4 MapAddRemoveColor(float mapVal)
        {
            if (mapVal < 0.14f)
            {
                return Colors.Violet;
            }

            if (mapVal < 0.28f)
            {
                return Colors.Indigo;
            }

            if (mapVal < 0.42f)
            {
                return Colors.Blue;
            }

            if (mapVal < 0.56f)
            {
                return Colors.Green;
            }

            if (mapVal < 0.7f)
            {
                return Colors.Yellow;
            }

            if (mapVal < 0.84f)
            {
                return Colors.Orange;
            }

            return Colors.Red;
        }

        public override HitTestResult? HitTest()
        {
            // The disc never reports a hit, so it cannot block picking of the surface beneath it.
            return null;
        }

        /// <summary>
        /// Turns the disc by a quarter turn about Z, aligns its Z axis to the hit normal and moves
        /// it to the hit point, then stores this placement so later UpdateDiscAsync calls keep it.
        /// </summary>
        public void DirectMove(HitTestResult hit)
        {
            Vector3 point = hit.PointObjectSpace;
            var normal = hit.AverageObjectNormal;
            this._lastWorld = Matrix4x4.CreateRotationZ(-MathF.PI / 2)
                            * RendererBase.RotateFromTo(Vector3.UnitZ, normal, false)
                            * Matrix4x4.CreateTranslation(point);
            this.World = this._model * _lastWorld!.Value;
        }

        public override bool SupportSSAO(bool opaqueMode) => false;

        /// <summary>
        /// Reported as always visible, so drawing is left to the checks in
        /// DoRenderPossiblyTransparentParts.
        /// </summary>
        protected override bool AlwaysVisible => true;
    }
}
