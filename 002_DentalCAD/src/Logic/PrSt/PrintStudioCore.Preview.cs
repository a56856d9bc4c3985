/*
 * Installs a mesh renderer as the scene's print preview and rebuilds the decorations drawn with
 * it. SetPreviewAsync swaps the renderer into _preview and detaches the event handlers from the
 * previous one. It unpins and disposes the previous renderer, and disposes the three channel-axis
 * decoration renderers. It then configures the new renderer, loads the selected item's connector
 * and axis points, and adds new shaft, head and marker decorations. It re-attaches the scene and
 * mesh handlers and fires the mesh events once, so dependent data is recomputed. Finally it
 * colours the vertices from a cached heat map or clears their values.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.History;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.WorkTypes.Json;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Renderers.Primitive;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Shapes;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using Vortice.Mathematics;

namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioCore : SerializedPropertyChangedBase,
                                       IAsyncInitializable,
                                       IHistoryProvider,
                                       IPrintStudioChecked,
                                       System.IDisposable,
                                       Dental.Utils.Core.IAsyncDisposable
{
   private sealed record MarkerVisual(StackPanel canvas, Image img, Ellipse elli);

   private sealed record PlacedPosition(
      PlatformLibraryPosition ppos,
      Vector3 absolutePos,
      Vector3 absoluteAddition);

#region Collision report

   private record CollisionReporter(
      string Name,   
      LocalizedString Title)
   {
   #region Falsy implementation

      public static async Task<bool?> HaveCollisionsAsync() => false;
      public static async Task<string[]?> ReportCollistionsAsync() => null;

      public static readonly CollisionReporter[] Reporters = [];

   #endregion
   }

#endregion

   /// <summary>
   /// Passing null clears the preview and its decorations, then returns before anything new is
   /// built.
   /// </summary>
   private async Task SetPreviewAsync(EditableMeshRenderer set)
   {
      // The exchange returns exactly the renderer being replaced. The view is re-aligned when the
      // data paths differ, compared case-insensitively; a null path versus any non-null path
      // counts as different.
      var old = Interlocked.Exchange(ref _preview, set);
      _alignView = !string.Equals(set?.DataPath, old?.DataPath, StringComparison.OrdinalIgnoreCase);

      if (old is not null)
      {
         // Handlers are removed before they are re-added further down, so a renderer set twice is
         // not subscribed twice.
         _target.AfterManipulationStoppedAsync.Remove(ReanalyzeSceneFrequentlyAsync);
         old.MeshContentManipulationEndedAsync.Remove(AfterPIDataUpdateAsync);
         old.MeshContentChangedAsync.Remove(UpdatePIDataAsync);

         // Re-setting the same renderer keeps it alive; only a different, outgoing renderer is
         // unpinned and disposed.
         if (set != old)
         {
            await old.Pinned.SetAsync(false, false, true, true);
            await old.DisposeAsync();
         }
      }

      // The decorations are torn down even when the renderer is unchanged, because new ones are
      // always built below.
      if (Interlocked.Exchange(ref _channelAxisRenderer1, null) is { } oldAxis1)
         await oldAxis1.DisposeAsync();
      if (Interlocked.Exchange(ref _channelAxisRenderer2, null) is { } oldAxis2)
         await oldAxis2.DisposeAsync();
      if (Interlocked.Exchange(ref _channelAxisRenderer3, null) is { } oldAxis3)
         await oldAxis3.DisposeAsync();

      if (set is null)
         return;

      _target.ToCenterOverride = null;
      // Grabbing is turned off in the style, so the preview cannot be moved as a whole.
      await set.RefreshToStyle(new Dental.VisLibPP.XMLUtils.Style
      {
         CanGrab = false,
         CanGrabAsWhole = false
      }, true);
      _target.VList.Add(set);
      set.SelectByClick.Set(false, false, true, true);
      await set.IsInteractive.SetAsync(true, false, true, true);
      await set.DisplayContent.SetAsync(true, false, true, true);
      await set.Pinned.SetAsync(true, false, true, true);

      // Points come from the current selection; with no selection, null values are passed through.
      var item = SelectedItem.Value;
      await set.AddPointAsync(item?.ConnectorPointXML.Value);
      await set.AddPointAsync(item?.AxisPointXML.Value);
      await set.AddPointsAsync(item?.ConnectorPointsXML.Value);

      // The three decorations share one setup: they are non-clickable and built from the target's
      // cylinder or cone geometry. Buffers are filled before each one joins the render list.
      var axisShaft = new CorelessMeshRenderer(_target, _target.CylinderGeometry.Value)
      {
         CurrentToolObject = eToolObject.ChannelAxis,
         CanBeClicked = false,
         IsDecoration = true
      };
      axisShaft.FillBuffers();
      _target.VList.Add(axisShaft);
      // The exchange disposes anything already stored in the slot rather than leaking it.
      if (Interlocked.Exchange(ref _channelAxisRenderer1, axisShaft) is { } replaced1)
         await replaced1.DisposeAsync();

      var axisHead = new CorelessMeshRenderer(_target, _target.ConeGeometry.Value)
      {
         CurrentToolObject = eToolObject.ChannelAxis,
         CanBeClicked = false,
         IsDecoration = true
      };
      axisHead.FillBuffers();
      _target.VList.Add(axisHead);
      if (Interlocked.Exchange(ref _channelAxisRenderer2, axisHead) is { } replaced2)
         await replaced2.DisposeAsync();

      var channelMarker = new CorelessMeshRenderer(_target, _target.ConeGeometry.Value)
      {
         CurrentToolObject = eToolObject.PrintChannelMarker,
         CanBeClicked = false,
         IsDecoration = true
      };
      channelMarker.FillBuffers();
      _target.VList.Add(channelMarker);
      if (Interlocked.Exchange(ref _channelAxisRenderer3, channelMarker) is { } replaced3)
         await replaced3.DisposeAsync();

      _target.AfterManipulationStoppedAsync.Add(ReanalyzeSceneFrequentlyAsync);
      set.MeshContentManipulationEndedAsync.Add(AfterPIDataUpdateAsync);
      set.MeshContentChangedAsync.Add(UpdatePIDataAsync);

      // Only the IfChanged result taken before the mesh events are fired decides whether
      // SignalChanges runs; the result of the second call is discarded.
      var changed = IfChanged();
      await set.TriggerMeshContentChangedAsync(true, true);
      await set.TriggerMeshContentManipulationEndedAsync(true);
      IfChanged();
      if (changed)
         SignalChanges();

      if (item is not null)
      {
         var vertices = set.ExtVertices;
         // Heat values are used only when their count matches the vertex count. For example, 5000
         // values on 5000 vertices gives vertex i the value heat[i], drawn through the grayscale
         // heat-map lookup texture. Any mismatch or missing entry sets every value to -1 instead.
         if (_heatMaps.TryGetValue(item, out var heat) && heat.Length == vertices.Length)
         {
            for (int i = 0; i < vertices.Length; i++)
            {
               var vertex = vertices[i];
               vertex.Value = heat[i];
               // The modified copy is written back, which matters when the vertex element is a
               // value type.
               vertices[i] = vertex;
            }
            // The buffers are refilled so the edited vertex values reach the renderer.
            set.FillBuffers();
            set.GrayscaleOnTexture = true;
            set.LookupTextureID = HeatMapTextureID.Value;
         }
         else
         {
            for (int i = 0; i < vertices.Length; i++)
            {
               var vertex = vertices[i];
               vertex.Value = -1f;
               vertices[i] = vertex;
            }
            set.FillBuffers();
         }
      }
   }
}
