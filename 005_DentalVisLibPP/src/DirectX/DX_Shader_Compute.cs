/*
 * Runs compute-shader kernels loaded through the base shader class. Each Invoke method takes a
 * kernel name, holds the object's access lock, and times and logs the call. It then binds the
 * matching compute entry point and dispatches a grid of thread groups. SetComputeShader finds the
 * kernel by prefixing the name with "CS_", which is the same tag DX_Shader_Entrypoint uses to pick
 * the cs_5_0 profile. UnbindAll clears resource slots under the same lock, so it can run between
 * dispatches to release views bound for earlier kernels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dental.Utils.Core;
using Dental.Utils.Graphics;
using Vortice.Direct3D11;

namespace Dental.VisLibPP.DirectX
{
    public class DX_Shader_Compute : DX_Shader_Base
    {
        #region Constructors and destructors

        public DX_Shader_Compute(ID3DApp target, DX_Device device, string fullPath, bool useDeferredContext = true)
            : base(target, device, useDeferredContext, fullPath, null)
        {
            IsComputeShader = true;
        }

        #endregion

        #region Methods

        public void UnbindAll()
        {
            using (new SynchronizedBase.AccessLocker(this))
            {
                // Clears shader-resource slots 0 to 15. Each slot has its own try, so an exception
                // on one slot does not stop the remaining slots from being cleared.
                for (var i = 0; i < 16; ++i)
                    try
                    {
                        Context!.SetSRV(null, i);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }

                // Clears unordered-access slots 0 to 7, with the same per-slot exception handling.
                for (var i = 0; i < 8; ++i)
                    try
                    {
                        Context!.SetUAV(null, i, true);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
            }
        }

        public void Invoke1D(string call, int x, int dimX)
        {
            // When the base is not Ready, the call returns silently, so nothing is dispatched and
            // no error reaches the caller.
            if (!Ready) return;

            using (new SynchronizedBase.AccessLocker(this))
            using (new RegionTimeMeasurer($"DX::CS::{call}", Logging, false))
            {
                Context!.LogEvent($"DX::CS::{call}({x})");
                SetComputeShader(call);
                // x and dimX are combined through MemoryUtils.DivideUp to give the thread-group
                // count along X, while Y and Z use a single group.
                Context.Dispatch(MemoryUtils.DivideUp(x, dimX), 1, 1);
            }
        }

        public void Invoke2D(string call, int x, int y, int dimX, int dimY)
        {
            if (!Ready) return;

            using (new SynchronizedBase.AccessLocker(this))
            using (new RegionTimeMeasurer($"DX::CS::{call}", Logging, false))
            {
                Context!.LogEvent($"DX::CS::{call}({x};{y})");
                SetComputeShader(call);
                Context.Dispatch(MemoryUtils.DivideUp(x, dimX), MemoryUtils.DivideUp(y, dimY), 1);
            }
        }

        public void Invoke3D(string call, int x, int y, int z, int dimX, int dimY, int dimZ)
        {
            if (!Ready) return;

            using (new SynchronizedBase.AccessLocker(this))
            using (new RegionTimeMeasurer($"DX::CS::{call}", Logging, false))
            {
                Context!.LogEvent($"DX::CS::{call}({x};{y};{z})");
                SetComputeShader(call);
                Context.Dispatch(MemoryUtils.DivideUp(x, dimX), MemoryUtils.DivideUp(y, dimY), MemoryUtils.DivideUp(z, dimZ));
            }
        }

        private void SetComputeShader(string call)
        {
            // For call "Sum" the name searched is "CS_Sum". The first entry with that exact name
            // is taken, and if it has no compute shader a KeyNotFoundException is thrown before
            // anything is bound.
            var entrypoint = $"CS_{call}";
            var shader = _shaders.FirstOrDefault(shader => shader.Entrypoint == entrypoint)?.CS;
            if (null == shader)
                throw new KeyNotFoundException($"Shader '{entrypoint}' is not found");

            Context!.SetComputeShader(shader);
        }

        #endregion
    }
}
