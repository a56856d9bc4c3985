/*
 * Deforms a gingiva mesh so that it follows teeth that are moved in the scene. AddTooth records,
 * for each tooth, the gingiva vertices it controls, their positions at registration and the
 * inverse of the tooth's transform at that moment. BeginAsync opens a deformation session in the
 * core library, and ProcessAsync moves the control points by each tooth's motion since
 * registration and applies the deformed vertices returned by the core. EndAsync closes the
 * session. BeginAsync must run before ProcessAsync, since ProcessAsync returns early while the
 * deformation index is invalid.
 */
using Core3D_WinRT;
using Dental.Utils;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using Vortice.Mathematics;

namespace Dental.VisLib.Renderer;

public class GingivaDeformer
{
    public const int InvalidDeformationIndex = -1;

    private readonly DentalMeshRenderer _gingiva;
    /// <summary>
    /// The per-tooth lists below are parallel: the entry at a tooth's index in _toothToIndex
    /// belongs to that tooth in every list.
    /// </summary>
    private readonly List<List<int>?> _controlIndices = [];
    private readonly List<List<Vector3>?> _controlPointsDeformed = [];
    private readonly List<Matrix4x4> _controlPointsInitialMs = [];
    private readonly List<List<Vector3>?> _controlPointsOriginal = [];
    private readonly List<List<int>?> _roiIndices = [];
    private readonly List<EditableMeshRenderer> _teeth = [];
    private readonly Dictionary<eDentalObject, int> _toothToIndex = [];
    private readonly Teeth _teethset;

    /// <summary>
    /// Read when each tooth is added, so it must be set before AddTooth; a null value contributes
    /// no region vertices in BeginAsync.
    /// </summary>
    public List<int>? ROIIndices;

    private int _deformationIndex = InvalidDeformationIndex;

    public GingivaDeformer(DentalMeshRenderer gingiva, Teeth teethset) => (_gingiva, _teethset) = (gingiva, teethset);

    public void AddTooth(EditableMeshRenderer t)
    {
        // Check
        if (null == t.ControlIndices) return;

        // Add tooth
        _toothToIndex.Add(t.CurrentDentalObject, _toothToIndex.Count);
        _controlIndices.Add(t.ControlIndices);
        _roiIndices.Add(ROIIndices);

        // Get VertexBuffer
        var vertices = _gingiva.ExtVertices;

        // Get control points
        var controlPoints = t.ControlIndices.Select(cv => vertices[cv].Position).ToList();
        // The original and deformed lists start as the same list instance. ProcessAsync replaces
        // the deformed entry instead of changing it, so the original positions are kept.
        _controlPointsOriginal.Add(controlPoints);

        // IsSet
        _controlPointsDeformed.Add(controlPoints);

        // Get inverted matrix
        _controlPointsInitialMs.Add(t.GetTransform().InvertM());

        // Set gingiva controller
        t.GingivaDeformController = this;

        // Store
        _teeth.Add(t);
    }

    public bool HasTooth(EditableMeshRenderer t)
        => _teeth.Any(r => r == t);

    public async Task BeginAsync()
    {
        // Check
        if (null == _controlIndices || 0 == _controlIndices.Count) return;
        if (null == _roiIndices || 0 == _roiIndices.Count) return;

        // Control vertices are flattened tooth by tooth in registration order. The target points
        // built in ProcessAsync follow the same order, which the core relies on to pair them.
        var ctrVertices = _controlIndices.SelectMany(l => l).ToArray();
        var roiVertices = _roiIndices.SelectMany(l => l ?? Enumerable.Empty<int>()).ToArray();

        // Begin
        var source = _gingiva.CurrentDentalObject;
        var newDeformationIndex = await new DispatchedParallelTaskS<int>(t =>
        {
            // Execute
            if (t.FailTaskIf(
                API.beginDeformMesh((ulong)source, ctrVertices, roiVertices, out var i),
                "beginDeformMesh", source))
                return;

            // SetResult
            t.SetTaskResult(i);
        },
        inputsRW: [source]).WaitUntilFinishedAndGetResult();

        // Store
        var oldDeformationIndex = Interlocked.Exchange(ref _deformationIndex, newDeformationIndex ?? InvalidDeformationIndex);

        // Check result
        if (newDeformationIndex is int && InvalidDeformationIndex == oldDeformationIndex)
        {
            // HACK: Refresh teeth to disable styling of gingiva
            foreach (var t in _teeth)
            {
                t.CurrentToolObject = eToolObject.DeformationTrajectory;
                await t.RefreshToStyle(new());
            }
        }
    }

    public async Task ProcessAsync(IEnumerable<EditableMeshRenderer> teeth, bool cancellable = true)
    {
        // Check
        var defIndex = _deformationIndex;
        if (InvalidDeformationIndex == defIndex) return;

        // Create matrices
        var invGingivaM = _gingiva.VisibleWorld.InvertM();

        // Pin other teeth to their center in case of a symmetric deformation
        if (_teethset.Symmetry.Value)
        {
            var set = new HashSet<EditableMeshRenderer>();
            foreach (var tooth in teeth)
            {
                if (tooth is null) continue;
                set.Add(tooth);
                var mt = _teethset.GetMirrorOf(tooth);
                if (null != mt) set.Add(mt);
            }
            teeth = [.. set];
        }

        // Adjust control points of teeth
        var inDefaultState = true;
        foreach (var t in teeth)
        {
            // Check
            if (!_teeth.Contains(t)) continue;
            if (t.CurrentDentalObject.IsNull()) continue;

            // Get index of tooth
            var toothIndex = _toothToIndex[t.CurrentDentalObject];

            // Process matrices
            var m = _controlPointsInitialMs[toothIndex] * t.VisibleWorld * invGingivaM;
            // Any element differing from the identity by 1e-5 or more counts as moved. If no tooth
            // is processed, the flag stays true.
            if ((m - Matrix4x4.Identity).Absolute().Max() >= 1e-5f)
              inDefaultState = false;

            // Map control points
            _controlPointsDeformed[toothIndex] = _controlPointsOriginal[toothIndex]
                .Select(p => Vector4.Transform(new Vector4(p, 1.0f), m).XYZ()).ToList();
        }

        // Create target points
        var pointArray = _controlPointsDeformed
            .SelectMany(l => l).SelectMany(p => p.ToArray()).ToArray();

        // Deform
        var task = new DispatchedParallelTaskC<VertexData?>(t =>
        {
            // Execute
            if (t.FailTaskIf(API.deformMesh(defIndex, pointArray, out var vd), "deformMesh"))
                return;

            // SetResult
            t.SetTaskResult(vd);
        },
        cancellationID: cancellable ? "GingivaDeformer" + defIndex : null);

        // Replace everything
        if (await task.WaitUntilFinishedAndGetResultEx() is { } vd)
            _gingiva.UpdateVertexBuffer(vd, false);

        // Reset colors
        if (inDefaultState)
            _gingiva.ResetVertexColors();
    }

    public async Task EndAsync()
    {
        // End
        var defIndex = Interlocked.Exchange(ref _deformationIndex, InvalidDeformationIndex);
        // The atomic swap means only the first of several EndAsync calls reaches the core; later
        // calls see the invalid index and return.
        if (InvalidDeformationIndex == defIndex) return;

        var task1 = new DispatchedParallelTask(t =>
        {
            t.PreventFetching = true;
            t.FailTaskIf(API.endDeformMesh(defIndex), "endDeformMesh", _gingiva.CurrentDentalObject);

        }, inputsRW: [_gingiva.CurrentDentalObject]);
        await task1.WaitUntilFinished();

        // Refresh gingiva
        await (_gingiva?.RefreshMeshFromCoreAsync()).AwaitIfNonNull();

        // HACK: Set enabled again
        foreach (var t in _teeth)
        {
            // HACK: Refresh teeth to enable styling of gingiva
            t.CurrentToolObject = eToolObject.None;
            await t.RefreshToStyle(new());
        }
    }

    public RendererBase Renderer => _gingiva;

    public void AfterRestoration(bool resetUJ, bool resetLJ)
    {
        if ((resetUJ && _gingiva.CurrentDentalObject.IsUpper()) ||
            (resetLJ && _gingiva.CurrentDentalObject.IsLower()))
        {
            var white = new Color(Colors.White);

            // Operate on buffer
            var vertices = _gingiva.ExtVertices;
            // Each element is read, changed and written back, so the change reaches the array even
            // when the vertex type is a value type. FillBuffers then pushes the recoloured
            // vertices to the renderer.
            for (var i = 0; i < vertices.Length; ++i)
            {
                var v = vertices[i];
                v.Color = white;
                vertices[i] = v;
            }

            _gingiva.FillBuffers();
        }
    }
}
