using Dental.VisLibPP.DirectX;
using Vortice.DXGI;
using Xunit;

namespace Dental.Tests.DentalVisLibPP;

/// <summary>
/// The memory the device counts for its textures.
/// </summary>
public class DeviceMemoryTests
{
    [Fact]
    public void BgraTextureCountsFourBytesAPixel()
    {
        Assert.Equal(4 * 256 * 256, DX_Device.FormatMemory(256 * 256, Format.B8G8R8A8_UNorm));
    }
}
