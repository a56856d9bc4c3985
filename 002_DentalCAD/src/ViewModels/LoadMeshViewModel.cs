/*
 * Imports mesh files into the 3D scene as a tool view model, with a shared counter tracking
 * imports that overlap. LoadGeometriesAsync keeps only files with supported extensions and marks
 * the tool busy on the first running import. It then starts loading every file at once through
 * LoadGeometryAsync. Next it either shifts all new meshes so their average gravity center sits at
 * the origin or simply fetches them, and it warns about meshes with too many vertices. The tool is
 * ready only when two conditions set in the constructor hold: at least one mesh exists and no
 * import is still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dental.CAD.Models;
using Dental.CAD.Tools;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib;
using Dental.VisLib.Application3D;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.XMLUtils;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using SkiaSharp;
using Color = Microsoft.UI.Colors;

namespace Dental.CAD.ViewModels;

public class LoadMeshViewModel : LoadSaveViewModel
{
  /// <summary>
  /// Meshes with more vertices than this are named in a warning popup after import; the import
  /// itself still goes ahead.
  /// </summary>
  public const uint ExcessiveVertexCount = 175000;
	private int _counter;
  private readonly Property<bool> _finishedProcessing;
  /// <summary>
  /// Defaults to false; when set, newly imported meshes are recentred around the origin.
  /// </summary>
  public readonly UIPropertyS<bool> MoveToCenter;

  public LoadMeshViewModel(CtorArgs args) : base(args)
    {
      MoveToCenter = new(UID("MoveToCenter"), new UIPropertyCA<bool>(null, false));
      var gs = StateMachine.Instance.GetCountProperty(eDentalObject.Mesh);
      // True once the state machine counts at least one mesh object.
      var m1 = new Property<bool>(AutoCompute.Get(gs, a => a > 0));
      // Starts true because no import is running; RequestImport and CompleteImport keep it in step
      // with _counter.
      _finishedProcessing = new Property<bool>(new PropertyCA<bool>(null, true));
      AddCondition(m1);
      AddCondition(_finishedProcessing);
    }

    protected readonly object ThreadLock = new ();

    public bool RequestImport()
    {
	    // Several loads can overlap, and only the call that raises the counter from 0 to 1 returns
	    // true, so the busy state is set once; with balanced calls the count here is at least 1,
	    // which marks processing unfinished.
	    var count = Interlocked.Increment(ref _counter);
	    _finishedProcessing.Set(count == 0);
	    return count == 1;
    }
	  
    public bool CompleteImport()
    {
	    // Only the call that brings the counter back to 0 returns true and marks processing
	    // finished, so of two overlapping imports only the second to end clears the busy state.
	    var count = Interlocked.Decrement(ref _counter);
	    _finishedProcessing.Set(count == 0);
	    return count == 0;
    }

    public readonly AsyncButtonHelper Load = new();
	  
    protected void SetInProgress(bool inProgress = true, EState state = EState.Undefined, string stateMessage = "")
    {
	    Load.InProgress.Set(inProgress);
	    Load.State.Set(state);
	    Load.Message.Set(stateMessage);
    }

    protected async Task LoadGeometriesAsync(IReadOnlyList<LTSFile> files, string attr = null)
    {
      if (files is null || files.Count is 0 || !files.Any())
        return;
      var target = App.Current.D3DMain;
      var formats = GeometryManager.EnumSupportedExtensions().ToArray();
      // Matching is a case-insensitive suffix test, so if ".stl" is listed a file named "JAW.STL"
      // passes; other files are dropped without notice.
      files = files.Where(file => formats.Any(format => file.Name.EndsWith(format, StringComparison.OrdinalIgnoreCase))).ToList();

      if (RequestImport())
      {
	      SetInProgress();
      }
      try
      {
      var imports = await files.Select(file => LoadGeometryAsync(file, attr)).WhenAllNonNull();
      // Sums all gravity centers and divides by the import count; for example, centers (2,0,0) and
      // (4,0,0) give (3,0,0), and the translation below moves both meshes by (-3,0,0).
      var averageGravityCenter = imports.Aggregate(Vector3.Zero, (a, i) => a + i.GravityCenter) / imports.Length;
      var os = imports.Select(i => i.ObjectHandle);

      // The move runs only when the option is on and the average is not already the origin;
      // otherwise the new objects are fetched into the main view unchanged.
      if (!averageGravityCenter.IsZero() && MoveToCenter.Value)
	      await Dental.VisLib.Core.Tools.Transform(Matrix4x4.CreateTranslation(-averageGravityCenter), os).WaitUntilFinished();
      else
	      await target.FetchObjectsAsync(os);
      
      var sb1 = new StringBuilder();
      var sb2 = new StringBuilder();
      foreach (var i in imports)
      {
	      // Each mesh over the limit adds a leading ", " plus its name to sb1 and its vertex count
	      // to sb2, so the two lists stay aligned by position.
	      if (i.NVertices <= ExcessiveVertexCount) continue;
	      sb1.Append(", ");
	      sb1.Append(i.DisplayName.Value);
	      sb2.Append(", ");
	      sb2.Append(i.NVertices);
      }

      if (sb1.Length > 0)
      {
	      // Drops the first separator, turning ", A, B" into "A, B".
	      sb1.Remove(0, 2);
	      sb2.Remove(0, 2);
	      // The plural or singular text is chosen by the total number of imports, not by how many
	      // meshes were flagged.
	      D3DApp.AddPopup(Resources.GetString(imports.Length > 1
		      ? "Warning_MeshImport_TooDetailed_Plural_Message"
		      : "Warning_MeshImport_TooDetailed_Singular_Message", sb1.ToString(), sb2.ToString()), 10000);
      }

      }
      catch
      {
	      // A failed import still ends its count so the tool can become ready again.
	      if (CompleteImport())
		      SetInProgress(false);
	      // Rethrowing after the count is released leaves error handling to the caller.
	      throw;
      }

      // Only the last overlapping import to finish shows the success message.
      if (CompleteImport())
	      SetInProgress(false, EState.Undefined, Resources.GetString("LoadJawsMessage_Success"));
      
    }

    protected async Task<FileListElement> LoadGeometryAsync(LTSFile file, string attr)
    {
	    var result = await Dental.VisLib.Core.Tools.SetMeshEx(file, App.Current.D3DMain.GeometryManager, eDentalObject.Null, true, true, false).WaitUntilFinishedAndGetResult();
	    // A missing result yields null instead of an element.
	    if (!result.HasValue) return null;
			var meshHandle = result.Value;
      var stats = await Dental.CAD.Tools.Tools.GetMeshCounts(meshHandle).WaitUntilFinishedAndGetResult();
      // Missing statistics or a missing center fall back to 0 vertices and the origin, so such a
      // mesh never triggers the vertex warning and adds nothing to the center sum.
      var vs = stats?.Vertices ?? 0;
      var a = await Dental.CAD.Tools.Tools.GetMeshGravityCenter(meshHandle).WaitUntilFinishedAndGetResult();
      var gravityCenter = a ?? Vector3.Zero;

      HandleEx h = StateMachine.Instance.GetHandleExOf(meshHandle);
      // When no handle is found, both attributes are skipped.
      h?.AddAttribute("frommesheditor");
      if (!string.IsNullOrWhiteSpace(attr)) h?.AddAttribute(attr);
      var newItem = new FileListElement(h) { NVertices = vs, GravityCenter = gravityCenter };
      PatchSlotAdd(0, meshHandle);
      return newItem;
    }

    /// <summary>
    /// Mesh objects get a default Style; every other object type keeps the base class style.
    /// </summary>
    public override Style GetStyle(eDentalObject o)
	    => o.HasFlag(eDentalObject.Mesh) ? new Style() : base.GetStyle(o);
}
