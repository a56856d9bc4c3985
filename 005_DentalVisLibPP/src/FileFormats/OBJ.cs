/*
 * Reads and writes Wavefront OBJ text meshes as Geometry objects. Read turns the stream into a
 * string and passes it to ParseContent. ParseContent strips comments and walks the lines in order,
 * gathering positions, colours, texture coordinates and normals into lists. Through ParseVertex it
 * turns each face corner into a new Vertex, and it adds nothing to the index list. The material id
 * set by usemtl and the s smoothing flag carry over from earlier lines to later faces. Write and
 * Serialize go the other way, and FlipUV inverts V in both directions, so a round trip keeps
 * texture coordinates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.VisLibPP.DirectX;
using Vortice.Mathematics;

namespace Dental.VisLibPP.FileFormats
{
    public class OBJ : CustomGeometryFile
    {
        /// <summary>
        /// Calls AddToListing with the path, then reads the whole stream as one string and passes
        /// it to ParseContent with the read-only flag and the fallback material id.
        /// </summary>
        protected override async Task<Geometry> Read(string path, MemoryStream stream, bool readonly_, uint defaultMaterialID = 0)
        {
            AddToListing(path);
        using (var reader = new StreamReader(stream))
        {
            var contents = await reader.ReadToEndAsync();
            return await ParseContent(contents, path, readonly_, defaultMaterialID);
        }
        }

    public override async Task<bool> Write(string path, Geometry g)
    {

            LTSFolder folder = await LTSFolder.GetFolderFromPathAsync(Legacy.GetDirectoryName(path));
            string name = Legacy.GetFileName(path);
        // ReplaceExisting overwrites a file of the same name; a null file is reported as false and
        // nothing is written.
        LTSFile file = await folder.CreateFileAsync(name, CreationCollisionOption.ReplaceExisting);
        if (file == null)
        {
            return false;
        }
        // The Serialize text is encoded as ASCII bytes, and the result of
        // DataStorage.WriteFileAsync becomes the return value.
        var bytes = System.Text.Encoding.ASCII.GetBytes(Serialize(g));
        return await DataStorage.WriteFileAsync(file, bytes);
    }

    /// <summary>
    /// Maps each stored position back by dividing by Scale and adding OriginalCenter. When
    /// splitByOx is set, every vertex line is still written but only faces on the chosen side of X
    /// = 0 are kept, so face indices still point at the right vertices.
    /// </summary>
    public static string Serialize(Geometry g, bool? splitByOx = null)
    {
        var offset = g.OriginalCenter;
        var scaleback = g.Scale;
        var builder = new System.Text.StringBuilder();
        foreach (var v in g.Vertices)
        {
            // Colour follows the position as three extra v values, each channel divided by 255
            // (255 gives 1, 128 about 0.502); ParseContent reads this seven-token form back.
            builder.AppendFormat(CultureInfo.InvariantCulture, "v {0} {1} {2} {3} {4} {5}\r\n",
                v.Position.X / scaleback + offset.X, v.Position.Y / scaleback + offset.Y,
                v.Position.Z / scaleback + offset.Z,
                v.Color.R / 255f, v.Color.G / 255f, v.Color.B / 255f);
            builder.AppendFormat(CultureInfo.InvariantCulture, "vn {0} {1} {2}\r\n", v.Normal.X, v.Normal.Y, v.Normal.Z);
            // V goes through FlipUV, so 0.2 is written as 0.8, matching the flip applied on read.
            builder.AppendFormat(CultureInfo.InvariantCulture, "vt {0} {1}\r\n", v.UV.X, FlipUV(v.UV).Y);
        }
        // With an index list, every three indices form a triangle; without one, every three
        // consecutive vertices do, and one or two leftover vertices get no face.
        var indexed = g.Indices.Count != 0;

        var faceCount = indexed ? g.Indices.Count / 3 : g.Vertices.Count / 3;
        for (var i = 0; i < faceCount; i++)
        {
            var f1 = indexed ? g.Indices[i * 3] : i * 3;
            var f2 = indexed ? g.Indices[i * 3 + 1] : i * 3 + 1;
            var f3 = indexed ? g.Indices[i * 3 + 2] : i * 3 + 2;
            var v1 = g.Vertices[f1];
            var v2 = g.Vertices[f2];
            var v3 = g.Vertices[f3];
            if (splitByOx != null)
            {
                // The side is chosen from the sum of the three stored X values, before Scale and
                // OriginalCenter apply: a sum of −0.3 goes to the false half, 0 or more to the
                // true half.
                if (splitByOx.Value == ((v1.Position.X + v2.Position.X + v3.Position.X) >= 0))
                {
                    // OBJ indices are 1-based, and each vertex has exactly one v, vn and vt line,
                    // so one index fills all three slots: vertex 0 is written as 1/1/1.
                    builder.AppendFormat("f {0}/{0}/{0} {1}/{1}/{1} {2}/{2}/{2}\r\n", f1 + 1, f2 + 1, f3 + 1);
                }
                continue;
            }

            builder.AppendFormat("f {0}/{0}/{0} {1}/{1}/{1} {2}/{2}/{2}\r\n", f1 + 1, f2 + 1, f3 + 1);
        }
        return builder.ToString();
    }

        /// <summary>
        /// Builds a Geometry whose vertex list grows by three new vertices per face; an unknown
        /// keyword throws InvalidDataException naming the file.
        /// </summary>
        private async Task<Geometry> ParseContent(string contents, string path, bool readonly_, uint defaultMaterialID)
        {
        List<Vector3> positions = new List<Vector3>();
        List<Color> colors = new List<Color>();
        List<Vector2> texels = new List<Vector2>();
        List<Vector3> normals = new List<Vector3>();
        MaterialManager materialManager = MaterialManager;

        path = Legacy.PrependIfNotRooted(path);
        LTSFolder folder;
        try
        {
            // The folder is the path up to and including the last backslash; if it cannot be
            // opened, folder stays null and mtllib lines are skipped instead of failing the read.
            folder = await LTSFolder.GetFolderFromPathAsync(path.Substring(0, path.LastIndexOf('\\') + 1));
        }
        catch (Exception)
        {
            folder = null;
        }


        // Comments are cut from # to line end; this first pass keeps the newline so the next line
        // is not joined on, the second pass catches a comment on a last line with no newline.
        contents = System.Text.RegularExpressions.Regex.Replace(contents, @"#.*\n", "\n");
        contents = System.Text.RegularExpressions.Regex.Replace(contents, @"#.*", string.Empty);
        // A backslash right before a line break joins the next line onto this one.
        contents = contents.Replace(@"\" + "\r\n" + "", string.Empty);
        contents = contents.Replace("\\" + "\n\r" + "", string.Empty);

        // Everything is lowercased, so keywords match in any case and material names reach the
        // material manager in lower case; empty lines are dropped by the split.
        string[] lines = contents.ToLowerInvariant().Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        Geometry result = new Geometry(path, readonly_);
        // Starts true, which makes ParseVertex drop normals until an s 1 or s on line sets it
        // false.
        bool smooth_shading = true;
        uint mtlId = defaultMaterialID;
        string cmdName = "OBJ";
        foreach (var line in lines)
        {
            string[] parameters = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parameters.Length == 0) { continue; }
            switch (parameters[0])
            {
                case "usemtl": // indicates which material id is applied for the GeometryCache in the subsequent lines
                    // A null manager or an id of 0 falls back to defaultMaterialID.
                    mtlId = (uint)(materialManager?.GetIdsFromFile(parameters[1]).ToSingleId() ?? 0);
                    if (mtlId == 0)
                    {
                        mtlId = defaultMaterialID;
                    }
                    break;
                case "mtllib": // desired material library
                    if (folder!=null && materialManager != null)
                    {
                        await materialManager.LoadMTL(folder, parameters[1], path);
                    }
                    break;
                case "s":
                    switch (parameters[1])
                    {
                        case "1":
                        case "on":
                            // s 1 or on sets the flag false, which ParseVertex reads as using
                            // normals; s 0 or off sets it true and normals are dropped; any other
                            // value leaves it as it was.
                            smooth_shading = false;
                            break;
                        case "0":
                        case "off":
                            smooth_shading = true;
                            break;
                        default: break;
                    }
                    break;
                case "v": // vertex position
                    {
                        float pos_x = FileFormatsUtils.ParseFailSafeF(parameters[1]);
                        float pos_y = FileFormatsUtils.ParseFailSafeF(parameters[2]);
                        float pos_z = FileFormatsUtils.ParseFailSafeF(parameters[3]);

                        positions.Add(new Vector3(pos_x, pos_y, pos_z));

                        float text_r = 1;
                        float text_g = 1;
                        float text_b = 1;
                        // Colour is read only from the seven-token form v x y z r g b, otherwise
                        // white is stored, so colors stays as long as positions and can be indexed
                        // by the position index.
                        if (parameters.Length == 7)
                        {
                            text_r = FileFormatsUtils.ParseFailSafeF(parameters[4], 1);
                            text_g = FileFormatsUtils.ParseFailSafeF(parameters[5], 1);
                            text_b = FileFormatsUtils.ParseFailSafeF(parameters[6], 1);
                        }
                        colors.Add(new Color(text_r, text_g, text_b, 1));
                    }
                    break;
                case "vn": // vertex normal
                    {
                        var x = FileFormatsUtils.ParseFailSafeF(parameters[1]);
                        var y = FileFormatsUtils.ParseFailSafeF(parameters[2]);
                        var z = FileFormatsUtils.ParseFailSafeF(parameters[3]);
                        normals.Add(new Vector3(x, y, z));
                        break;
                    }
                case "vt": // vertex texture coords
                    {
                        var u = FileFormatsUtils.ParseFailSafeF(parameters[1]);
                        var v = FileFormatsUtils.ParseFailSafeF(parameters[2]);
                        texels.Add(new Vector2(u, v));
                        break;
                    }
                case "f": // primitive set : triangles
                    {
                        // Only the first three corners are used, so a quad keeps one triangle;
                        // corners are resolved against the lists built so far, so the v, vt and vn
                        // lines they reference must come earlier.
                        result.Vertices.Add(ParseVertex(parameters[1], mtlId, smooth_shading, ref positions, ref colors, ref texels, ref normals));
                        result.Vertices.Add(ParseVertex(parameters[2], mtlId, smooth_shading, ref positions, ref colors, ref texels, ref normals));
                        result.Vertices.Add(ParseVertex(parameters[3], mtlId, smooth_shading, ref positions, ref colors, ref texels, ref normals));
                        break;
                    }
                case "g":
                    break;
                case "o":
                    break;
                default:
                    // An unknown keyword aborts the whole read rather than being skipped.
                    throw new InvalidDataException($"{cmdName}: command '{parameters[0]}' is not recognized in file '{path}'");
            }
        }
        return result;
    }

        /// <summary>
        /// Keeps U and mirrors V as 1 − V, so (0.3, 0.25) becomes (0.3, 0.75); applying it twice
        /// gives back the input.
        /// </summary>
        internal static Vector2 FlipUV(Vector2 vt)
        {
            Vector2 vertex_texel = vt;
            vertex_texel.Y = 1 - vt.Y;
            return vertex_texel;
        }

    /// <summary>
    /// Builds one Vertex from a face corner; OBJ indices are 1-based, so each is reduced by one
    /// before use, and the colour is taken at the position index.
    /// </summary>
    private static Vertex ParseVertex(string s, uint localMaterialID, bool localFlatShading, ref List<Vector3> positions, ref List<Color> colors, ref List<Vector2> texels, ref List<Vector3> normals)
    {
        var split = s.Split('/');
        var num_split = split.Length;
        switch (num_split)
        {
            // p/t form: position and texture coordinate, no normal.
            case 2:
            {
                int pos_idx = split[0].ParseFailSafeI(0);
                int text_idx = split[1].ParseFailSafeI(0);
                return new Vertex(positions[pos_idx - 1], colors[pos_idx - 1], FlipUV(texels[text_idx - 1]), localMaterialID, -1);
            }
            case 3:
            {
                int pos_idx = split[0].ParseFailSafeI();
                // -1 is passed as the fallback here, and a texel index of -1 means no texture
                // coordinate is attached below; the normal index falls back to 1, the first
                // normal.
                int text_idx = split[1].ParseFailSafeI(-1);
                int normal_idx = split[2].ParseFailSafeI(1);

                // In flat mode the normal index is ignored and the vertex is built without a
                // normal.
                if (localFlatShading)
                {
                    if (text_idx != -1)
                    {
                        return new Vertex(positions[pos_idx - 1], colors[pos_idx - 1], FlipUV(texels[text_idx - 1]), localMaterialID, -1);
                    }
                    // tex param is ignored here
                    return new Vertex(positions[pos_idx - 1], colors[pos_idx - 1], localMaterialID, -1);
                }

                if (text_idx != -1)
                {
                    return new Vertex(positions[pos_idx - 1], normals[normal_idx - 1], colors[pos_idx - 1],
                        FlipUV(texels[text_idx - 1]), localMaterialID, -1);
                }

                return new Vertex(positions[pos_idx - 1], normals[normal_idx - 1], colors[pos_idx - 1],
                    localMaterialID, -1);
            }
            // A bare position, or a corner with more than three parts, keeps only position and
            // colour.
            default:
            {
                var pos_idx = split[0].ParseFailSafeI();
                return new Vertex(positions[pos_idx - 1], colors[pos_idx - 1], localMaterialID, -1);
            }
        }
    }
}

}
