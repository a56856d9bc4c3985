/*
 * Draws a point cloud copied from raw memory into a GPU point-cloud buffer.
 * UpdatePointCloudBuffer, under GPULock, disposes the vertex, index and point-cloud buffers, then
 * uploads count points from src and requests a redraw. RegisterAsync initializes the renderer,
 * registers it with the target and applies a default style. Before each draw the target receives
 * the Snapshot id.
 */
using Dental.Utils;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using System.Threading.Tasks;

namespace Dental.VisLib.Renderer;
public class PointCloudRenderer : RendererBase
{
    private ulong _snapshot;
    private bool _requiresHighQuality = true;

    public PointCloudRenderer(D3DApp target) : base(target) => CurrentToolObject = eToolObject.NULL;

    public ulong Snapshot { get => _snapshot; set => _snapshot = value; }
    public bool RequiresHighQuality
    {
        get => _requiresHighQuality;
        set
        {
            // true turns off local transparency and makes PrefersZBufferPrefetching true; false
            // does the opposite.
            HasLocalTransparency = !value;
            _requiresHighQuality = value;
        }
    }
    protected override void DoRenderPossiblyTransparentParts()
    {
        Target!.UpdateSnapshotID(_snapshot);
        SetMatrixConversion();
        DrawBuffers();
    }
    public override bool RequireHeavyGPUComputations => true;

    public async Task RegisterAsync()
    {
        await InitRendererAsync(this);
        Target!.Register(this);
        await RefreshToStyle(new Style(), false);
    }
    public bool UpdatePointCloudBuffer(nint src, long count)
    {
        lock (GPULock)
        {
            VertexBuffer?.Dispose();
            VertexBuffer = null;

            IndexBuffer?.Dispose();
            IndexBuffer = null;

            PointCloudBuffer?.Dispose();
            PointCloudBuffer = null;

            // All buffers are already gone, so the update request makes the old cloud disappear;
            // the result is false.
            if (count == 0)
            {
                RequestUpdate();
                return false;
            }

            // A missing or invalid device leaves no buffers and returns false without requesting
            // an update.
            if (Target?.Device == null || Target.Device.Invalid) return false;
            PointCloudBuffer = new(Target.Device.IC, count);
            PointCloudBuffer.Upload(src, count);
            RequestUpdate();
            return true;
        }
    }

    protected override bool KeepHighlights() => true;

    public override bool PrefersZBufferPrefetching() => _requiresHighQuality;
}
