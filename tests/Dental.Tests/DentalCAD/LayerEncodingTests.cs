namespace Dental.Tests.DentalCAD;

using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Logic.PrSt.FileFormats;
using Xunit;

/// <summary>The layer encoders and the CTB writer that the self-slicing print exports rest on.</summary>
public class LayerEncodingTests
{
    /// <summary>A layer of 200 white, 3 grey and 1 black pixel.</summary>
    private static readonly byte[] Layer = Enumerable.Repeat((byte)255, 200).Concat(new byte[] { 128, 128, 128, 0 }).ToArray();

    public static IEnumerable<object[]> Encoders() => new[]
    {
        // ctb/cbddlp: 7-bit grey, bit 0x80 when a count follows; 200 takes the two-byte count 0x80 0xC8.
        new object[] { "ctb", new byte[] { 0xFF, 0x80, 0xC8, 0xC0, 0x03, 0x00 } },
        // pw0: black and white as 12-bit counted words, grey levels as one byte with a 4-bit count.
        new object[] { "pw0", new byte[] { 0xF0, 0xC8, 0x83, 0x00, 0x01 } },
    };

    [Theory]
    [MemberData(nameof(Encoders))]
    public void LayerRunsAreEncoded(string format, byte[] expected)
    {
        var encoded = format == "ctb" ? ChituboxHelper.EncodeCtb(Layer, 0, 0) : PhotonWorkshopHelper.EncodeSingleLayerPw0(Layer);

        Assert.Equal(expected, encoded);
    }

    /// <summary>Encrypted CTB scrambles each layer with a keystream from the key and the layer index, advancing every 4 bytes.</summary>
    [Fact]
    public void EncryptedCtbLayerIsScrambledPerLayer()
    {
        Assert.Equal(new byte[] { 0x3C, 0x5B, 0xD8, 0xA8, 0x91, 0xDD }, ChituboxHelper.EncodeCtb(Layer, 1, 0));
        Assert.NotEqual(ChituboxHelper.EncodeCtb(Layer, 1, 0), ChituboxHelper.EncodeCtb(Layer, 1, 1));
    }

    /// <summary>The written CTB file puts the machine name and every layer's data where the header and layer table point.</summary>
    [Fact]
    public void ChituboxFileIsWrittenAtItsOffsets()
    {
        var ctb = new ChituboxFile
        {
            Header = { Magic = 0x12FD0086 },
            MachineConfig = { MachineTypeString = "AB" },
            SmallPreview = { Data = new byte[3] },
            LargePreview = { Data = new byte[5] },
        };
        ctb.LayerTable.Add(new ChituboxFile.LayerHeaderSection { Data = new byte[] { 1, 2 } });
        ctb.LayerTable.Add(new ChituboxFile.LayerHeaderSection { Data = new byte[] { 3, 4, 5, 6 } });

        var file = ChituboxHelper.Serialize(ctb);

        Assert.Equal(0x12FD0086u, BinaryPrimitives.ReadUInt32LittleEndian(file));
        Assert.Equal("AB", System.Text.Encoding.ASCII.GetString(file, (int)ctb.MachineConfig.MachineTypeOffset, 2));
        foreach (var layer in ctb.LayerTable)
            Assert.Equal(layer.Data, file.AsSpan((int)layer.DataOffset, (int)layer.DataLength).ToArray());
        Assert.Equal(400, file.Length);
    }
}
