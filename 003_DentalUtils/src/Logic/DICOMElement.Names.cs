/*
 * Turns a DICOM element's group and element numbers into a readable label, and holds byte-level
 * helpers for printing and checking value characters. ToFineString packs the tag into one number
 * and looks it up in the exact-match Names table. If that fails, it tries wildcard patterns
 * against the tag's eight-digit hex form through CompareByString. Either way it appends the VR and
 * the group:element pair. Cnv renders a single byte as text, and the Accept_* predicates each
 * decide whether one byte may appear in a value of a given representation. The static tables are
 * only read in this code, so calls need no particular order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Dental.Utils.Logic
{
    // DICOM Normative Documents - pages I'd like access to later
    // FLP_DICOM.pdf                 - Functional Logic Partitioning, useful to correlate DICOM with OSI,
    //                                   got the "Presentation Service" from this, for example
    // FLP_DICOM.pdf (p. 36+)        - Definition of a good DICOM image
    // PS3.5 (p. 29ff)               - Description of elements in DICOM
    // PS3.5 6.2.? (p. 35)           - Character Sets Explained
    // PS3.6 6.2                     - List and names of all the official DICOM elements
    // PS3.10 6.(?)                  - What files like .dcm are all about, can correct PS3.5 + 3.6
    // PS3.10 7.(?)                  -   for writing and reading a specific kind of .dcm file
    // PS3.12.5.?                    - 'Value encoding', organized byte patterns of elements mapped to characters
    // eservices.nema.org page 1091  - About (0002,0x1) elements and how they're structured

    public partial class DICOMElement : IComparable<DICOMElement>
    {
        // Official DICOM character sets and their formatting used when
        // converting from a printable string to an array of bytes
        // See PS 3.5 6.2
        // From a C/C++ convention perspective, 'singletons' here are single byte chars,
        // 'pairs', are two byte chars, and 'escapes' are escaped sequences of chars
        // DICOM also accepts the value 32 (' ' or space) as padding for even strings
        private static readonly char[] ValidChars = "\u0009\u0020".ToCharArray();

        /// <summary>
        /// Exact-match table keyed by (Group &lt;&lt; 16) | Element, the same packing ToFineString
        /// uses, so each key is a tag written as one number; for example, the Overlay Rows key
        /// 1610612752 is 0x60000010, group 0x6000 and element 0x0010. Several keys share one label,
        /// for instance the many "Private Creator ID" entries. A tag found here never reaches the
        /// wildcard patterns below.
        /// </summary>
        private static readonly Dictionary<ulong, string> Names = new Dictionary<ulong, string>
        {
    {
        0UL,
        "Item Delimiter"
    },
    {
        4UL,
        "Group Length"
    },
    {
        8UL,
        "Image Type"
    },
    {
        16UL,
        "Samples per Pixel"
    },
    {
        17UL,
        "Samples per Pixel (alt)"
    },
    {
        32UL,
        "Image Position (Patient)"
    },
    {
        34UL,
        "Image Orientation (Patient)"
    },
    {
        40UL,
        "Photometric Interpretation"
    },
    {
        5632UL,
        "Items in Sequence"
    },
    {
        65504UL,
        "Item Delimiter"
    },
    {
        73729UL,
        "Private Creator ID"
    },
    {
        73990UL,
        "Private Creator ID"
    },
    {
        73991UL,
        "Private Creator ID"
    },
    {
        73992UL,
        "Private Creator ID"
    },
    {
        73993UL,
        "Private Creator ID"
    },
    {
        73994UL,
        "Private Creator ID"
    },
    {
        73995UL,
        "Private Creator ID"
    },
    {
        73996UL,
        "Private Creator ID"
    },
    {
        73997UL,
        "Private Creator ID"
    },
    {
        73998UL,
        "Private Creator ID"
    },
    {
        73999UL,
        "Private Creator ID"
    },
    {
        74000UL,
        "Private Creator ID"
    },
    {
        74001UL,
        "Private Creator ID"
    },
    {
        74002UL,
        "Private Creator ID"
    },
    {
        74003UL,
        "Private Creator ID"
    },
    {
        74004UL,
        "Private Creator ID"
    },
    {
        74610UL,
        "Private Creator ID"
    },
    {
        74611UL,
        "Private Creator ID"
    },
    {
        74620UL,
        "Private Creator ID"
    },
    {
        74621UL,
        "Private Creator ID"
    },
    {
        74630UL,
        "Private Creator ID"
    },
    {
        560193537UL,
        "Private Creator ID"
    },
    {
        560193538UL,
        "Private Creator ID"
    },
    {
        560193539UL,
        "Private Creator ID"
    },
    {
        560193540UL,
        "Private Creator ID"
    },
    {
        560193541UL,
        "Private Creator ID"
    },
    {
        560193542UL,
        "Private Creator ID"
    },
    {
        560193543UL,
        "Private Creator ID"
    },
    {
        560193544UL,
        "Private Creator ID"
    },
    {
        560193545UL,
        "Private Creator ID"
    },
    {
        560193546UL,
        "Private Creator ID"
    },
    {
        560193547UL,
        "Private Creator ID"
    },
    {
        560193548UL,
        "Private Creator ID"
    },
    {
        560193802UL,
        "Private Creator ID"
    },
    {
        560193803UL,
        "Private Creator ID"
    },
    {
        560193824UL,
        "Private Creator ID"
    },
    {
        560193825UL,
        "Private Creator ID"
    },
    {
        560193840UL,
        "Private Creator ID"
    },
    {
        560332801UL,
        "High Bit"
    },
    {
        560528393UL,
        "Photometric Interpretation"
    },
    {
        560528400UL,
        "Samples per Pixel"
    },
    {
        560528416UL,
        "Image Position"
    },
    {
        560528418UL,
        "Image Orientation"
    },
    {
        1677720324UL,
        "Pixel Data"
    },
    {
        1677721104UL,
        "Samples per Pixel"
    },
    {
        2701754372UL,
        "Source Image IDs"
    },
    {
        2701869060UL,
        "Rows For Nth Order Coefficients"
    },
    {
        2701869072UL,
        "Columns For Nth Order Coefficients"
    },
    {
        2701869088UL,
        "Coefficient Coding"
    },
    {
        2701869104UL,
        "Coefficient Coding Pointers"
    },
    {
        2702803008UL,
        "Code Label"
    },
    {
        2702803010UL,
        "Number of Tables"
    },
    {
        2702803011UL,
        "Code Table Location"
    },
    {
        2702803012UL,
        "Bits For Code Word"
    },
    {
        2702803016UL,
        "Image Data Location"
    },
    {
        1342177285UL,
        "Curve Dimensions"
    },
    {
        1342177296UL,
        "Number of Points"
    },
    {
        1342177312UL,
        "Type of Data"
    },
    {
        1342177314UL,
        "Curve Description"
    },
    {
        1342177328UL,
        "Axis Units"
    },
    {
        1342177344UL,
        "Axis Labels"
    },
    {
        1342177539UL,
        "Data Value Representation"
    },
    {
        1342177540UL,
        "Minimum Coordinate Value"
    },
    {
        1342177541UL,
        "Maximum Coordinate Value"
    },
    {
        1342177542UL,
        "Curve Range"
    },
    {
        1342177552UL,
        "Curve Data Descriptor"
    },
    {
        1342177554UL,
        "Coordinate Start Value"
    },
    {
        1342177556UL,
        "Coordinate Step Value"
    },
    {
        1342178305UL,
        "Curve Activation Layer"
    },
    {
        1342185472UL,
        "Audio Type"
    },
    {
        1342185474UL,
        "Audio Sample Format"
    },
    {
        1342185476UL,
        "Number of Channels"
    },
    {
        1342185478UL,
        "Number of Samples"
    },
    {
        1342185480UL,
        "Sample Rate"
    },
    {
        1342185482UL,
        "Total Time"
    },
    {
        1342185484UL,
        "Audio Sample Data"
    },
    {
        1342185486UL,
        "Audio Comments"
    },
    {
        1342187264UL,
        "Curve Label"
    },
    {
        1342187520UL,
        "Curve Referenced Overlay Sequence"
    },
    {
        1342187536UL,
        "Curve Referenced Overlay Group"
    },
    {
        1342191616UL,
        "Curve Data"
    },
    {
        1610612752UL,
        "Overlay Rows"
    },
    {
        1610612755UL,
        "Overlay Columns"
    },
    {
        1610612756UL,
        "Overlay Planes"
    },
    {
        1610612757UL,
        "Number of Frames in Overlay"
    },
    {
        1610612770UL,
        "Overlay Description"
    },
    {
        1610612800UL,
        "Overlay Type"
    },
    {
        1610612805UL,
        "Overlay Subtype"
    },
    {
        1610612816UL,
        "Overlay Origin"
    },
    {
        1610612817UL,
        "Image Frame Origin"
    },
    {
        1610612818UL,
        "Overlay Plane Origin"
    },
    {
        1610612832UL,
        "Overlay Compression Code"
    },
    {
        1610612833UL,
        "Overlay Compression Originator"
    },
    {
        1610612834UL,
        "Overlay Compression Label"
    },
    {
        1610612835UL,
        "Overlay Compression Description"
    },
    {
        1610612838UL,
        "Overlay Compression Step Pointers"
    },
    {
        1610612840UL,
        "Overlay Repeat Interval"
    },
    {
        1610612841UL,
        "Overlay Bits Grouped"
    },
    {
        1610612992UL,
        "Overlay Bits Allocated"
    },
    {
        1610612994UL,
        "Overlay Bit Position"
    },
    {
        1610613008UL,
        "Overlay Format"
    },
    {
        1610613248UL,
        "Overlay Location"
    },
    {
        1610614784UL,
        "Overlay Code Label"
    },
    {
        1610614786UL,
        "Overlay Number of Tables"
    },
    {
        1610614787UL,
        "Overlay Code Table Location"
    },
    {
        1610614788UL,
        "Overlay Bits For Code Word"
    },
    {
        1610617857UL,
        "Overlay Activation Layer"
    },
    {
        1610620160UL,
        "Overlay Descriptor - Gray"
    },
    {
        1610620161UL,
        "Overlay Descriptor - Red"
    },
    {
        1610620162UL,
        "Overlay Descriptor - Green"
    },
    {
        1610620163UL,
        "Overlay Descriptor - Blue"
    },
    {
        1610620416UL,
        "Overlays - Gray"
    },
    {
        1610620417UL,
        "Overlays - Red"
    },
    {
        1610620418UL,
        "Overlays - Green"
    },
    {
        1610620419UL,
        "Overlays - Blue"
    },
    {
        1610621185UL,
        "ROI Area"
    },
    {
        1610621186UL,
        "ROI Mean"
    },
    {
        1610621187UL,
        "ROI Standard Deviation"
    },
    {
        1610621696UL,
        "Overlay Label"
    },
    {
        1610625024UL,
        "Overlay Data"
    },
    {
        1610638848UL,
        "Overlay Comments"
    },
    {
        2130706448UL,
        "Variable Pixel Data"
    },
    {
        2130706449UL,
        "Variable Next Data Group"
    },
    {
        2130706464UL,
        "Variable Coefficients SDVN"
    },
    {
        2130706480UL,
        "Variable Coefficients SDHN"
    },
    {
        2130706496UL,
        "Variable Coefficients SDDN"
    },
        };

        /// <summary>
        /// Converts DICOM metadata element IDs to legible strings. Not all elements are included.
        /// Returns an "Unrecognized" label if the provided element couldn't be translated.
        /// </summary>
        public string ToFineString()
        {
            // First, try to find the element in our dictionary
            var r = string.Empty;

            // Comparing element id as a ulong because that's how we use it as the dictionary key
            ulong id = (ulong)Group << 16 | Element;
            // The exact table wins; the wildcard checks in the else branch run only for tags
            // missing from Names. Checking first and then indexing avoids the KeyNotFoundException
            // the indexer would throw on a miss.
            if(Names.ContainsKey(id))
                r = Names[id];
            else
            {
                // Compare wildcard id's in the string "formatted" as an uppercase hex byte string
                string s = id.ToString("X8").ToUpper();
                // Each pattern is eight hex digits in which 'X' matches any digit; here element
                // 31xx of group 0020 matches for any low byte. Every pair of patterns differs in
                // at least one non-wildcard position, so at most one assignment in this chain
                // fires and their order does not affect the result.
                if (CompareByString("002031XX", s))
                    r = "Source Image IDs";
                // The 0028 patterns put the wildcard in the third digit of the element, so
                // 0x00280400, 0x00280410 … 0x002804F0 all give "Rows For Nth Order Coefficients",
                // while the last digit picks which label in the family applies.
                if (CompareByString("002804X0", s))
                    r = "Rows For Nth Order Coefficients";
                if (CompareByString("002804X1", s))
                    r = "Columns For Nth Order Coefficients";
                if (CompareByString("002804X2", s))
                    r = "Coefficient Coding";
                if (CompareByString("002804X3", s))
                    r = "Coefficient Coding Pointers";
                if (CompareByString("002808X0", s))
                    r = "Code Label";
                if (CompareByString("002808X2", s))
                    r = "Number of Tables";
                if (CompareByString("002808X3", s))
                    r = "Code Table Location";
                if (CompareByString("002808X4", s))
                    r = "Bits For Code Word";
                if (CompareByString("002808X8", s))
                    r = "Image Data Location";
                // The 50XX family covers the repeating groups 5000 to 50FF. For example, group
                // 0x5002 with element 0x0005 gives s = "50020005", which matches here and yields
                // "Curve Dimensions".
                if (CompareByString("50XX0005", s))
                    r = "Curve Dimensions";
                if (CompareByString("50XX0010", s))
                    r = "Number of Points";
                if (CompareByString("50XX0020", s))
                    r = "Type of Data";
                if (CompareByString("50XX0022", s))
                    r = "Curve Description";
                if (CompareByString("50XX0030", s))
                    r = "Axis Units";
                if (CompareByString("50XX0040", s))
                    r = "Axis Labels";
                if (CompareByString("50XX0103", s))
                    r = "Data Value Representation";
                if (CompareByString("50XX0104", s))
                    r = "Minimum Coordinate Value";
                if (CompareByString("50XX0105", s))
                    r = "Maximum Coordinate Value";
                if (CompareByString("50XX0106", s))
                    r = "Curve Range";
                if (CompareByString("50XX0110", s))
                    r = "Curve Data Descriptor";
                if (CompareByString("50XX0112", s))
                    r = "Coordinate Start Value";
                if (CompareByString("50XX0114", s))
                    r = "Coordinate Step Value";
                if (CompareByString("50XX1001", s))
                    r = "Curve Activation Layer";
                // The audio labels share the 50XX group wildcard with the curve labels above. They
                // differ only in their element digits, 2000 through 200E in steps of two.
                if (CompareByString("50XX2000", s))
                    r = "Audio Type";
                if (CompareByString("50XX2002", s))
                    r = "Audio Sample Format";
                if (CompareByString("50XX2004", s))
                    r = "Number of Channels";
                if (CompareByString("50XX2006", s))
                    r = "Number of Samples";
                if (CompareByString("50XX2008", s))
                    r = "Sample Rate";
                if (CompareByString("50XX200A", s))
                    r = "Total Time";
                if (CompareByString("50XX200C", s))
                    r = "Audio Sample Data";
                if (CompareByString("50XX200E", s))
                    r = "Audio Comments";
                if (CompareByString("50XX2500", s))
                    r = "Curve Label";
                if (CompareByString("50XX2600", s))
                    r = "Curve Referenced Overlay Sequence";
                if (CompareByString("50XX2610", s))
                    r = "Curve Referenced Overlay Group";
                if (CompareByString("50XX3000", s))
                    r = "Curve Data";
                // The 60XX family covers groups 6000 to 60FF. For example, group 0x6002 with
                // element 0x0010 is not a Names key, so s = "60020010" matches "60XX0010" and r
                // becomes "Overlay Rows".
                if (CompareByString("60XX0010", s))
                    r = "Overlay Rows";
                if (CompareByString("60XX0011", s))
                    r = "Overlay Columns";
                if (CompareByString("60XX0012", s))
                    r = "Overlay Planes";
                if (CompareByString("60XX0015", s))
                    r = "Number of Frames in Overlay";
                if (CompareByString("60XX0022", s))
                    r = "Overlay Description";
                if (CompareByString("60XX0040", s))
                    r = "Overlay Type";
                if (CompareByString("60XX0045", s))
                    r = "Overlay Subtype";
                if (CompareByString("60XX0050", s))
                    r = "Overlay Origin";
                if (CompareByString("60XX0051", s))
                    r = "Image Frame Origin";
                if (CompareByString("60XX0052", s))
                    r = "Overlay Plane Origin";
                if (CompareByString("60XX0060", s))
                    r = "Overlay Compression Code";
                if (CompareByString("60XX0061", s))
                    r = "Overlay Compression Originator";
                if (CompareByString("60XX0062", s))
                    r = "Overlay Compression Label";
                if (CompareByString("60XX0063", s))
                    r = "Overlay Compression Description";
                if (CompareByString("60XX0066", s))
                    r = "Overlay Compression Step Pointers";
                if (CompareByString("60XX0068", s))
                    r = "Overlay Repeat Interval";
                if (CompareByString("60XX0069", s))
                    r = "Overlay Bits Grouped";
                if (CompareByString("60XX0100", s))
                    r = "Overlay Bits Allocated";
                if (CompareByString("60XX0102", s))
                    r = "Overlay Bit Position";
                if (CompareByString("60XX0110", s))
                    r = "Overlay Format";
                if (CompareByString("60XX0200", s))
                    r = "Overlay Location";
                if (CompareByString("60XX0800", s))
                    r = "Overlay Code Label";
                if (CompareByString("60XX0802", s))
                    r = "Overlay Number of Tables";
                if (CompareByString("60XX0803", s))
                    r = "Overlay Code Table Location";
                if (CompareByString("60XX0804", s))
                    r = "Overlay Bits For Code Word";
                if (CompareByString("60XX1001", s))
                    r = "Overlay Activation Layer";
                // The last element digit selects the colour channel: 0 is gray, 1 red, 2 green and
                // 3 blue. The same scheme repeats for the 60XX12xx "Overlays" labels below.
                if (CompareByString("60XX1100", s))
                    r = "Overlay Descriptor - Gray";
                if (CompareByString("60XX1101", s))
                    r = "Overlay Descriptor - Red";
                if (CompareByString("60XX1102", s))
                    r = "Overlay Descriptor - Green";
                if (CompareByString("60XX1103", s))
                    r = "Overlay Descriptor - Blue";
                if (CompareByString("60XX1200", s))
                    r = "Overlays - Gray";
                if (CompareByString("60XX1201", s))
                    r = "Overlays - Red";
                if (CompareByString("60XX1202", s))
                    r = "Overlays - Green";
                if (CompareByString("60XX1203", s))
                    r = "Overlays - Blue";
                if (CompareByString("60XX1301", s))
                    r = "ROI Area";
                if (CompareByString("60XX1302", s))
                    r = "ROI Mean";
                if (CompareByString("60XX1303", s))
                    r = "ROI Standard Deviation";
                if (CompareByString("60XX1500", s))
                    r = "Overlay Label";
                if (CompareByString("60XX3000", s))
                    r = "Overlay Data";
                if (CompareByString("60XX4000", s))
                    r = "Overlay Comments";
                // The 7FXX family matches any group from 7F00 to 7FFF. For example, group 0x7F10
                // with element 0x0020 gives "7F100020" and the label "Variable Coefficients SDVN".
                if (CompareByString("7FXX0010", s))
                    r = "Variable Pixel Data";
                if (CompareByString("7FXX0011", s))
                    r = "Variable Next Data Group";
                if (CompareByString("7FXX0020", s))
                    r = "Variable Coefficients SDVN";
                if (CompareByString("7FXX0030", s))
                    r = "Variable Coefficients SDHN";
                if (CompareByString("7FXX0040", s))
                    r = "Variable Coefficients SDDN";
            }

            // r is still empty only when neither the table nor any pattern matched. The fallback
            // always shows the VR and the tag as lowercase four-digit hex, e.g. "Unrecognized <VR>
            // @ 0009:0010", and a recognised tag reads "Overlay Rows (<VR> @ 6002:0010)".
            if (string.IsNullOrEmpty(r))
                r = r + "Unrecognized " + VR + " @ " + $"{Group:x4}" + ":" + $"{Element:x4}";
            else
                r = r + " (" + VR + " @ " + $"{Group:x4}" + ":" + $"{Element:x4}" + ")";
            // The result is never empty, because both branches above append the VR and the tag
            // text.
            return r;
        }

        /// <summary>
        /// Compares a pattern with a candidate string character by character, treating 'X' in
        /// either string as a wildcard. Neither argument is checked for null.
        /// </summary>
        private static bool CompareByString(string s1, string s2)
        {
            // Strings of different lengths never match. If the hex form of the tag ever runs past
            // eight digits, every eight-character pattern therefore fails.
            if (s1.Length != s2.Length)
                return false;
            // Any position where both characters are non-wildcards and unequal fails the match.
            // For example, "60XX0010" against "60020010" finds no such position and returns true.
            // The comparison is case-sensitive, which is why ToFineString upper-cases its hex
            // string, and two empty strings count as a match.
            return !s1.Where((T, index) => T != 'X' && s2[index] != 'X' && T != s2[index]).Any();
        }

        /*
           Methods that follow format byte arrays to printable entities and vice versa
           These are known as 'External Character Set' and 'External Representations' in the DICOM standard
           See PS 3.5 for more information
         */
        private static string Cnv(byte b)
        {
            // Convert.ToChar(byte) maps the byte value straight to the char with the same code, so
            // 0x41 becomes 'A' and bytes above 0x7F become Latin-1 range chars.
            char c = Convert.ToChar(b);
            // Letters and digits come back as themselves, one character long.
            if (c >= 'a' && c <= 'z')
                return c.ToString(CultureInfo.InvariantCulture);
            if (c >= 'A' && c <= 'Z')
                return c.ToString(CultureInfo.InvariantCulture);
            if (c >= '0' && c <= '9')
                return c.ToString(CultureInfo.InvariantCulture);
            // Any other byte outside ValidChars (tab and space) is rendered as two uppercase hex
            // digits. For example, '.' (0x2E) becomes "2E" and a NUL byte becomes "00", so the
            // output is one or two characters per byte.
            if (!ValidChars.Any((char c2) => c2 == c))
                return b.ToString("X2");
            // Only tab and space reach this line, and they are returned as the raw character.
            return c.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Per-byte test for AE values. It only checks one byte; string length and layout are left
        /// to callers.
        /// </summary>
        private static bool Accept_AE_Char(byte b)
        {
            // Explicitly blocking out 0x5C | backslash, ESCAPE, LF, FF, CR acc to PS 3.5 6.2
            return b != '\\' && b != 27 && b != 0x0A && b != 0x0C && b != 0x0D;
        }

        /// <summary>
        /// Per-byte test for AS values: digits plus the unit letters D, W, M and Y in either case.
        /// It checks characters, not their position, so "Y018" passes byte by byte just as "018Y"
        /// does.
        /// </summary>
        private static bool Accept_AS_Char(byte b)
        {
            // The comparisons below work on the char form of the byte, so a byte above 0x7F
            // becomes a Latin-1 char and never matches any of them.
            char c = Convert.ToChar(b);
            // Lower-case unit letters are accepted here alongside upper-case ones.
            if (c == 'D' || c == 'd' || c == 'W' || c == 'w' || c == 'M' || c == 'm' || c == 'Y' || c == 'y')
                return true;
            // Digits '0' to '9' are the only other bytes accepted; everything else, including
            // space, returns false.
            return c >= '0' && c <= '9';
        }

        /// <summary>
        /// Per-byte test for CS values: upper-case letters, digits, space and underscore.
        /// Lower-case letters return false.
        /// </summary>
        private static bool Accept_CS_Char(byte b)
        {
            char c = Convert.ToChar(b);
            // Space passes here as an ordinary character, so padding spaces in CS values are
            // accepted as well.
            if (c == ' ' || c == '_')
                return true;
            // Only upper-case A to Z pass this range; 'a' (0x61) falls outside it and is rejected
            // below.
            if (c >= 'A' && c <= 'Z')
                return true;
            // A digit is accepted; any byte not caught by the earlier checks ends up false here.
            return c >= '0' && c <= '9';
        }

        /// <summary>
        /// Per-byte test for DS values: digits, signs, the decimal point and the exponent letter in
        /// either case. Because it looks at single bytes, a string like "1e+" passes each check
        /// even though it is not a complete number.
        /// </summary>
        private static bool Accept_DS_Char(byte b)
        {
            char c = Convert.ToChar(b);
            // Both 'E' and 'e' are accepted for the exponent, along with '+', '-' and '.'.
            if (c == 'E' || c == 'e' || c == '+' || c == '-' || c == '.')
                return true;
            // A digit is accepted; any other byte, such as a space, returns false.
            return c >= '0' && c <= '9';
        }

        /// <summary>
        /// Per-byte test for IS values: digits and the two sign characters only. A decimal point or
        /// space returns false.
        /// </summary>
        private static bool Accept_IS_Char(byte b)
        {
            char c = Convert.ToChar(b);
            // A sign is accepted in any position, because only the single byte is examined.
            if (c == '+' || c == '-')
                return true;
            // Digits '0' to '9' pass; everything else is rejected.
            return c >= '0' && c <= '9';
        }

        /// <summary>
        /// Per-byte test accepting only digits and '.'; any other byte, including a sign or space,
        /// returns false.
        /// </summary>
        private static bool Accept_UL_Char(byte b)
        {
            char c = Convert.ToChar(b);
            // The period is the only non-digit character this predicate lets through.
            if (c == '.')
                return true;
            // Digits '0' to '9' pass; all other bytes fall through to false.
            return c >= '0' && c <= '9';
        }

        /// <summary>
        /// Per-byte test for LO and SH values. Unlike Accept_AE_Char it does not reject LF, FF or
        /// CR, so those control bytes, and every other byte besides ESC and backslash, return true.
        /// </summary>
        private static bool Accept_LO_SH_Char(byte b)
        {
            // This blocks out ESCAPE (bad) and backslash (used as string delimiter)
            return b != 27 && b != 0x5C;
        }
    }
}
