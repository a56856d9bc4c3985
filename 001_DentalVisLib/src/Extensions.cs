using System;
using System.Numerics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Vortice.DXGI;
using Vortice.Mathematics;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Parameters;
using Dental.Utils.TestAutomation;
using Dental.VisLibPP.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Application3D;
using Core3D_WinRT;
using Dental.Utils.JSONUtils;
using System.Collections.Generic;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Renderers;
using System.Linq;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.FileFormats;
using System.Collections;
using SKBitmap = SkiaSharp.SKBitmap;
using SKImage = SkiaSharp.SKImage;
using SKEncodedImageFormat = SkiaSharp.SKEncodedImageFormat;
using SKColor = SkiaSharp.SKColor;
using SKCanvas = SkiaSharp.SKCanvas;
using SKPaint = SkiaSharp.SKPaint;
using SKColorFilter = SkiaSharp.SKColorFilter;
using SKImageFilter = SkiaSharp.SKImageFilter;
using SKData = SkiaSharp.SKData;
using SKColorType = SkiaSharp.SKColorType;
using System.Xml.Linq;

namespace Dental.VisLib;

/// <summary>
/// Static extensions that do not fit anywhere. Try to not introduce anything lightly to this class
/// </summary>
public static partial class Extensions
{
   #region XMLStuff
   public const string JSONFormat = "json";
   public const string XMLTitle = nameof(Vector3);
   public const string XElem = nameof(Vector3.X);
   public const string YElem = nameof(Vector3.Y);
   public const string ZElem = nameof(Vector3.Z);
   #endregion
   #region StateMachine
   /// <summary>
   /// Shortcut for stating that a certain DentalObject is inserted or has been registered in the database
   /// </summary>
   /// <param name="o">Target object</param>
   /// <returns>Positive whether somewhere, somehow this DentalObject is registered</returns>
   public static bool ExistsInSm(this eDentalObject o) => StateMachine.Instance.Exists(o);

   /// <summary>
   /// Shortcut for establishing a one-of-list of flags or instances that can occupy a single flag.
   /// <see cref="eDentalObject.Jaw_Mesh"/> and <see cref="eDentalObject.Monoblock_Mesh"/>, for example.
   /// </summary>
   /// <param name="flag">The flag to analyze</param>
   /// <returns>An <see cref="Array"/> of flags with additional information included</returns>
   public static eDentalObject[] HasFlagOf(this eDentalObject flag) => StateMachine.Instance.HasFlagOf(flag);
   #endregion
   #region Colors
   /// <summary>
   /// Extension method rendering the color of this item with half the saturation
   /// </summary>
   /// <param name="color">Base color</param>
   /// <returns>Extended color</returns>
   public static uint DimColor(this uint color)
   {
      var c = new Color(color);
      // Only the saturation is halved; hue and brightness stay as they are. A grey with saturation
      // 0 comes back unchanged.
      c = Extensions2.HsvToColor(c.GetHue(), c.GetHsvSaturation() / 2, c.GetHsvValue());
      return (uint)c.ToRgba();
   }

   /// <summary>
   /// Creates a user friendly display name of the object. This is different from <see cref="FriendlyNameOf"/>
   /// in being more human readable. This display name of mesh objects is their filename (if one is present).
   /// Handles out of scope names
   /// </summary>
   /// <param name="o">The object to display</param>
   /// <returns>Friendly display name</returns>
   public static string DisplayName(this eDentalObject o)
   {
      // Defined enum values resolve to a resource string directly. Combined or indexed values fall
      // through to the mesh lookup below.
      if (Enum.IsDefined(o)) // Fast path: Direct query without knowledge of the database if the object can be found
         return Resources.GetString($"DentalObject_{o}");

      if (o.HasFlag(eDentalObject.Mesh))
      {
         var item = (StateMachine.Instance.GetHandleExOfNoBlock(o));

         if (item != null)
         {
            var path = item.FileSource;
            // A rooted file source shows the file name and path. A mesh with any other source uses
            // its UI source text instead.
            if (path.IsPathRooted()) return Resources.GetString("DentalObject_Mesh", item.FileName, path);
            return Resources.GetString("DentalObject_MeshNoFile", item.SourceUI);
         }
      }

      // A value that is neither defined nor a registered mesh gets an empty name, not an
      // exception.
      return string.Empty;
   }

   /// <summary>
   /// Returns a debug friendly representation of this object
   /// </summary>
   /// <param name="o">Object to analyze</param>
   /// <returns>String defining this object</returns>
   public static string FriendlyNameOf(this eDentalObject o)
   {
      if (Enum.IsDefined(o))
      {
         return o.ToString();
      }

      eDentalObject origin = o;
      var prefix = new StringBuilder();
      prefix.Append('*');

#pragma warning disable 1522
      StripDentalObjectFlag(ref o, eDentalObject.Lower, prefix, "Lower");
      StripDentalObjectFlag(ref o, eDentalObject.Upper, prefix, "Upper");
      StripDentalObjectFlag(ref o, eDentalObject.Left, prefix, "Left");
      StripDentalObjectFlag(ref o, eDentalObject.Right, prefix, "Right");
      StripDentalObjectFlag(ref o, eDentalObject.Closed, prefix, "Closed");
      StripDentalObjectFlag(ref o, eDentalObject.Inner, prefix, "Inner");
      StripDentalObjectFlag(ref o, eDentalObject.Outer, prefix, "Outer");
      StripDentalObjectFlag(ref o, eDentalObject.Front, prefix, "Front");
      StripDentalObjectFlag(ref o, eDentalObject.Unique, prefix, "U");
      StripDentalObjectFlag(ref o, eDentalObject.Special, prefix, "S");

      // The mapper entries are stripped after the side and state flags and before the generic kind
      // flags. This way an indexed object is named by its specific type first. Reordering these
      // calls changes the output.
      foreach (var kvp in Mapper)
         StripDentalObjectIndexType(ref o, kvp.Key, prefix, kvp.Value);
      
      StripDentalObjectFlag(ref o, eDentalObject.Marker, prefix, "Marker");
      StripDentalObjectFlag(ref o, eDentalObject.Mesh, prefix, "Mesh");
      StripDentalObjectFlag(ref o, eDentalObject.Plane, prefix, "Plane");
      StripDentalObjectFlag(ref o, eDentalObject.Polyline, prefix, "Polyline");
      StripDentalObjectFlag(ref o, eDentalObject.Point, prefix, "Point");
      // This runs after Point and Polyline were each stripped on their own, so this combined check
      // can only match if those bits somehow remain.
      StripDentalObjectFlag(ref o, eDentalObject.Point | eDentalObject.Polyline, prefix, "PolylinePoint");
      // Whatever bits are left unnamed are printed in hex, followed by the original value, so
      // unknown bits stay visible. For example "*LowerMesh0x0 (0x…)".
      prefix.AppendFormat("0x{0:X} (0x{1:X})", o, origin);
#pragma warning restore 1522

      return prefix.ToString();
   }

   private static void StripDentalObjectFlag(ref eDentalObject o, eDentalObject stripAttrib, StringBuilder sb, string format)
   {
      if (!o.HasFlag(stripAttrib)) return;
      
      sb.AppendFormat(format);
      o &= ~stripAttrib;
   }

   private static void StripDentalObjectIndexType(ref eDentalObject o, eDentalObject stripAttrib, StringBuilder sb, string format)
   {
      if (!o.HasIndexType(stripAttrib)) return;

      sb.AppendFormat(format);
      // Removes the index bits in the 0xFFFF_0000 range and the top byte that this mapper entry
      // carries, by subtraction rather than masking. This assumes HasIndexType already confirmed
      // those bits are present in o; otherwise the subtraction would borrow into other bits.
      o -= ((ulong)stripAttrib & 0xFFFF_0000);
      o -= ((ulong)stripAttrib & 0xFF00_0000_0000_0000);
   }

   /// <summary>
   /// Disambiguates a tooth to its jaw, returning <see cref="eDentalObject.Lower"/>,
   /// <see cref="eDentalObject.Upper"/>, or <see cref="eDentalObject.Null"/>
   /// </summary>
   /// <param name="teeth">Tooth in question</param>
   /// <returns>Jaw type</returns>
   public static eDentalObject GetJawTypeFromTooth(int teeth) =>
      teeth is >= 21 and <= 28 or >= 11 and <= 18
         ? eDentalObject.Upper
         : teeth is >= 41 and <= 48 or >= 31 and <= 38
            ? eDentalObject.Lower
            : eDentalObject.Null;

   /// <summary>
   /// Disambiguates a tooth to its jaw, returning <see cref="eDentalObject.Lower_Jaw_UMesh"/>,
   /// <see cref="eDentalObject.Upper_Jaw_UMesh"/>, or <see cref="eDentalObject.Null"/>
   /// </summary>
   /// <param name="teeth">Tooth in question</param>
   /// <returns>Object type</returns>
   public static eDentalObject GetJawMeshFromTooth(int teeth) =>
      teeth is >= 21 and <= 28 or >= 11 and <= 18 
         ? eDentalObject.Upper_Jaw_UMesh
         : teeth is >= 41 and <= 48 or >= 31 and <= 38
            ? eDentalObject.Lower_Jaw_UMesh
            : eDentalObject.Null;

   /// <summary>
   /// Tries to decode a <see cref="Vector3"/> from an <see cref="XElement"/>
   /// </summary>
   /// <param name="e">A parseable element</param>
   /// <returns>An optional <see cref="Vector3"/></returns>
   public static Vector3? ParseXML2Vector3(XElement e)
   {
      if (e.Name != XMLTitle) return null;
      var x = e.Element(XElem);
      var y = e.Element(YElem);
      var z = e.Element(ZElem);
      if (x == null || y == null || z == null) return null;
      // An unparseable coordinate becomes 0 instead of failing the whole point. Only a wrong
      // element name or a missing X, Y or Z yields null.
      return new Vector3(x.Value.AsFloat() ?? default, y.Value.AsFloat() ?? default, z.Value.AsFloat() ?? default);
   }

   /// <summary>
   /// Converts back a <see cref="Vector3"/> to <see cref="XElement"/>
   /// </summary>
   /// <param name="p">Point to convert</param>
   /// <returns>XMl element</returns>
   public static XElement GenerateXML(this Vector3 p)
   {
      var e = new XElement(XMLTitle);
      e.SetElementValue(XElem, p.X);
      e.SetElementValue(YElem, p.Y);
      e.SetElementValue(ZElem, p.Z);
      return e;
   }

   public static List<Vector3> CreateUnitCirclePolyline(int n = 16)
   {
      var pts = new List<Vector3>();

      for (var i = 0; i < n; i++)
      {
         // The angles are i·2π/n, so n=4 gives 0°, 90°, 180° and 270°. The end point is not
         // repeated, so the caller closes the loop. With n=0 the result is an empty list.
         var t = (i * 2 * Math.PI) / n;
         var p = ((float)Math.Cos(t) * Vector3.UnitX) + ((float)Math.Sin(t) * Vector3.UnitY);
         pts.Add(p);
      }

      return pts;
   }

   public static void TransformPolyline(List<Vector3> polyline, System.Numerics.Matrix4x4 T)
   {
      for (var i = 0; i < polyline.Count; i++)
         polyline[i] = System.Numerics.Vector4.Transform(new System.Numerics.Vector4(polyline[i], 1), T).XYZ();
   }
   #endregion
   #region Drivers
   /// <summary>
   /// Converts among different matrix types
   /// </summary>
   /// <param name="m">Input matrix</param>
   /// <returns>Migrated matrix</returns>
   public static XMLMatrix ConvertMatrix(this System.Numerics.Matrix4x4 m) =>
      new XMLMatrix
      {
         _00 = m.M11,
         _01 = m.M12,
         _02 = m.M13,
         _03 = m.M14,
         _10 = m.M21,
         _11 = m.M22,
         _12 = m.M23,
         _13 = m.M24,
         _20 = m.M31,
         _21 = m.M32,
         _22 = m.M33,
         _23 = m.M34,
         _30 = m.M41,
         _31 = m.M42,
         _32 = m.M43,
         _33 = m.M44
      };

   public static string[] SplitIntoParameterArray(this string data) =>
      data?.Split(new[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);

   public static Dictionary<string, string> AsDictionary(this string[] values, int startIndex = 0)
   {
      if (values == null) return null;
      var dict = new Dictionary<string, string>();
      for (var i = startIndex; i < values.Length; i++)
      {
         var p = values[i];
         // Only lines containing '=' are kept. The key is the text before the first '=', and the
         // stored value is the whole line, key included. A later duplicate key, ignoring case,
         // replaces the earlier one.
         var index = p.IndexOf('=');
         if (index == -1) continue;
         var key = p.Substring(0, index);
         dict.AddOrReplaceNoCase(key, p);
      }

      return dict;
   }

   /// <summary>
   /// Implements the parameter restore logic; taking a collection of <see cref="IValueParameter"/>
   /// and a dictionary of parameters values. Each parameter is updated to the value from the dictionary under
   /// either its name or type. If a parameter is not specified in the dictionary its value is reset.
   /// </summary>
   /// <param name="parameters">Collection of parameters to restore</param>
   /// <param name="paramData">Dictionary of parameter names to values</param>
   /// <returns>Whether the restore operation succeeded</returns>
   public static async Task<bool> RestoreParametersAsync(this Dictionary<string, IValueParameter> parameters,
      Dictionary<string, string> paramData)
   {
      // Every parameter whose name is not a key of paramData is reset first, and a null paramData
      // resets them all. The lookup is case-sensitive, while the restore loop below lowercases
      // keys. A key stored in mixed case therefore still causes a reset before that parameter is
      // restored.
      foreach(var param in parameters.Values)
         if (!(paramData?.ContainsKey(param.Name) ?? false))
            await param.ResetToDefaultAsync(true); // If the stored value is not within the dictionary we reset it to the default value

      if (paramData == null) return true;

      var complete = true;

      foreach (var (key, v) in paramData)
      {
         // Keys are lowercased to match the parameters dictionary, whose keys are assumed
         // lower-case.
         var k = key.ToLowerInvariant();
         try
         {
            if (parameters.ContainsKey(k))
            {
               if (!await parameters[k].RestoreAsync(v))
                  complete = false;
               continue;
            }

            // If no parameter matches the name, the value is offered to each parameter in turn.
            // The first one whose RestoreAsync accepts it takes it, which is the "by type" path in
            // the summary.
            bool any = false;
            foreach (var p in parameters.Values)
            {
               if (!await p.RestoreAsync(v)) continue;
               any = true;
               break;
            }

            // A value that no parameter accepted marks the restore as incomplete. The loop still
            // carries on with the remaining entries.
            if (!any) complete = false;
         }
         catch
         {
            complete = false;
         }
      }

      return complete;
   }

   public static Vector3? ParseVector3WithoutCulture(this string s)
   {
      // Letters, spaces and colons are all separators, so "X:1 Y:2 Z:3" and "1 2 3" both parse.
      // Exactly three numeric parts are required.
      var ps = s.Split(new [] { 'X', 'Y', 'Z', ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
      if (ps.Length != 3) return null;
      var x = ps[0].AsFileFloat();
      var y = ps[1].AsFileFloat();
      var z = ps[2].AsFileFloat();
      if (x == null || y == null || z == null) return null;
      return new Vector3(x.Value, y.Value, z.Value);
   }

   public static T? GetSafelyS<T>(this Dictionary<string, T> dict, string key) where T : struct
   {
      if (key == null) throw new ArgumentNullException(nameof(key));

      // Keys are lowercased before lookup, so the dictionary must be filled with lower-case keys
      // for a match.
      key = key.ToLowerInvariant();

      return dict != null && dict.ContainsKey(key) ? dict[key] : null;
   }

   public static T GetSafelyC<T>(this Dictionary<string, T> dict, string key) where T : class
   {
      if (key == null) throw new ArgumentNullException(nameof(key));

      key = key.ToLowerInvariant();
      return dict != null && dict.ContainsKey(key) ? dict[key] : null;
   }

   public static void ParseSafely<T>(this Dictionary<string, string> dict, string key, out T value, Func<string, T> parser = null) where T : class
   {
      if (key == null) throw new ArgumentNullException(nameof(key));

      key = key.ToLowerInvariant();

      var justSerialize = parser == null;

      // The key must contain "json" exactly when no parser is given, in any casing. Asking for a
      // "json" key with a custom parser, or a plain key without one, throws before the dictionary
      // is read.
      if ((key.IndexOf(JSONFormat, StringComparison.OrdinalIgnoreCase) == -1) == justSerialize)
         throw new ArrayTypeMismatchException("JSON encoding of the dictionary fields does not match between the value and the argument of the call");

      if (dict == null || !dict.ContainsKey(key))
      {
         value = null;
         return;
      }

      T tmp;

      tmp = null;

      try
      {
         var v = dict[key];
         if (!string.IsNullOrEmpty(v))
            tmp = parser == null ?
               Newtonsoft.Json.JsonConvert.DeserializeObject<T>(v, new VersionConverter()) :
               parser(v);
      }
      catch
      {
         tmp = null;
      }

      value = tmp;
   }

   public static void ParseSafely<T>(
      this Dictionary<string, string> dict, string key, out T? value, Func<string, T?> parser = null) where T : struct
   {
      if (key == null) throw new ArgumentNullException(nameof(key));

      key = key.ToLowerInvariant();

      var justSerialize = parser == null;

      // This overload enforces the same rule: a "json" key pairs with JSON deserialisation, and
      // any other key must come with a parser.
      if ((key.IndexOf(JSONFormat, StringComparison.OrdinalIgnoreCase) == -1) == justSerialize)
         throw new ArrayTypeMismatchException("JSON encoding of the dictionary fields does not match between the value and the argument of the call");

      if (dict == null || !dict.ContainsKey(key))
      {
         value = null;
         return;
      }

      T? tmp;
      
      tmp = null;

      try
      {
         var v = dict[key];
         if (!string.IsNullOrEmpty(v))
            tmp = parser == null ?
               Newtonsoft.Json.JsonConvert.DeserializeObject<T>(v, new VersionConverter()) :
               parser(v);
      }
      catch
      {
         tmp = null;
      }

      value = tmp;
   }

   public static void ParseSafely<T>(
      this Dictionary<string, string> dict, string key, out T value, T defaultValue, Func<string, T?> parser = null) where T : struct
   {
      if (key == null) throw new ArgumentNullException(nameof(key));

      key = key.ToLowerInvariant();

      var justSerialize = parser == null;

      // The same key and parser rule applies here, checked before the default is ever used.
      if ((key.IndexOf(JSONFormat, StringComparison.OrdinalIgnoreCase) == -1) == justSerialize)
         throw new ArrayTypeMismatchException("JSON encoding of the dictionary fields does not match between the value and the argument of the call");

      if (dict == null || !dict.ContainsKey(key))
      {
         value = defaultValue;
         return;
      }

      T tmp = defaultValue;

      try
      {
         var v = dict[key];
         if (!string.IsNullOrEmpty(v))
            tmp = parser == null
               ? Newtonsoft.Json.JsonConvert.DeserializeObject<T>(v, new VersionConverter())
               : parser(v).GetValueOrDefault(defaultValue);
      }
      catch
      {
         tmp = defaultValue;
      }

      value = tmp;
   }

   #endregion
   #region Tasking
   public static Task WhenAllNonNull(this IEnumerable<DispatchedParallelTask> tasks) =>
       Task.WhenAll(tasks.Where(t => t != null).Select(t => t.WaitUntilFinished()).ToArray());
   public static Task WhenAllNonNull(params DispatchedParallelTask[] tasks) =>
      Task.WhenAll(tasks.Where(t => t != null).Select(t => t.WaitUntilFinished()).ToArray());

   public static async Task<T[]> WhenAllNonNull<T>(this IEnumerable<DispatchedParallelTaskC<T>> tasks) where T: class =>
      await Task.WhenAll(tasks.Where(t => t != null).Select(t => t.WaitUntilFinishedAndGetResult()).ToArray());

   public static async Task<T[]> WhenAllNonNull<T>(params DispatchedParallelTaskC<T>[] tasks) where T: class =>
      await Task.WhenAll(tasks.Where(t => t != null).Select(t => t.WaitUntilFinishedAndGetResult()).ToArray());

   public static async Task<T?[]> WhenAllNonNull<T>(this IEnumerable<DispatchedParallelTaskS<T>> tasks) where T: struct =>
      await Task.WhenAll(tasks.Where(t => t != null).Select(t => t.WaitUntilFinishedAndGetResult()).ToArray());
   public static async Task<T?[]> WhenAllNonNull<T>(params DispatchedParallelTaskS<T>[] tasks) where T: struct =>
      await Task.WhenAll(tasks.Where(t => t != null).Select(t => t.WaitUntilFinishedAndGetResult()).ToArray());

   #endregion
   #region Extensions2

   /// <summary>
   /// Returns the polyline a polyline point belongs to. Defined plain points are mapped via the renderer factory.
   /// </summary>
   /// <param name="polylinePoint">A polyline point or point object</param>
   /// <returns>The owning polyline or mapped object, <c>default</c> else</returns>
   public static eDentalObject GetPolylineOf(this eDentalObject polylinePoint)
   {
      // A polyline point: drop the point flag and the point index
      if (((long)polylinePoint & unchecked((long)0xFF00_0000_0000_0000)) == 0x0300_0000_0000_0000)
         return polylinePoint & unchecked((eDentalObject)0xFEFF_FFFF_FFFF_0000);
      // A top byte of 0x01 with a defined enum value is a plain point. Only such points go through
      // the renderer mapping; every other value yields default.
      if (((long)polylinePoint & unchecked((long)0xFF00_0000_0000_0000)) == 0x0100_0000_0000_0000 && Enum.IsDefined(polylinePoint))
         return RendererFactory.CheckMapping(polylinePoint);
      return default;
   }

   /// <summary>
   /// A cast that does not check for validity and just converts
   /// </summary>
   /// <param name="u">Object to cast</param>
   /// <returns>Converted <see cref="eDentalObject"/></returns>
   public static eDentalObject Cast(this ulong u) => (eDentalObject)u;

   public static T[][] Roll<T>(this IReadOnlyList<T> indices, IReadOnlyList<int> lengths, bool duplicateStart = true)
   {
      if (indices == null || lengths == null) return null;
      T[][] rolled;
      var n = lengths.Count;
      rolled = new T[n][];
      var c = 0;
      for (var m = 0; m < n; m++)
      {
         var o = lengths[m];
         // With duplicateStart each ring gets one extra slot that repeats its first index. Lengths
         // {3,2} over [a,b,c,d,e] give [a,b,c,a] and [d,e,d]. The lengths must sum to at most
         // indices.Count. A zero length still reads indices[c] and can go out of range.
         rolled[m] = new T[o + (duplicateStart ? 1 : 0)];
         var first = indices[c];
         for (var i = 0; i < o; i++) rolled[m][i] = indices[c++];
         if (duplicateStart) rolled[m][o] = first;
      }

      return rolled;
   }

   public static eDentalObject Migrate(this eDentalObject value)
   {
      // A failed migration returns 0 rather than throwing.
      if (API.migrateDentalObject((uint)value, out var ret) != eStatus.Success) return 0;
      return ret.Cast();
   }

   public static string Serialize(this eDentalObject o) => o.ToString("X");

   /// <summary>
   /// Blank or non-hex input yields default. The Q variant returns null instead, so callers can
   /// tell "absent" from a zero value.
   /// </summary>
   public static eDentalObject ParseAseDentalObject(this string s) => !string.IsNullOrWhiteSpace(s) && s.AsHexULong() is { } o ? (eDentalObject)o! : default;

   public static eDentalObject? ParseAseDentalObjectQ(this string s) => !string.IsNullOrWhiteSpace(s) && s.AsHexULong() is { } o ? (eDentalObject)o : null;

   #endregion

   /// <summary>
   /// Executes a load and initialization of the object attached to a rendering controller
   /// The geometry is rebuilt from the disk.
   /// </summary>
   /// <param name="this">Renderer reference</param>
   /// <returns>Whether the operation was successful</returns>
   public static async Task<bool> ReloadAsync(this RendererBase @this)
   {
      var rt = StateMachine.Instance.GetRuntimeInformationOf(@this.CurrentDentalObject);
      var source = rt.Source;
      var ex = rt.ExReading;
      if (source == null) return false;

      // Exactly one of SetMesh and SetMeshEx runs, chosen by ExReading. Either failing aborts
      // before the renderer is touched.
      if (!ex && !await Tools.SetMesh(source, @this.CurrentDentalObject, true).WaitUntilFinishedAndReportStatus())
         return false;
      
      if (ex && !await Tools.SetMeshEx(source, @this.Target.GeometryManager, @this.CurrentDentalObject, true, true).WaitUntilFinishedAndReportStatus())
         return false;

      // The style is captured before LoadObjectAsync and reapplied after it, because reloading
      // would otherwise lose the runtime style.
      var style = @this.GetRuntimeStyle();

      await @this.LoadObjectAsync();

      await @this.RefreshToStyle(style);

      return true;
   }

   /// <summary>
   /// Updates vertex and index buffers of the object from a file on disk
   /// </summary>
   /// <param name="this">Renderer reference</param>
   /// <param name="path">Path reference</param>
   /// <param name="shift">Shift expression</param>
   /// <param name="scale">Scale expression</param>
   /// <param name="recreateIndices">Excludes points from the geometry via bitmap filtering. Useful only for partial sections of a big geometry</param>
   /// <returns>Geometry reload operation success</returns>
   public static async Task<bool> ReloadGeometryAsync(this RendererBase @this, string path, Vector3? shift = default, float? scale = default, bool recreateIndices = true)
   {
      if (string.IsNullOrEmpty(path)) return false;
      var register = @this.Target.GeometryManager;
      // The file is loaded into the geometry manager only long enough to copy its buffers. The
      // entry is deleted right after, so the arrays must be copied first.
      var si = (await register.LoadOnceAndGetAsync(path)).ToSingleId();
      var geometry = register.GetValue(si);
      if (geometry == null) return false;
      // Centring and scaling applied on load are undone, so shift and scale below act on the
      // file's own coordinates.
      geometry.Uncenter();
      geometry.Unscale();
      if (recreateIndices) geometry.RecreateIndices();
      var vertices = geometry.Vertices.ToArray();
      var indices = geometry.Indices.ToArray();
      register.DeleteAndDispose(ref si);
      
      for (var i = 0; i < vertices.Length; i++)
      {
         var vert = vertices[i];
         // Zero out material ID, then apply the optional shift and scale
         vert.MaterialID = 0;
         // The shift is applied before the scale, so the scale also multiplies the shift.
         if (shift.HasValue) vert = vert.Move(shift.Value);
         if (scale.HasValue) vert = vert.Scale(scale.Value);
         vertices[i] = vert;
      }

      @this.ExtVertices = vertices;
      @this.ExtIndices = indices;
      @this.FillBuffers();

      return true;
   }

   public static void EnableFullCoreSupport()
   {
      /*
       * Below is a overwrite able part of the visualization library and represents the supported options
       */
      D3DApp.GetPointLocationsAsync = highlight => Tools.GetPoints(highlight.DentalPointObjects);

      D3DApp.DeleteMeshSegmentAsync = async (a, dst, inds) =>
      {
         var task = Tools.DeleteMeshSegment(dst, inds);
         await task.WaitUntilFinished();
         // The view is refreshed and the selection released only on success, so a failed delete
         // leaves the selection in place.
         if (!task.Succeeded) return;
         await a.GetRenderer<DentalMeshRenderer>(dst).RefreshMeshFromCoreAsync();
         a.ReleaseSelectionObjects(false);
      };

      D3DApp.SplitMeshAsync = async (a, dst, inds) =>
      {
         var result = await Tools.SplitMesh(dst, inds).WaitUntilFinishedAndGetResult();

         if (result != null)
         {
            await a.GetRenderer<DentalMeshRenderer>(dst).RefreshMeshFromCoreAsync();
            a.ReleaseSelectionObjects(false);
         }

         // The interaction wait hook is reassigned on every split, whether or not it succeeded.
         ChangesCapture.Instance.WaitUntilInteractionIsPossibleAsync =
            (ChangesCapture.WaitInteractionProcAsync)D3DApp.WaitUntilInteractionIsPossibleAsync;

         return result;
      };

      D3DApp.FlipMeshComponentAsync = (dst, seed) =>
         Tools.FlipMeshComponent(dst, seed).WaitUntilFinishedAndReportStatus();

      D3DApp.FlipMeshComponentEpilogueAsync = (c, dst) =>
         c.GetRenderer<DentalMeshRenderer>(dst).RefreshMeshFromCoreAsync();

      D3DApp.ExportMesh = (D3DApp.ExportMeshStub)(src => Tools.ExportMeshDirectly(src));

      D3DApp.ExportMeshEncrypted = (D3DApp.ExportMeshStub)(src => Tools.EncryptExportMeshDirectly(src));

      D3DApp.SegmentMeshComponentAsync = (D3DApp.SegmentMeshComponentStub)((src, seed) => Tools.SegmentMeshComponent(src, seed).WaitUntilFinishedAndGetResult());
      
      D3DApp.GetMeshBoundariesAsync = (float diameter, eDentalObject src) =>
         Tools.GetMeshBoundaries(diameter, src).WaitUntilFinishedAndGetResultEx();

      D3DApp.BuildMeshBridgePathAsync = (ref IDispatchedParallelTask prev, eDentalObject src, int v0, int v1, int[] bdr0,
         int[] bdr1) =>
      {
         var task = Tools.BuildMeshBridgePath(src, v0, v1, bdr0, bdr1);
         // Swapping in the new task and cancelling the previous one keeps at most one bridge path
         // computation running. A rapid repeat request cancels the stale one.
         Interlocked.Exchange(ref prev, task)?.Cancel();
         return task.WaitUntilFinishedAndGetResultEx();
      };

      D3DApp.EnumObjects = (D3DApp.EnumObjectsStub)StateMachine.Instance.EnumObjects;

      D3DApp.HasFlagOf = (D3DApp.HasFlagOfStub)(o => o.HasFlagOf());

      // An unregistered object counts as neither DoNotSave nor Fixed.
      D3DApp.DoNotSave = (D3DApp.DoNotSaveStub)(o => StateMachine.Instance.GetHandleExOfNoBlock(o) is { DoNotSave: true });

      D3DApp.Fixed = (D3DApp.FixedStub)(o => StateMachine.Instance.GetHandleExOfNoBlock(o) is { Fixed: true });

      D3DApp.EncodeAsPNG = (D3DApp.EncodeAsPNGStub)Tools.SKEncodeAsPNG;

      D3DApp.EncodeAsGrayScalePNG = (D3DApp.EncodeAsGrayScalePNGStub)Tools.SKEncodeAsGrayScalePNG;
   }
}
