using Dental.Utils.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Dental.Utils.Logic
{
    /// <summary>
    /// Describes keeps track of a DICOM element.
    /// </summary>
    public partial class DICOMElement : IComparable<DICOMElement>
    {
        public const uint UndefinedLength = 0xFFFFFFFF;

        public const uint ItemStart = 0xFFFEE000;
        public const uint ItemEnd = 0xFFFEE00D;

        public const uint BlockEnd = 0xFFFEE0DD;

        /// <summary>
        /// Type of element.
        /// </summary>
        public readonly ushort Element;

        /// <summary>
        /// Group of the element.
        /// </summary>
        public readonly ushort Group;

        private int _groupBy = 1;
        private byte[] _data = Array.Empty<byte>();

        private static readonly Dictionary<ulong, string> VRs;

        /// <summary>
        /// All nested elements in this element
        /// </summary>
        public readonly List<DICOMElement> NestedElements = new();

        public DICOMElement(ushort group, ushort element, uint length)
        {
            // An empty VR makes EnforceVR fill in the VR from the lookup tables.
            VR = string.Empty;

            Group = group;
            Element = element;

            Length = length;

            EnforceVR();
        }

        public DICOMElement(string vr, ushort group, ushort element, uint length)
        {
            VR = vr;

            Group = group;
            Element = element;

            Length = length;

            EnforceVR();
        }

        /// <summary>
        /// Order elements by group first and element second.
        /// </summary>
        /// <param name="other"></param>
        public int CompareTo(DICOMElement other)
        {
            // Sorting is by group and then by element, which gives ascending tag order. The VR and
            // the data are not compared.
            var result = Group.CompareTo(other.Group);
            if (result == 0)
            {
                return Element.CompareTo(other.Element);
            }

            return result;
        }

        public int GroupBy
        {
            get => _groupBy;
            set
            {
                _groupBy = value;
                // Values below 1 are clamped to 1. A value of 0 would never match count in
                // UpdateLength, which would give a single header for all children.
                if (_groupBy < 1)
                {
                    _groupBy = 1;
                }

                // Changing the grouping changes how many headers are counted, so Length is
                // recomputed at once.
                UpdateLength();
            }
        }

        public string VR { get; private set; }

        public uint Length { get; private set; }

        public uint ItemLength
        {
            get
            {
                // ToUpper makes this match a lowercase VR as well. If VR is null this throws,
                // although both constructors and all setters assign a non-null value.
                switch (VR.ToUpper())
                {
                    case "OB":
                    case "OW":
                    case "OF":
                    case "SQ":
                    case "UT":
                    case "UN":
                        // These VRs count 12 bytes of overhead instead of 8: tag 4, VR 2, reserved
                        // 2 and a 4-byte length. The other VRs use tag 4, VR 2 and a 2-byte
                        // length. For example, an OB of 10 bytes counts as 22, while a US of 2
                        // bytes counts as 10.
                        return Length + 12;
                }

                return Length + 8;
            }
        }

        public byte[] Data => _data;

        /// <summary>
        /// Split encapsulated pixel data of this element into one nested element per item.
        /// </summary>
        public void UnpackImages()
        {
            if (Group != 0x7FE0)
            {
                return;
            }

            if (Element != 0x10)
            {
                return;
            }

            // Only an encapsulated value qualifies: one whose first four bytes read as ItemStart.
            // Native pixel data of any length, including empty, leaves the element untouched and
            // its VR unchanged.
            if (_data.Length < 4 || DICOMBaseFileIO.PeekUInt32(0, _data) != ItemStart)
            {
                return;
            }

            var ptr = 0U;

            var done = false;
            do
            {
                // Every loop pass needs a full 4-byte tag. Data that ends in the middle of a tag
                // throws instead of reading past the array.
                if ((long)ptr + 4 > _data.Length)
                {
                    throw new Exception("DICOM *** Truncated item in sequence");
                }

                var itemStart = DICOMBaseFileIO.PeekUInt32(ptr, _data);
                if (itemStart == ItemStart)
                {
                    ptr += 4;

                    if ((long)ptr + 4 > _data.Length)
                    {
                        throw new Exception("DICOM *** Truncated item in sequence");
                    }

                    // Read item length
                    var nestedLength = DICOMBaseFileIO.ReadUInt32(ref ptr, _data);

                    // Special case - delimited item, read until delimiter
                    if (nestedLength == UndefinedLength)
                    {
                        // nestedLength is reused as a byte count from the current position to the
                        // first ItemEnd. For example, if ItemEnd starts 6 bytes after the length
                        // field, the nested item holds exactly those 6 bytes.
                        nestedLength = 0;
                        while (true)
                        {
                            // The delimiter scan advances one byte at a time, so an ItemEnd marker
                            // is found at any offset, odd ones included. The cast to long keeps
                            // ptr + nestedLength + 4 from wrapping past uint.MaxValue before the
                            // bounds test.
                            if ((long)ptr + nestedLength + 4 > _data.Length)
                            {
                                throw new Exception("DICOM *** Missing item delimiter in sequence");
                            }

                            if (DICOMBaseFileIO.PeekUInt32(ptr + nestedLength, _data) == ItemEnd)
                            {
                                break;
                            }

                            nestedLength++;
                        }

                        // Found a delimited image - read the pixels until the end of the item
                        var nestedElement = new DICOMElement(Group, Element, nestedLength);
                        // CopyData pads an odd-sized frame to even, so the nested Length may end
                        // up one byte longer than the bytes taken from _data.
                        nestedElement.CopyData
                        (
                            DICOMBaseFileIO.ReadArray(nestedLength, ref ptr, _data)
                        );

                        AddNestedElement(nestedElement);

                        // Skip item termination
                        ptr += 8;
                    }
                    // Normal image - read pixels
                    else
                    {
                        // Checked in long so that a length close to uint.MaxValue cannot wrap and
                        // slip past the bounds test.
                        if ((long)ptr + nestedLength > _data.Length)
                        {
                            throw new Exception("DICOM *** Item length exceeds sequence");
                        }

                        var nestedElement = new DICOMElement(Group, Element, nestedLength);
                        nestedElement.CopyData
                        (
                            DICOMBaseFileIO.ReadArray(nestedLength, ref ptr, _data)
                        );

                        AddNestedElement(nestedElement);
                    }
                }
                else if (itemStart == BlockEnd)
                {
                    // All images are read - finish
                    ptr += 8;
                    done = true;
                }
                else
                {
                    throw new Exception("DICOM *** Invalid tag in sequence");
                }
            } while (!done && ptr < Data.Length);

            // The raw block now lives in the nested elements, so it is no longer counted here.
            _data = Array.Empty<byte>();
            UpdateLength();

            // The VR is set only after the whole walk finishes. A throw leaves VR as it was, but
            // items added before the throw stay in NestedElements.
            VR = "SQ";
        }

        /// <summary>
        /// Add a nested element and update the length of this element.
        /// </summary>
        /// <param name="child"></param>
        public void AddNestedElement(DICOMElement child)
        {
            NestedElements.Add( child );
            UpdateLength();
        }

        /// <summary>
        /// Calculate and update the length for this element.
        /// </summary>
        public void UpdateLength()
        {
            // Recomputed from scratch on every call rather than adjusted by a delta. This makes
            // repeated calls idempotent, provided the nested data does not change in between.
            Length = (uint)_data.Length;
            // An odd raw length is counted as if one pad byte followed. The value stays even even
            // though _data itself is not resized here.
            if((this.Length & 1 ) != 0)
            {
                this.Length++;
            }

            var count = 0;
            foreach (var nested in NestedElements)
            {
                // Each group of _groupBy children adds one 8-byte header. For example, 5 children
                // with GroupBy 2 form groups of 2+2+1, which adds 3 × 8 = 24 bytes on top of their
                // ItemLengths.
                if (count == 0)
                {
                    Length += 8;
                }

                // Children are brought up to date first, so that a child's ItemLength reflects its
                // own nested content before it is summed into this one.
                nested.UpdateLength();

                Length += nested.ItemLength;

                count++;
                if (count == _groupBy)
                {
                    count = 0;
                }
            }
        }

        public void InitializeData(uint newLength)
        {
            // Length is taken as given, with no even padding. Callers in this class pass only even
            // sizes: 2, 4, 8 or multiples of them.
            Length = newLength;
            _data = new byte[Length];
        }

        /// <summary>
        /// Copy data from array, assign its length and pad it as necessary
        /// </summary>
        /// <param name="array"></param>
        public void CopyData(byte[] array)
        {
            Length = (uint)array.Length;
            // An odd length is rounded up to even. The extra byte stays zero because the new array
            // is zero-filled. For example, "ABC" gives Length 4 and the bytes 'A', 'B', 'C', 0.
            if((array.Length & 1) != 0)
            {
                Length++;
            }

            _data = new byte[Length];
            array.CopyTo(_data, 0);
        }

        /// <summary>
        /// Copy data from array, assign its length and pad it as necessary
        /// </summary>
        /// <param name="array"></param>
        public void CopyData(char[] array)
        {
            Length = (uint)array.Length;
            if ((Length & 1) != 0)
            {
                Length++;
            }

            _data = new byte[Length];
            // Each char is truncated to its low byte. Characters above U+00FF lose their high byte
            // instead of being encoded.
            for (var i = 0; i < array.Length; i++)
            {
                _data[i] = (byte)array[i];
            }
        }

        #region type accessors

        /// <summary>
        /// Read the DICOM VR for this element as an Application Entity name.
        /// </summary>
        public string AE
        {
            get
            {
                var b = new StringBuilder();
                foreach (var value in _data.Where(Accept_AE_Char))
                {
                    b.Append(Convert.ToChar(value));
                }

                return b.ToString().Trim();
            }
            set
            {
                VR = "AE";
                EnforceVR();
                CopyData(value.ToCharArray());
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as an age string.
        /// </summary>
        public string AS
        {
            get
            {
                var b = new StringBuilder();
                foreach (var value in _data.Where(Accept_AS_Char))
                {
                    b.Append(Convert.ToChar( value) );
                }

                return b.ToString().Trim();
            }
            set
            {
                VR = "AS";
                EnforceVR();
                CopyData(value.ToCharArray());
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as a code string.
        /// </summary>
        public string CS
        {
            get
            {
                var b = new StringBuilder();
                foreach (var value in _data.Where(Accept_CS_Char))
                {
                    b.Append(Convert.ToChar(value));
                }

                return b.ToString().Trim();
            }
            set
            {
                VR = "CS";
                EnforceVR();
                CopyData(value.ToCharArray());
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as a date string, it is expected to be in the
        /// format YYYYMMDD if reading data.
        /// </summary>
        public string DA
        {
            get
            {
                var b = new StringBuilder();
                foreach (var value in _data)
                {
                    b.Append(Convert.ToChar(value));
                }

                return b.ToString();
            }
            set
            {
                VR = "DA";
                EnforceVR();
                CopyData(value.ToCharArray());
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as a date time string, it is expected to be in the
        /// format YYYYMMDDHHMMSS.FFFFFF if reading data.
        /// </summary>
        public string DT
        {
            get
            {
                var b = new StringBuilder();
                foreach (var value in _data)
                {
                    b.Append(Convert.ToChar(value));
                }

                return b.ToString();
            }
            set
            {
                VR = "DT";
                EnforceVR();
                CopyData(value.ToCharArray());
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as a 64-bit floating point number. The format is a
        /// string in the form of a decimal or floating point number where 0 stands for zero, 1 stands
        /// for 1, 1.0 stands for 1, 10e1 stands for 100 and -.5 is accepted to stand for -0.5. This
        /// may not exactly map to the precision that is used internally by the reader.
        /// </summary>
        public double DS
        {
            get
            {
                // This value is returned when the data holds no accepted characters. It cannot be
                // told apart from a stored value of 42.
                var db = 42.0;
                var b = new StringBuilder();
                foreach (var value in _data)
                {
                    if (Accept_DS_Char(value))
                    {
                        b.Append(Convert.ToChar(value));
                    }
                    else if (value == '\\')
                    {
                        db = Convert.ToDouble(b.ToString().Trim(), CultureInfo.InvariantCulture);

                        // Clear
                        b.Length = 0;
                    }
                }

                if (b.Length > 0)
                {
                    db = Convert.ToDouble(b.ToString().Trim(), CultureInfo.InvariantCulture);
                }

                return db;
            }
            set
            {
                VR = "DS";
                var b = new StringBuilder();

                // Text format desired
                b.Append(value.ToString(CultureInfo.InvariantCulture));

                // Here the data is copied before EnforceVR, whereas the string setters call
                // EnforceVR first. Since EnforceVR only looks at the tag and VR, the order does
                // not change the result.
                CopyData(b.ToString().ToCharArray());
                EnforceVR();
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as a 32-bit floating point number.
        /// </summary>
        public float FL
        {
            get
            {
                var fl = 42f;
                // The stored bytes are decoded only when Length is exactly 4. Any other length
                // returns 42, including a 4-byte value that was padded from an odd size.
                if (4 == Length)
                {
                    fl = BitConverter.ToSingle(_data, 0);
                }

                return fl;
            }
            set
            {
                VR = "FL";

                InitializeData(4);

                // IEEE 754 format desired
                BitConverter.GetBytes(value).CopyTo(_data, 0);

                EnforceVR();
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as a 64-bit floating point number.
        /// </summary>
        public double FD
        {
            get
            {
                var db = 42.0;

                // The value is decoded only when Length is exactly 8. Otherwise the 42.0 default
                // is returned.
                if (8 == Length)
                {
                    db = BitConverter.ToDouble(_data, 0);
                }

                return db;
            }
            set
            {
                VR = "FD";

                InitializeData(8);

                // IEEE 754 format desired
                BitConverter.GetBytes(value).CopyTo(_data, 0);

                EnforceVR();
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as a 32-bit signed integer.
        /// </summary>
        public int IS
        {
            get
            {
                var i = 42;
                var b = new StringBuilder();
                foreach (var value in _data)
                {
                    if (Accept_IS_Char(value))
                    {
                        b.Append(Convert.ToChar(value));
                    }
                    else if (value == '\\')
                    {
                        // As with DS, only the last of several backslash-separated values is kept.
                        // An empty segment throws.
                        i = Convert.ToInt32(b.ToString().Trim());

                        // Clear
                        b.Length = 0;
                    }
                }

                if (b.Length > 0)
                {
                    i = Convert.ToInt32(b.ToString().Trim());
                }

                return i;
            }
            set
            {
                VR = "IS";
                var b = new StringBuilder();
                
                // Text format desired
                b.Append($"{value}");
                
                CopyData(b.ToString().ToCharArray());
                EnforceVR();
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as a 32-bit signed integer.
        /// </summary>
        public int SL
        {
            get
            {
                var i = 42;

                if (4 == Length)
                {
                    i = BitConverter.ToInt32(_data, 0);
                }

                return i;
            }
            set
            {
                VR = "SL";

                InitializeData(4);

                BitConverter.GetBytes(value).CopyTo(_data, 0);

                EnforceVR();
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as a 16-bit signed integer.
        /// </summary>
        public short SS
        {
            get
            {
                short si = 42;
                if (2 == Length)
                {
                    si = BitConverter.ToInt16( _data, 0);
                }

                return si;
            }
            set
            {
                VR = "SS";

                InitializeData(2);

                BitConverter.GetBytes(value).CopyTo(_data, 0);

                EnforceVR();
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as an Long Character string of up to 64 characters.
        /// put backslash into a string to indicate multiple values.
        /// </summary>
        public string LO
        {
            get
            {
                var b = new StringBuilder();
                foreach (var value in _data)
                {
                    if (Accept_LO_SH_Char(value))
                    {
                        b.Append(Convert.ToChar(value));
                    }
                    else if (value == ('\\'))
                    {
                        // A backslash discards everything collected so far, so only the last of
                        // several values is returned.
                        b.Length = 0;
                    }
                }

                return b.ToString().Trim();
            }
            set
            {
                VR = "LO";
                EnforceVR();
                CopyData(value.ToCharArray());
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as a Long Text string up to 10240 characters long. A new
        /// line character is used to separate values (but can be escaped by two backslashes).
        /// </summary>
        public string LT
        {
            get
            {
                var b = new StringBuilder();
                // Reading stops at the first zero byte. This drops the pad or NUL bytes added by
                // the setter before TrimEnd runs.
                foreach (var value in _data.TakeWhile(x => x != 0x00))
                {
                    b.Append( Cnv( value ) );
                }

                // Only trailing whitespace is removed. Leading spaces are part of the text.
                return b.ToString().TrimEnd();
            }
            set
            {
                VR = "LT";
                EnforceVR();
                CopyData(value.ToCharArray());
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as a Person Name string of up to 64 characters. The
        /// components are delimited by carets where five marks are encoded. The first four components
        /// are assumed to be last name, first name, middle name and prefix and the final mark is the
        /// suffix (such as Jr). Several different values may be placed on the same line as a multi-value
        /// string.
        /// </summary>
        public string PN
        {
            get
            {
                var b = new StringBuilder();
                foreach (var value in _data.Where( Accept_UL_Char))
                {
                    b.Append(Convert.ToChar(value));
                }

                return b.ToString().Trim();
            }
            set
            {
                VR = "PN";
                EnforceVR();
                CopyData(value.ToCharArray());
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as an Short Character string of up to 16 characters.
        /// put backslash into a string to indicate multiple values.
        /// </summary>
        public string SH
        {
            get
            {
                var b = new StringBuilder();
                foreach (var value in _data)
                {
                    if (Accept_LO_SH_Char(value))
                    {
                        b.Append(Convert.ToChar(value));
                    }
                    else if (value == ('\\'))
                    {
                        b.Length = 0;
                    }
                }

                return b.ToString().Trim();
            }
            set
            {
                VR = "SH";
                EnforceVR();
                CopyData(value.ToCharArray());
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as a Short Text string up to 1024 characters long.
        /// </summary>
        public string ST
        {
            get
            {
                var b = new StringBuilder();
                foreach (var value in _data)
                {
                    if (Accept_LO_SH_Char(value))
                    {
                        b.Append(Convert.ToChar(value));
                    }
                    else if (value == ('\\'))
                    {
                        b.Length = 0;
                    }
                }

                // Uses the same filter and backslash reset as LO, so a backslash inside short text
                // drops everything before it.
                return b.ToString().TrimEnd();
            }
            set
            {
                VR = "ST";
                EnforceVR();
                CopyData(value.ToCharArray());
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as a time, it is expected to be in the
        /// format HHMMSS.FFFFFF if reading data.
        /// </summary>
        public string TM
        {
            get
            {
                var b = new StringBuilder();
                foreach (var value in _data)
                {
                    b.Append(Convert.ToChar(value));
                }

                return b.ToString();
            }
            set
            {
                VR = "TM";
                EnforceVR();
                CopyData(value.ToCharArray());
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as an Unique identifier. Unique identifiers are typically
        /// up to 64 characters long and may include numeric characters, dots and capital letters.
        /// </summary>
        public string UI
        {
            get
            {
                var b = new StringBuilder();
                foreach (var value in _data.Where(Accept_UL_Char))
                {
                    b.Append(Convert.ToChar(value));
                }

                return b.ToString().Trim();
            }
            set
            {
                VR = "UI";
                EnforceVR();
                CopyData(value.ToCharArray());
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as a 32-bit unsigned integer.
        /// </summary>
        public uint UL
        {
            get
            {
                var ui = 42U;
                if (4 == Length)
                {
                    ui = BitConverter.ToUInt32(_data, 0);
                }

                return ui;
            }
            set
            {
                VR ="UL";

                InitializeData(4);

                BitConverter.GetBytes(value).CopyTo(_data, 0);

                EnforceVR();
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as a 16-bit unsigned integer.
        /// </summary>
        public ushort US
        {
            get
            {
                ushort us = 42;

                if (2 == Length)
                {
                    us = BitConverter.ToUInt16(_data, 0);
                }

                return us;
            }
            set
            {
                VR = "US";

                InitializeData(2);

                BitConverter.GetBytes(value).CopyTo(_data, 0);

                EnforceVR();
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as a Long Text string up to 10240 characters long. A new
        /// line character is used to separate values (but can be escaped by two backslashes).
        /// </summary>
        public string UT
        {
            get
            {
                var b = new StringBuilder();
                foreach (var value in _data.TakeWhile( x => x != 0x00))
                {
                    b.Append(Cnv(value));
                }

                return b.ToString().TrimEnd();
            }
            set
            {
                VR = "UT";
                EnforceVR();

                // We need to copy 1 byte extra
                var a = value.ToCharArray();
                // Adds a trailing NUL char. An even-length text becomes odd and then padded, so it
                // gains two zero bytes. An odd-length text gains exactly one zero byte.
                var b = new char[a.Length + 1];
                a.CopyTo(b,0);

                CopyData(b);
            }
        }


        /// <summary>
        /// Read the DICOM VR for this element as a text value, given in a format such as "78\86\13.4"
        /// representing numbers, where the numbers are 64-bit floating point values. These
        /// may not exactly map to the precision that is used internally by the reader.
        /// </summary>
        public List<double> DSs
        {
            get
            {
                var dbs = new List<double>();

                var b = new StringBuilder();
                foreach (var value in _data)
                {
                    if (Accept_DS_Char(value))
                    {
                        b.Append(Convert.ToChar(value));
                    }
                    else if (value == '\\')
                    {
                        // Every backslash adds one value. An empty list stays empty, and a
                        // trailing backslash with nothing after it adds nothing.
                        dbs.Add(Convert.ToDouble(b.ToString().Trim(), CultureInfo.InvariantCulture));

                        // Clear
                        b.Length = 0;
                    }
                }

                if (b.Length > 0)
                {
                    dbs.Add(Convert.ToDouble(b.ToString().Trim(), CultureInfo.InvariantCulture));
                }

                return dbs;
            }
            set
            {
                VR = "DS";
                var b = new StringBuilder();

                foreach (var newValue in value)
                {
                    // Text format desired
                    b.Append(newValue.ToString(CultureInfo.InvariantCulture) + "\\");
                }

                if (b.Length > 0)
                {
                    // Last slash no longer needed
                    b.Length--;
                }

                CopyData(b.ToString().ToCharArray());
                EnforceVR();
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as a series of 32-bit floating point number.
        /// </summary>
        public List<float> FLs
        {
            get
            {
                var fls = new List<float>();
                
                // Trailing bytes that do not fill a whole 4-byte value are ignored. For example,
                // Length 10 yields 2 floats.
                for (var ptr = 0; ptr + 4 <= Length; ptr += 4)
                {
                    fls.Add(BitConverter.ToSingle(_data, ptr));
                }

                return fls;
            }
            set
            {
                VR = "FL";
                // Four bytes per value. An empty list gives zero-length data.
                InitializeData((uint)(value.Count * 4));

                for (var i = 0; i < value.Count; i++)
                {
                    // IEEE 754 format desired
                    BitConverter.GetBytes(value[i]).CopyTo(_data, i * 4);
                }

                EnforceVR();
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as a series of 64-bit floating point numbers.
        /// </summary>
        public List<double> FDs
        {
            get
            {
                var fds = new List<double>();
                // Any remainder of less than 8 bytes is ignored.
                for (var ptr = 0; ptr + 8 <= Length; ptr += 8)
                {
                    fds.Add(BitConverter.ToDouble(_data, ptr));
                }

                return fds;
            }
            set
            {
                VR = "FD";
                InitializeData((uint)(value.Count * 8));

                for (var i = 0; i < value.Count; i++)
                {
                    // IEEE 754 format desired
                    BitConverter.GetBytes(value[i]).CopyTo(_data, i * 8);
                }

                EnforceVR();
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as a text value, given in a format such as "78\86\13"
        /// representing numbers, where the numbers are 32-bit signed integers.
        /// </summary>
        public List<int> ISs
        {
            get
            {
                var iss = new List<int>();

                var b = new StringBuilder();
                foreach (var value in _data)
                {
                    if (Accept_IS_Char(value))
                    {
                        b.Append(Convert.ToChar(value));
                    }
                    else if (value == '\\')
                    {
                        iss.Add(Convert.ToInt32(b.ToString().Trim()));

                        // Clear
                        b.Length = 0;
                    }
                }

                if (b.Length > 0)
                {
                    iss.Add(Convert.ToInt32(b.ToString().Trim()));
                }

                return iss;
            }
            set
            {
                VR = "IS";
                var b = new StringBuilder();

                foreach (var newValue in value)
                {
                    // Text format desired
                    b.Append($"{newValue}\\");
                }

                if (b.Length > 0)
                {
                    // Last slash no longer needed
                    b.Length--;
                }

                CopyData(b.ToString().ToCharArray());
                EnforceVR();
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as a series of 32-bit signed integer.
        /// </summary>
        public List<int> SLs
        {
            get
            {
                var sls = new List<int>();
                
                for (var ptr = 0; ptr + 4 <= Length; ptr += 4)
                {
                    sls.Add(BitConverter.ToInt32(_data, ptr));
                }

                return sls;
            }
            set
            {
                VR = "SL";
                InitializeData((uint)(value.Count * 4));

                for (var i = 0; i < value.Count; i++)
                {
                    BitConverter.GetBytes(value[i]).CopyTo(_data, i * 4);
                }

                EnforceVR();
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as a series of 16-bit signed integer.
        /// </summary>
        public List<short> SSs
        {
            get
            {
                var ss = new List<short>();
                for (var ptr = 0; ptr + 2 <= Length; ptr += 2)
                {
                    ss.Add(BitConverter.ToInt16(_data, ptr));
                }

                return ss;
            }
            set
            {
                VR = "SS";
                InitializeData((uint)(value.Count * 2));

                for (var i = 0; i < value.Count; i++)
                {
                    BitConverter.GetBytes(value[i]).CopyTo(_data, i * 2);
                }

                EnforceVR();
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as a series of 32-bit unsigned integers.
        /// </summary>
        public List<uint> ULs
        {
            get
            {
                var uls = new List<uint>();
                for (var ptr = 0; ptr + 4 <= Length; ptr += 4)
                {
                    uls.Add(BitConverter.ToUInt32(_data, ptr));
                }

                return uls;
            }
            set
            {
                VR = "UL";
                InitializeData((uint)(value.Count * 4));

                for (var i = 0; i < value.Count; i++)
                {
                    BitConverter.GetBytes(value[i]).CopyTo(_data, i * 4);
                }

                EnforceVR();
            }
        }

        /// <summary>
        /// Read the DICOM VR for this element as a series of 16-bit unsigned integers.
        /// </summary>
        public List<ushort> USs
        {
            get
            {
                var us = new List<ushort>();
                for (var ptr = 0; ptr + 2 <= Length; ptr += 2)
                {
                    us.Add(BitConverter.ToUInt16(_data, ptr));
                }

                return us;
            }
            set
            {
                VR = "US";
                InitializeData((uint)(value.Count * 2));

                for (var i = 0; i < value.Count; i++)
                {
                    BitConverter.GetBytes(value[i]).CopyTo(_data, i * 2);
                }

                EnforceVR();
            }
        }

        #endregion /* Type accessors */

        public override string ToString()
        {
            var b = new StringBuilder();
            b.Append('(');
            b.Append($"{Group:x4}");
            b.Append(',');
            b.Append($"{Element:x4}");
            b.Append(") of ");
            b.Append(Length);
            b.Append(" bytes ");
            b.Append('"');
            foreach (var value in _data)
            {
                // Each byte goes through Cnv, so binary data is shown in a form that can be
                // printed rather than as raw characters.
                b.Append(Cnv(value));
            }

            b.Append('"');
            if (!string.IsNullOrEmpty(VR))
            {
                b.Append(" of VR '");
                b.Append(VR);
                b.Append('\'');
            }

            if (NestedElements.Count > 0)
            {
                b.Append(" { ");
                foreach (var nested in NestedElements)
                {
                    b.Append(nested);
                    b.Append( ' ' );
                }

                b.Append('}');
            }

            return b.ToString();
        }

        public string ToDataString()
        {
            switch (VR)
            {
                case "AE":
                    return AE;
                case "AS":
                    return AS;
                case "CS":
                    return CS;
                case "DA":
                    return DA;
                case "DS":
                    var dsb = new StringBuilder();
                    dsb.Append('{');
                    foreach (var value in DSs)
                    {
                        dsb.Append($"{value}, ");
                    }

                    // More than 2 characters means at least one value was appended, so the last ",
                    // " can be removed. An empty list gives "{}".
                    if (dsb.Length > 2)
                    {
                        // Remove last comma and space
                        dsb.Length -= 2;
                    }

                    dsb.Append('}');
                    return dsb.ToString();
                case "DT":
                    return DT;
                case "FL":
                    var flb = new StringBuilder();
                    flb.Append('{');
                    foreach (var value in FLs)
                    {
                        flb.Append($"{value}, ");
                    }

                    if (flb.Length > 2)
                    {
                        // Remove last comma and space
                        flb.Length -= 2;
                    }

                    flb.Append('}');
                    return flb.ToString();
                case "FD":
                    var fdb = new StringBuilder();
                    fdb.Append('{');
                    foreach (var value in FDs)
                    {
                        fdb.Append($"{value}, ");
                    }

                    if (fdb.Length > 2)
                    {
                        // Remove last comma and space
                        fdb.Length -= 2;
                    }

                    fdb.Append('}');
                    return fdb.ToString();
                case "IS":
                    var isb = new StringBuilder();
                    isb.Append('{');
                    foreach (var value in ISs)
                    {
                        isb.Append($"{value}, ");
                    }

                    if (isb.Length > 2)
                    {
                        // Remove last comma and space
                        isb.Length -= 2;
                    }

                    isb.Append('}');
                    return isb.ToString();
                case "LO":
                    return LO;
                case "LT":
                    return LT;
                case "PN":
                    return PN;
                case "SH":
                    return SH;
                case "SL":
                    var slb = new StringBuilder();
                    slb.Append('{');
                    foreach (var value in SLs)
                    {
                        slb.Append($"{value}, ");
                    }

                    if (slb.Length > 2)
                    {
                        // Remove last comma and space
                        slb.Length -= 2;
                    }

                    slb.Append('}');
                    return slb.ToString();
                case "SS":
                    var ssb = new StringBuilder();
                    ssb.Append('{');
                    foreach (var value in SSs)
                    {
                        ssb.Append($"{value}, ");
                    }

                    if (ssb.Length > 2)
                    {
                        // Remove last comma and space
                        ssb.Length -= 2;
                    }

                    ssb.Append('}');
                    return ssb.ToString();
                case "ST":
                    return ST;
                case "TM":
                    return TM;
                case "UI":
                    return UI;
                case "UL":
                    var ulb = new StringBuilder();
                    ulb.Append('{');
                    foreach (var value in ULs)
                    {
                        ulb.Append($"{value}, ");
                    }

                    if (ulb.Length > 2)
                    {
                        // Remove last comma and space
                        ulb.Length -= 2;
                    }

                    ulb.Append('}');
                    return ulb.ToString();
                case "US":
                    var usb = new StringBuilder();
                    usb.Append('{');
                    foreach (var value in USs)
                    {
                        usb.Append($"{value}, ");
                    }

                    if (usb.Length > 2)
                    {
                        // Remove last comma and space
                        usb.Length -= 2;
                    }

                    usb.Append('}');
                    return usb.ToString();
                case "UT":
                    return UT;
                // VRs without a typed reader are shown by their length and the bytes passed
                // through Cnv, just as in ToString.
                default:
                    var b = new StringBuilder();
                    b.Append(Length);
                    b.Append(" bytes ");
                    b.Append('"');
                    foreach (var value in _data)
                    {
                        b.Append(Cnv(value));
                    }

                    b.Append('"');
                    return b.ToString();
            }
        }

        /// <summary>
        /// Attempt to validate Value Representation with the DICOM
        /// standard.
        /// </summary>
        private void EnforceVR()
        {
            string correctVr;
            // The tag is packed as group in the high 16 bits and element in the low 16 bits. For
            // example, (0x0028,0x0010) becomes 0x00280010.
            var fourByteSegment = (ulong)Group << 16 | Element;
            if (VRs.ContainsKey(fourByteSegment))
            {
                correctVr = VRs[fourByteSegment];
            }
            else
            {
                correctVr = string.Empty;

                // Formatted as 8 hex digits so it can be matched against the masks below, in which
                // X marks a digit that may take any value.
                var v = fourByteSegment.ToString("X8").ToUpper();
                // CS
                if (CompareByString("002031XX", v))
                {
                    correctVr = "CS";
                }

                // US
                if (CompareByString("002804X0", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("002804X1", v))
                {
                    correctVr = "US";
                }

                // LO
                if (CompareByString("002804X2", v))
                {
                    correctVr = "LO";
                }

                // AT
                if (CompareByString("002804X3", v))
                {
                    correctVr = "AT";
                }

                // CS
                if (CompareByString("002808X0", v))
                {
                    correctVr = "CS";
                }

                // US
                if (CompareByString("002808X2", v))
                {
                    correctVr = "US";
                }

                // AT
                if (CompareByString("002808X3", v))
                {
                    correctVr = "AT";
                }

                // US
                if (CompareByString("002808X4", v))
                {
                    correctVr = "US";
                }

                // AT
                if (CompareByString("002808X8", v))
                {
                    correctVr = "AT";
                }

                // US
                if (CompareByString("1000XXX0", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("1000XXX1", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("1000XXX2", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("1000XXX3", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("1000XXX4", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("1000XXX5", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("1010XXXX", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("50XX0005", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("50XX0010", v))
                {
                    correctVr = "US";
                }

                // CS
                if (CompareByString("50XX0020", v))
                {
                    correctVr = "CS";
                }

                // LO
                if (CompareByString("50XX0022", v))
                {
                    correctVr = "LO";
                }

                // SH
                if (CompareByString("50XX0030", v))
                {
                    correctVr = "SH";
                }

                // SH
                if (CompareByString("50XX0040", v))
                {
                    correctVr = "SH";
                }

                // US
                if (CompareByString("50XX0103", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("50XX0104", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("50XX0105", v))
                {
                    correctVr = "US";
                }

                // SH
                if (CompareByString("50XX0106", v))
                {
                    correctVr = "SH";
                }

                // US
                if (CompareByString("50XX0110", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("50XX0112", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("50XX0114", v))
                {
                    correctVr = "US";
                }

                // CS
                if (CompareByString("50XX1001", v))
                {
                    correctVr = "CS";
                }

                // US
                if (CompareByString("50XX2000", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("50XX2002", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("50XX2004", v))
                {
                    correctVr = "US";
                }

                // UL
                if (CompareByString("50XX2006", v))
                {
                    correctVr = "UL";
                }

                // UL
                if (CompareByString("50XX2008", v))
                {
                    correctVr = "UL";
                }

                // UL
                if (CompareByString("50XX200A", v))
                {
                    correctVr = "UL";
                }

                // LT
                if (CompareByString("50XX200E", v))
                {
                    correctVr = "LT";
                }

                // LO
                if (CompareByString("50XX2500", v))
                {
                    correctVr = "LO";
                }

                // SQ
                if (CompareByString("50XX2600", v))
                {
                    correctVr = "SQ";
                }

                // US
                if (CompareByString("50XX2610", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("60XX0010", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("60XX0011", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("60XX0012", v))
                {
                    correctVr = "US";
                }

                // IS
                if (CompareByString("60XX0015", v))
                {
                    correctVr = "IS";
                }

                // LO
                if (CompareByString("60XX0022", v))
                {
                    correctVr = "LO";
                }

                // CS
                if (CompareByString("60XX0040", v))
                {
                    correctVr = "CS";
                }

                // LO
                if (CompareByString("60XX0045", v))
                {
                    correctVr = "LO";
                }

                // SS
                if (CompareByString("60XX0050", v))
                {
                    correctVr = "SS";
                }

                // US
                if (CompareByString("60XX0051", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("60XX0052", v))
                {
                    correctVr = "US";
                }

                // CS
                if (CompareByString("60XX0060", v))
                {
                    correctVr = "CS";
                }

                // SH
                if (CompareByString("60XX0061", v))
                {
                    correctVr = "SH";
                }

                // SH
                if (CompareByString("60XX0062", v))
                {
                    correctVr = "SH";
                }

                // CS
                if (CompareByString("60XX0063", v))
                {
                    correctVr = "CS";
                }

                // AT
                if (CompareByString("60XX0066", v))
                {
                    correctVr = "AT";
                }

                // US
                if (CompareByString("60XX0068", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("60XX0069", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("60XX0100", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("60XX0102", v))
                {
                    correctVr = "US";
                }

                // CS
                if (CompareByString("60XX0110", v))
                {
                    correctVr = "CS";
                }

                // US
                if (CompareByString("60XX0200", v))
                {
                    correctVr = "US";
                }

                // CS
                if (CompareByString("60XX0800", v))
                {
                    correctVr = "CS";
                }

                // US
                if (CompareByString("60XX0802", v))
                {
                    correctVr = "US";
                }

                // AT
                if (CompareByString("60XX0803", v))
                {
                    correctVr = "AT";
                }

                // US
                if (CompareByString("60XX0804", v))
                {
                    correctVr = "US";
                }

                // CS
                if (CompareByString("60XX1001", v))
                {
                    correctVr = "CS";
                }

                // US
                if (CompareByString("60XX1100", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("60XX1101", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("60XX1102", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("60XX1103", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("60XX1200", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("60XX1201", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("60XX1202", v))
                {
                    correctVr = "US";
                }

                // US
                if (CompareByString("60XX1203", v))
                {
                    correctVr = "US";
                }

                // IS
                if (CompareByString("60XX1301", v))
                {
                    correctVr = "IS";
                }

                // DS
                if (CompareByString("60XX1302", v))
                {
                    correctVr = "DS";
                }

                // DS
                if (CompareByString("60XX1303", v))
                {
                    correctVr = "DS";
                }

                // LO
                if (CompareByString("60XX1500", v))
                {
                    correctVr = "LO";
                }

                // LT
                if (CompareByString("60XX4000", v))
                {
                    correctVr = "LT";
                }

                // US
                if (CompareByString("7FXX0011", v))
                {
                    correctVr = "US";
                }

                // OW
                if (CompareByString("7FXX0020", v))
                {
                    correctVr = "OW";
                }

                // OW
                if (CompareByString("7FXX0030", v))
                {
                    correctVr = "OW";
                }

                // OW
                if (CompareByString("7FXX0040", v))
                {
                    correctVr = "OW";
                }

            }


            // An empty VR takes the looked-up value. If the tag is unknown it stays empty, which
            // is how the first constructor leaves it for unknown tags.
            if (string.IsNullOrEmpty(VR))
            {
                VR = correctVr;
            }
            else if (string.IsNullOrEmpty(correctVr))
            {
                // Correct VR not found, so ignore
            }
            else if (!string.Equals(VR, correctVr, StringComparison.CurrentCultureIgnoreCase))
            {
                // ToString is called here during construction too. At that point the data is still
                // empty, so only the tag, length and VR are shown.
                RunningLog.Instance.WriteLine("Element {0} has inconsistent VR (should be '{1}')", ToString(), correctVr);
            }
        }
    }
}
