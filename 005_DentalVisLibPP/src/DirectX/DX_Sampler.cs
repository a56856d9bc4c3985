/*
 * Wraps a Direct3D 11 sampler state created on a DX_Device and tracks which shader slots it is
 * bound to. Bind records each (shader, slot) pair in a per-instance list and in a static owner
 * table shared by all samplers, so the last sampler bound to a slot owns it. Dispose walks the
 * list, clears only the slots this instance still owns, then detaches from the device and marks
 * itself invalid.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Vortice.Direct3D11;

using static Dental.VisLibPP.DirectX.DX_Resource;

namespace Dental.VisLibPP.DirectX
{
    public class DX_Sampler : IDisposable
    {
        private DX_Device _device;
        private ID3D11SamplerState _sampler;
        private readonly object _lock = new();
        private readonly List<GPUSlotBinding<string>> _binds = new();
        /// <summary>
        /// Shared by every instance and locked on itself; where both locks are held, _lock is taken
        /// first, in both Bind and Unlink.
        /// </summary>
        private static readonly Dictionary<(DX_Shader_Base, string), DX_Sampler> _slotOwners = new();
        private bool _invalid;

        public DX_Sampler(DX_Device device, SamplerDescription desc)
        {
            // An invalid device leaves _sampler null, so later Bind calls throw.
            if (device.Invalid)
            {
                return;
            }

            _device = device;
            _sampler = _device.Device.CreateSamplerState(desc);
            _device.AddSampler(this);
        }

        public bool Invalid => _invalid;

        public void Dispose()
        {
            // Unlink runs while the native sampler still exists, so shader slots are cleared
            // before it is released.
            Unlink();
            _device?.RemoveSampler(this);
            _sampler?.Dispose();
            _sampler = null;
            _device = null;
            Invalidate();
        }

        private void Unlink()
        {
            lock (_lock)
            {
                foreach (var slot in _binds)
                {
                    // Example: A binds "s0" on a shader, then B binds "s0" on the same shader;
                    // disposing A finds B as the owner, so the shader keeps B.
                    if (ReleaseSlot(slot) && slot.Shader.Ready)
                    {
                        slot.Shader.SetSampler(slot.Slot, null);
                    }
                }
                _binds.Clear();
            }
        }

        // Drops this sampler's ownership record for the slot; returns false if another sampler
        // has since taken the slot.
        private bool ReleaseSlot(GPUSlotBinding<string> bind)
        {
            lock (_slotOwners)
            {
                if (_slotOwners.TryGetValue((bind.Shader, bind.Slot), out var owner) && owner == this)
                {
                    _slotOwners.Remove((bind.Shader, bind.Slot));
                    return true;
                }
                return false;
            }
        }

        public void Bind(DX_Shader_Base shader, string slot = null)
        {
            if (_sampler == null)
            {
                throw new ArgumentException("No Sampler.");
            }

            // Compares the underlying ID3D11Device objects; a null shader also throws here,
            // because the right side becomes null.
            if (_device.Device != shader?.ExtContext.Device.Device)
            {
                throw new ArgumentException("Devices do not match! D3D11 failure is imminent.");
            }

            if (!shader.Ready)
            {
                return;
            }

            // A null or empty slot detaches this sampler from the shader instead of binding it.
            if (string.IsNullOrEmpty(slot))
            {
                Unbind(shader);
                return;
            }

            lock (_lock)
            {
                _binds.Add(new(shader, slot));
                lock (_slotOwners)
                {
                    // Overwrites any earlier owner, so the last Bind for a slot wins.
                    _slotOwners[(shader, slot)] = this;
                }
            }

            shader.SetSampler(slot, _sampler);
        }

        private void Unbind(DX_Shader_Base shader)
        {
            if (!shader.Ready)
            {
                return;
            }

            lock (_lock)
            {
                // Only the first binding for the shader is released; returning right after Remove
                // stops the enumeration over the changed list.
                foreach (var bind in _binds.Where(bind => shader == bind.Shader))
                {
                    ReleaseSlot(bind);
                    bind.Shader.SetSampler(bind.Slot, null);
                    _binds.Remove(bind);
                    return;
                }
            }
        }

        public void Invalidate()
        {
            _invalid = true;
        }
    }
}
