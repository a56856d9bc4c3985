namespace Dental.Tests.DentalCAD;

using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Logic.PrSt.FileFormats;
using Xunit;

public class PrintFileTests
{
    /// <summary>A Photon S file from two layers: big-endian header, thumbnail, layer count, then each layer's entry and data.</summary>
    [Fact]
    public void PhotonSFileHoldsSettingsAndLayers()
    {
        var dark = new byte[6];
        var lit = Enumerable.Repeat((byte)255, 6).ToArray();
        var photon = new PhotonSFile
        {
            Header = { PixelSize = 0.05, LayerHeight = 0.1, BottomLayersNum = 3, PreviewResolutionX = 2, PreviewResolutionY = 1 },
            LayerHeader = { Layers = new List<PhotonSFile.LayerDefinitionSection>() },
            Thumbnail = new byte[] { 7, 8, 9 },
        };
        foreach (var image in new[] { dark, lit })
        {
            var data = PhotonSFileHelper.EncodeLayer(image);
            photon.LayerHeader.Layers.Add(new PhotonSFile.LayerDefinitionSection { ResolutionX = 3, ResolutionY = 2, DataSize = (uint)data.Length, Data = data });
        }

        var file = PhotonSFileHelper.Serialize(photon).AsSpan();

        Assert.Equal(2u, BinaryPrimitives.ReadUInt32BigEndian(file));
        Assert.Equal(49, BinaryPrimitives.ReadUInt16BigEndian(file[4..]));
        Assert.Equal(0.05, BinaryPrimitives.ReadDoubleBigEndian(file[6..]));
        Assert.Equal(0.1, BinaryPrimitives.ReadDoubleBigEndian(file[14..]));
        Assert.Equal(3u, BinaryPrimitives.ReadUInt32BigEndian(file[46..]));
        const int header = 98;
        Assert.Equal(new byte[] { 7, 8, 9 }, file.Slice(header, 3).ToArray());
        Assert.Equal(2u, BinaryPrimitives.ReadUInt32BigEndian(file[(header + 3)..]));
        var layer = header + 7;
        // Each layer: seven big-endian words (resolution at 3 and 4, encoded size at 5), then one run byte.
        Assert.Equal(3u, BinaryPrimitives.ReadUInt32BigEndian(file[(layer + 12)..]));
        Assert.Equal(2u, BinaryPrimitives.ReadUInt32BigEndian(file[(layer + 16)..]));
        Assert.Equal((1u + 4) << 3, BinaryPrimitives.ReadUInt32BigEndian(file[(layer + 20)..]));
        Assert.Equal(0xA0, file[layer + 28]);
        Assert.Equal(0xA1, file[layer + 29 + 28]);
        Assert.Equal(layer + 2 * 29, file.Length);
    }

    /// <summary>Runs hold at most 128 pixels, their length minus one bit-reversed in bits 7..1; only the top pixel bit counts.</summary>
    [Fact]
    public void PhotonSLayerRunsSplitAt128Pixels()
    {
        var image = Enumerable.Repeat((byte)127, 130).Concat(new byte[] { 128, 200 }).ToArray();

        Assert.Equal(new byte[] { 0xFE, 0x80, 0x81 }, PhotonSFileHelper.EncodeLayer(image));
        Assert.Equal(5u, new PhotonSFile.LayerDefinitionSection { DataSize = 5 }.DataSize);
        Assert.Throws<InvalidOperationException>(() => PhotonSFileHelper.EncodeLayer(Array.Empty<byte>()));
    }

    /// <summary>A CTB/CBDDLP file lays its sections back to back: 112-byte header, print and machine settings, machine name, previews, layer table, layer data.</summary>
    [Fact]
    public void ChituboxFileLaysSectionsBackToBack()
    {
        var ctb = new ChituboxFile
        {
            MachineConfig = { MachineTypeString = "AB" },
            SmallPreview = { Data = new byte[3] },
            LargePreview = { Data = new byte[5] },
        };
        ctb.LayerTable.Add(new ChituboxFile.LayerHeaderSection { Data = new byte[2] });
        ctb.LayerTable.Add(new ChituboxFile.LayerHeaderSection { Data = new byte[4] });

        ctb.ComputeParameters();

        Assert.Equal((112u, 60u), (ctb.Header.PrintingConfigOffset, ctb.Header.PrintingConfigLength));
        Assert.Equal((172u, 76u), (ctb.Header.MachineConfigOffset, ctb.Header.MachineConfigLength));
        Assert.Equal((248u, 2u), (ctb.MachineConfig.MachineTypeOffset, ctb.MachineConfig.MachineTypeLength));
        Assert.Equal((250u, 282u, 3u), (ctb.Header.SmallPreviewOffset, ctb.SmallPreview.DataOffset, ctb.SmallPreview.DataLength));
        Assert.Equal((285u, 317u, 5u), (ctb.Header.LargePreviewOffset, ctb.LargePreview.DataOffset, ctb.LargePreview.DataLength));
        Assert.Equal(322u, ctb.Header.LayerTableOffset);
        // Two 36-byte layer entries, then the layer data in table order.
        Assert.Equal((394u, 2u), (ctb.LayerTable[0].DataOffset, ctb.LayerTable[0].DataLength));
        Assert.Equal((396u, 4u), (ctb.LayerTable[1].DataOffset, ctb.LayerTable[1].DataLength));
    }

    /// <summary>A job card as the press service hands it back: platforms with their attributes and the rings on each.</summary>
    [Fact]
    public void JobCardReadsPlatformsAndRings()
    {
        const string xml = "<JobCard Version=\"2.0\"><Platforms><Platform name=\"P1\" material=\"M\" manufacturer=\"X\" size=\"60\">"
            + "<Rings><Ring id=\"r1\" color=\"red\" /><Ring id=\"r2\" color=\"blue\" /></Rings></Platform></Platforms></JobCard>";

        var card = (JobCardXML)new XmlSerializer(typeof(JobCardXML)).Deserialize(new StringReader(xml))!;

        Assert.Equal("2.0", card.Version);
        var platform = Assert.Single(card.Platforms);
        Assert.Equal(("P1", "M", "X", "60"), (platform.Name, platform.Material, platform.Manufacturer, platform.Size));
        Assert.Equal(new[] { ("r1", "red"), ("r2", "blue") }, platform.Plungers.Select(r => (r.ID, r.Color)));
    }

    /// <summary>A Photon Workshop file from two layers: sections at the addresses the meta section names, each layer's record pointing at its run-length data.</summary>
    [Fact]
    public void PhotonWorkshopFileHoldsSectionsAndLayers()
    {
        var image = Enumerable.Repeat((byte)255, 3).Concat(Enumerable.Repeat((byte)0, 200)).ToArray();
        var layer = PhotonWorkshopHelper.EncodeLayer(image, 1);
        Assert.Equal(new byte[] { 0x83, 0x7F, 0x49 }, layer);

        var file = new PhotonWorkshopFile();
        file.Header.LayerHeight = 0.05f;
        file.Preview.Data = new byte[8];
        file.LayerImage.Data = new List<byte[]> { layer, new byte[] { 0x7F, 0x7F } };
        file.LayerDefinition.Layers.Add(new PhotonWorkshopFile.LayerParameters { ExposureTime = 2f });
        file.LayerDefinition.Layers.Add(new PhotonWorkshopFile.LayerParameters { ExposureTime = 3f });
        var bytes = PhotonWorkshopHelper.Serialize(file);

        Assert.Equal("ANYCUBIC", System.Text.Encoding.ASCII.GetString(bytes, 0, 8));
        uint U(int at) => BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(at));
        var header = (int)U(20);
        Assert.Equal("HEADER", System.Text.Encoding.ASCII.GetString(bytes, header, 6));
        Assert.Equal(0.05f, BitConverter.ToSingle(bytes, header + 12 + 4 + 4));
        var layerDef = (int)U(36);
        Assert.Equal("LAYERDEF", System.Text.Encoding.ASCII.GetString(bytes, layerDef, 8));
        // The preview's length counts everything after its mark and length field: three words and the pixels.
        var preview = (int)U(28);
        Assert.Equal((uint)(layerDef - preview - 16), U(preview + 12));
        Assert.Equal(2u, U(layerDef + 16));
        var second = layerDef + 20 + 32;
        Assert.Equal(3f, BitConverter.ToSingle(bytes, second + 16));
        Assert.Equal(layer, bytes.AsSpan((int)U(layerDef + 20), (int)U(layerDef + 24)).ToArray());
        Assert.Equal(bytes.Length, (int)(U(second) + U(second + 4)));
    }
}
