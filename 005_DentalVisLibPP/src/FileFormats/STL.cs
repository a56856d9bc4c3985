/*
 * Loads and saves triangle meshes in the STL format, either plain or in two encrypted variants
 * chosen by the .stc and .stp extensions. Reading decrypts when needed and then checks the first
 * five characters. Anything that does not start with "solid" goes straight to the binary reader;
 * text that does start with it is tried as ASCII and falls back to binary when the text parser
 * gives null. Both readers produce unindexed flat geometry with three white vertices per facet and
 * the given material id. Writing always emits binary STL, undoes the geometry's scale and
 * centring, and encrypts to match the target extension.
 */
using System;
using System.IO;
using System.Numerics;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.VisLibPP.DirectX;
using Vortice.Mathematics;

namespace Dental.VisLibPP.FileFormats;

public class STL : CustomGeometryFile
{
    /// <summary>
    /// Its length sets how many characters are read for the format check, and while parsing it is
    /// accepted as a command that does nothing.
    /// </summary>
    private const string SolidCMD     = "solid";

    public const string FacetCMD     = "facet";
    public const string EndFacetCMD  = "endfacet";

    public const string OuterCMD     = "outer";
    public const string EndLoopCMD   = "endloop";
    
    public const string VertexCMD    = "vertex";
    
    /// <summary>
    /// Records the path in the shared listing before any decoding, then picks a route by extension.
    /// The extension is compared in lower case, so .STC and .stc behave alike.
    /// </summary>
    protected override async Task<Geometry?> Read(string path, MemoryStream stream, bool @readonly, uint defaultMaterialID = 0)
    {
        GeometryFile.AddToListing(path);

        if (path.ToLowerInvariant().EndsWith(".stc"))
        {
            // Decryption runs on the thread pool over a copy of the whole stream. The .stc variant
            // also passes the path to the crypto engine; the .stp variant does not.
            var data = await Task<byte[]>.Run(() =>
            {
                return CryptoEngine.Instance.DecryptArray(stream.ToArray(), path);
            });
            // The decrypted bytes get their own stream, which is disposed after the inner read
            // completes. The inner read checks and may rewind this stream, not the encrypted one.
            await using var decrypted = new MemoryStream(data);
            return await Read(decrypted, defaultMaterialID, path, @readonly);
        }

        if (path.ToLowerInvariant().EndsWith(".stp"))
        {
            var data = await Task<byte[]>.Run(() =>
            {
                return CryptoEngine.Instance.DecryptSTPArray(stream.ToArray());
            });
            await using var decrypted = new MemoryStream(data);
            return await Read(decrypted, defaultMaterialID, path, @readonly);
        }

        return await Read(stream, defaultMaterialID, path, @readonly);
    }
    
    /// <summary>
    /// Reads five characters and compares them with "solid", ignoring case. A binary file whose
    /// 80-byte header happens to begin with "solid" still passes this check, which is why a null
    /// from the text parser falls back to the binary reader.
    /// </summary>
    private async Task<Geometry?> Read(MemoryStream stream, uint defaultMaterialID, string path, bool @readonly)
    {
        using (var reader = new StreamReader(stream))
        {
            var buf      = new char[SolidCMD.Length];
            var nbOfRead = reader.Read(buf, 0, SolidCMD.Length);
            var first    = new string(buf);
            if (!string.Equals(first, STL.SolidCMD, StringComparison.OrdinalIgnoreCase))
            {
                return await this.ReadBin(stream, defaultMaterialID, path, @readonly);
            }
            // The prefix already read is joined back on so the text parser sees the whole file.
            var res = first + await reader.ReadToEndAsync();
            var txtRes = ParseContentText(res, defaultMaterialID, path, @readonly);
            // ReadBin rewinds the stream itself, so it does not matter that the StreamReader has
            // already consumed it.
            return  txtRes ?? await this.ReadBin(stream, defaultMaterialID, path, @readonly);
        }
    }
    
    /// <summary>
    /// Always writes binary STL, whatever the extension. An existing file is replaced, and a null
    /// from CreateFileAsync returns false without writing anything.
    /// </summary>
    public override async Task<bool> Write(string path, Geometry g)
    {
        var folder = await LTSFolder.GetFolderFromPathAsync(Legacy.GetDirectoryName(path));
        var name = Legacy.GetFileName(path);
        var file = await folder.CreateFileAsync(name, CreationCollisionOption.ReplaceExisting);
        
        if (file == null)
        {
            return false;
        }
        
        // The whole mesh is built in memory first so that it can be encrypted as one array.
        using var memory = await STL.WriteBin(g);
        var content = memory.ToArray();
        if (path.ToLowerInvariant().EndsWith(".stc"))
        {
            return await DataStorage.WriteFileAsync(file, CryptoEngine.Instance.EncryptArray(content, path));
        }
        if (path.ToLowerInvariant().EndsWith(".stp"))
        {
            return await DataStorage.WriteFileAsync(file, CryptoEngine.Instance.EncryptSTPArray(content));
        }
        return await DataStorage.WriteFileAsync(file, content);
    }

    private async Task<Geometry?> ReadBin(MemoryStream stream, uint defaultMaterialID, string path, bool @readonly)
    {
        // Rewinds to the start because the StreamReader used for the format check has already
        // advanced the stream and buffered from it; every byte is then copied into an array.
        stream.Position = 0;
        var length = stream.Length;
        var binContent = new byte[length];
        await stream.ReadAsync(binContent, 0, (int)length);
        return ReadBin(binContent, defaultMaterialID, path, @readonly);
    }

    /// <summary>
    /// Binary layout: 80 header bytes, a 32-bit facet count, then 50 bytes per facet. Each facet
    /// holds 12 floats (a normal and three corners) plus a 16-bit attribute field. For 2 facets
    /// that is 84 + 2 × 50 = 184 bytes, yielding 6 vertices.
    /// </summary>
    private static Geometry? ReadBin(byte[] binContent, uint defaultMaterialID, string path, bool @readonly)
    {
        var geometry = new Geometry(path, @readonly) { FlatOnly = true };
        var col = Colors.White;
        Color c = (Color)col;
        using var memoryStream = new MemoryStream(binContent);
        using var binReader    = new BinaryReader(memoryStream);
        binReader.ReadBytes(80); // jump header

        var numFacets = binReader.ReadUInt32();
        // A zero count gives null rather than an empty geometry, so the caller sees it the same
        // way as an unreadable file.
        if (numFacets == 0)
        {
            return null;
        }

        for (uint i = 0; i < numFacets; i++)
        {
            // The stored normal is read past and dropped; these vertices carry only position,
            // colour, material and -1.
            binReader.ReadSingle(); //normal x
            binReader.ReadSingle(); //normal y
            binReader.ReadSingle(); //normal z

            //vertex1
            var v1X = binReader.ReadSingle();
            var v1Y = binReader.ReadSingle();
            var v1Z = binReader.ReadSingle();
            var p0  = new Vector3(v1X, v1Y, v1Z);

            //vertex2
            var v2X = binReader.ReadSingle();
            var v2Y = binReader.ReadSingle();
            var v2Z = binReader.ReadSingle();
            var p1  = new Vector3(v2X, v2Y, v2Z);

            //vertex3
            var v3X = binReader.ReadSingle();
            var v3Y = binReader.ReadSingle();
            var v3Z = binReader.ReadSingle();
            var p2  = new Vector3(v3X, v3Y, v3Z);

            binReader.ReadUInt16(); //skip attribute byte count
            // Vertices are appended three per facet with no index list, so facet k occupies
            // vertices 3k to 3k+2.
            geometry.Vertices.Add(new Vertex(p0, c, defaultMaterialID, -1));
            geometry.Vertices.Add(new Vertex(p1, c, defaultMaterialID, -1));
            geometry.Vertices.Add(new Vertex(p2, c, defaultMaterialID, -1));
        }

        return geometry;
    }

    
    
    /// <summary>
    /// Returns null, meaning "not ASCII", when the text lacks either required keyword or when no
    /// line begins with a facet keyword. The caller then tries the binary reader.
    /// </summary>
    private Geometry? ParseContentText(string? contents, uint defaultMaterialID, string path, bool @readonly)
    {
        // A cheap substring test before the line-by-line work: both "endfacet" and "vertex" must
        // appear somewhere in the text.
        if (contents!.IndexOf(STL.EndFacetCMD, StringComparison.OrdinalIgnoreCase) == -1 
            ||
            contents.IndexOf(VertexCMD, StringComparison.OrdinalIgnoreCase) == -1
           )
        {
            return null;
        }

        // The first pattern removes each comment but keeps its newline, and the second removes a
        // trailing comment on the final line.
        contents                = Regex.Replace(contents, "#.*\\n", "\n"); //remove commented lines
        contents                = Regex.Replace(contents, "#.*",    ""); //remove commented lines
        // Lower-casing lets keywords match the constants. Splitting on both CR and LF turns each
        // CRLF ending into an extra empty line, which is skipped below.
        var lines               = contents.ToLowerInvariant().Split('\r', '\n');
        var geometry            = new Geometry(path, @readonly) {FlatOnly = true};
        var normal              = Vector3.Zero;
        var vertex              = new[] {Vector3.Zero, Vector3.Zero, Vector3.Zero};
        var vertexCounter       = -1;
        var isAscii             = false;

        // The first pass only decides whether any line starts with a facet keyword; no geometry is
        // built yet.
        foreach (var entry in lines)
        {
            var segs = entry.Split(new[]{' ', '\t'}, StringSplitOptions.RemoveEmptyEntries);
      
            if (segs.Length == 0)
            {
                continue;
            }

            switch (segs[0])
            {
                case FacetCMD:
                case EndFacetCMD:
                case OuterCMD:
                case EndLoopCMD:
                case VertexCMD:
                    isAscii = true;
                break;
            }
        }

        if (!isAscii)
        {
            return null;
        }
        
        var col = Colors.White;
        Color c = (Color)col;
        // The second pass is a small state machine. A facet line sets the current normal, outer
        // and endloop reset the corner slot to 0, each vertex line fills the next slot, and
        // endfacet emits the three slots with the last normal.
        foreach (var entry in lines)
        {
            var segs = entry.Split(new[] {' ', '\t'}, StringSplitOptions.RemoveEmptyEntries);
            if (segs.Length == 0)
            {
                continue;
            }

            switch (segs[0])
            {
                case SolidCMD:
                case "endsolid":
                    break;
                case FacetCMD:
                    // A facet line reads "facet normal nx ny nz", so the numbers sit at token
                    // positions 2 to 4.
                    var normX = FileFormatsUtils.ParseFailSafeF(segs[2]);
                    var normY = FileFormatsUtils.ParseFailSafeF(segs[3]);
                    var normZ = FileFormatsUtils.ParseFailSafeF(segs[4]);
                    normal = new Vector3(normX, normY, normZ);
                    break;
                case EndFacetCMD:
                    geometry.Vertices.Add(new Vertex(vertex[0], normal, c, defaultMaterialID, -1, false, false));
                    geometry.Vertices.Add(new Vertex(vertex[1], normal, c, defaultMaterialID, -1, false, false));
                    geometry.Vertices.Add(new Vertex(vertex[2], normal, c, defaultMaterialID, -1, false, false));
                    break;
                case OuterCMD:
                case EndLoopCMD:
                    // Each loop is expected to hold exactly three vertex lines, which fill slots
                    // 0, 1 and 2 after this reset.
                    vertexCounter = 0;
                    break;
                case VertexCMD:
                    var x = FileFormatsUtils.ParseFailSafeF(segs[1]);
                    var y = FileFormatsUtils.ParseFailSafeF(segs[2]);
                    var z = FileFormatsUtils.ParseFailSafeF(segs[3]);
                    vertex[vertexCounter++] = new Vector3(x, y, z);
                    break;
                // Unknown keywords are logged and skipped instead of failing the read.
                default:
                    RunningLog.Instance.WriteLine("{1}: command '{0}' is not recognized", segs[0], nameof(STL));
                    break;
            }
        }
        return geometry;
    }

    /// <returns>MemoryStream which must be closed!</returns>
    private static async Task<MemoryStream> WriteBin(Geometry g)
    {
        // Positions are stored scaled and centred, so each one is written back as position / Scale
        // + OriginalCenter. For example, X = 2 with Scale 4 and centre X 10 is written as 10.5.
        var c           = g.OriginalCenter;
        var s           = g.Scale;
        var memoryStream = new MemoryStream();
        using var writer       = new BinaryWriter(memoryStream);
        // The 80-byte header is left all zero.
        for (uint i = 0; i < 80; i++)
        {
            writer.Write((byte)0x00);
        }

        var hasIndices = g.Indices.Count > 0;
        
        // Triangles come from the index list when there is one, otherwise from consecutive vertex
        // triples. Integer division drops leftovers, so 7 indices give 2 triangles.
        var numOfTriangles = hasIndices ? g.Indices.Count / 3 : g.Vertices.Count / 3;

        // numOfTriangles is an int, so this writes the 4-byte count that the binary reader
        // expects.
        writer.Write(numOfTriangles);
        for (var i = 0; i < numOfTriangles; i++)
        {
            // Facet normals are written as zero vectors; the binary reader above discards them
            // anyway.
            writer.Write(0.0f);
            writer.Write(0.0f);
            writer.Write(0.0f);

            var i0 = hasIndices ? g.Indices[i * 3] : i * 3;
            var i1 = hasIndices ? g.Indices[i * 3 + 1] : i * 3 + 1;
            var i2 = hasIndices ? g.Indices[i * 3 + 2] : i * 3 + 2;
            
            writer.Write(g.Vertices[i0].Position.X / s + c.X);
            writer.Write(g.Vertices[i0].Position.Y / s + c.Y);
            writer.Write(g.Vertices[i0].Position.Z / s + c.Z);

            writer.Write(g.Vertices[i1].Position.X / s + c.X);
            writer.Write(g.Vertices[i1].Position.Y / s + c.Y);
            writer.Write(g.Vertices[i1].Position.Z / s + c.Z);

            writer.Write(g.Vertices[i2].Position.X / s + c.X);
            writer.Write(g.Vertices[i2].Position.Y / s + c.Y);
            writer.Write(g.Vertices[i2].Position.Z / s + c.Z);

            // The attribute field is always 0, which keeps each facet at 50 bytes.
            writer.Write((ushort)0);
        }

        await memoryStream.FlushAsync();
        return memoryStream;
    }

}
