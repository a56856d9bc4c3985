/*
 * Models the sections of a Chitubox-style print file in memory and works out where each one sits
 * in the output. Each nested section class writes its fixed fields in order through a
 * BinaryWriter. Preview images and layer bitmaps are kept separately in Data arrays.
 * ComputeParameters walks the sections in file order and adds up their sizes to fill every offset
 * and length field that points at another block. It must run after all Data arrays and the machine
 * type string are set and before the sections are exported, or the offsets will not match the
 * bytes that follow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dental.CAD.Logic.PrSt
{
    public class ChituboxFile
    {
        /// <summary>
        /// The sections are get-only and created once, so callers fill them in place, for instance
        /// with nested object initializers, instead of replacing them.
        /// </summary>
        public HeaderSection Header { get; } = new();
        public PrintingConfigSection PrintingConfig { get; } = new();
        public MachineConfigSection MachineConfig { get; } = new();
        public PreviewSection LargePreview { get; } = new();
        public PreviewSection SmallPreview { get; } = new();
        /// <summary>
        /// Holds one entry per encoded layer. ComputeParameters reserves room for the headers by
        /// assuming every entry has the size of the first.
        /// </summary>
        public List<LayerHeaderSection> LayerTable { get; } = new();

        /// <summary>
        /// These values are written to HeaderSection.Magic to tell the two file variants apart, and
        /// the exporter picks one per FormatVariant.
        /// </summary>
        public enum FileTypes : UInt32
        {
            cbddlp = 0x12FD0019,
            ctb = 0x12FD0086
        }

        public const uint DefaultVersion = 2;
        public const uint DefaultSoftwareVersion = 17171200;
        /// <summary>
        /// Passed to the layer encoder only when writing the cbddlp variant.
        /// </summary>
        public const uint CbddlpMaxSequenceLength = 125;

        /// <summary>
        /// Offsets are assigned in this order: header, printing config, machine config, machine
        /// type string, small preview header and data, large preview header and data, all layer
        /// headers back to back, then each layer's data in list order. Example: if Size() matches
        /// what Export writes (112 bytes for the header, 60 for printing config, 76 for machine
        /// config) and the machine type is 7 ASCII bytes, then printing config lands at 112,
        /// machine config at 172, the machine type at 248 and the small preview header at 255.
        /// </summary>
        public void ComputeParameters()
        {
            var headerSectionSize = Header.Size();
            var printingConfigSectionSize = PrintingConfig.Size();
            var machineConfigSectionSize = MachineConfig.Size();
            var previewSectionSize = LargePreview.Size();
            var layerHeaderSectionSize = LayerTable.FirstOrDefault().Size();
            // The machine type is stored as raw ASCII bytes right after the machine config, and
            // its stored length is the encoded byte count.
            var machineTypeSectionSize = (uint)MachineConfig.GetEncodedMachineType().Length;
            // The preview lengths come from the Data arrays themselves, so both previews must
            // already hold their encoded images.
            var largePreviewSectionSize = (uint)SmallPreview.Data.Length;
            var smallPreviewSectionSize = (uint)LargePreview.Data.Length;

            uint currentOffsetInBytes = headerSectionSize;

            Header.PrintingConfigOffset = currentOffsetInBytes;
            Header.PrintingConfigLength = printingConfigSectionSize;
            currentOffsetInBytes += printingConfigSectionSize;

            Header.MachineConfigOffset = currentOffsetInBytes;
            Header.MachineConfigLength = machineConfigSectionSize;
            currentOffsetInBytes += machineConfigSectionSize;

            MachineConfig.MachineTypeOffset = currentOffsetInBytes;
            MachineConfig.MachineTypeLength = machineTypeSectionSize;
            currentOffsetInBytes += machineTypeSectionSize;

            // Each preview block is its header followed immediately by its pixel data, so
            // DataOffset points just past the header itself.
            Header.SmallPreviewOffset = currentOffsetInBytes;
            currentOffsetInBytes += previewSectionSize;
            SmallPreview.DataOffset = currentOffsetInBytes;
            SmallPreview.DataLength = largePreviewSectionSize;
            currentOffsetInBytes += largePreviewSectionSize;

            Header.LargePreviewOffset = currentOffsetInBytes;
            currentOffsetInBytes += previewSectionSize;
            LargePreview.DataOffset = currentOffsetInBytes;
            LargePreview.DataLength = smallPreviewSectionSize;
            currentOffsetInBytes += smallPreviewSectionSize;

            // Header.LayerTableCount is not touched here and keeps whatever the caller set.
            Header.LayerTableOffset = currentOffsetInBytes;
            // All layer headers are reserved before any layer data, so the first layer's data
            // starts right after the last header. For example, with 2 layers of 36-byte headers
            // starting at offset T, layer 0's data sits at T + 72.
            currentOffsetInBytes += (uint)LayerTable.Count * layerHeaderSectionSize;
            foreach (var layerHeaderSection in LayerTable)
            {
                // DataLength is overwritten from the actual array length, so any value set earlier
                // is discarded.
                layerHeaderSection.DataOffset = currentOffsetInBytes;
                uint size = (uint)layerHeaderSection.Data.Length;
                layerHeaderSection.DataLength = size;
                currentOffsetInBytes += size;
            }
        }

        #region Sections
        /// <summary>
        /// Fixed-size file header. Export writes 27 four-byte fields and two ushorts, 112 bytes in
        /// total, and ComputeParameters fills the offset fields.
        /// </summary>
        public class HeaderSection : FileFormats.ExportableData
        {
            public uint Magic { get; set; }
            public uint Version { get; set; } = DefaultVersion;
            public float BedSizeX { get; set; }
            public float BedSizeY { get; set; }
            public float BedSizeZ { get; set; }
            public uint Padding0 { get; set; }
            public uint Padding1 { get; set; }
            public float ModelHeight { get; set; }
            public float LayerHeight { get; set; }
            public float NormalExposure { get; set; }
            public float BottomExposure { get; set; }
            public float NormalLightOffTime { get; set; }
            public uint BottomLayerCount { get; set; }
            public uint ResolutionX { get; set; }
            public uint ResolutionY { get; set; }
            public uint LargePreviewOffset { get; set; }
            public uint LayerTableOffset { get; set; }
            public uint LayerTableCount { get; set; }
            public uint SmallPreviewOffset { get; set; }
            public uint PrintTime { get; set; }
            public uint Projection { get; set; }
            public uint PrintingConfigOffset { get; set; }
            public uint PrintingConfigLength { get; set; }
            public uint LevelSetCount { get; set; }
            public ushort NormalPwmLevel { get; set; }
            public ushort BottomPwmLevel { get; set; }
            /// <summary>
            /// The exporter also passes this key to the ctb layer encoder; it is 0 for cbddlp.
            /// </summary>
            public uint EncryptionKey { get; set; }
            public uint MachineConfigOffset { get; set; }
            public uint MachineConfigLength { get; set; }

            /// <summary>
            /// Field order here is the on-disk layout, so reordering a field or changing its type
            /// shifts every later byte.
            /// </summary>
            public override void Export(BinaryWriter stream)
            {
                stream.Write(Magic);
                stream.Write(Version);
                stream.Write(BedSizeX);
                stream.Write(BedSizeY);
                stream.Write(BedSizeZ);
                stream.Write(Padding0);
                stream.Write(Padding1);
                stream.Write(ModelHeight);
                stream.Write(LayerHeight);
                stream.Write(NormalExposure);
                stream.Write(BottomExposure);
                stream.Write(NormalLightOffTime);
                stream.Write(BottomLayerCount);
                stream.Write(ResolutionX);
                stream.Write(ResolutionY);
                stream.Write(LargePreviewOffset);
                stream.Write(LayerTableOffset);
                stream.Write(LayerTableCount);
                stream.Write(SmallPreviewOffset);
                stream.Write(PrintTime);
                stream.Write(Projection);
                stream.Write(PrintingConfigOffset);
                stream.Write(PrintingConfigLength);
                stream.Write(LevelSetCount);
                stream.Write(NormalPwmLevel);
                stream.Write(BottomPwmLevel);
                stream.Write(EncryptionKey);
                stream.Write(MachineConfigOffset);
                stream.Write(MachineConfigLength);
            }
        }
        /// <summary>
        /// Written at Header.PrintingConfigOffset; its 15 four-byte fields make 60 bytes.
        /// </summary>
        public class PrintingConfigSection : FileFormats.ExportableData
        {
            public float BottomLiftHeight { get; set; }
            public float BottomLiftSpeed { get; set; }
            public float NormalLiftHeight { get; set; }
            public float NormalLiftSpeed { get; set; }
            public float RetractSpeed { get; set; }
            public float ResinVolume { get; set; }
            public float ResinMass { get; set; }
            public float ResinCost { get; set; }
            public float BottomLightOffTime { get; set; }
            public float NormalLightOffTime { get; set; }
            public uint BottomLayerCount { get; set; }
            public uint Padding0 { get; set; }
            public uint Padding1 { get; set; }
            public uint Padding2 { get; set; }
            public uint Padding3 { get; set; }

            public override void Export(BinaryWriter stream)
            {
                stream.Write(BottomLiftHeight);
                stream.Write(BottomLiftSpeed);
                stream.Write(NormalLiftHeight);
                stream.Write(NormalLiftSpeed);
                stream.Write(RetractSpeed);
                stream.Write(ResinVolume);
                stream.Write(ResinMass);
                stream.Write(ResinCost);
                stream.Write(BottomLightOffTime);
                stream.Write(NormalLightOffTime);
                stream.Write(BottomLayerCount);
                stream.Write(Padding0);
                stream.Write(Padding1);
                stream.Write(Padding2);
                stream.Write(Padding3);
            }
        }
        /// <summary>
        /// Machine config block of 19 four-byte fields (76 bytes). In the file it is followed by
        /// the machine type string at MachineTypeOffset.
        /// </summary>
        public class MachineConfigSection : FileFormats.ExportableData
        {
            public uint Zeroes0 { get; set; }
            public uint Zeroes1 { get; set; }
            public uint Zeroes2 { get; set; }
            public uint Zeroes3 { get; set; }
            public uint Zeroes4 { get; set; }
            public uint Zeroes5 { get; set; }
            public uint Zeroes6 { get; set; }
            public uint MachineTypeOffset { get; set; }
            public uint MachineTypeLength { get; set; }
            public uint EncryptionMode { get; set; }
            public uint MysteriousId { get; set; }
            public uint AntiAliasingLevel { get; set; }
            public uint Padding0 { get; set; }
            public uint Padding1 { get; set; }
            public uint Padding2 { get; set; }
            public uint Padding3 { get; set; }
            public uint Padding4 { get; set; }
            public uint SoftwareVersion { get; set; } = DefaultSoftwareVersion;
            /// <summary>
            /// SoftwareVersion and Unknown have defaults, so both are written even if the caller
            /// never sets them.
            /// </summary>
            public uint Unknown { get; set; } = 512;

            public string MachineTypeString { get; set; }
            /// <summary>
            /// ASCII encoding replaces characters outside the 7-bit range with '?', and the
            /// resulting array's length is what ComputeParameters stores as MachineTypeLength.
            /// </summary>
            public byte[] GetEncodedMachineType() => System.Text.Encoding.ASCII.GetBytes(MachineTypeString);

            /// <summary>
            /// SoftwareVersion and Unknown are written before the five padding fields, so the byte
            /// order differs from the declaration order. This export order is what ends up in the
            /// file.
            /// </summary>
            public override void Export(BinaryWriter stream)
            {
                stream.Write(Zeroes0);
                stream.Write(Zeroes1);
                stream.Write(Zeroes2);
                stream.Write(Zeroes3);
                stream.Write(Zeroes4);
                stream.Write(Zeroes5);
                stream.Write(Zeroes6);
                stream.Write(MachineTypeOffset);
                stream.Write(MachineTypeLength);
                stream.Write(EncryptionMode);
                stream.Write(MysteriousId);
                stream.Write(AntiAliasingLevel);
                stream.Write(SoftwareVersion);
                stream.Write(Unknown);
                stream.Write(Padding0);
                stream.Write(Padding1);
                stream.Write(Padding2);
                stream.Write(Padding3);
                stream.Write(Padding4);
            }
        }
        /// <summary>
        /// Preview header of 32 bytes. Export writes only these fields, and the encoded image in
        /// Data is placed at DataOffset.
        /// </summary>
        public class PreviewSection : FileFormats.ExportableData
        {
            public uint SizeX { get; set; }
            public uint SizeY { get; set; }
            public uint DataOffset { get; set; }
            public uint DataLength { get; set; }
            public uint Padding0 { get; set; }
            public uint Padding1 { get; set; }
            public uint Padding2 { get; set; }
            public uint Padding3 { get; set; }

            public byte[] Data { get; set; }

            public override void Export(BinaryWriter stream)
            {
                stream.Write(SizeX);
                stream.Write(SizeY);
                stream.Write(DataOffset);
                stream.Write(DataLength);
                stream.Write(Padding0);
                stream.Write(Padding1);
                stream.Write(Padding2);
                stream.Write(Padding3);
            }
        }
        /// <summary>
        /// Per-layer header of 36 bytes. Export writes only these nine fields, and the encoded
        /// layer bitmap in Data is found through DataOffset and DataLength.
        /// </summary>
        public class LayerHeaderSection : FileFormats.ExportableData
        {
            public float ZPosition { get; set; }
            public float ExposureTime { get; set; }
            public float LightOffTime { get; set; }
            public uint DataOffset { get; set; }
            public uint DataLength { get; set; }
            public uint Padding0 { get; set; }
            public uint Padding1 { get; set; }
            public uint Padding2 { get; set; }
            public uint Padding3 { get; set; }

            public byte[] Data { get; set; }

            public override void Export(BinaryWriter stream)
            {
                stream.Write(ZPosition);
                stream.Write(ExposureTime);
                stream.Write(LightOffTime);
                stream.Write(DataOffset);
                stream.Write(DataLength);
                stream.Write(Padding0);
                stream.Write(Padding1);
                stream.Write(Padding2);
                stream.Write(Padding3);
            }
        }
    }
    #endregion
}
