/*
 * Extends the base registration view model with quarter-turn rotation commands about each axis, a
 * reset command, loading a transform from a .tfm file, and an optional symmetry snap. Every
 * rotation and each loaded matrix goes through the base AddTransformationAsync. When
 * EnforceSymmetry is on, the SymmetryEnforcement override adjusts matrices so one model axis lands
 * exactly on +X and the translation has no X offset.
 */
using System;
using System.Threading.Tasks;
using System.Numerics;
using Util = Dental.Utils;
using UVM = Dental.Utils.MVVM.ManagedProperties;
using RC = Dental.Utils.MVVM.RelayCommands;
using CtVM = Dental.CAD.ViewModels.CuTr;
using LibEdVM = Dental.CAD.ViewModels.LibEd;
using VMLib = Dental.VisLibPP;
using Dental.VisLibPP.FileFormats;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.RelayCommands;
using System.Runtime.CompilerServices;
using Dental.VisLibPP;
using Dental.VisLibPP.Renderers;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.CAD.ViewModels.LibEd
{
    public class LECustomRegistrationVM : CtVM.CTCustomRegistrationVM
    {
        /// <summary>
        /// Switches the snap applied by SymmetryEnforcement; while false, matrices pass through
        /// unchanged.
        /// </summary>
        public readonly UVM.AsyncUIPropertyS<bool> EnforceSymmetry;
        public LECustomRegistrationVM() : this(CtorArgs.Default) { }
        public LECustomRegistrationVM(CtorArgs args) : base(args)
        {
            this.RotateOxPlusCmd = new AsyncRelayCommand(this.RCCA(), new AsyncRelayCommand.CA(true, this.CanRotate), this.RotateOxPlusImplAsync);
            this.RotateOxMinusCmd = new AsyncRelayCommand(this.RCCA(), new AsyncRelayCommand.CA(true, this.CanRotate), this.RotateOxMinusImplAsync);
            this.RotateOyPlusCmd = new AsyncRelayCommand(this.RCCA(), new AsyncRelayCommand.CA(true, this.CanRotate), this.RotateOyPlusImplAsync);
            this.RotateOyMinusCmd = new AsyncRelayCommand(this.RCCA(), new AsyncRelayCommand.CA(true, this.CanRotate), this.RotateOyMinusImplAsync);
            this.RotateOzPlusCmd = new AsyncRelayCommand(this.RCCA(), new AsyncRelayCommand.CA(true, this.CanRotate), this.RotateOzPlusImplAsync);
            this.RotateOzMinusCmd = new AsyncRelayCommand(this.RCCA(), new AsyncRelayCommand.CA(true, this.CanRotate), this.RotateOzMinusImplAsync);
            this.ResetCmd = new AsyncRelayCommand(this.RCCA(), new AsyncRelayCommand.CA(true, this.CanRotate), this.ResetImplAsync);
            // Any change of the flag re-runs the base CallbackAsync with false, so the current
            // transform is recomputed with or without the snap.
            this.EnforceSymmetry = new(this.UID(), new(async (enforce, self) => await this.CallbackAsync(false)));
            this.ReadTFMCmd = new AsyncRelayCommand(this.RCCA(), this.ReadTFMImplAsync);
        }
        /// <summary>
        /// Checks model axes in the order Z, Y, X. The first whose image under m's rotation has an
        /// X component at least as large in magnitude as its Y and Z components is rotated onto +X.
        /// If none qualifies, m is returned as is.
        /// </summary>
        protected override Matrix4x4 SymmetryEnforcement(Matrix4x4 m)
        {
            if (!this.EnforceSymmetry.Value)
                return m;
            var diag = Vector3.UnitZ;
            diag = Vector3.TransformNormal(diag, m);
            // Example: if Z maps to (-0.9, 0.1, 0.3), |X| dominates, so the vector is flipped to
            // (0.9, -0.1, -0.3) and then rotated onto (1, 0, 0).
            if (Math.Abs(diag.X) >= Math.Abs(diag.Y) && Math.Abs(diag.X) >= Math.Abs(diag.Z))
            {
                // Flipping to the +X side keeps the corrective rotation small instead of close to
                // a half turn.
                if (Vector3.Dot(diag, Vector3.UnitX) < 0)
                    diag *= -1;
                var translation = m.Translation;
                translation.X = 0;
                // With row-vector matrices, m * R would also rotate the translation row, so the
                // translation is cleared first and restored afterwards with X forced to 0.
                m.Translation = Vector3.Zero;
                m *= RendererBase.RotateFromTo(diag, Vector3.UnitX, false);
                m.Translation = translation;
                return m;
            }
            // Reached only when Z's image is not X-dominant; the same steps are applied to the Y
            // axis.
            diag = Vector3.UnitY;
            diag = Vector3.TransformNormal(diag, m);
            if (Math.Abs(diag.X) >= Math.Abs(diag.Y) && Math.Abs(diag.X) >= Math.Abs(diag.Z))
            {
                if (Vector3.Dot(diag, Vector3.UnitX) < 0)
                    diag *= -1;
                var translation = m.Translation;
                translation.X = 0;
                m.Translation = Vector3.Zero;
                m *= RendererBase.RotateFromTo(diag, Vector3.UnitX, false);
                m.Translation = translation;
                return m;
            }
            // Last candidate: the model's own X axis.
            diag = Vector3.UnitX;
            diag = Vector3.TransformNormal(diag, m);
            if (Math.Abs(diag.X) >= Math.Abs(diag.Y) && Math.Abs(diag.X) >= Math.Abs(diag.Z))
            {
                if (Vector3.Dot(diag, Vector3.UnitX) < 0)
                    diag *= -1;
                var translation = m.Translation;
                translation.X = 0;
                m.Translation = Vector3.Zero;
                m *= RendererBase.RotateFromTo(diag, Vector3.UnitX, false);
                m.Translation = translation;
                return m;
            }
            return m;
        }
        public RC.IRelayCommand RotateOxPlusCmd { get; }
        public RC.IRelayCommand RotateOxMinusCmd { get; }
        /// <summary>
        /// Each command applies a quarter turn (π/2 radians) about one axis, positive or negative,
        /// on top of the current transform.
        /// </summary>
        private Task RotateOxPlusImplAsync() => this.AddTransformationAsync(System.Numerics.Matrix4x4.CreateRotationX(MathF.PI / 2));
        private Task RotateOxMinusImplAsync() => this.AddTransformationAsync(System.Numerics.Matrix4x4.CreateRotationX(-MathF.PI / 2));
        public RC.IRelayCommand RotateOyPlusCmd { get; }        
        public RC.IRelayCommand RotateOyMinusCmd { get; }
        private Task RotateOyPlusImplAsync() => this.AddTransformationAsync(System.Numerics.Matrix4x4.CreateRotationY(MathF.PI / 2));
        private Task RotateOyMinusImplAsync() => this.AddTransformationAsync(System.Numerics.Matrix4x4.CreateRotationY(-MathF.PI / 2));
        public RC.IRelayCommand RotateOzPlusCmd { get; }
        public RC.IRelayCommand RotateOzMinusCmd { get; }
        private Task RotateOzPlusImplAsync() => this.AddTransformationAsync(System.Numerics.Matrix4x4.CreateRotationZ(MathF.PI / 2));
        private Task RotateOzMinusImplAsync() => this.AddTransformationAsync(System.Numerics.Matrix4x4.CreateRotationZ(-MathF.PI / 2));
        public RC.IRelayCommand ResetCmd { get; }

        public RC.IRelayCommand ReadTFMCmd { get; }
        /// <summary>
        /// Returns without change if the picker is cancelled or the file yields no matrix;
        /// otherwise the read matrix is added like a rotation.
        /// </summary>
        protected async Task ReadTFMImplAsync()
        {
            var file = await DataStorage.PickFileAsync(new(), exts: [".tfm"]);
            if (file is null)
                return;
            var m = await TFM.ReadAsync(file);
            if (m is null)
                return;
            await this.AddTransformationAsync(m.Value);
        }
    }
}
