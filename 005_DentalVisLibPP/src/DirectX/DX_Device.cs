/*
 * Base class for a Direct3D 11 device wrapper that keeps registries of the resources, shaders and
 * samplers created on it, tracks an estimate of their GPU memory, and releases them all when
 * disposed. Device and IC have protected setters and are not assigned here. Registration, binding
 * names and memory counters all go through methods guarded by one lock. Invalidate flags every
 * registered object and the device without freeing anything. Dispose frees shaders, then
 * resources, then samplers, then the context and device, and removes the instance from the static
 * AllDevices list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dental.Utils;
using Dental.Utils.Core;
using Vortice.D3DCompiler;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.Direct3D11.Shader;
using Vortice.DXGI;
using Vortice.Mathematics;

namespace Dental.VisLibPP.DirectX;

public abstract class DX_Device : IDisposable
{
  /// <summary>
  /// Guards the four collections and the memory counters in every Add/Remove method;
  /// CurrentMemoryUsage and the static all-device helpers read without taking it.
  /// </summary>
  private readonly Object _lock = new Object();
  /// <summary>
  /// Maps a resource to the slot name it was bound to; only the first binding per resource is kept,
  /// and key ordering relies on DX_Resource's default comparison.
  /// </summary>
  private readonly SortedDictionary<DX_Resource, string> _namedResources = new SortedDictionary<DX_Resource, string>();
  private readonly HashSet<DX_Resource> _resources = new HashSet<DX_Resource>();
  /// <summary>
  /// A list, unlike the sets, so the same sampler can be added twice and RemoveSampler drops only
  /// one entry.
  /// </summary>
  private readonly List<DX_Sampler> _samplers = new List<DX_Sampler>();
  private readonly HashSet<DX_Shader_Base> _shaders = new HashSet<DX_Shader_Base>();

  protected DX_Device()
  {
    SetLimits();
  }

  /// <summary>
  /// Each 3D axis limit is fixed at 2048, and the memory cap is GPUMemoryMB with a floor of 128, in
  /// bytes: 64 MB gives 128*1024*1024 = 134,217,728 and 4096 MB gives 4,294,967,296.
  /// </summary>
  public void SetLimits()
  {
    _max3DW = _max3DH = _max3DS = 2048L;
    _maxM = Math.Max(128, SettingsStoreBase.GPUMemoryMB) * 1024L * 1024L;
  }

  public bool Invalid => _invalid;

  public long Max3DW => _max3DW;

  public long Max3DH => _max3DH;

  public long Max3DS => _max3DS;

  public long MaxM => _maxM;

  public ID3D11Device1 Device { get; protected set; }

  public DX_Context IC { get; protected set; }

  public const bool DumpDebugInfo = false;

  /// <summary>
  /// Limits are zeroed first; any exception is logged and swallowed, so the steps after a failing
  /// one are skipped.
  /// </summary>
  public virtual void Dispose()
  {
    try
    {
      _max3DW = _max3DH = _max3DS = _maxM = 0L;

      lock (_lock)
      {
        // Each collection is copied and cleared before its items are disposed, so an item's
        // Dispose can call back into RemoveShader, RemoveResource or RemoveSampler (the lock is
        // re-entrant) without changing a collection being enumerated.
        var shaders = _shaders.ToArray();
        _shaders.Clear();
        foreach (var shader in shaders)
          shader.Dispose();

        var resources = _resources.ToArray();
        _resources.Clear();
        foreach (var resource in resources)
          resource.Dispose();

        var samplers = _samplers.ToArray();
        _samplers.Clear();
        foreach (var sampler in samplers)
          sampler.Dispose();
      }

      // IDXGIDevice3.Trim releases driver-held temporary memory and must run while Device is still
      // alive.
      if (Device != null)
        using (var idxDevice = Device.QueryInterface<IDXGIDevice3>())
          idxDevice.Trim();

      // The context is released before the device that created it.
      IC?.Dispose(); IC = null;
      Device?.Dispose(); Device = null;

      AllDevices.Remove(this);
    }
    catch (Exception exc) { RunningLog.Instance.LogException(exc); }
  }

  /// <summary>
  /// Each call creates a new deferred context that is not registered with this device, so the
  /// caller must dispose it.
  /// </summary>
  public DX_Context GenerateDeferredContext()
  {
    return new DX_Context(this, Device.CreateDeferredContext());
  }

  public void AddBinding(DX_Resource r, string slot)
  {
    lock (_lock)
      if (!_namedResources.ContainsKey(r))
        _namedResources.Add(r, slot);
  }

  /// <summary>
  /// Raises the peak when the running total exceeds it: with used 100 and peak 120, adding 30 gives
  /// used 130 and peak 130.
  /// </summary>
  public void AddMemoryUsage(long memory)
  {
    lock (_lock)
    {
      _usedMemory += memory;
      if (_usedMemory <= _maxMemory) return;
      _maxMemory = _usedMemory;
    }
  }

  public void AddResource(DX_Resource r)
  {
    lock (_lock) _resources.Add(r);
  }

  public void AddSampler(DX_Sampler s)
  {
    lock (_lock) _samplers.Add(s);
  }

  public long CurrentMemoryUsage()
  {
    return _usedMemory;
  }

  public static long CurrentMemoryUsageAllDevices()
  {
    return AllDevices.Sum(device => device._usedMemory);
  }

  /// <summary>
  /// Bytes = count × bits per element / 8, with integer division. 1000 R16G16B16A16_Float elements
  /// give 1000*64/8 = 8000. 10 R1_UNorm elements give 10/8 = 1. Formats not in the table give 0.
  /// </summary>
  public static long FormatMemory(long memory, Format format)
  {
    return memory * GetMemoryBitsOfFormat(format) / 8;
  }

  /// <summary>
  /// Logs named bindings in key order, then every registered resource sorted, then the peak and
  /// current memory totals.
  /// </summary>
  public void PrintAliveResources()
  {
    lock (_lock)
    {
      var sb = new StringBuilder();
      sb.AppendFormat("Alive DX Resources:\r\n");
      sb.AppendFormat("Named:\r\n");
      foreach (var pair in _namedResources)
        sb.AppendFormat("{0} at {1,-40} exists\r\n", pair.Key, "\"" + pair.Value + "\"");
      sb.AppendFormat("All:\r\n");
      var all = _resources.ToArray();
      Array.Sort(all);
      foreach (var r in all)
        sb.AppendFormat("{0} exists\r\n", r);
      sb.AppendFormat("Maximal:   {0}\r\n", MemoryUtils.FormatMemorySize(_maxMemory));
      sb.AppendFormat("Total:     {0}\r\n", MemoryUtils.FormatMemorySize(_usedMemory));
      RunningLog.Instance.WriteLine("{1} reports {0}", sb, nameof(DX_Device));
    }
  }

  public static void PrintAliveResourcesAllDevices()
  {
    foreach (var device in AllDevices) device.PrintAliveResources();
  }

  public void RemoveBinding(DX_Resource r)
  {
    lock (_lock)
      if (_namedResources.ContainsKey(r))
        _namedResources.Remove(r);
  }

  /// <summary>
  /// Lowers only the current total; the peak kept by AddMemoryUsage stays unchanged.
  /// </summary>
  public void RemoveMemoryUsage(long memory)
  {
    lock (_lock)
      _usedMemory -= memory;
  }

  public void RemoveResource(DX_Resource r)
  {
    lock (_lock) _resources.Remove(r);
  }

  public void RemoveSampler(DX_Sampler s)
  {
    lock (_lock) _samplers.Remove(s);
  }

  /// <summary>
  /// Bits per element for each listed format; any other format returns 0, which makes FormatMemory
  /// return 0.
  /// </summary>
  private static int GetMemoryBitsOfFormat(Format format)
  {
    switch (format)
    {
      case Format.R1_UNorm:
        return 1;
      case Format.R8_Typeless:
      case Format.R8_UNorm:
      case Format.R8_UInt:
      case Format.R8_SNorm:
      case Format.R8_SInt:
      case Format.A8_UNorm:
        return 8;
      case Format.R8G8_Typeless:
      case Format.R8G8_UNorm:
      case Format.R8G8_UInt:
      case Format.R8G8_SNorm:
      case Format.R8G8_SInt:
      case Format.R16_Typeless:
      case Format.R16_Float:
      case Format.D16_UNorm:
      case Format.R16_UNorm:
      case Format.R16_UInt:
      case Format.R16_SNorm:
      case Format.R16_SInt:
      case Format.B5G6R5_UNorm:
      case Format.B5G5R5A1_UNorm:
        return 16;
      case Format.D32_Float_S8X24_UInt:
      case Format.R32_Float_X8X24_Typeless:
      case Format.X32_Typeless_G8X24_UInt:
      case Format.R10G10B10A2_Typeless:
      case Format.R10G10B10A2_UNorm:
      case Format.R10G10B10A2_UInt:
      case Format.R11G11B10_Float:
      case Format.R8G8B8A8_Typeless:
      case Format.R8G8B8A8_UNorm:
      case Format.R8G8B8A8_UNorm_SRgb:
      case Format.R8G8B8A8_UInt:
      case Format.R8G8B8A8_SNorm:
      case Format.R8G8B8A8_SInt:
      case Format.R16G16_Typeless:
      case Format.R16G16_Float:
      case Format.R16G16_UNorm:
      case Format.R16G16_UInt:
      case Format.R16G16_SNorm:
      case Format.R16G16_SInt:
      case Format.R32_Typeless:
      case Format.D32_Float:
      case Format.R32_Float:
      case Format.R32_UInt:
      case Format.R32_SInt:
      case Format.R24G8_Typeless:
      case Format.D24_UNorm_S8_UInt:
      case Format.R24_UNorm_X8_Typeless:
      case Format.X24_Typeless_G8_UInt:
      case Format.R9G9B9E5_SharedExp:
      case Format.R8G8_B8G8_UNorm:
      case Format.G8R8_G8B8_UNorm:
      case Format.B8G8R8X8_UNorm:
      case Format.R10G10B10_Xr_Bias_A2_UNorm:
      case Format.B8G8R8X8_Typeless:
      case Format.B8G8R8X8_UNorm_SRgb:
      case Format.B8G8R8A8_UNorm:
      case Format.B8G8R8A8_Typeless:
      case Format.B8G8R8A8_UNorm_SRgb:
        return 32;
      case Format.R16G16B16A16_Typeless:
      case Format.R16G16B16A16_Float:
      case Format.R16G16B16A16_UNorm:
      case Format.R16G16B16A16_UInt:
      case Format.R16G16B16A16_SNorm:
      case Format.R16G16B16A16_SInt:
      case Format.R32G32_Typeless:
      case Format.R32G32_Float:
      case Format.R32G32_UInt:
      case Format.R32G32_SInt:
      case Format.R32G8X24_Typeless:
      case Format.BC1_Typeless:
      case Format.BC1_UNorm:
      case Format.BC1_UNorm_SRgb:
      case Format.BC4_Typeless:
      case Format.BC4_UNorm:
      case Format.BC4_SNorm:
        return 64;
      case Format.R32G32B32_Typeless:
      case Format.R32G32B32_Float:
      case Format.R32G32B32_UInt:
      case Format.R32G32B32_SInt:
        return 96;
      case Format.R32G32B32A32_Typeless:
      case Format.R32G32B32A32_Float:
      case Format.R32G32B32A32_UInt:
      case Format.R32G32B32A32_SInt:
      case Format.BC2_Typeless:
      case Format.BC2_UNorm:
      case Format.BC2_UNorm_SRgb:
      case Format.BC3_Typeless:
      case Format.BC3_UNorm:
      case Format.BC3_UNorm_SRgb:
      case Format.BC5_Typeless:
      case Format.BC5_UNorm:
      case Format.BC5_SNorm:
      case Format.BC6H_Typeless:
      case Format.BC6H_Uf16:
      case Format.BC6H_Sf16:
      case Format.BC7_Typeless:
      case Format.BC7_UNorm:
      case Format.BC7_UNorm_SRgb:
        return 128;
      default:
        return 0;
    }
  }

  public void AddShader(DX_Shader_Base shader)
  {
    lock (_lock) _shaders.Add(shader);
  }

  public void RemoveShader(DX_Shader_Base shader)
  {
    lock (_lock) _shaders.Remove(shader);
  }

  /// <summary>
  /// Marks every registered object invalid and sets the device flag without removing or disposing
  /// anything; nothing here clears the flag again.
  /// </summary>
  public void Invalidate()
  {
    lock (_lock)
    {
      foreach (var resource in _resources) resource.Invalidate();
      foreach (var shader in _shaders) shader.Invalidate();
      foreach (var sampler in _samplers) sampler.Invalidate();
      _invalid = true;
    }
  }

  /// <summary>
  /// Shared by all instances; it is summed by CurrentMemoryUsageAllDevices and walked by
  /// PrintAliveResourcesAllDevices.
  /// </summary>
  protected static readonly List<DX_Device> AllDevices = new List<DX_Device>();

  private bool _invalid;

  /// <summary>
  /// Highest value _usedMemory has reached through AddMemoryUsage.
  /// </summary>
  private long _maxMemory;

  private long _usedMemory;

  private long _max3DW, _max3DH, _max3DS, _maxM;
}
