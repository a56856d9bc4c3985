/*
 * Runs one of three mesh checks on the element being edited, then paints the vertices the check
 * reports red and all others white. Each action reads EditingElement and runs a native detector in
 * a DispatchedParallelTaskC tied to that object's handle. It awaits the int[] result, fetches the
 * object's renderer, and refreshes its mesh from the core. It then recolors ExtVertices in two
 * passes before a single UpdateVertexBuffer call. The actions differ only in the detector and its
 * fixed threshold, so a completed run of one replaces the highlighting left by another.
 */
using System;
using System.Threading.Tasks;
using Dental.VisLib.Core;
using Dental.VisLib.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Renderers;
using Core3D_WinRT;
using Vortice.Mathematics;
using Dental.VisLib.Renderer;
using Colors = Vortice.Mathematics.Colors;
using Dental.CAD.Core;
using Dental.Utils.MVVM.RelayCommands;
using Dental.CAD.Manager;
using Dental.Utils.Core;
using Newtonsoft.Json;
using Dental.Utils;

namespace Dental.CAD.ViewModels;
public class FixMeshViewModel : SelectMeshViewModelBase
{
    #region ctor
    public FixMeshViewModel() : this(CtorArgs.Default) { }
    /// <summary>
    /// Each command is built from its own property name and bound to one detection method.
    /// </summary>
    public FixMeshViewModel(CtorArgs args) : base(args)
    {
        Action1Command = new AsyncRelayCommand(RCCA(nameof(Action1Command)), ActionDetectSelfIntersectionsAsync);
        Action2Command = new AsyncRelayCommand(RCCA(nameof(Action2Command)), ActionDetectSharpEdgesAsync);
        Action3Command = new AsyncRelayCommand(RCCA(nameof(Action3Command)), ActionDetectSpikesAsync);
    }
    #endregion //ctor

    #region public properties
    public IRelayCommand Action1Command { get; }
    public IRelayCommand Action2Command { get; }
    public IRelayCommand Action3Command { get; }
    #endregion

    #region private methods
    private async Task ActionDetectSelfIntersectionsAsync()
    {
        // EditingElement is read once, so the task and the renderer lookup use the same handle
        // across the awaits; with no element, the command does nothing.
        var editingElt = EditingElement;
        if (editingElt != null)
        {
            var dst = editingElt.ObjectHandle;
            // The detector runs off the UI thread; inputsR names the object it works on.
            var c1 = new DispatchedParallelTaskC<int[]>(t =>
            {
                // When FailTaskIf reports that the native call failed, the lambda returns before
                // SetTaskResult, so no index array is stored.
                if (t.FailTaskIf(API.detectMeshSelfIntersections((ulong)dst, out var pData, out var nData), nameof(API.detectMeshSelfIntersections), dst)) return;
                t.SetTaskResult(pData);
            }, inputsR: new eDentalObject[] { dst });

            var result = await c1.WaitUntilFinishedAndGetResult();

            var objRõ = await App.Current.D3DMain.FetchObjectAsync(dst);
            var mr = objRõ as DentalMeshRenderer;
            // The renderer's mesh is reloaded from the core before recoloring so ExtVertices
            // reflects the object the detector just ran on; if the fetched object is not a
            // DentalMeshRenderer, mr is null and nothing is awaited.
            await (mr?.RefreshMeshFromCoreAsync()).AwaitIfNonNull();

            // Recoloring needs both a result and a renderer; otherwise the existing colors are
            // left untouched.
            if (result != null && mr != null)
            {
                var vertices = mr.ExtVertices;
                var white = new Color((System.Numerics.Vector4)Colors.White);
                var red = new Color((System.Numerics.Vector4)Colors.Red);

                // Clear all vertex colors initially
                for (int i = 0; i < vertices.Length; i++)
                {
                    // The vertex is copied out, changed and stored back, which keeps the change in
                    // the array even when the vertex type is a struct.
                    var vertex = vertices[i];
                    vertex.Color = white;
                    vertices[i] = vertex;
                }

                // Set intersection vertices to red
                foreach (var vertexIndex in result)
                {
                    // Red is written after the white pass so flagged vertices keep it, and a
                    // repeated index just sets red twice; for a result of {3, 7}, vertices 3 and 7
                    // end red and every other vertex ends white.
                    var vertex = vertices[vertexIndex];
                    vertex.Color = red;
                    vertices[vertexIndex] = vertex;
                }

                // One buffer update after both passes sends the fully recolored array at once.
                mr.UpdateVertexBuffer();
            }
        }
    }
    
    private async Task ActionDetectSharpEdgesAsync()
    {
        var editingElt = EditingElement;
        if (editingElt != null)
        {
            var dst = editingElt.ObjectHandle;
            var c1 = new DispatchedParallelTaskC<int[]>(t =>
            {
                // This is a fixed value inside the task, not a user setting; changing it changes
                // which vertices the detector returns.
                float angleThreshold = 5.0f;
                if (t.FailTaskIf(API.detectSharpMeshEdges((ulong)dst, angleThreshold, out var pData, out var nData), nameof(API.detectSharpMeshEdges), dst)) return;
                t.SetTaskResult(pData);
            }, inputsR: new eDentalObject[] { dst });

            var result = await c1.WaitUntilFinishedAndGetResult();

            var objRõ = await App.Current.D3DMain.FetchObjectAsync(dst);
            var mr = objRõ as DentalMeshRenderer;
            // This is the same refresh-then-recolor sequence as the self-intersection action.
            await (mr?.RefreshMeshFromCoreAsync()).AwaitIfNonNull();

            if (result != null && mr != null)
            {
                var vertices = mr.ExtVertices;
                var white = new Color((System.Numerics.Vector4)Colors.White);
                var red = new Color((System.Numerics.Vector4)Colors.Red);

                // Clear all vertex colors initially
                for (int i = 0; i < vertices.Length; i++)
                {
                    var vertex = vertices[i];
                    vertex.Color = white;
                    vertices[i] = vertex;
                }

                // Set sharp edges to red
                foreach (var vertexIndex in result)
                {
                    var vertex = vertices[vertexIndex];
                    vertex.Color = red;
                    vertices[vertexIndex] = vertex;
                }

                mr.UpdateVertexBuffer();
            }
        }
    }

    private async Task ActionDetectSpikesAsync()
    {
        var editingElt = EditingElement;
        if (editingElt != null)
        {
            var dst = editingElt.ObjectHandle;
            var c1 = new DispatchedParallelTaskC<int[]>(t =>
            {
                // This fixed curvature limit is the only input that differs from the other two
                // detectors besides the API call itself.
                float curvatureThreshold = 0.5f;
                if (t.FailTaskIf(API.detectHighMeshCurvatures((ulong)dst, curvatureThreshold, out var pData, out var nData), nameof(API.detectHighMeshCurvatures), dst)) return;
                t.SetTaskResult(pData);
            }, inputsR: new eDentalObject[] { dst });

            var result = await c1.WaitUntilFinishedAndGetResult();

            var objRõ = await App.Current.D3DMain.FetchObjectAsync(dst);
            var mr = objRõ as DentalMeshRenderer;
            await (mr?.RefreshMeshFromCoreAsync()).AwaitIfNonNull();

            if (result != null && mr != null)
            {
                var vertices = mr.ExtVertices;
                var white = new Color((System.Numerics.Vector4)Colors.White);
                var red = new Color((System.Numerics.Vector4)Colors.Red);

                // Clear all vertex colors initially
                for (int i = 0; i < vertices.Length; i++)
                {
                    var vertex = vertices[i];
                    vertex.Color = white;
                    vertices[i] = vertex;
                }

                // Set high curvature areas to red
                foreach (var vertexIndex in result)
                {
                    var vertex = vertices[vertexIndex];
                    vertex.Color = red;
                    vertices[vertexIndex] = vertex;
                }

                // The array is pushed once after both passes, as in the other two actions.
                mr.UpdateVertexBuffer();
            }
        }
    }
    #endregion
}
