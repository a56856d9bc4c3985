/*
 * Renders a tool mesh that reacts to teeth master messages. When a message selects a model for the
 * same jaw, the core copies that model into this renderer's object and the geometry is reloaded,
 * or it is cleared on failure. The message's transformation becomes WorldM, and hatching is set
 * from the antagonist flags or the fit info. Every milling blank on the same jaw gets the same
 * world transform.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.VisLib.Application3D;
using Dental.VisLib.Core;
using Dental.VisLib.Messages;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Managing;
using Vortice.Mathematics;

namespace Dental.VisLib.Renderer;

public class SolbeNorelectToolRenderer : DentalMeshRenderer
    {
        public SolbeNorelectToolRenderer(
            eDentalObject handle, eDentalObject refHandle,
            Dental.VisLibPP.Application3D.D3DApp target) :
            base(handle, refHandle, target)
        {
            ModifyWhateverWorld = true;
        }

        /// <summary>
        /// Skips loading and returns an empty string when the state machine has no handle for the
        /// current object.
        /// </summary>
        public override Task<string> LoadObjectAsync()
        {
            if (StateMachine.Instance.GetHandleExOfNoBlock(this.CurrentDentalObject) is null)
                return Task.FromResult(string.Empty);

            return base.LoadObjectAsync();
        }

        #region Teeth Master
        public async Task SetTeethmasterAsync(TeethMasterMessage action, ICollection<eDentalObject> millingBlanks)
        {
            // Messages this renderer sent itself skip the geometry and colouring steps, but they
            // still update the milling blanks below.
            if (this != action.SenderObject)
            {
                // A selection is copied only when both its upper and lower flags match the current
                // object.
                if (action.SelectTeethMasterHandle is not null && action.SelectTeethMasterHandle.Value.IsUpper()
                    == this.CurrentDentalObject.IsUpper() && action.SelectTeethMasterHandle.Value.IsLower()
                    == this.CurrentDentalObject.IsLower())
                {

                    // A failed copy drops vertices, indices and mesh and disposes the geometry, so
                    // nothing stale is drawn.
                    if (await Tools.Copy(new eDentalObject[] { action.SelectTeethMasterHandle.Value },
                        new eDentalObject[] { this.CurrentDentalObject }, true).WaitUntilFinishedAndReportStatus())
                    {
                        await LoadObjectAsync();
                    }
                    else
                    {
                        this.Vertices = null;
                        this.Indices = null;
                        this.Mesh = null;
                        this.DisposeGeometry();
                    }
                }
                else if (action.SelectTeethMasterHandle is not null && action.SelectTeethMasterHandle.Value.IsNull())
                {
                    this.Vertices = null;
                    this.Indices = null;
                    this.Mesh = null;
                    this.DisposeGeometry();
                }

                // Present model and lower jaw in same build position, current object work around:
                this.World = System.Numerics.Matrix4x4.Identity;
                this.PostWorld = System.Numerics.Matrix4x4.Identity;
                // World and PostWorld are reset so WorldM alone positions the model; the same
                // matrix is later passed to the milling blanks.
                this.WorldM = action.Transformation;

                Core3D_WinRT.eTeethmasterFitInfo fitinfo = action.FitInfo;

                // && binds tighter than ||, so this means lower antagonist on a lower object, or
                // upper antagonist on an upper object; that model is shown without hatching.
                if (action.LowerJawIsAntagonist && this.CurrentDentalObject.IsLower() || action.UpperJawIsAntagonist && this.CurrentDentalObject.IsUpper())
                {
                    // Model shown in black transparent
                    await Unused.SetAsync(true, false,
                        true, true);

                    this.GlobalHatching = false;

                }
                else
                {
                    // Only fit info equal to this single value counts as fitting; every other
                    // value gets the collides colour.
                    bool isAlmostPerfectFit = (fitinfo == (Core3D_WinRT.eTeethmasterFitInfo)0x10000000); // PerfectFit & AlmostFit
                    var c = isAlmostPerfectFit ?
                        StyleManager.Instance.GetColor("System:Teethmaster:Fits", new Vortice.Mathematics.Color(0, 127, 0, 127)) :
                        StyleManager.Instance.GetColor("System:Teethmaster:Collides", new Vortice.Mathematics.Color(127, 0, 0, 127));
                    double d = isAlmostPerfectFit ? 0.5 : 1.0;
                    // The fitting colour keeps half its alpha, truncated by the byte cast: the
                    // default alpha 127 becomes 63, while the collides colour keeps 127.
                    Vortice.Mathematics.Color color = new Vortice.Mathematics.Color(c.R, c.G, c.B, (byte)(((byte)c.A) * d));

                    this.Target.HatchingColor.Set(color.ToRgba());
                    this.GlobalHatching = true;
                }
            }
        
            // A missing blank renderer is fetched once and looked up again; if it is still absent,
            // that blank is skipped.
            foreach (var item in millingBlanks)
            {
                if (this.CurrentDentalObject.IsUpper() == item.IsUpper() &&
                    this.CurrentDentalObject.IsLower() == item.IsLower())
                {

                    var e = this.Target.GetRenderer<Dental.VisLibPP.Renderers.RendererBase>(item);
                    if (e == null)
                    {
                        await this.Target.FetchObjectAsync(item);
                        e = this.Target.GetRenderer<Dental.VisLibPP.Renderers.RendererBase>(item);
                    }

                    if (e is not null)
                        e.SetWorldTransform(this.WorldM);
                }
            }
        }
        #endregion
    }
