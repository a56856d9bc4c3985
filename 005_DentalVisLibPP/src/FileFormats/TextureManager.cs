/*
 * Loads textures through the device and caches them in the generic asynchronous GPU resource
 * manager, keyed by lower-cased path.
 */
using Dental.Utils.Core.IO;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX._2D;
using System.Threading.Tasks;

namespace Dental.VisLibPP.FileFormats;

public class TextureManager : AsyncGPUResourceManager<TextureRegisterItem, DX_Texture2D<int>>
{
    public TextureManager(D3DApp target, DX_Device device) : base(target, device, 32000)
    {
    }

    protected override async Task<bool> LoadAsyncNoLock(string fileName)
    {
        // A null texture means the load failed: nothing is registered and false is returned.
        var tex = await Device.LoadTextureAsync(fileName);
        if (tex == null)
        {
            return false;
        }

        var texItem = new TextureRegisterItem
        {
            Data            = tex,
            FileName        = fileName,
        };

        RegisterNoLock(texItem);
        return true;
    }

    protected override bool IsValidNoLock(TextureRegisterItem? resource)
    {
        if (resource == null)
        {
            return false;
        }

        // A valid texture is kept. An invalid one is disposed, which also disposes its texture,
        // before false is returned.
        if (!resource.Data!.Invalid)
        {
            return true;
        }

        resource.Dispose();
        return false;
    }
}

public class TextureRegisterItem : RegisterItem<DX_Texture2D<int>>
{
    /// <summary>
    /// Null and empty paths are returned unchanged. Any other path goes through PrependIfNotRooted
    /// and is then lower-cased to form the key.
    /// </summary>
    protected override string? FormatKey(string? path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return path;
        }

        path = Legacy.PrependIfNotRooted(path);
        path = path.ToLower();
        return path;
    }
}
