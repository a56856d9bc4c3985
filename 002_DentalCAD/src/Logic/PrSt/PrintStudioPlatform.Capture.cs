/*
 * Renders a screenshot of a batch's generated bases and shells alongside an existing renderer, and
 * stores the image in a UI property as Base64 PNG text. The generated renderers and the given one
 * are framed by a single normalization matrix, turned 90 degrees about Y, and the capture is
 * limited to exactly those renderers. The stored value is null when the capture fails.
 */
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Renderers.Primitive;
using Newtonsoft.Json;
using System;
using System.Collections.Frozen;
using System.Linq;
using System.Numerics;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using FrozenStages = System.Tuple<float, float>;
using JsonIncludeAttribute = System.Text.Json.Serialization.JsonIncludeAttribute;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;
using Dental.Utils.Core;
using Dental.Utils.Graphics;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.Application3D;
using System.Collections.Concurrent;
using FenneMex;
using Dental.VisLib;

#pragma warning disable CS8602 // Dereference of a possibly null reference.

namespace Dental.CAD.Logic.PrSt
{
    public partial class PrintStudioPlatform : SerializedPropertyChangedBase, IPrintStudioChecked
    {
        async Task CaptureTo(Batch batch, string srcPath, UIPropertyC<string> dst, string cfg, CorelessMeshRenderer r, Matrix4x4 mBackup, D3DApplicationBase.ScreenshotSettings opt, D3DApp target)
        {
            // Bases and shells use the same config, source path and shift, and the shift falls
            // back to default when unset.
            var rs1 = await PrintStudioCore.GenBasesAsync(batch, cfg, srcPath, Shift.Value ?? default);

            var rs2 = await PrintStudioCore.GenShellsAsync(batch, cfg, srcPath, Shift.Value ?? default);

            // Restoring the backed-up matrix first makes the framing bounds use r's base pose, not
            // a transform left on it.
            r.World = mBackup;
            // The generated renderers, minus Atelier ones, and r are framed together, so all of
            // them share one view.
            var mx = RendererBase.GetNormalizationMatrix2DXY([.. rs1.Union(rs2).Where(r => r.CurrentToolObject is not eToolObject.Atelier), r]) *
                            Matrix4x4.CreateRotationY(float.DegreesToRadians(90));
            opt.OnlyRenderers.Clear();
            opt.OnlyRenderers.Add(r);
            // r's world is replaced by mx, while each generated renderer below keeps its own world
            // and then has mx applied after it.
            r.World = mx;

            foreach (var rs in rs1.Union(rs2))
            {
                if (rs.CurrentToolObject is eToolObject.Atelier) continue;
                rs.World = rs.World * mx;
                opt.OnlyRenderers.Add(rs);
            }

            // The PNG is encoded on a thread-pool thread.
            if (await target.CaptureScreenshotsAsync([opt]))
            {
                var bitmap = target.ConsumeLastCapturedImage();
                var png = await Task.Run(() => SoftwareImagePNG.FromImage(bitmap));
                dst.Set(png.EncodeAsBase64());
            }
            else
                dst.Set(null);

            // Every generated renderer is disposed here, Atelier ones included, even though those
            // were left out of the capture.
            foreach (var rs in rs1.Union(rs2))
                await rs.DisposeAsync();
        }
    }
}
