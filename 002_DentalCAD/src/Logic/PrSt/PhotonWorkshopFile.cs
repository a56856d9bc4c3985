namespace Dental.CAD.Logic.PrSt
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Dental.CAD.Logic.PrSt.FileFormats;
    using Dental.VisLibPP.Application3D;

    /// <summary>
    /// PhotonWorkshopFile
    /// </summary>
    public class PhotonWorkshopFile
    {
        /// <summary>
        /// MetaSection
        /// </summary>
        public class MetaSection : ExportableData
        {
            /// <summary>
            /// MarkName
            /// </summary>
            /// <value>ANYCUBIC</value>
            public string MarkName => "ANYCUBIC";

            /// <summary>
            /// DefaultVersion
            /// </summary>
            public const uint DefaultVersion = 1;

            /// <summary>
            /// DefaultArea
            /// </summary>
            public const uint DefaultArea = 4;

            /// <summary>
            /// Version
            /// </summary>
            public uint Version { get; set; } = DefaultVersion;

            /// <summary>
            /// Area
            /// </summary>
            public uint Area { get; set; } = DefaultArea;

            /// <summary>
            /// HeaderSectionAddress
            /// </summary>
            public uint HeaderSectionAddress { get; set; }

            /// <summary>
            /// Reserved0
            /// </summary>
            public uint Reserved0 => 0;

            /// <summary>
            /// PreviewSectionAddress
            /// </summary>
            public uint PreviewSectionAddress { get; set; }

            /// <summary>
            /// Reserved1
            /// </summary>
            public uint Reserved1 => 0;

            /// <summary>
            /// LayerDefSectionAddress
            /// </summary>
            public uint LayerDefSectionAddress { get; set; }

            /// <summary>
            /// Reserved2
            /// </summary>
            public uint Reserved2 => 0;

            /// <summary>
            /// LayersSectionAddress
            /// </summary>
            public uint LayersSectionAddress { get; set; }

            /// <summary>
            /// Export
            /// </summary>
            public override void Export(System.IO.BinaryWriter stream)
            {
                // Each section starts with its name padded or cut to MarkSize bytes, then
                // fixed-width fields in this exact order. Reordering these writes moves every
                // later offset.
                WriteString(stream, MarkName, MarkSize);
                stream.Write(Version);
                stream.Write(Area);
                // The address fields only hold what CompleteParameters has computed, so that call
                // has to happen before Export or they are written as 0.
                stream.Write(HeaderSectionAddress);
                stream.Write(Reserved0);
                stream.Write(PreviewSectionAddress);
                stream.Write(Reserved1);
                stream.Write(LayerDefSectionAddress);
                stream.Write(Reserved2);
                stream.Write(LayersSectionAddress);
            }
        }

        /// <summary>
        /// HeaderSection
        /// </summary>
        public class HeaderSection : ExportableData
        {
            /// <summary>
            /// MarkName
            /// </summary>
            /// <value>HEADER</value>
            public string MarkName => "HEADER";

            /// <summary>
            /// SectionLength
            /// </summary>
            public uint SectionLength { get; set; }

            /// <summary>
            /// PixelSize
            /// </summary>
            public float PixelSize { get; set; }

            /// <summary>
            /// LayerHeight
            /// </summary>
            public float LayerHeight { get; set; }

            /// <summary>
            /// NormalExposureTime
            /// </summary>
            public float NormalExposureTime { get; set; }

            /// <summary>
            /// UvLightOffTime
            /// </summary>
            public float UvLightOffTime { get; set; }

            /// <summary>
            /// BottomLayerExposureTime
            /// </summary>
            public float BottomLayerExposureTime { get; set; }

            /// <summary>
            /// BottomLayersNum
            /// </summary>
            public uint BottomLayersNum { get; set; }

            /// <summary>
            /// LiftHeight
            /// </summary>
            public float LiftHeight { get; set; }

            /// <summary>
            /// LiftSpeed
            /// </summary>
            public float LiftSpeed { get; set; }

            /// <summary>
            /// DropSpeed
            /// </summary>
            public float DropSpeed { get; set; }

            /// <summary>
            /// Volume
            /// </summary>
            public float Volume { get; set; }

            /// <summary>
            /// AntiAliasingGrade
            /// </summary>
            public uint AntiAliasingGrade { get; set; }

            /// <summary>
            /// ResolutionX
            /// </summary>
            public uint ResolutionX { get; set; }

            /// <summary>
            /// ResolutionY
            /// </summary>
            public uint ResolutionY { get; set; }

            /// <summary>
            /// Weight
            /// </summary>
            public float Weight { get; set; }

            /// <summary>
            /// Price
            /// </summary>
            public float Price { get; set; }

            /// <summary>
            /// ResinType
            /// </summary>
            public uint ResinType { get; set; }

            /// <summary>
            /// UseIndividualLayerParameters
            /// </summary>
            public uint UseIndividualLayerParameters { get; set; }

            /// <summary>
            /// Reserved0
            /// </summary>
            public uint Reserved0 => 0;

            /// <summary>
            /// Reserved1
            /// </summary>
            public uint Reserved1 => 0;

            /// <summary>
            /// Reserved2
            /// </summary>
            public uint Reserved2 => 0;

            /// <summary>
            /// Export
            /// </summary>
            public override void Export(System.IO.BinaryWriter stream)
            {
                // The fields after the mark and SectionLength are twenty 4-byte values, which is
                // why CompleteParameters sets SectionLength to 4 * 20.
                WriteString(stream, MarkName, MarkSize);
                stream.Write(SectionLength);
                stream.Write(PixelSize);
                stream.Write(LayerHeight);
                stream.Write(NormalExposureTime);
                stream.Write(UvLightOffTime);
                stream.Write(BottomLayerExposureTime);
                stream.Write(BottomLayersNum);
                stream.Write(LiftHeight);
                stream.Write(LiftSpeed);
                stream.Write(DropSpeed);
                stream.Write(Volume);
                stream.Write(AntiAliasingGrade);
                stream.Write(ResolutionX);
                stream.Write(ResolutionY);
                stream.Write(Weight);
                stream.Write(Price);
                stream.Write(ResinType);
                stream.Write(UseIndividualLayerParameters);
                stream.Write(Reserved0);
                stream.Write(Reserved1);
                stream.Write(Reserved2);
            }
        }

        /// <summary>
        /// PreviewSection
        /// </summary>
        public class PreviewSection : ExportableData
        {
            /// <summary>
            /// MarkName
            /// </summary>
            /// <value>PREVIEW</value>
            public string MarkName => "PREVIEW";

            /// <summary>
            /// SectionLength
            /// </summary>
            public uint SectionLength { get; set; }

            /// <summary>
            /// ResolutionX
            /// </summary>
            public uint ResolutionX { get; set; }

            /// <summary>
            /// DpiResolution
            /// </summary>
            public uint DpiResolution { get; set; }

            /// <summary>
            /// ResolutionY
            /// </summary>
            public uint ResolutionY { get; set; }

            /// <summary>
            /// DataSize
            /// </summary>
            public uint DataSize => ResolutionX * ResolutionY * 2;

            /// <summary>
            /// Data
            /// </summary>
            public byte[] Data { get; set; } = null;

            /// <summary>
            /// Export
            /// </summary>
            public override void Export(System.IO.BinaryWriter stream)
            {
                // Only the preview's fixed fields are written here. The pixel bytes in Data are
                // not part of this method, although CompleteParameters counts them in the preview
                // length.
                WriteString(stream, MarkName, MarkSize);
                stream.Write(SectionLength);
                stream.Write(ResolutionX);
                stream.Write(DpiResolution);
                stream.Write(ResolutionY);
            }
        }

        /// <summary>
        /// LayerParameters
        /// </summary>
        public class LayerParameters : ExportableData
        {
            /// <summary>
            /// Address
            /// </summary>
            public uint Address { get; set; }

            /// <summary>
            /// DataLength
            /// </summary>
            public uint DataLength { get; set; }

            /// <summary>
            /// LiftHeight
            /// </summary>
            public float LiftHeight { get; set; }

            /// <summary>
            /// LiftSpeed
            /// </summary>
            public float LiftSpeed { get; set; }

            /// <summary>
            /// ExposureTime
            /// </summary>
            public float ExposureTime { get; set; }

            /// <summary>
            /// LayerHeight
            /// </summary>
            public float LayerHeight { get; set; }

            /// <summary>
            /// NonZeroPixelCount
            /// </summary>
            public uint NonZeroPixelCount { get; set; }

            /// <summary>
            /// Reserved0
            /// </summary>
            public uint Reserved0 => 0;

            /// <summary>
            /// Export
            /// </summary>
            public override void Export(System.IO.BinaryWriter stream)
            {
                // One fixed-size record per layer. Its size is the stride CompleteParameters
                // multiplies by the layer count.
                stream.Write(Address);
                stream.Write(DataLength);
                stream.Write(LiftHeight);
                stream.Write(LiftSpeed);
                stream.Write(ExposureTime);
                stream.Write(LayerHeight);
                stream.Write(NonZeroPixelCount);
                stream.Write(Reserved0);
            }
        }

        /// <summary>
        /// LayerDefinitionSection
        /// </summary>
        public class LayerDefinitionSection : ExportableData
        {
            /// <summary>
            /// MarkName
            /// </summary>
            /// <value>LAYERDEF</value>
            public string MarkName => "LAYERDEF";

            /// <summary>
            /// SectionLength
            /// </summary>
            public uint SectionLength { get; set; }

            /// <summary>
            /// LayerCount
            /// </summary>
            public uint LayerCount => (uint)Layers.Count;

            /// <summary>
            /// Layers
            /// </summary>
            public List<LayerParameters> Layers = new List<LayerParameters>();

            /// <summary>
            /// Export
            /// </summary>
            /// <param name="stream"></param>
            public override void Export(System.IO.BinaryWriter stream)
            {
                // Only the mark, length and count are written here. The per-layer records follow
                // separately, one for each entry in Layers.
                WriteString(stream, MarkName, MarkSize);
                stream.Write(SectionLength);
                stream.Write(LayerCount);
            }
        }

        /// <summary>
        /// LayerImageSection
        /// </summary>
        public class LayerImageSection
        {
            /// <summary>
            /// Gets or sets the volume.
            /// </summary>
            /// <value>
            /// The volume.
            /// </value>
            public SlicingRequest Volume { get; set; }

            /// <summary>
            /// Gets or sets the data.
            /// </summary>
            /// <value>
            /// The data.
            /// </value>
            public List<byte[]> Data { get; set; }
        }

        /// <summary>
        /// Meta
        /// </summary>
        /// <value>
        /// The meta.
        /// </value>
        public MetaSection Meta { get; } = new MetaSection();

        /// <summary>
        /// Header
        /// </summary>
        /// <value>
        /// The header.
        /// </value>
        public HeaderSection Header { get; } = new HeaderSection();

        /// <summary>
        /// Preview
        /// </summary>
        /// <value>
        /// The preview.
        /// </value>
        public PreviewSection Preview { get; } = new PreviewSection();

        /// <summary>
        /// LayerDefinition
        /// </summary>
        /// <value>
        /// The layer definition.
        /// </value>
        public LayerDefinitionSection LayerDefinition { get; } = new LayerDefinitionSection();

        /// <summary>
        /// LayerImage
        /// </summary>
        /// <value>
        /// The layer image.
        /// </value>
        public LayerImageSection LayerImage { get; } = new LayerImageSection();

        /// <summary>
        /// Completes the parameters.
        /// </summary>
        public void CompleteParameters()
        {
            // Section addresses are absolute byte offsets from the file start, laid out as meta,
            // header, preview, layer definitions, then layer images back to back.
            uint metaLength = Meta.Size();
            uint headerLength = Header.Size();
            // Preview.Data must be set before this call. The preview length is its fixed fields
            // plus the raw pixel bytes.
            uint previewLength = Preview.Size() + (uint)Preview.Data.Length;
            // The record size is taken from the first layer, so at least one layer is needed, and
            // every record is assumed to be the same size.
            uint layerDefinitionParameterLength = LayerDefinition.Layers.FirstOrDefault().Size();
            // A layer definition is its own fixed fields plus LayerCount records. For example, 10
            // layers with 32-byte records add 320 bytes.
            uint layerDefinitionLength = LayerDefinition.Size() + LayerDefinition.LayerCount * layerDefinitionParameterLength;

            uint offset = 0x0;
            offset += metaLength;

            Meta.HeaderSectionAddress = offset;
            offset += headerLength;

            Meta.PreviewSectionAddress = offset;
            offset += previewLength;

            Meta.LayerDefSectionAddress = offset;
            offset += layerDefinitionLength;

            Meta.LayersSectionAddress = offset;
            // LayerImage.Data must have at least as many entries as LayerDefinition.Layers, in the
            // same order. Each layer's address is where the previous layer ended.
            for (int i = 0; i < LayerDefinition.Layers.Count; i++)
            {
                uint layerLength = (uint)LayerImage.Data[i].Length;

                LayerDefinition.Layers[i].Address = offset;
                LayerDefinition.Layers[i].DataLength = layerLength;
                offset += layerLength;
            }

            // SectionLength counts the bytes after the mark and the length field itself. The
            // header has twenty 4-byte fields after it.
            Header.SectionLength = 4 * 20;
            Preview.SectionLength = (4 * 3) + (uint)Preview.Data.Length;
            // The 4 covers the LayerCount field that comes before the records.
            LayerDefinition.SectionLength = 4 + (LayerDefinition.LayerCount * layerDefinitionParameterLength);
        }

        /// <summary>
        /// MarkSize
        /// </summary>
        public const byte MarkSize = 12;
    }
}
