/*
 * Holds the camera state of a D3DApp: a scene transform (View) that Multiply turns about a pivot,
 * a look-at camera matrix (ViewMatrix), an orthographic projection, and a zoom Scale applied after
 * the projection. Rotating and panning work from snapshots: RememberRotateSettings must come
 * before Multiply and RememberMoveSettings before MoveCamera, and each later call recomputes from
 * that snapshot instead of adding to the last result. Zooming and centering move the camera only
 * in x and y. Most changes run under one lock and ask the target to redraw.
 */
using System;
using System.Numerics;
using System.Collections.Generic;

namespace Dental.VisLibPP.Application3D
{
    public class ViewSettings
    {
        public const bool Perspective = false;

        #region Projection Related
        public Vector3 Position { get; private set; }
        public Vector3 LookAtDir { get; private set; }
        public float ZNear { get; private set; }
        public float ZFar { get; private set; }
        public float FOV { get; private set; }
        public float AspectRatio { get; private set; }
        private Matrix4x4 _projectionMatrix;
        #endregion

        private readonly D3DApp _target;

        public ViewSettings(D3DApp target)
        {
            _target = target;

            // View and projection setup
            this._view = Matrix4x4.Identity;
            this._viewBackup = Matrix4x4.Identity;
            this._projectionMatrix = Matrix4x4.Identity;
            this._projectionMatrix.M33 = -1; // for right to left
            this.ZNear = 0.0f;
            this.ZFar = 50.0f;
            // Pi/3 is 60 degrees.
            this.FOV = (float)(Math.PI / 3.0);
            // LookAtDir is only ever given this value or copied from another instance, so the
            // camera always looks down -Z with Y up. View axes therefore match world axes, which
            // lets offsets found in view space be added straight to Position.
            this.LookAtDir = new Vector3(0, 0, -10);
            this.SetCameraPosition(new System.Numerics.Vector3(0.0f, 0.0f, +10.0f));
            // _scale already starts at 1, so this assignment returns early and has no side
            // effects.
            this.Scale = 1.0f;
        }

        /// <summary>
        /// The constructor call already asks the target to redraw through SetCameraPosition. Every
        /// copied field is a value type, so later changes to this instance leave the copy
        /// unchanged.
        /// </summary>
        public ViewSettings Save()
        {
            ViewSettings v = new ViewSettings(_target);
            v._projectionMatrix = this._projectionMatrix;
            v.Position = this.Position;
            v.LookAtDir = this.LookAtDir;
            v.ZNear = this.ZNear;
            v.ZFar = this.ZFar;
            v.FOV = this.FOV;
            v.AspectRatio = this.AspectRatio;
            // View stuff
            v._scale = this._scale;
            v._view = this._view;
            v._viewBackup = this._viewBackup;
            v._viewMatrix = this._viewMatrix;
            v._viewMatrixBackup = this._viewMatrixBackup;
            v.PivotPointR = PivotPointR;
            return v;
        }

        /// <summary>
        /// A null snapshot is ignored. Unlike Save, this also copies the gesture snapshots and the
        /// pivot.
        /// </summary>
        public void Restore(ViewSettings v)
        {
            if (v == null)
                return;
            this._projectionMatrix = v._projectionMatrix;
            this.Position = v.Position;
            this.LookAtDir = v.LookAtDir;
            this.ZNear = v.ZNear;
            this.ZFar = v.ZFar;
            this.FOV = v.FOV;
            this.AspectRatio = v.AspectRatio;
            this._scale = v._scale;
            this._view = v._view;
            this._viewBackup = v._viewBackup;
            this._viewMatrix = v._viewMatrix;
            this._viewMatrixBackup = v._viewMatrixBackup;
            this.PivotPointR = v.PivotPointR;
            _target.RequestUpdate();
        }

        /// <summary>
        /// Copies only the position, scale, View and ViewMatrix. The projection, clip distances,
        /// gesture snapshots and pivot keep their current values.
        /// </summary>
        public void LightRestore(ViewSettings v)
        {
            if (v == null)
                return;
            this.Position = v.Position;
            this._scale = v._scale;
            this._view = v._view;
            this._viewMatrix = v._viewMatrix;
            _target.RequestUpdate();
        }

        #region Rotation/Zoom Related

        private readonly object _lock = new object();

        private Matrix4x4 _view;
        public Matrix4x4 View
        {
            get
            {
                lock (_lock)
                    return _view;
            }
            set
            {
                lock (_lock)
                {
                    if (_view == value)
                        return;
                    _view = value;
                    _target?.RequestUpdate();
                }
            }
        }

        private float _scale = 1f;
        public float Scale
        {
            get { return _scale; }
            set
            {
                lock (_lock)
                {
                    // Zero or negative input becomes 0.01.
                    value = System.Math.Max(value, 0.01f);
                    if (_scale == value)
                        return;

                    // Update and Change the position of Camera to look at the intended point
                    var ptR = Vector3.Transform(Vector3.Transform(Vector3.Transform(PivotPointR ?? Vector3.Zero, _view), _viewMatrix), _projectionMatrix);
                    // Keeps the pivot (the origin when it is null) at the same place on screen by
                    // comparing its projected position under the old and new scale. For example, a
                    // pivot at projected x 0.2 zoomed from 1 to 2 would drift from 0.2 to 0.4. The
                    // 0.2 difference divided by the new scale is 0.1. Shifting the camera by that
                    // amount puts the pivot at 0.1, which scale 2 shows at 0.2 again.
                    var otherPtR = Vector3.Transform(ptR, Matrix4x4.CreateScale(_scale));
                    var preOtherPtR = Vector3.Transform(ptR, Matrix4x4.CreateScale(value));
                    var diffR = preOtherPtR - otherPtR;
                    // TransformNormal is used because diffR is an offset, so the translation parts
                    // of the matrices must not apply.
                    diffR = Vector3.TransformNormal(diffR, Matrix4x4.CreateScale(1 / value));
                    diffR = Vector3.TransformNormal(diffR, _projectionMatrix.InvertM());
                    // Zoom never moves the camera along the view axis.
                    diffR.Z = 0;
                    Position += diffR;
                    _viewMatrix = Matrix4x4.CreateLookAt(Position, Position + LookAtDir, Vector3.UnitY);
                    _scale = value;

                    _target?.RequestUpdate();
                }
            }
        }

        /// <summary>
        /// Uses the same steps as the Scale setter but measures against the screen center. For
        /// example, a point at projected x 0.3 with scale 2 shows at 0.6; dividing by 2 gives 0.3,
        /// and moving the camera by that amount puts the point at 0. The target then recomputes the
        /// pivot's screen position.
        /// </summary>
        public void CenterToPivotPoint(Vector3 ptR)
        {
            lock (_lock)
            {
                ptR = Vector3.Transform(ptR, _view);
                ptR = Vector3.Transform(ptR, _viewMatrix);
                ptR = Vector3.Transform(ptR, _projectionMatrix);
                var otherPtR = Vector3.Transform(ptR, Matrix4x4.CreateScale(_scale));
                var src = Vector3.Zero;
                var diff = otherPtR - src;
                diff = Vector3.TransformNormal(diff, Matrix4x4.CreateScale(1 / _scale));
                diff = Vector3.TransformNormal(diff, _projectionMatrix.InvertM());
                diff.Z = 0;
                Position += diff;
                _viewMatrix = Matrix4x4.CreateLookAt(Position, Position + LookAtDir, Vector3.UnitY);
                _target.RecomputePivotPointSS();
                _target.RequestUpdate();
            }
        }

        private Matrix4x4 _viewMatrix;
        public Matrix4x4 ViewMatrix => _viewMatrix;

        public Matrix4x4 ProjectionMatrix => _projectionMatrix;

        public void CreateSizeDependentResources()
        {
            // A Height of 0 gives an infinite or NaN ratio through float division; it does not
            // throw.
            this.AspectRatio = (float)_target.Width / (float)_target.Height;

            // The view volume is 1.5 units high and AspectRatio * 1.5 wide. It replaces the
            // identity-based projection set in the constructor.
            _projectionMatrix = Matrix4x4.CreateOrthographic(AspectRatio * 1.5f, 1.5f, ZNear, ZFar);
        }

        /// <summary>
        /// Resets only the position; View and Scale keep their values.
        /// </summary>
        public void CenterCamera()
        {
            SetCameraPosition(new System.Numerics.Vector3(0.0f, 0.0f, +10.0f));
        }

        public void MoveCamera(Vector2 diffSS)
        {
            lock (_lock)
            {
                // Does nothing until RememberMoveSettings has run.
                if (_viewMatrixBackup == null || _viewMatrixBackup == default)
                    return;
                var diff = _target.FromScreenSpaceToPixelSpaceP(diffSS);
                // Works from the snapshot matrix, so diffSS is the whole drag since the snapshot
                // rather than one step of it. SetCameraPosition takes _lock again, which a Monitor
                // lock allows on the same thread.
                SetCameraPosition(_target.Unproject((_viewMatrixBackup.Value) * _projectionMatrix * Matrix4x4.CreateScale(_scale), diff));
                _target?.RecomputePivotPointSS();
            }
        }

        public void SetCameraPosition(Vector3 p)
        {
            lock (_lock)
            {
                Position = p;
                _viewMatrix = Matrix4x4.CreateLookAt(Position, Position + LookAtDir, Vector3.UnitY);
            }
            // Asks for the redraw after releasing the lock.
            _target?.RequestUpdate();
        }

        private Matrix4x4? _viewBackup;
        /// <summary>
        /// Call at the start of a rotation so that Multiply works from this matrix.
        /// </summary>
        public void RememberRotateSettings()
        {
            lock (_lock)
                _viewBackup = _view;
        }

        private Matrix4x4? _viewMatrixBackup;
        public void RememberMoveSettings()
        {
            lock (_lock)
                _viewMatrixBackup = _viewMatrix;
        }

        public Vector3? PivotPointR { get; set; } = null;

        public bool Multiply(Matrix4x4 m, IEnumerable<ClippingPlane> planes = null, bool skipUpdate = false)
        {
            lock (_lock)
            {
                // The constructor sets this snapshot to identity, so Multiply works even before
                // the first RememberRotateSettings.
                if (_viewBackup == null || _viewBackup == default)
                    return false;

                var backup = _viewBackup.Value;

                //Translate pivot point
                var pptR = PivotPointR == null ? backup.Translation : Vector3.Transform(PivotPointR.Value, backup);
                // The pivot's position under the snapshot is backup.Translation when no pivot is
                // set, since that is where backup maps the origin. Wrapping m in these
                // translations makes it act about that point. System.Numerics multiplies row
                // vectors, so the leftmost matrix applies first.
                m = Matrix4x4.CreateTranslation(-pptR) * m * Matrix4x4.CreateTranslation(pptR);

                // Applying m to the snapshot rather than to _view means repeated calls during one
                // drag replace each other instead of adding up.
                var v = backup * m;
                Extensions.Fix(ref v);

                //update clipping plane
                if (planes != null)
                {
                    // Vector3.Zero here matches the backup.Translation choice above.
                    var ptR = PivotPointR == null ? Vector3.Zero : PivotPointR.Value;
                    var pptbR = Vector3.Transform(ptR, backup);
                    var pptaR = Vector3.Transform(ptR, v);
                    foreach (var p in planes)
                    {
                        var bp = p.BackupPlane;
                        var d1 = Plane.DotCoordinate(Plane.Normalize(Plane.Transform(bp, backup)), pptbR);
                        var d2 = Plane.DotCoordinate(Plane.Normalize(Plane.Transform(bp, v)), pptaR);

                        // Shifts the plane's offset by the change in the pivot's signed distance
                        // between the old and new transforms. It always starts from BackupPlane,
                        // so repeated calls do not add up.
                        bp.D += d2 - d1;
                        p.Plane = bp;
                    }
                }

                _view = v;
                // skipUpdate lets a caller make several changes before one redraw.
                if (skipUpdate == false)
                    _target?.RequestUpdate();
            }
            return true;
        }

        #endregion
    }
}
