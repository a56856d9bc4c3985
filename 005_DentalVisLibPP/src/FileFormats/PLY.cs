/*
 * Reads PLY text or binary data into a Geometry and writes a Geometry back out as PLY. Read passes
 * the bytes to ParseContent, which walks them line by line. ProcessASCII turns the header into a
 * list of PLYElement objects, whose properties are created from the ScalarTypes and ListTypes
 * tables, and each data record then goes to ProcessASCII or ProcessBinary, which fill the elements
 * in header order. The "vertex" element becomes Vertex values, and a "face" or "tristrips" element
 * becomes triangle indices. Write builds vertex and face elements from a Geometry and uses the
 * same tables in reverse to name the types in the header, while the static Scale and BinaryExport
 * settings are shared by every read and write.
 */
#region Using Directives

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.VisLibPP.DirectX;
using Vortice.Mathematics;

using Color = Vortice.Mathematics.Color;

#endregion

namespace Dental.VisLibPP.FileFormats
{
    #region Class PLY

    /// <summary>
    /// Provides functionality for the PLY point cloud format.
    /// </summary>
    public class PLY : BinaryGeometryFile
    {
        /// <summary>
        /// Chooses the output format of Write: true writes binary_little_endian data through
        /// ToBinary, false writes ascii text built through ToText.
        /// </summary>
        static public bool BinaryExport = true;
        /// <summary>
        /// Positions are multiplied by this on read and divided by it on write, so a read followed
        /// by a write with the same value gives back the file's coordinates; 1.0 leaves positions
        /// unchanged.
        /// </summary>
        static public float Scale = 1.0f;
        protected override async Task<Geometry> Read(string path, byte[] contents, bool @readonly,
            uint defaultMaterialID = 0)
        {
            // AddToListing is called before parsing, so it runs even when ParseContent returns
            // null for data that is not valid PLY.
            AddToListing(path);
            return await ParseContent(contents, path, @readonly, defaultMaterialID);
        }

        /// <summary>
        /// Factory kept in the type tables; each call builds a new property object, so every header
        /// property line gets its own data store.
        /// </summary>
        public delegate IPLYProperty PropertyGenerator();

        /// <summary>
        /// Maps the legacy PLY type names to the sized names used in ScalarTypes and ListTypes, so
        /// a header may use either form.
        /// </summary>
        public static readonly Dictionary<string, string> Aliases = new()
        {
            { "char", "int8" },
            { "uchar", "uint8" },
            { "short", "int16" },
            { "ushort", "uint16" },
            { "int", "int32" },
            { "uint", "uint32" },
            { "float", "float32" },
            { "double", "float64" }
        };
        /// <summary>
        /// Each entry holds the CLR item type, the sized PLY name, the byte size and a factory.
        /// Reading matches on the name and writing matches on the CLR type, so each CLR type
        /// appears once here.
        /// </summary>
        public static readonly Tuple<Type, string, int, PropertyGenerator>[] ScalarTypes =
        {
            new(typeof(sbyte), "int8", 1, () => new Int8ScalarPlyProperty()),
            new(typeof(byte), "uint8", 1, () => new UInt8ScalarPlyProperty()),
            new(typeof(short), "int16", 2, () => new Int16ScalarPlyProperty()),
            new(typeof(ushort), "uint16", 2, () => new UInt16ScalarPlyProperty()),
            new(typeof(int), "int32", 4, () => new Int32ScalarPlyProperty()),
            new(typeof(uint), "uint32", 4, () => new UInt32ScalarPlyProperty()),
            new(typeof(float), "float32", 4, () => new Float32ScalarPlyProperty()),
            new(typeof(double), "float64", 8, () => new Float64ScalarPlyProperty())
        };
        /// <summary>
        /// Each entry holds the item CLR type, item name and item size, then the count CLR type,
        /// count name and count size, and the factory. A list line must match both the item name
        /// and the count name, so a pairing not listed, such as a ushort count, is rejected.
        /// Writing also compares the count size, which is what separates the two int32 entries and
        /// the two float32 entries.
        /// </summary>
        public static readonly Tuple<Type, string, int, Type, string, int, PropertyGenerator>[] ListTypes =
        {
            // Index size is set to 1 byte for conversion from iwdata100to200.
            // Index size 4 provides larger range, but the conversion produces false "-1" indices
            // when computing the byte array directly.
            new(typeof(sbyte), "int8", 1, typeof(byte), "uint8", 1, () => new Int8ListPlyProperty()),
            new(typeof(byte), "uint8", 1, typeof(byte), "uint8", 1, () => new UInt8ListPlyProperty()),
            new(typeof(short), "int16", 2, typeof(byte), "uint8", 1, () => new Int16ListPlyProperty()),
            new(typeof(ushort), "uint16", 2, typeof(byte), "uint8", 1, () => new UInt16ListPlyProperty()),
            new(typeof(int), "int32", 4, typeof(byte), "uint8", 1, () => new Int32ListPlyProperty()),
            new(typeof(int), "int32", 4, typeof(byte), "int32", 4, () => new Int32ListPlyProperty()),
            new(typeof(uint), "uint32", 4, typeof(byte), "uint8", 1, () => new UInt32ListPlyProperty()),
            new(typeof(float), "float32", 4, typeof(byte), "uint8", 1, () => new Float32ListPlyProperty()),
            new(typeof(float), "float32", 4, typeof(byte), "int32", 4, () => new Float32ListPlyProperty()),
            new(typeof(double), "float64", 8, typeof(byte), "uint8", 1, () => new Float64ListPlyProperty())
        };

        /// <summary>
        /// Tokens are split on spaces or tabs; because empty entries are dropped, a run of
        /// separators counts as one break.
        /// </summary>
        public static readonly char[] LineSeparators =
        {
            ' ', '\t'
        };

        // ASCII read helpers
        private static void ProcessASCII(string line, string path, ICollection<string> comments,
            ICollection<PLYElement> elements, ref bool inHeader, ref bool isPLY, ref bool isBinary,
            ref PLYElement dstElement, ref int dstIndex)
        {
            // Split into entries.
            var entries = line.Split(LineSeparators, StringSplitOptions.RemoveEmptyEntries);

            // Ignore empty lines.
            if (entries.Length == 0)
            {
                // Blank or whitespace-only lines change no state, either in the header or in the
                // data.
                return;
            }

            // First match header keywords.
            if (inHeader)
            {
                // While the header is open, each line is dispatched on its first token; keywords
                // not listed here, such as obj_info, fall through and are ignored.
                switch (entries[0])
                {
                    case "ply":
                    {
                        // Only this magic line sets isPLY; without it ParseContent returns null
                        // after the loop.
                        isPLY = true;
                        return;
                    }
                    case "format":
                    {
                        if (entries.Length >= 2)
                        {
                            // Any other format token, including ascii or a missing one, leaves
                            // isBinary false, and the data section is then read as text.
                            switch (entries[1])
                            {
                                case "binary_little_endian":
                                case "binary_big_endian":
                                {
                                    // Both byte orders set the same flag, and ParseContent passes
                                    // no byte order on to ProcessBinary.
                                    isBinary = true;
                                    break;
                                }
                            }
                        }

                        if (entries.Length >= 3)
                        {
                            var _ = entries[2];
                        }

                        break;
                    }
                    case "comment":
                    {
                        // This drops the "comment " keyword and its separator (8 characters) and
                        // keeps the rest of the line as written, including its spacing. A bare
                        // "comment" line adds an empty comment.
                        comments.Add(line[Math.Min(8, line.Length)..]);
                        break;
                    }
                    case "end_header":
                    {
                        // Add remaining element if any.
                        if (dstElement != null)
                        {
                            // Elements are stored only when a later element line or end_header
                            // closes them, so the last one would be lost without this step.
                            elements.Add(dstElement);
                        }

                        // Take the first element.
                        dstElement = elements.FirstOrDefault();

                        // dstIndex is still 0 from ParseContent, so it refers to the element just
                        // taken; the next lines go to the data branch of ParseContent.
                        inHeader = false;
                        break;
                    }
                    case "element":
                    {
                        // Add previous element.
                        if (dstElement != null)
                        {
                            elements.Add(dstElement);
                        }

                        // A new element line closes the previous one. A line without exactly a
                        // name and a count leaves dstElement null, so the property lines that
                        // follow fail and the file is rejected.
                        dstElement = null;

                        if (entries.Length == 3)
                        {
                            // When AsInt yields null, the element count is 0.
                            dstElement = new PLYElement(entries[1], entries[2].AsInt() ?? default);
                        }

                        break;
                    }
                    case "property":
                    {
                        // validType stays true until a table entry matches; a true value at the
                        // end means the line is rejected.
                        var validType = true;
                        if (dstElement != null && entries.Length >= 2)
                        {
                            if (entries[1] == "list")
                            {
                                // The list form needs five tokens, as in "property list uchar int
                                // vertex_indices", which matches the entry with int32 items and a
                                // uint8 count.
                                if (entries.Length == 5)
                                {
                                    foreach (var type in ListTypes)
                                    {
                                        // Both tokens go through LookupTypeAlias first, so "uchar"
                                        // and "uint8" match in the same way.
                                        if (type.Item2 != LookupTypeAlias(entries[3]) ||
                                            type.Item5 != LookupTypeAlias(entries[2]))
                                        {
                                            continue;
                                        }

                                        // The item and count sizes are taken from the matched
                                        // table entry and set on the new property.
                                        var p = type.Item7();
                                        p.Name = entries[4];
                                        p.ItemSize = type.Item3;
                                        p.IndexSize = type.Item6;
                                        dstElement.Properties.Add(p);

                                        // The first matching entry wins and the search stops, so
                                        // each line adds at most one property.
                                        validType = false;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // The scalar form needs three tokens, as in "property float x",
                                // which becomes a Float32ScalarPlyProperty named x.
                                if (entries.Length == 3)
                                {
                                    foreach (var type in ScalarTypes)
                                    {
                                        if (type.Item2 != LookupTypeAlias(entries[1]))
                                        {
                                            continue;
                                        }

                                        var p = type.Item4();
                                        p.Name = entries[2];
                                        p.ItemSize = type.Item3;
                                        dstElement.Properties.Add(p);

                                        validType = false;
                                        break;
                                    }
                                }
                            }
                        }

                        // Reached for an unknown type, a wrong token count, or a property with no
                        // open element. The line is logged and isPLY is cleared, but parsing
                        // continues, and ParseContent returns null unless a later "ply" line sets
                        // the flag again.
                        if (validType)
                        {
                            RunningLog.Instance.WriteLine("The property '{0}' is not recognized in PLY: {1}", line,
                                path);

                            // Invalid type.
                            isPLY = false;
                        }

                        break;
                    }
                }

                // Header lines never fall through to data handling.
                return;
            }

            // Elements that report they cannot take another record are skipped, and dstIndex moves
            // through the stored elements in header order; past the last one ElementAtOrDefault
            // gives null and the remaining lines are ignored.
            while (dstElement != null && !dstElement.CanTake())
            {
                dstElement = elements.ElementAtOrDefault(++dstIndex);
            }

            if (dstElement == null)
            {
                return;
            }

            // Get data.
            var idx = 0;
            foreach (var property in dstElement.Properties)
            {
                // Every property reads from the same token array and advances the shared idx, so
                // tokens are consumed left to right in declaration order and one line is one
                // record.
                property.FromText(entries, ref idx);
            }
        }

        private static string LookupTypeAlias(string t)
        {
            // Unknown names pass through unchanged: "uchar" gives "uint8", while "uint8" or
            // "float32" stay as they are.
            return Aliases.ContainsKey(t) ? Aliases[t] : t;
        }

        private static string LookupTypeName(string t)
        {
            // Reverse lookup used when writing, so headers carry the legacy names: "uint8" gives
            // "uchar" and "float32" gives "float", and names without an alias come back unchanged.
            return Aliases.Where(p => p.Value == t).Select(p => p.Key).FirstOrDefault() ?? t;
        }

        // Binary read helpers
        private static void ProcessBinary(byte[] array, ref int idx, ICollection<PLYElement> elements,
            ref PLYElement dstElement, ref int dstIndex)
        {
            // Same element advance as in ProcessASCII; here one call reads exactly one record.
            while (dstElement != null && !dstElement.CanTake())
            {
                dstElement = elements.ElementAtOrDefault(++dstIndex);
            }

            if (dstElement == null)
            {
                return;
            }

            // Get data.
            foreach (var property in dstElement.Properties)
            {
                // idx is the byte cursor owned by ParseContent; each property reads from it and
                // moves it forward, in declaration order.
                property.FromBinary(array, ref idx);
            }
        }

        // Main read helper
        private async Task<Geometry> ParseContent(byte[] contents, string path, bool @readonly,
            uint defaultMaterialID)
        {
            // Read the header.
            var elements = new List<PLYElement>();
            // Header comments are kept only so they can be searched later for a texture file name.
            var comments = new List<string>();

            // Normalize the path.
            path = path.PrependIfNotRooted();

            // Get result.
            var result = new Geometry(path, @readonly);

            // isPLY needs the magic line, inHeader switches the loop from header to data, and
            // binary comes from the format line.
            bool isPLY = false, inHeader = true, binary = false;
            // dst_vertex and dst_idx are the element being filled and its position in elements;
            // they live across all calls so filling continues from one line or record to the next.
            PLYElement vertex = null, dst_vertex = null;
            int dst_idx = 0;

            // Process content.
            {
                var encoding = Encoding.ASCII;
                // dataStart marks where the current line starts; once binary data begins, it
                // becomes the read cursor.
                int dataStart = 0, contentsLength = contents.Length;

                // i runs up to contentsLength inclusive so that a last line without a trailing
                // newline is still processed. Empty contents skip the loop, leave isPLY false and
                // give a null result.
                for (var i = 0; i <= contentsLength && contentsLength > 0; i++)
                {
                    // Termination.
                    var endl = i == contentsLength || contents[i] == '\n';

                    // Process.
                    if (inHeader)
                    {
                        if (endl)
                        {
                            // Lines of zero length, such as the gap between two newlines, are
                            // skipped.
                            if (i > dataStart)
                            {
                                // The decoded line leaves out the '\n'. This call can end the
                                // header, after which the next pass of the loop takes the data
                                // branch.
                                ProcessASCII(encoding.GetString(contents, dataStart, i - dataStart), path, comments,
                                    elements, ref inHeader, ref isPLY, ref binary, ref dst_vertex, ref dst_idx);
                            }

                            // The next line starts after the newline; after end_header this is the
                            // first data byte.
                            dataStart = i + 1;
                        }
                    }
                    else
                    {
                        if (binary)
                        {
                            // Each pass reads one record from dataStart and moves it forward, and
                            // i only bounds the number of passes. After the header there is one
                            // more pass left than there are bytes left, so records of at least one
                            // byte each are all reached.
                            ProcessBinary(contents, ref dataStart, elements, ref dst_vertex, ref dst_idx);

                            // Stops once the cursor reaches the end. If every element is full
                            // sooner, ProcessBinary returns without moving the cursor and the
                            // remaining passes do nothing.
                            if (dataStart >= contentsLength)
                            {
                                break;
                            }
                        }
                        else
                        {
                            if (endl)
                            {
                                if (i > dataStart)
                                {
                                    ProcessASCII(encoding.GetString(contents, dataStart, i - dataStart), path, comments,
                                        elements, ref inHeader, ref isPLY, ref binary, ref dst_vertex, ref dst_idx);
                                }

                                // Text data is handled the same way as header lines, with
                                // ProcessASCII now in data mode.
                                dataStart = i + 1;
                            }
                        }
                    }
                }
            }

            // Ignore if magic number is missing.
            if (!isPLY)
            {
                // A missing magic line and a rejected property line both end here with null.
                RunningLog.Instance.WriteLine("Missing magic number in PLY: {0}", path);
                return null;
            }

            // Generate mesh date or point cloud data.
            const string elementName = "vertex";
            // Only the first element named exactly "vertex", compared case-sensitively, supplies
            // vertices.
            vertex = elements.FirstOrDefault(e => e.Name.Equals(elementName));
            if (vertex == null)
            {
                RunningLog.Instance.WriteLine("Missing vertex element in PLY: {0}", path);
                return null;
            }

            // Positions.
            var x = vertex.GetProperty("x") as Float32ScalarPlyProperty;
            var y = vertex.GetProperty("y") as Float32ScalarPlyProperty;
            var z = vertex.GetProperty("z") as Float32ScalarPlyProperty;
            // Positions must be declared as float32; a double x makes the cast give null and the
            // file is rejected.
            if (x == null || y == null || z == null)
            {
                RunningLog.Instance.WriteLine("Missing vertex coordinates properties in PLY: {0}", path);
                return null;
            }

            var numVertices = x.Data.Count;
            // Every per-vertex list must have this same length, which sets the vertex count.
            if (y.Data.Count != numVertices || z.Data.Count != numVertices)
            {
                RunningLog.Instance.WriteLine("Number of vertices mismatch in PLY: {0}", path);
                return null;
            }

            // Normals.
            var nx = vertex.GetProperty("nx") as Float32ScalarPlyProperty;
            var ny = vertex.GetProperty("ny") as Float32ScalarPlyProperty;
            var nz = vertex.GetProperty("nz") as Float32ScalarPlyProperty;
            // Normals are used only when all three are float32; a partial set is ignored, the file
            // is treated as having no normals, and FlatOnly is set at the end.
            var haveNormals = !(nx == null || ny == null || nz == null);

            if (haveNormals && (nx.Data.Count != numVertices || ny.Data.Count != numVertices ||
                                nz.Data.Count != numVertices))
            {
                RunningLog.Instance.WriteLine("Number of vertices mismatch in PLY: {0}", path);
                return null;
            }

            // Texture coordinates.
            var u = vertex.GetProperty("texture_u") as Float32ScalarPlyProperty;
            var v = vertex.GetProperty("texture_v") as Float32ScalarPlyProperty;
            // Texture coordinates need both texture_u and texture_v as float32.
            var haveTextures = !(u == null || v == null);

            if (haveTextures && (u.Data.Count != numVertices || v.Data.Count != numVertices))
            {
                RunningLog.Instance.WriteLine("Number of vertices mismatch in PLY: {0}", path);
                return null;
            }

            // Color properties.
            var r = vertex.GetProperty("red") as UInt8ScalarPlyProperty;
            var g = vertex.GetProperty("green") as UInt8ScalarPlyProperty;
            var b = vertex.GetProperty("blue") as UInt8ScalarPlyProperty;
            var a = vertex.GetProperty("alpha") as UInt8ScalarPlyProperty;
            // Colours are used only when red, green and blue are all present as uint8; a missing
            // alpha reads as opaque. Otherwise every vertex is white.
            var haveColors = !(r == null || g == null || b == null);

            if (haveColors && (r.Data.Count != numVertices || g.Data.Count != numVertices ||
                               b.Data.Count != numVertices || (a != null && a.Data.Count != numVertices)))
            {
                RunningLog.Instance.WriteLine("Number of vertices mismatch in PLY: {0}", path);
                return null;
            }

            if (haveTextures)
            {
                // Load texture if available.
                var reg = new Regex(@"(texturefile )([a-z0-9_.]+\.[a-z]+)", RegexOptions.IgnoreCase);

                // Uses the first comment holding "texturefile " followed by a name with a dot
                // extension, matched case-insensitively; "comment TextureFile jaw_01.png" gives
                // jaw_01.png, while a name containing a hyphen or a space does not match.
                var m = reg.Match(comments.FirstOrDefault(reg.IsMatch) ?? string.Empty);
                if (m.Success)
                {
                    var dir = Path.GetDirectoryName(path);
                    var fn = m.Groups[2].Value;

                    // The texture is looked for in the directory of the normalised PLY path.
                    var tex = Path.Combine(dir, fn);
                    await TextureManager.LoadOnceAsync(tex);
                    // The ids of the loaded texture are tagged with this geometry's path.
                    TextureManager.AddTag(TextureManager.GetIdsFromFile(tex), path);
                }
                else
                {
                    // Without a file name the UV data is ignored and every vertex gets (0, 0).
                    haveTextures = false;
                }
            }

            var p0 = x.Data;
            var p1 = y.Data;
            var p2 = z.Data;
            var t0 = u?.Data;
            var t1 = v?.Data;
            var n0 = nx?.Data;
            var n1 = ny?.Data;
            var n2 = nz?.Data;

            var r0 = r?.Data;
            var g0 = g?.Data;
            var b0 = b?.Data;
            var a0 = a?.Data;
            // Used for every vertex when the file has no usable colours.
            Color defaultColor = new Color(Colors.White);

            // Creating vertices.
            var vs = new Vertex[numVertices];
            for (var i = 0; i < numVertices; i++)
            {
                // Positions are multiplied by the static Scale, and V is flipped, so a texture_v
                // of 0.25 becomes 0.75. A missing alpha gives 255, and every vertex gets the
                // caller's defaultMaterialID.
                vs[i] = new Vertex(new Vector3(p0[i] * Scale, p1[i] * Scale, p2[i] * Scale),
                    haveNormals ? new Vector3(n0[i], n1[i], n2[i]) : Vector3.Zero,
                    haveColors ? new Color(r0[i], g0[i], b0[i], a0?[i] ?? 255) : defaultColor,
                    haveTextures ? new Vector2(t0[i], 1 - t1[i]) : new Vector2(),
                    defaultMaterialID, -1.0f,
                    !haveNormals, false, false);
            }

            result.Vertices.AddRange(vs);

            // Get face, tristrip or other indexing elements.
            const string faceElementName = "face";
            const string triStripElementName = "tristrips";
            var indexElement = elements.FirstOrDefault(e => e.Name.Equals(faceElementName));
            // face is used when both face and tristrips exist.
            indexElement ??= elements.FirstOrDefault(e => e.Name.Equals(triStripElementName));
            // Indices are taken only from a vertex_indices list with int32 items; any other item
            // type, or no index element, falls back to one index per vertex.
            if (indexElement?.GetProperty("vertex_indices") is not Int32ListPlyProperty indices)
            {
                // For example, 4 vertices give the indices 0, 1, 2, 3.
                result.Indices.AddRange(Enumerable.Range(0, numVertices));
            }
            else
            {
                switch (indexElement.Name)
                {
                    // Use trivial index pattern if face indices exist.
                    case faceElementName:
                        foreach (var face in indices.Data)
                        {
                            // Only triangles are kept; quads and other polygons are skipped with a
                            // log rather than split.
                            if (face.Count != 3)
                            {
                                RunningLog.Instance.WriteLine("Non-triangle face detected in PLY: {0}", path);
                                continue;
                            }

                            // A face with any index outside 0 to numVertices - 1 is dropped whole,
                            // so Indices never point past the vertex list.
                            if (face.Any(i => i < 0 || i >= numVertices))
                            {
                                RunningLog.Instance.WriteLine("Face index out of range in PLY: {0}", path);
                                continue;
                            }

                            result.Indices.AddRange(face);
                        }

                        break;
                    // Otherwise assume the tristip assuming no writing error.
                    // Variables reference https://en.wikipedia.org/wiki/Triangle_strip#Basic_algorithm
                    case triStripElementName:
                        foreach (var tristrip in indices.Data)
                        {
                            // -1 marks a restart and is allowed, but any other out-of-range index
                            // drops the whole strip.
                            if (tristrip.Any(i => i != -1 && (i < 0 || i >= numVertices)))
                            {
                                RunningLog.Instance.WriteLine("Triangle strip index out of range in PLY: {0}", path);
                                continue;
                            }

                            // ohja and ohjb hold the previous two indices and ohjc the current
                            // one; a triangle is written once all three are set.
                            var ohja = (int?)null;
                            var ohjb = (int?)null;
                            // toggle starts false in each strip. Swapping the last two corners of
                            // every second triangle keeps the winding the same, so the strip 0 1 2
                            // 3 gives (0,1,2) and then (1,3,2).
                            var toggle = false;
                            foreach (var i in tristrip)
                            {
                                var ohjc = (int?)i;

                                // Primitive restart.
                                if (i == -1)
                                {
                                    // After -1 all three slots are cleared, so two further indices
                                    // are needed before the next triangle.
                                    ohja = null;
                                    ohjb = null;
                                    ohjc = null;
                                }

                                if (ohja != null && ohjb != null && ohjc != null)
                                {
                                    // Swap ohjb and ohjc on every other triangle.
                                    if (toggle)
                                    {
                                        result.Indices.Add(ohja.Value);
                                        result.Indices.Add(ohjc.Value);
                                        result.Indices.Add(ohjb.Value);
                                    }
                                    else
                                    {
                                        result.Indices.Add(ohja.Value);
                                        result.Indices.Add(ohjb.Value);
                                        result.Indices.Add(ohjc.Value);
                                    }

                                    toggle = !toggle;
                                }

                                // The window moves forward by one index.
                                ohja = ohjb;
                                ohjb = ohjc;

                                // Reset the strip.
                                if (i == -1)
                                {
                                    // After a restart, the next triangle is written without the
                                    // swap again.
                                    toggle = false;
                                }
                            }
                        }

                        break;
                }
            }

            // Geometry read without normals is marked flat only, which Write uses to leave out nx,
            // ny and nz.
            result.FlatOnly = !haveNormals;
            return result;
        }

        /// <summary>
        /// Builds the whole file into contents in one synchronous pass and returns a completed
        /// task.
        /// </summary>
        protected override Task Write(Geometry g, string path, List<byte> contents)
        {
            // Reverse the transformation to ensure the compatibility with other geometry formats.
            var center = g.OriginalCenter;
            var scale = g.Scale;
            var vertices = g.Vertices;
            var vertexCount = vertices.Count;

            // Add element for the vertices.
            var vertexElement = new PLYElement("vertex", vertexCount);

            // Undoes the geometry's centring and scaling for each coordinate: a stored x of 2,
            // with Scale 1, scale 0.5 and a center x of 10, is written as 2 / 1 / 0.5 + 10 = 14.
            AddFloat32VertexProperty(vertices, "x", v => v.Position.X / Scale / scale + center.X, vertexElement);
            AddFloat32VertexProperty(vertices, "y", v => v.Position.Y / Scale / scale + center.Y, vertexElement);
            AddFloat32VertexProperty(vertices, "z", v => v.Position.Z / Scale / scale + center.Z, vertexElement);
            // Normals are written only for geometry that is not flat only, matching how the reader
            // sets FlatOnly.
            if (!g.FlatOnly)
            {
                AddFloat32VertexProperty(vertices, "nx", v => v.Normal.X, vertexElement);
                AddFloat32VertexProperty(vertices, "ny", v => v.Normal.Y, vertexElement);
                AddFloat32VertexProperty(vertices, "nz", v => v.Normal.Z, vertexElement);
            }

            // Only red, green and blue are written. The reader then takes the colours as opaque.
            AddUInt8VertexProperty(vertices, "red", v => v.Color.R, vertexElement);
            AddUInt8VertexProperty(vertices, "green", v => v.Color.G, vertexElement);
            AddUInt8VertexProperty(vertices, "blue", v => v.Color.B, vertexElement);

            // Add element for the indices.
            var indices = g.Indices;
            var indexCount = indices.Count;

            // One face per three indices; integer division leaves a trailing incomplete group out
            // of the count.
            var indexElement = new PLYElement("face", indexCount / 3);
            // Adds a constant int32 "object" property holding 0 for each entry of indices.
            AddInt32FaceProperty(indices, "object", e => 0, indexElement);

            // Assume a triangle mesh.
            AddListInt32FaceProperty(indices.SplitByIntoArray(3), "vertex_indices",
                e => new List<int>(e), indexElement);

            // Elements are written in this order, vertices before faces, and the reader fills
            // elements in header order.
            var elements = new List<PLYElement>
            {
                vertexElement,
                indexElement
            };

            // Write the file.
            {
                var encoding = Encoding.ASCII;

                contents.AddRange(encoding.GetBytes("ply"));
                contents.Add((byte)'\n');
                // The version is always written as 1.0.
                contents.AddRange(encoding.GetBytes("format " + (BinaryExport ? "binary_little_endian" : "ascii") + " 1.0"));
                contents.Add((byte)'\n');
                // The reader keeps this line as a comment. It names no texture file and no texture
                // coordinates are written, so exported files carry no texture.
                contents.AddRange(encoding.GetBytes("comment PLY was created with " +
                                                    Dental.Utils.Resources.GetString("DisplayName")));
                contents.Add((byte)'\n');

                foreach (var element in elements)
                {
                    // The element count in the header comes from the element itself, not from the
                    // length of its property data.
                    contents.AddRange(encoding.GetBytes($"element {element.Name} {element.Count}"));
                    contents.Add((byte)'\n');

                    foreach (var property in element.Properties)
                    {
                        // An IndexSize of zero marks a scalar property; list properties carry a
                        // count size, as AddListInt32FaceProperty sets with 1.
                        if (property.IndexSize == 0)
                        {
                            foreach (var type in ScalarTypes)
                            {
                                // Matches on the CLR type, so a float property named x is written
                                // as "property float x".
                                if (type.Item1 != property.ItemType)
                                {
                                    continue;
                                }

                                contents.AddRange(encoding.GetBytes(
                                    $"property {LookupTypeName(type.Item2)} {property.Name}"));
                                contents.Add((byte)'\n');
                            }
                        }
                        else
                        {
                            foreach (var type in ListTypes)
                            {
                                // The count type and count size must also match: an int list with
                                // count size 1 gives "property list uchar int vertex_indices", and
                                // the size check stops the int32-count entry from adding a second
                                // line.
                                if (type.Item1 != property.ItemType || type.Item4 != property.IndexType || type.Item6 != property.IndexSize)
                                {
                                    continue;
                                }

                                contents.AddRange(
                                    encoding.GetBytes(
                                        $"property list {LookupTypeName(type.Item5)} {LookupTypeName(type.Item2)} {property.Name}"));
                                contents.Add((byte)'\n');
                            }
                        }
                    }
                }

                contents.AddRange(encoding.GetBytes("end_header"));
                contents.Add((byte)'\n');

                var sb = new StringBuilder();
                foreach (var element in elements)
                {
                    // Records are written element by element; for each record, every property's
                    // ToBinary or ToText is called once, in declaration order, which is the order
                    // the reader consumes values.
                    for (var i = 0; i < element.Count; i++)
                    {
                        foreach (var property in element.Properties)
                        {
                            if (BinaryExport)
                            {
                                property.ToBinary(contents);
                            }
                            else
                            {
                                property.ToText(sb);
                            }

                            if (!BinaryExport)
                            {
                                // Each value is followed by a space, so text lines end with a
                                // space before '\n'; the reader drops empty entries, so the
                                // trailing space does no harm.
                                sb.Append(' ');
                            }
                        }

                        if (!BinaryExport)
                        {
                            sb.Append('\n');
                        }
                    }
                }

                if (!BinaryExport)
                {
                    // Removes the final newline so the text ends right after the last record.
                    sb.Length--;
                    contents.AddRange(encoding.GetBytes(sb.ToString()));
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Each of these helpers builds one property with one value per input item and appends it
        /// to the element, so property order in the file follows the order of the calls.
        /// </summary>
        private static void AddFloat32VertexProperty(IEnumerable<Vertex> vs, string name, Func<Vertex, float> m,
            PLYElement e)
        {
            var property = new Float32ScalarPlyProperty {Name = name};
            property.Data.AddRange(vs.Select(m));
            e.Properties.Add(property);
        }

        private static void AddUInt8VertexProperty(IEnumerable<Vertex> vs, string name, Func<Vertex, byte> m,
            PLYElement e)
        {
            var property = new UInt8ScalarPlyProperty {Name = name};
            property.Data.AddRange(vs.Select(m));
            e.Properties.Add(property);
        }

        private static void AddInt32FaceProperty(IEnumerable<int> es, string name, Func<int, int> m, PLYElement e)
        {
            var property = new Int32ScalarPlyProperty {Name = name};
            property.Data.AddRange(es.Select(m));
            e.Properties.Add(property);
        }

        private static void AddListInt32FaceProperty(IEnumerable<int[]> es, string name, Func<int[], List<int>> m,
            PLYElement e)
        {
            // An IndexSize of 1 selects the uint8 count entry when the header is written, so each
            // list holds at most 255 indices.
            var property = new Int32ListPlyProperty {Name = name, IndexSize = 1};
            property.Data.AddRange(es.Select(m));
            e.Properties.Add(property);
        }
    }

    #endregion
}
