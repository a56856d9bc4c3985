/*
 * Describes a layered print file as sections that each write their fields through WriteInBigEndian
 * in a fixed order. There is a header of print settings, a layer header carrying the layer count,
 * and per-layer definitions carrying resolution and an encoded data size. Each section is written
 * by its own Export call, and the Thumbnail bytes and layer Data have no Export here.
 */
using Dental.CAD.Logic.PrSt.FileFormats;

namespace Dental.CAD.Logic.PrSt
{
    public class PhotonSFile
    {
        public class HeaderSection : ExportableData
        {
            public uint Unknown1 { get; set; } = 0x02;
            public ushort Unknown2 { get; set; } = 49;
            public double PixelSize { get; set; }
            public double LayerHeight { get; set; }
            public double NormalExposureTime { get; set; }
            public double UvLightOffTime { get; set; }
            public double BottomLayerExposureTime { get; set; }
            public UInt32 BottomLayersNum { get; set; }
            public double LiftHeight { get; set; }
            public double LiftSpeed { get; set; }
            public double DropSpeed { get; set; }
            public double Volume { get; set; }
            public UInt32 PreviewResolutionX { get; set; }
            public uint Unknown3 { get; set; } = 42;
            public uint PreviewResolutionY { get; set; }
            public uint Unknown4 { get; set; } = 10;
            /// <summary>
            /// Field order and types fix the layout: doubles and uints differ in width, so
            /// reordering or retyping a property moves every later field.
            /// </summary>
            public override void Export(BinaryWriter stream)
            {
                WriteInBigEndian(stream, Unknown1);
                WriteInBigEndian(stream, Unknown2);
                WriteInBigEndian(stream, PixelSize);
                WriteInBigEndian(stream, LayerHeight);
                WriteInBigEndian(stream, NormalExposureTime);
                WriteInBigEndian(stream, UvLightOffTime);
                WriteInBigEndian(stream, BottomLayerExposureTime);
                WriteInBigEndian(stream, BottomLayersNum);
                WriteInBigEndian(stream, LiftHeight);
                WriteInBigEndian(stream, LiftSpeed);
                WriteInBigEndian(stream, DropSpeed);
                WriteInBigEndian(stream, Volume);
                WriteInBigEndian(stream, PreviewResolutionX);
                WriteInBigEndian(stream, Unknown3);
                WriteInBigEndian(stream, PreviewResolutionY);
                WriteInBigEndian(stream, Unknown4);
            }
        }

        public class LayerHeaderSection : ExportableData
        {
            public List<LayerDefinitionSection> Layers;

            public override void Export(BinaryWriter stream)
            {
                // Only the count of Layers is written, and a null Layers list throws here.
                WriteInBigEndian(stream, (uint)Layers.Count);
            }
        }

        public class LayerDefinitionSection : ExportableData
        {
            public uint Unknown1 { get; set; } = 0x02be3c;
            public uint Unknown2 { get; set; } = 0;
            public uint Unknown3 { get; set; } = 0;
            public uint ResolutionX { get; set; } = 1440;
            public uint ResolutionY { get; set; } = 2560;

            private uint _dataSizeEncoded;
            /// <summary>
            /// The stored value is (size + 4) shifted left by 3, and the getter reverses it: 100 is
            /// stored as 832 and read back as 100. When size + 4 reaches 2^29 or more, the shift
            /// drops high bits and the value no longer round-trips.
            /// </summary>
            public uint DataSize
            {
                get => (_dataSizeEncoded >> 3) - 4;
                set => _dataSizeEncoded = value + 4 << 3;
            }

            public byte[] Data { get; set; }

            public uint Unknown5 { get; set; } = 0xa0055000;
            public override void Export(BinaryWriter stream)
            {
                WriteInBigEndian(stream, Unknown1);
                WriteInBigEndian(stream, Unknown2);
                WriteInBigEndian(stream, Unknown3);
                WriteInBigEndian(stream, ResolutionX);
                WriteInBigEndian(stream, ResolutionY);
                // The encoded size is written rather than DataSize, and the Data bytes themselves
                // are not written.
                WriteInBigEndian(stream, _dataSizeEncoded);
                WriteInBigEndian(stream, Unknown5);
            }
        }

        /// <summary>
        /// These match LayerDefinitionSection's default resolution of 1440 by 2560.
        /// </summary>
        public const int SupportedResX = 1440;
        public const int SupportedResY = 2560;

        public HeaderSection Header { get; } = new HeaderSection();
        public LayerHeaderSection LayerHeader { get; } = new LayerHeaderSection();
        public byte[] Thumbnail;
    }
}
