using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;

namespace Dental.Utils.Logic
{
    /// <summary>
    /// This class provides some common methods used by different types of dental
    /// equipment to read or write DICOM files.
    /// </summary>
    public class DICOMBaseFileIO
    {
        private readonly List<DICOMElement> _dicomRoot = new List<DICOMElement>();

        public string Path { get; private set; } = string.Empty;

        public DICOMBaseFileIO()
        {
        }

        public async Task ImportAsync(string fileName)
        {
            // Path is set and the tree is cleared before reading. If reading fails, Path still
            // names the failed file and the elements read so far remain in DICOMRoot.
            Path = fileName;
            _dicomRoot.Clear();
            await ReadDICOMFileAsync(fileName);
        }

        public async Task ExportAsync(string fileName)
        {
            await WriteDICOMFileAsync(fileName);
        }

        protected void Clear()
        {
            _dicomRoot.Clear();
        }

        private static bool Is_VR_String(string s)
        {
            // Only the uppercase letters A–Z count, so an empty result from PeekString (past the
            // end) is treated as "no VR".
            return !string.IsNullOrEmpty(s) && s.All(c => c >= 'A' && c <= 'Z');
        }

        /// <summary>
        /// Returns an array of bytes of "length" size, starting from the file's
        /// position "position", the offset in the loaded file where to start the reading.
        /// After reading, the "position" counter is increased by "length".
        /// </summary>
        public static byte[] ReadArray(uint length, ref uint position, byte[] bytes)
        {
            try
            {
                // The sum is done in ulong so that it cannot wrap. For example, position
                // 0xFFFFFFF0 plus length 0x20 would wrap to 0x10 in uint and pass the check.
                if ((ulong)position + length > (ulong)bytes.Length)
                    throw new Exception($"DICOM Reader *** reading array of {length} bytes at " +
                                        $"{position} exceeds data length {bytes.Length}");

                byte[] values = new byte[length];

                for (uint i = 0; i < length; i++)
                    values[i] = bytes[(int)(i + position)];

                position += length;

                return values;
            }
            catch (IndexOutOfRangeException e)
            {
                throw new Exception($"DICOM Reader *** reading array at {position} caused {e}");
            }
        }

        /// <summary>
        /// Writes in the array of bytes "bytes" the first "length" bytes of "value"
        /// starting from the output file's position.
        /// </summary>
        private static void WriteArray(byte[] value, uint length, ref uint position,
            List<byte> bytes)
        {
            for (uint i = 0; i < length; i++)
                bytes.Add(value[i]);

            position += length;
        }

        /// <summary>
        /// Writes in the array of bytes "bytes" a sequence of length "length" containing
        /// the 0x00 byte, starting from the output file's position.
        /// </summary>
        private static void WriteNil(uint length, ref uint position, List<byte> bytes)
        {
            for (uint i = 0; i < length; i++)
                bytes.Add(0x00);

            position += length;
        }

        /// <summary>
        /// Returns a string of "length" size taken from the reading of an array of
        /// bytes starting from the file's position "position", the offset in the
        /// loaded file where to start the reading.
        /// After reading, the "position" counter is increased by "length".
        /// </summary>
        private static string ReadString(uint length, ref uint position, byte[] bytes)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                for (uint i = 0; i < length; i++)
                    sb.Append(Convert.ToChar(bytes[i + position]));

                position += length;

                return sb.ToString();
            }
            catch (IndexOutOfRangeException e)
            {
                throw new Exception($"DICOM Reader *** reading string at {position} caused " +
                                             $"{e}");
            }
        }

        /// <summary>
        /// Writes in the array of bytes "bytes" the first "length" characters of "value"
        /// starting from the output file's position.
        /// </summary>
        private static void WriteString(string value, uint length, ref uint position,
            List<byte> bytes)
        {
            for (int i = 0; i < length; i++)
                bytes.Add(Convert.ToByte(value[i]));

            position += length;
        }

        /// <summary>
        /// Returns an UInt32 taken from the reading of the array of bytes starting from
        /// the file's position "position", the offset in the loaded file where to
        /// start the reading.
        /// After reading, the "position" counter is increased by 4.
        /// </summary>
        public static uint ReadUInt32(ref uint position, byte[] bytes)
        {
            try
            {
                // Little-endian: the bytes 01 02 03 04 give 0x04030201.
                uint value = (uint)(bytes[position] + (bytes[position + 1] << 8) +
                                    (bytes[position + 2] << 16) + (bytes[position + 3] << 24));
                position += 4;

                return value;
            }
            catch (IndexOutOfRangeException e)
            {
                throw new Exception($"DICOM Reader *** reading uint32 at {position} caused " +
                                             $"{e}");
            }
        }

        /// <summary>
        /// Writes in the array of bytes "bytes" the UInt32 "value"
        /// starting from the output file's position.
        /// </summary>
        private static void WriteUInt32(uint value, ref uint position, List<byte> bytes)
        {
            bytes.Add((byte)(value & 0x000000FF));
            bytes.Add((byte)((value >> 8) & 0x000000FF));
            bytes.Add((byte)((value >> 16) & 0x000000FF));
            bytes.Add((byte)((value >> 24) & 0x000000FF));

            position += 4;
        }

        /// <summary>
        /// Returns an UInt16 taken from the reading of the array of bytes starting from
        /// the file's position "position", the offset in the loaded file where to
        /// start the reading.
        /// After reading, the "position" counter is increased by 2.
        /// </summary>
        private static ushort ReadUInt16(ref uint position, byte[] bytes)
        {
            try
            {
                ushort value = (ushort)(bytes[position] + (bytes[position + 1] << 8));
                position += 2;

                return value;
            }
            catch (IndexOutOfRangeException e)
            {
                throw new Exception($"DICOM Reader *** reading uint16 at {position} caused " +
                                             $"{e}");
            }
        }

        /// <summary>
        /// Writes in the array of bytes "bytes" the UInt16 "value"
        /// starting from the output file's position.
        /// </summary>
        private static void WriteUInt16(ushort value, ref uint position, List<byte> bytes)
        {
            bytes.Add((byte)(value & 0x00FF));
            bytes.Add((byte)((value >> 8) & 0x00FF));

            position += 2;
        }

        /// <summary>
        /// Returns a string of "length" size taken from the reading of a portion
        /// of the array of bytes, different from ReadString() because it takes
        /// "position" without increasing it and it does not check for file's length,
        /// but simply returns String.Empty if it was asked to read out of the file.
        /// </summary>
        private static string PeekString(uint length, uint position, byte[] bytes)
        {
            try
            {
                if ((position + length) >= bytes.Length)
                    return string.Empty;

                StringBuilder sb = new StringBuilder();

                for (uint i = 0; i < length; i++)
                    sb.Append(Convert.ToChar(bytes[i + position]));

                return sb.ToString();
            }
            catch (IndexOutOfRangeException e)
            {
                throw new Exception($"DICOM Reader *** peeking string at {position} caused " +
                                             $"{e}");
            }
        }

        /// <summary>
        /// Returns an UInt32, different from ReadUInt32() because it takes "position"
        /// without increasing it and it does not check for file's length, but simply
        /// returns 0 if it was asked to read out of the file.
        /// </summary>
        public static uint PeekUInt32(uint position, byte[] bytes)
        {
            try
            {
                if ((position + 3) >= bytes.Length)
                    return 0;

                return (uint)(bytes[position] + (bytes[position + 1] << 8) +
                              (bytes[position + 2] << 16) + (bytes[position + 3] << 24));
            }
            catch (IndexOutOfRangeException e)
            {
                throw new Exception($"DICOM Reader *** peeking uint32 at {position} caused " +
                                             $"{e}");
            }
        }

        // Public and protected interface
        public List<DICOMElement> DICOMRoot => _dicomRoot;

        /// <summary>
        /// Faster search funtion that looks only at root level. Throws an exception in all
        /// cases if the desired element is not found.
        /// </summary>
        protected List<DICOMElement> FindAtRoot(ushort group, ushort element)
        {
            List<DICOMElement> results = _dicomRoot.Where(node => node.Group == group &&
                node.Element == element).ToList();

            if (results.Count == 0)
                throw new Exception($"DICOM Reader *** seeking for ({group:X4},{element:X4}) without result");

            return results;
        }

        /// <summary>
        /// Returns a list of all DICOM elements, root or nested, of a specific Group and Element
        /// code. Throws an exception if no result found and throwException is true. 
        /// </summary>
        public List<DICOMElement> Find(ushort group, ushort element, bool throwException = true)
        {
            List<DICOMElement> results = new List<DICOMElement>();
            FindInternal(group, element, _dicomRoot, results);

            if (throwException && results.Count == 0)
                throw new Exception($"DICOM Reader *** seeking for ({group:X4},{element:X4}) without result");

            return results;
        }

        private static void FindInternal(ushort group, ushort element, IEnumerable<DICOMElement> nodesList, ICollection<DICOMElement> foundNodesList)
        {
            foreach (DICOMElement node in nodesList)
            {
                // The nested elements of a matching node are not searched, so matches inside a
                // match are not returned.
                if (node.Group == group && node.Element == element)
                    foundNodesList.Add(node);
                else
                    FindInternal(group, element, node.NestedElements, foundNodesList);
            }
        }

        /// <summary>
        /// Adds a DICOM Element at root level, throwing an exception if it is already
        /// present in the nodes tree.
        /// </summary>
        protected void Add(DICOMElement de)
        {
            // Duplicates are checked across the whole tree, not only at root level.
            List<DICOMElement> results = new List<DICOMElement>();
            FindInternal(de.Group, de.Element, _dicomRoot, results);
            
            if (results.Count != 0)
                throw new Exception($"DICOM Writer *** adding ({de.Group:X4},{de.Element:X4}) when it exists");
            
            _dicomRoot.Add(de);
        }

        protected void AddIfNotThere(DICOMElement de)
        {
            List<DICOMElement> results = new List<DICOMElement>();
            FindInternal(de.Group, de.Element, _dicomRoot, results);

            if (results.Count == 0)
                _dicomRoot.Add(de);
        }

        private async Task ReadDICOMFileAsync(string fileName)
        {
            byte[] fileBytes = await DataStorage.ReadAsBinaryRawAsync(fileName);
            // The first 128 bytes are a preamble and are skipped. The "DICM" marker must follow,
            // and a file shorter than 132 bytes makes ReadString throw.
            uint position = 128;

            if (ReadString(4, ref position, fileBytes) != "DICM")
                throw new Exception($"DICOM ({fileName}) *** Invalid file header");

            try
            {
                while (position < fileBytes.Length)
                    _dicomRoot.Add(ReadDICOMElement(ref position, fileBytes));
            }
            catch (Exception e)
            {
                RunningLog.Instance.WriteLine("Exception while reading DICOM\r\n{0}", e);
                throw;
            }
        }

        private static DICOMElement ReadDICOMElement(ref uint position, byte[] fileBytes)
        {
            ushort group = ReadUInt16(ref position, fileBytes);
            ushort element = ReadUInt16(ref position, fileBytes);

            string vr = PeekString(2, position, fileBytes);

            DICOMElement de;

            // These VRs have two VR bytes and two reserved bytes, then a 32-bit length, so the
            // position skips 4 bytes. Other uppercase VRs have a 16-bit length right after the VR.
            // Anything else is read as implicit VR: no VR and a 32-bit length.
            if (vr == "OB" || vr == "OW" || vr == "OF" || vr == "SQ" || vr == "UT" || vr == "UN")
            {
                position += 4;
                de = new DICOMElement(vr, group, element, ReadUInt32(ref position, fileBytes));
            }
            else if (Is_VR_String(vr))
            {
                position += 2;
                de = new DICOMElement(vr, group, element, ReadUInt16(ref position, fileBytes));
            }
            else
            {
                de = new DICOMElement(group, element, ReadUInt32(ref position, fileBytes));
            }

            // Read sequenced elements
            if (de.VR == "SQ")
            {
                if (de.Length == DICOMElement.UndefinedLength)
                {
                    de.InitializeData(0);

                    while (true)
                    {
                        uint tag = PeekUInt32(position, fileBytes);

                        // Tags are compared as little-endian UInt32 values. 0xE000FFFE is the
                        // (FFFE,E000) item tag, 0xE00DFFFE ends an item, and 0xE0DDFFFE ends a
                        // sequence. Each delimiter is followed by a 4-byte length, which is why 8
                        // bytes are skipped. Past the end PeekUInt32 gives 0, which lands in the
                        // "Invalid tag" branch.
                        if (tag == 0xE000FFFE) // We have an item.
                        {
                            position += 4;

                            uint iLength = ReadUInt32(ref position, fileBytes);

                            if (iLength == DICOMElement.UndefinedLength)
                            {
                                // Peek the next value until we have the item delimitation tag
                                while (PeekUInt32(position, fileBytes) != 0xE00DFFFE)
                                    de.AddNestedElement(ReadDICOMElement(ref position, fileBytes));

                                position += 8;
                            }
                            else
                            {
                                // A defined-length item is copied out and parsed with its own
                                // offset, starting at 0. Nested elements therefore cannot read
                                // past the item's bytes.
                                uint p = 0; // n-th element of that item.
                                byte[] b = ReadArray(iLength, ref position, fileBytes);

                                while (p < b.Length)
                                    de.AddNestedElement(ReadDICOMElement(ref p, b));
                            }
                        }
                        else if (tag == 0xE0DDFFFE) // Ended.
                        {
                            position += 8;

                            break;
                        }
                        else
                        {
                            throw new Exception("DICOM *** Invalid tag in sequence");
                        }
                    }
                }
                else
                {
                    uint p = 0; // n-th element of the sequence.
                    byte[] b = ReadArray(de.Length, ref position, fileBytes);

                    while (p < b.Length)
                    {
                        if (PeekUInt32(p, b) == 0xE000FFFE) // We have an item.
                        {
                            p += 4;
                            uint iLength = ReadUInt32(ref p, b);

                            if (iLength == DICOMElement.UndefinedLength)
                            {
                                // Peek the next value until we have the item delimitation tag
                                while (PeekUInt32(p, b) != 0xE00DFFFE)
                                    de.AddNestedElement(ReadDICOMElement(ref p, b));

                                p += 8;
                            }
                            else
                            {
                                uint l = 0; // n-th element of that item.
                                byte[] o = ReadArray(iLength, ref p, b);

                                while (l < o.Length)
                                    de.AddNestedElement(ReadDICOMElement(ref l, o));
                            }
                        }
                        else
                        {
                            throw new Exception("DICOM *** Invalid tag in sequence");
                        }
                    }
                }
                
                de.InitializeData(0);
            }
            else if (de.Length == DICOMElement.UndefinedLength)
            {
                // "OB", "OW", "OF", "UT", or "UN" with undefined length
                uint i = 0;

                // With an undefined length the value is scanned byte by byte up to the sequence
                // delimiter. i ends as the value length. The end-of-data check stops the loop,
                // because past the end PeekUInt32 returns 0 and the delimiter would never be
                // found.
                while (PeekUInt32(i + position, fileBytes) != 0xE0DDFFFE)
                {
                    if ((ulong)position + i >= (ulong)fileBytes.Length)
                        throw new Exception($"DICOM Reader *** missing sequence delimiter after {position}");

                    i++;
                }

                de.CopyData(ReadArray(i, ref position, fileBytes));
                position += 8;
            }
            else
            {
                de.CopyData(ReadArray(de.Length, ref position, fileBytes));
            }

            de.UnpackImages();

            return de;
        }

        /// <summary>
        /// The (0002,0000) group length is set to the sum of ItemLength over the other root
        /// elements of group 2. This overwrites any value it held, such as the default 368. Find
        /// throws if the element is absent, so this must run after FillProperties.
        /// </summary>
        private void CorrectHeaderLength()
        {
            uint ll = (uint)_dicomRoot.Where(de => de.Group == 2).Where(de => de.Element > 0).
                Sum(de => (long)de.ItemLength);
            Find(0x0002, 0x0000)[0].UL = ll;
        }

        /// <summary>
        /// AddIfNotThere keeps any value already present, for example one read by ImportAsync.
        /// These defaults only fill in missing elements, and they remain in DICOMRoot after export.
        /// </summary>
        private void FillProperties()
        {
            DICOMElement de1 = new DICOMElement("UL", 0x0002, 0x0000, 0) { UL = 368 };
            AddIfNotThere(de1);

            DICOMElement de2 = new DICOMElement("OB", 0x0002, 0x0001, 2);
            de2.CopyData(new byte[2] { 0x00, 0x01 });
            AddIfNotThere(de2);

            DICOMElement de3 = new DICOMElement("UI", 0x0002, 0x0002, 0) { UI = "1.2.840.10008.5.1.4.1.1.2" };
            AddIfNotThere(de3);

            DICOMElement de5 = new DICOMElement("SH", 0x0002, 0x0013, 0) { SH = "VIVISECTION21" };
            AddIfNotThere(de5);

            DICOMElement de6 = new DICOMElement("AE", 0x0002, 0x0016, 0) { AE = "VIVISECTION21" };
            AddIfNotThere(de6);

            DICOMElement de7 = new DICOMElement("US", 0x0028, 0x0002, 0) { US = (ushort)(1) };
            AddIfNotThere(de7);

            DICOMElement de8 = new DICOMElement("US", 0x0028, 0x0101, 0) { US = (ushort)16 };
            AddIfNotThere(de8);

            DICOMElement de9 = new DICOMElement("US", 0x0028, 0x0102, 0) { US = (ushort)15 };
            AddIfNotThere(de9);

            DICOMElement de10 = new DICOMElement("US", 0x0028, 0x0103, 0) { US = (ushort)0 };
            AddIfNotThere(de10);
        }

        private async Task WriteDICOMFileAsync(string fileName)
        {
            List<byte> bytes = new List<byte>();
            uint position = 0;

            WriteNil(128, ref position, bytes);
            WriteString("DICM", 4, ref position, bytes);

            // This order is required. The defaults must exist before sorting and before the group
            // length is summed, and the elements are then written in sorted order. _dicomRoot
            // itself is changed by these calls.
            FillProperties();
            _dicomRoot.Sort();
            CorrectHeaderLength();
            
            foreach (DICOMElement de in _dicomRoot)
                WriteDICOMElement(de, ref position, bytes);

            await DataStorage.WriteFileAsync(fileName, bytes.ToArray());
        }

        private static void WriteDICOMElement(DICOMElement de, ref uint position,
            List<byte> fileBytes)
        {
            WriteUInt16(de.Group, ref position, fileBytes);
            WriteUInt16(de.Element, ref position, fileBytes);

            // An element with an empty VR is written as implicit VR: no VR bytes and a 32-bit
            // length from the default branch.
            if (!string.IsNullOrEmpty(de.VR))
                WriteString(de.VR, 2, ref position, fileBytes);

            // This must stay before the switch, because every branch writes de.Length.
            de.UpdateLength();

            switch (de.VR)
            {
                case "SQ":
                    // Two zero reserved bytes follow the SQ VR, as they do for OB, OW, OF, UT and
                    // UN.
                    WriteArray(new byte[2], 2, ref position, fileBytes);
                    WriteUInt32(de.Length, ref position, fileBytes);
                    int pointer = 0, index = 0;
                    // Every GroupBy consecutive nested elements form one item. Each item gets an
                    // item tag and a length equal to the sum of their ItemLength. The number of
                    // nested elements must be a multiple of GroupBy, or index + i runs past the
                    // list. No delimiters are written, so all lengths are explicit.
                    while (index < de.NestedElements.Count)
                    {
                        if (pointer == 0)
                        {
                            WriteUInt32(0xE000FFFE, ref position, fileBytes);
                            uint len = 0;

                            for (int i = 0; i < de.GroupBy; i++)
                                len += de.NestedElements[index + i].ItemLength;

                            WriteUInt32(len, ref position, fileBytes);
                        }

                        WriteDICOMElement(de.NestedElements[index], ref position, fileBytes);

                        pointer++;

                        if (pointer == de.GroupBy)
                            pointer = 0;

                        index++;
                    }
                    break;

                case "OB":
                case "OW":
                case "OF":
                case "UT":
                case "UN":
                    WriteArray(new byte[2], 2, ref position, fileBytes);
                    WriteUInt32(de.Length, ref position, fileBytes);
                    WriteArray(de.Data, de.Length, ref position, fileBytes);
                    break;
                default:
                    // The length is cast to 16 bits and truncated above 65535. For example, 70000
                    // is written as 4464 while 70000 data bytes follow.
                    if (Is_VR_String(de.VR))
                        WriteUInt16((ushort)de.Length, ref position, fileBytes);
                    else
                        WriteUInt32(de.Length, ref position, fileBytes);

                    WriteArray(de.Data, de.Length, ref position, fileBytes);
                    break;
            }
        }
    }
}
