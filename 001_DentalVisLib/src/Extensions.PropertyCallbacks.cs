using System;
using System.Numerics;
using System.Threading.Tasks;

using Dental.Utils;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.TestAutomation;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Core;
using Core3D_WinRT;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Renderers;
using Newtonsoft.Json;
using Vortice.DXGI;
using Vortice.Mathematics;
using Windows.UI;
using Color = Vortice.Mathematics.Color; // Yep, this is the ugly nasty thing which is colliding with the vortice GUI class type
using Dental.VisLibPP.FileFormats;
using SkiaSharp;
using System.Runtime.CompilerServices;
using SKColor = SkiaSharp.SKColor;

namespace Dental.VisLib;

public static partial class Extensions
{
   #region Managed Properties

   public static AsyncProperty<eDentalObject>.OnChangedAsync
      GetCoreObjectPropertyCallback(Func<AsyncProperty<eDentalObject>> p, bool doNotSave = false,
         Func<eDentalObject, Task> setup = null, bool nullSetup = false) =>
      (async () =>
      {
         var n = p().Value;
         var o = p().GetAndResetPrevious();

         // When the value did not change, nothing is destroyed or set up. GetAndResetPrevious has
         // already cleared the stored previous value at this point.
         if (n == o) return;

         if (!o.IsNull())
         {
            // CONCEPT Condition will be true in almost every case; but when not things go rogue:
            // Did you create the target paired with a temporary link (e.g. NO INSERTION)? If yes -> Trouble
            var resTemp = D3DApp.MainInstance.GetRenderer<RendererBase>(o);
            // The renderer is disposed before the core object is destroyed, so it never holds a
            // destroyed handle.
            if (resTemp != null) await resTemp.DisposeAsync();
            await Tools.Destroy(o).WaitUntilFinished();
         }

         if (!n.IsNull())
         {
            if (doNotSave)
               await Tools.DoNotSave(n).WaitUntilFinished();
            if (setup != null)
               await setup(n);
         }
         else if (nullSetup && setup != null)
         {
            // With nullSetup, setup still runs when the new value is null, so callers can clear
            // dependent state.
            await setup(n);
         }

      });

   public static AsyncProperty<eDentalObject[]>.OnChangedAsync GetCoreObjectsPropertyCallback(
      Func<AsyncPropertyA<eDentalObject>> p, bool doNotSave = false, Func<eDentalObject, Task> setup = null, bool nullSetup = false) =>
      (async () =>
      {
         var ns = p().Value;
         var os = p().GetAndResetPrevious();

         // Just do nothing in that case, ntd
         if (ns == os) return;

         // Dispose the previous instance
         if (os != null)
            foreach (var o in os)
               if (!(ns != null && ns.Any(check => check == o)))
                  // Ensure the item is no where to be found
                  if (!o.IsNull())
                  {
                     // CONCEPT Condition will be true in almost every case; but when not things go rogue:
                     // Did you create the target paired with a temporary link (e.g. NO INSERTION)? If yes -> Trouble
                     var resTemp = D3DApp.MainInstance.GetRenderer<RendererBase>(o);
                     if (resTemp != null) await resTemp.DisposeAsync();

                     await Tools.Destroy(o).WaitUntilFinished();
                  }

         if (ns is { Length: > 0 })
         {
            foreach (var n in ns)
               if (!(os != null && os.Any(check => check == n)))
                  if (!n.IsNull())
                  {
                     if (doNotSave)
                        await Tools.DoNotSave(n).WaitUntilFinished();
                     if (setup != null)
                        await setup(n);
                  }
         }
         else if (nullSetup && setup != null)
         {
            // Setup is called once with default when the new array is null or empty.
            await setup(default);
         }
      });

   public static AsyncProperty<T>.OnChangedAsync GetRendererPropertyCallback<T>(Func<AsyncProperty<T>> p,
      bool addToVList = false, Func<T, Task> setup = null, bool nullSetup = false) where T : IRenderer =>
      async () =>
      {
         // CONCEPT: Placing the renderer on the D3D side is part of the design. But it introduces two elementary flaws
         // 1) Even if you NOT notify the renderer, techniques are possible to render them (e.g. get the object and render directly)
         // Possible solution: Decouple rendering tech further from object; call methods from the HighlightPoints, do not hold them
         // 2) Can only directly work with one renderer for each object, as the VList is kept by its hashed value (which is a core object)
         // All of these flaws are valid levels of decoupling; VList lookup and core object can be replaced with a pairing class 
         // Which references a RendererBase directly

         var n = p().Value;
         var o = p().GetAndResetPrevious();

         // Generally sensitive to compare; if differences: Works
         if ((object)n == (object)o) return;

         // Dispose the previous instance
         if (o is not null)
         {
            // CONCEPT Condition will be true in almost every case; but when not things go rogue:
            // Did you create the target paired with a temporary link (e.g. NO INSERTION)? If yes -> Trouble
            var res = o;
            if (res != null) await res.DisposeAsync();
            // A renderer holds no core object; disposing it also takes it out of the view list.
         }

         // Ensure the item is no where to be found
         if (n is not null)
         {
            // The renderer is added to the view list before setup, so setup can find it there.
            if (addToVList) D3DApp.MainInstance.Register(n as RendererBase);

            if (setup != null)
               await setup(n);
         }
         else if (nullSetup && setup != null)
         {
            await setup(n);
         }
      };

   public static AsyncProperty<T[]>.OnChangedAsync GetRenderersPropertyCallback<T>(Func<AsyncPropertyA<T>> p,
      bool addToVList = false, Func<T, Task> setup = null, bool nullSetup = false) where T : IRenderer =>
      async () =>
      {
         var ns = p().Value;
         var os = p().GetAndResetPrevious();

         // Just do nothing in that case, ntd
         if (ns == os) return;

         // Dispose the previous instance
         if (os is { Length: > 0 })
         // With respect to the shallow push / pull only beginning to take place the not used elements are removed
         foreach (var o in os.Where(o => !(ns != null && ns.Any(check => (object)check == (object)o))))
         {
            // Ensure the item is no where to be found
            if (o is null) continue;
            // CONCEPT Condition will be true in almost every case; but when not things go rogue:
            // Did you create the target paired with a temporary link (e.g. NO INSERTION)? If yes -> Trouble
            var res = o;
            if (res != null)
               await res.DisposeAsync();

            // A renderer holds no core object; disposing it also takes it out of the view list.
         }
         
         if (ns is { Length: > 0 })
         foreach (var n in ns)
         {
            // Renderers already in the old array are skipped, so they are neither added twice nor
            // set up twice.
            if (os != null && os.Any(check => (object)check == (object)n)) continue;

            // Ensure the item is no where to be found
            if (n is null) continue;

            if (addToVList)
               D3DApp.MainInstance.Register(n as RendererBase);

            if (setup != null)
               await setup(n);
         }
      };

   /// <summary>
   /// A null array is replaced by an empty one, so the collection callbacks never see null from
   /// validated properties.
   /// </summary>
   public static PropertyBase<T[]>.Validator GetPropertyANonNullValidator<T>() => (value, self) => value ?? new T[]{};
   #endregion
   #region MeshMergers
   /// <summary>
   /// Appends the contents of a <see cref="MeshData"/> to the contents of the underlying <see cref="Geometry"/>.
   /// </summary>
   /// <param name="this">The target <see cref="Geometry"/>.</param>
   /// <param name="md">The <see cref="MeshData"/> resource.</param>
   /// <param name="m">Optional transformation of the appended mesh.</param>
   public static void AppendMeshEx(this Geometry @this, MeshData md, 
      System.Numerics.Matrix4x4? m = null)
   {
      md.PatchMeshData();
      @this.AppendMesh(md.Vertices, md.Faces, md.Normals, m);
   }

   /// <summary>
   /// Converts a <see cref="MeshData"/> object into a <see cref="Geometry"/>. Shortcut for successive calls
   /// </summary>
   /// <param name="this">Target mesh data</param>
   /// <returns>Geometry generated</returns>
   public static Geometry AsGeometry(this MeshData @this)
   {
      if (@this == null) return null;
      var (vertices, indices) = ConvertFromCore(@this);
      var g = new Geometry(string.Empty);
      g.Vertices.AddRange(vertices);
      g.Indices.AddRange(indices);
      return g;
   }
   #endregion
   #region Compression
   /// <summary>
   /// Limit compression algorithm implementation
   /// </summary>
   /// <param name="this">Geometry reference</param>
   /// <param name="maxErr">Tolerance, recommended range is 0.01-0.1. Values above ROI diameter make no sense</param>
   /// <param name="inPlace">Whether to update vertices and indices or just do reduced parameter burning</param>
   /// <returns>The new reference of the geometry or the same depending on in-place feature</returns>
   public static Task<Geometry> LimitCompressAsync(this Geometry @this, float maxErr = 0.01f, 
      bool inPlace = false) =>
      new DispatchedParallelTaskC<Geometry>(t =>
      {
         // The temporary handle is disposed when the task body exits, including on the early
         // failure returns.
         using var handle = new TemporaryDentalHandle(t, eDentalObject.Mesh);
         // Upload the mesh
         if (t.FailTaskIf(API.setMesh(handle.Cast, @this.Vertices.CombineUniformIntoArray(p => p.Position.ToArray()), @this.Indices.ToArray()), "setMesh", handle.Handle)) return;
         // Limit compress the mesh
         if (t.FailTaskIf(API.limitCompressMesh(handle.Cast, maxErr), "limitCompressMesh", handle.Handle)) return;
         // Retrieve the mesh
         if (t.FailTaskIf(API.getMesh(handle.Cast, out var md), "getMesh", handle.Handle)) return;

         // In place, the existing Geometry is refilled and returned. Otherwise the caller receives
         // a new Geometry and the input stays untouched.
         if (inPlace)
         {
            @this.Vertices.Clear();
            @this.Indices.Clear();

            var (vertices, indices) = ConvertFromCore(md);
            @this.Vertices.AddRange(vertices);
            @this.Indices.AddRange(indices);
            t.SetTaskResult(@this);
         }
         else t.SetTaskResult(md.AsGeometry());
      }).WaitUntilFinishedAndGetResultEx();
      #endregion

   public static (IEnumerable<Vertex> vertices, IEnumerable<int> indices) ConvertFromCore(this MeshData @this)
   {
      @this.PatchMeshData();

      // The flat core arrays are grouped in threes into points and normals. Normals must have at
      // least as many entries as vertices, since they are indexed by vertex.
      var p = @this.Vertices.SplitByIntoArray(3, a => new Vector3(a[0], a[1], a[2])).ToArray();
      var normals = @this.Normals.SplitByIntoArray(3, a => new Vector3(a[0], a[1], a[2])).ToArray();
      var color = new Color((Vector4)Vortice.Mathematics.Colors.White);

      // The vertex enumeration is lazy, and every vertex gets white colour.
      return (p.Select((point, i) => new Vertex(point, normals[i], color)), @this.Faces);
   }

   public static (IEnumerable<Vector3> vertices, IEnumerable<int> indices) ConvertFromCoreRaw(this MeshData @this)
   {
      var p = @this.Vertices.SplitByIntoArray(3, a => a.ToVector3()).ToArray();
      return (p, @this.Faces);
   }

   public static void DownloadMeshFromCore(this RendererBase @this, MeshData md)
   {
      if (null == md) return;
      var (v, i) = md.ConvertFromCore();
      @this.ExtVertices = v.ToArray();
      @this.ExtIndices = i.ToArray();
      @this.FillBuffers();
   }

   #region ColorConversions

   /// <summary>
   /// Converts vortice colors to Universal Windows Platform colors
   /// </summary>
   /// <param name="color">Input color</param>
   /// <returns>UWP color</returns>
   public static Windows.UI.Color Cvt(this Color3 color)
   {
      // The channels are assumed to lie in 0..1. A value above 1 overflows the byte cast, and
      // alpha is always opaque.
      var r = (byte)(color.R*255.0f);
      var g = (byte)(color.G*255.0f);
      var b = (byte)(color.B*255.0f);

      return Windows.UI.Color.FromArgb(255, r, g, b);
   }

   /// <summary>
   /// Converts vortice colors to Universal Windows Platform colors
   /// </summary>
   /// <param name="color">Input color</param>
   /// <returns>UWP color</returns>
   public static Windows.UI.Color Cvt(this Color color)
   {
      return Windows.UI.Color.FromArgb(255, color.R, color.G, color.B);
   }

   #endregion
   
   public static void SetFlatShadingFromAttributes(this RendererBase @this)
   {
      var n = @this.CurrentDentalObject;
      if (n.IsNull()) return;
      var h = StateMachine.Instance.GetHandleExOf(n);

      if (h != null)
      {
         @this.ForcedFSViaHandle = h.TestAttribute("FlatShadingOnly");
      }
   }
   
   public static void PatchMeshData(this MeshData @this)
   {
   }

   #region Extensions for point lists
   public static string ToOBJ(this List<Vector3> pts, bool closed)
   {
      var sb = new StringBuilder();
      var sb2 = new StringBuilder();
      var c = 0;

      foreach (var pt in pts)
      {
         sb.AppendLine($"v {pt.X:0.####} {pt.Y:0.####} {pt.Z:0.####}");

         // OBJ indices are 1-based: the segment "l c c+1" joins the previous vertex to this one.
         // Three points give "l 1 2" and "l 2 3".
         if (c >= 1)
            sb2.AppendLine($"l {c} {c + 1}");
         
         c++;
      }
      
      // Closing adds "l n 1" even for an empty or one-point list.
      if (closed)
         sb2.AppendLine($"l {pts.Count} 1");

      sb.AppendLine(sb2.ToString());

      return sb.ToString();
   }
   #endregion
   #region Object Mapper
   /// <summary>
   /// Seed object mapper
   /// </summary>
   public static Dictionary<eDentalObject, string> Mapper = new Dictionary<eDentalObject, string>
   {
      {eDentalObject.OcclusalPlane_Point, "OcclusalPlanePoint"},
      {eDentalObject.AlveolarRidgeMedian_Point, "AlveolarRidgeMedianPoint"},
      {eDentalObject.FirstPremolar_Point, "FirstPremolarPoint"},
      {eDentalObject.FirstMolar_Point, "FirstMolarPoint"},
      {eDentalObject.LastMolarStop_Point, "LastMolarStopPoint"},
      {eDentalObject.Canine_Point, "CaninePoint"},
      {eDentalObject.TuberMaxillae_Point, "TuberMaxillaePoint"},
      {eDentalObject.TrigonumRetromolaris_Point, "TrigonumRetromolarisPoint"},
      {eDentalObject.LingualFrenulum_UPoint, "LingualFrenulumPoint"},
      {eDentalObject.LabialFrenulum_Point, "LabialFrenulumPoint"},
      {eDentalObject.BuccalFrenulum_Point, "BuccalFrenulumPoint"},
      {eDentalObject.PterygomandupularFold_Point, "PterygomandupularFoldPoint"},
      {eDentalObject.DeepestVestibule_Point, "DeepestVestibulePoint"},
      {eDentalObject.MucolabialFold_Point, "MucolabialFoldPoint"},
      {eDentalObject.SuggestedFirstMolar_Point, "SuggestedFirstMolarPoint"},
      {eDentalObject.SuggestedLastMolarStop_Point, "SuggestedLastMolarStopPoint"},
      {eDentalObject.PosteriorPalatalSealConnector_Point, "PosteriorPalatalSealConnectorPoint"},
      {eDentalObject.SuggestedAlveolarRidgeMedian_Point, "SuggestedAlveolarRidgeMedianPoint"},
      {eDentalObject.PosteriorPalatalSealMax_Point, "PosteriorPalatalSealMaxPoint"},
      {eDentalObject.Front_OcclusalPlane_UPoint, "FrontOcclusalPlanePoint"},
      {eDentalObject.AlveolarRidge_Polyline, "AlveolarRidgePolyline"},
      {eDentalObject.DentureBorder_Polyline, "DentureBorderPolyline"},
      {eDentalObject.PapillaIncisiva_UPolyline, "PapillaIncisivaPolyline"},
      {eDentalObject.TuberMaxillae_Polyline, "TuberMaxillaePolyline"},
      {eDentalObject.TrigonumRetromolaris_Polyline, "TrigonumRetromolarisPolyline"},
      {eDentalObject.TorusPalatinum_UPolyline, "TorusPalatinumPolyline"},
      {eDentalObject.PosteriorPalatalSeal_UPolyline, "PosteriorPalatalSealPolyline"},
      {eDentalObject.StopArea_Polyline, "StopAreaPolyline"},
      {eDentalObject.VestibularFold_Polyline, "VestibularFoldPolyline"},
      {eDentalObject.LineaMylohyoidea_Polyline, "LineaMylohyoideaPolyline"},
      {eDentalObject.Palate_UPolyline, "PalatePolyline"},
      {eDentalObject.ConstructionDentureBorder_Polyline, "ConstructionDentureBorderPolyline"},
      {eDentalObject.CustomTrayStopArea_Polyline, "CustomTrayStopAreaPolyline"},
      {eDentalObject.OcclusalCorrectionArea_Polyline, "OcclusalCorrectionAreaPolyline"},
      {eDentalObject.RapheMedian_Plane, "RapheMedianPlane"},
      {eDentalObject.LabialSurfaceLimit_Plane, "LabialSurfaceLimitPlane"},
      {eDentalObject.FrontalAlveolar_UPlane, "FrontalAlveolarPlane"},
      {eDentalObject.Occlusal_UPlane, "OcclusalPlane"},
      {eDentalObject.CorrectionArea_Plane, "CorrectionAreaPlane"},
      {eDentalObject.BasicStatic_Plane, "BasicStaticPlane"},
      {eDentalObject.LastMolarStop_Plane, "LastMolarStopPlane"},
      {eDentalObject.Jaw_Mesh, "JawMesh"},
      {eDentalObject.Base_Mesh, "BaseMesh"},
      {eDentalObject.PreBase_Mesh, "PreBaseMesh"},
      {eDentalObject.Vestibular_UMesh, "VestibularMesh"},
      {eDentalObject.GumAndTeeth_Mesh, "GumAndTeethMesh"},
      {eDentalObject.SelectedTeethMaster_Mesh, "SelectedTeethMasterMesh"},
      {eDentalObject.Teeth_Mesh, "TeethMesh"},
      {eDentalObject.MillingBlank_Mesh, "MillingBlankMesh"},
      {eDentalObject.Gum_Mesh, "GumMesh"},
      {eDentalObject.GumAndBase_Mesh, "GumAndBaseMesh"},
      {eDentalObject.ReliefZonesJaw_Mesh, "ReliefZonesJawMesh"},
      {eDentalObject.SimplifiedBase_Mesh, "SimplifiedBaseMesh"},
      {eDentalObject.AllInOne_UMesh, "AllInOneMesh"},
      {eDentalObject.OriginalJaw_Mesh, "OriginalJawMesh"},
      {eDentalObject.DentureKey_Mesh, "DentureKeyMesh"},
      {eDentalObject.CentralIncisorTooth_Mesh, "CentralIncisorToothMesh"},
      {eDentalObject.LateralIncisorTooth_Mesh, "LateralIncisorToothMesh"},
      {eDentalObject.CanineTooth_Mesh, "CanineToothMesh"},
      {eDentalObject.SecondPremolarTooth_Mesh, "SecondPremolarToothMesh"},
      {eDentalObject.FirstPremolarTooth_Mesh, "FirstPremolarToothMesh"},
      {eDentalObject.FirstMolarTooth_Mesh, "FirstMolarToothMesh"},
      {eDentalObject.SecondMolarTooth_Mesh, "SecondMolarToothMesh"},
      {eDentalObject.ThirdMolarTooth_Mesh, "ThirdMolarToothMesh"},
      {eDentalObject.BridgedTeeth_Mesh, "BridgedTeethMesh"},
      {eDentalObject.Pocket_Mesh, "PocketMesh"},
      {eDentalObject.UnusedTeeth_Mesh, "UnusedTeethMesh"},
      {eDentalObject.Monoblock_Mesh, "MonoblockMesh"},
      {eDentalObject.Teethmaster_Mesh, "TeethmasterMesh"},
      {eDentalObject.OriginalBase_Mesh, "OriginalBaseMesh"},
      {eDentalObject.Cover_Mesh, "CoverMesh"},
      {eDentalObject.OriginalCover_Mesh, "OriginalCoverMesh"},
      {eDentalObject.FacialScan_UTexMesh, "FacialScanTexMesh"}
   };
   #endregion
}
