/*
 * Reads OFF meshes, in ASCII or binary form, into indexed Geometry; writing is not supported. Read
 * first decodes the stream as text and tries ParseContent. If the header line contains BINARY,
 * that returns null and ReadBin parses the same stream again from its start. Both paths read the
 * header token the same way, check the declared counts against what the input can hold before
 * allocating, accept only triangles, and pass every 0-based face index through CheckIndex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core.IO;
using Dental.VisLibPP.DirectX;
using Vortice.Mathematics;

namespace Dental.VisLibPP.FileFormats
{
    public class OFF : CustomGeometryFile
    {
        /// <summary>
        /// The ?? fallback runs inside the using block, so the stream is still open when ReadBin
        /// rewinds it.
        /// </summary>
        protected override async Task<Geometry> Read(string path, MemoryStream stream, bool readonly_, uint defaultMaterialID = 0)
        {
            AddToListing(path);
        using (var reader = new StreamReader(stream))
        {
            var contents = await reader.ReadToEndAsync();
            return ParseContent(contents, defaultMaterialID, path, readonly_) ?? ReadBin(stream, defaultMaterialID, path, readonly_);
        }
        }

    /// <summary>
    /// Always throws, since OFF files can only be read.
    /// </summary>
    public override Task<bool> Write(string path, Geometry g)
    {
        throw new NotSupportedException();
    }

    private static Geometry ReadBin(MemoryStream stream, uint defaultMaterialID, string path, bool readonly_)
    {
        // The StreamReader has already consumed the stream, so reading restarts at byte 0.
        stream.Position = 0;
        using var reader = new BinaryReader(stream);
        var result = new Geometry(path, readonly_);

        var bytes = new List<byte>();

        // Gathers header bytes up to the first CR or LF. A LF right after a CR is consumed too,
        // and any other byte is stepped back over, so the binary counts start right after the line
        // break.
        while (true)
        {
            var currentByte = reader.ReadByte();
            if (currentByte == '\n' || currentByte == '\r')
            {
                if (currentByte == '\r' && stream.Position < stream.Length && reader.ReadByte() != '\n')
                {
                    stream.Position -= 1;
                }
                break;
            }
            bytes.Add(currentByte);
        }

        var firstLine = Encoding.ASCII.GetString(bytes.ToArray());
        var withNormals = false;
        var withColor = false;
        var withET = false;
        // Only the first token is checked: CNOFF turns on colour and normals, while 4OFF or nOFF
        // throws.
        String cmdName = firstLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)[0];
        if (cmdName.Contains("4"))
        {
            throw new Exception("We do not support multi-dimensional (4D) meshes!");
        }
        if (cmdName.Contains("n"))
        {
            throw new Exception("We do not support multi-dimensional (ND) meshes!");
        }
        if (cmdName.Contains("ST"))
        {
            withET = true;
        }
        if (cmdName.Contains("C"))
        {
            withColor = true;
        }
        if (cmdName.Contains("N"))
        {
            withNormals = true;
        }

        // BinaryReader reads the counts as little-endian 32-bit integers; the edge count is read
        // only to move past it.
        var vertexCount = reader.ReadInt32();
        var faceCount = reader.ReadInt32();
        var edgeCount = reader.ReadInt32();
        // Bytes per vertex are 12 for the position floats, plus 12 for normals, 12 for RGB and 8
        // for texture coordinates when flagged. A face is a 16-bit corner count plus three 32-bit
        // indices, 14 bytes.
        long vertexSize = 12 + (withNormals ? 12 : 0) + (withColor ? 12 : 0) + (withET ? 8 : 0);
        const long faceSize = 2 + 12;
        long remaining = stream.Length - stream.Position;
        // Counts the remaining bytes cannot hold are rejected before any array is allocated, and
        // the long sizes keep the products from overflowing int; COFF with 4 vertices and 2 faces
        // needs 4 × 24 + 2 × 14 = 124 bytes.
        if (vertexCount < 0 || faceCount < 0 ||
            vertexCount * vertexSize + faceCount * faceSize > remaining)
        {
            throw new InvalidDataException($"OFF: vertex or face count does not match the size of file '{path}'");
        }
        Vertex[] vertices = new Vertex[vertexCount];
        int[] indices = new int[faceCount * 3];

        Color absentColor = new Color(Colors.White);

        for (int i = 0; i < vertexCount; ++i)
        {
            var position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            var normal = withNormals ? new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()) : Vector3.Zero;
            var color = withColor ? new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), 1.0f) : absentColor;
            var eT = withET ? new Vector2(reader.ReadSingle(), reader.ReadSingle()) : Vector2.Zero;
            // A vertex gets a normal only when the header had N; otherwise the constructor without
            // one is used.
            vertices[i] = withNormals
                ? new Vertex(position, normal, color, eT, defaultMaterialID, -1, false, false, false)
                : new Vertex(position, color, eT, defaultMaterialID, -1);
        }

        for (int e = 0; e < faceCount; ++e)
        {
            // The per-face corner count is a 16-bit value and must be 3; any other count aborts
            // the read.
            var bytesInPoly = reader.ReadInt16();
            if (3 != bytesInPoly)
            {
                throw new Exception("We do not support non-triangular meshes!");
            }
            var faceA = CheckIndex(reader.ReadInt32(), vertexCount);
            var faceB = CheckIndex(reader.ReadInt32(), vertexCount);
            var faceC = CheckIndex(reader.ReadInt32(), vertexCount);
            int j = e * 3;
            indices[j] = faceA;
            indices[j + 1] = faceB;
            indices[j + 2] = faceC;
        }

        // Vertices are shared between faces and referenced through Indices.
        result.Vertices.AddRange(vertices);
        result.Indices.AddRange(indices);
        return result;
    }

    /// <summary>
    /// Accepts only 0-based indices below vertexCount and returns them unchanged; index 3 in a
    /// 3-vertex mesh throws.
    /// </summary>
    private static int CheckIndex(int index, int vertexCount)
    {
        if (index < 0 || index >= vertexCount)
        {
            throw new InvalidDataException($"OFF: face index {index} is out of range");
        }
        return index;
    }

        /// <summary>
        /// Returns null when the header line mentions BINARY, which sends Read to ReadBin.
        /// Otherwise it expects the header on the first line and the vertex and face counts on the
        /// second, followed by vertexCount vertex lines and then the face lines.
        /// </summary>
        private Geometry ParseContent(string contents, uint defaultMaterialID, string path, bool readonly_)
        {
            // Comments are stripped before splitting; the first pass keeps the newline so lines do
            // not merge.
            contents = Regex.Replace(contents, @"#.*\n", "\n");
            contents = Regex.Replace(contents, @"#.*", "");
            string[] lines = contents.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var result = new Geometry(path, readonly_);
            int vertexCount = 0;
            int vertexTally = 0;

            bool withNormals = false;
            bool withColor = false;
            bool withET = false;

            Vertex[] vertices = null;
            int[] indices = null;

            Color absentColor = new Color(Colors.White);

            for (int i = 0; i < lines.Length; i += 1)
            {
                string line = lines[i];
                string[] split = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

                if (split.Length == 0) { continue; }

                if (0 == i)
                {
                    String cmdName = split[0];
                    if (cmdName.Contains("4"))
                    {
                        throw new Exception("We do not support multi-dimensional (4D) meshes!");
                    }
                    if (cmdName.Contains("n"))
                    {
                        throw new Exception("We do not support multi-dimensional (ND) meshes!");
                    }
                    if (cmdName.Contains("ST"))
                    {
                        withET = true;
                    }
                    if (cmdName.Contains("C"))
                    {
                        withColor = true;
                    }
                    if (cmdName.Contains("N"))
                    {
                        withNormals = true;
                    }
                    // The flags set above are thrown away here, since ReadBin reads the header
                    // again.
                    if (line.Contains("BINARY"))
                    {
                        return null;
                    }
                    continue;
                }

                if (1 == i)
                {
                    vertexCount = split[0].ParseFailSafeI();
                    int faceCount = split[1].ParseFailSafeI();
                    // Each vertex and face takes its own line, so the counts must fit in the lines
                    // after this one: 4 vertices and 2 faces need at least 6 more. The long cast
                    // keeps the sum from overflowing.
                    if (vertexCount < 0 || faceCount < 0 || (long)vertexCount + faceCount > lines.Length - i - 1)
                    {
                        throw new InvalidDataException($"OFF: vertex or face count does not match the contents of file '{path}'");
                    }
                    vertices = new Vertex[vertexCount];
                    indices = new int[faceCount * 3];

                    continue;
                }

                // vertexTally counts every data line, vertices first and then faces.
                if (vertexTally < vertexCount)
                {
                    // Tokens come in a fixed order: position, then normal, colour and texture
                    // coordinates as flagged.
                    int wordPosition = 0;
                    float position_x = split[wordPosition++].ParseFailSafeF();
                    float position_y = split[wordPosition++].ParseFailSafeF();
                    float position_z = split[wordPosition++].ParseFailSafeF();
                    Vector3 position = new Vector3(position_x, position_y, position_z);

                    Vector3 normal = !withNormals ? Vector3.Zero : new Vector3(split[wordPosition++].ParseFailSafeF(), split[wordPosition++].ParseFailSafeF(), split[wordPosition++].ParseFailSafeF());
                    Color color = !withColor ? absentColor : new Color(split[wordPosition++].ParseFailSafeF(),
                        split[wordPosition++].ParseFailSafeF(), split[wordPosition++].ParseFailSafeF(), 1.0f);
                    Vector2 eT = !withET ? Vector2.Zero : new Vector2(split[wordPosition++].ParseFailSafeF(), split[wordPosition++].ParseFailSafeF());

                    vertices[vertexTally] = withNormals
                        ? new Vertex(position, normal, color, eT, defaultMaterialID, -1)
                        : new Vertex(position, color, eT, defaultMaterialID, -1);
                }
                else
                {
                    // With -1 as fallback, an unreadable corner count is also rejected as
                    // non-triangular.
                    var bytesInPoly = split[0].ParseFailSafeI(-1);
                    if (3 != bytesInPoly)
                    {
                        throw new Exception("We do not support non-triangular meshes!");
                    }
                    int faceA = CheckIndex(split[1].ParseFailSafeI(), vertexCount);
                    int faceB = CheckIndex(split[2].ParseFailSafeI(), vertexCount);
                    int faceC = CheckIndex(split[3].ParseFailSafeI(), vertexCount);
                    // The face slot depends on how many lines follow the vertices: with 4
                    // vertices, the line at tally 4 fills indices 0–2 and the line at tally 5
                    // fills 3–5.
                    int iret = (vertexTally - vertexCount) * 3;
                    indices[iret] = faceA;
                    indices[iret + 1] = faceB;
                    indices[iret + 2] = faceC;
                }
                vertexTally += 1;
            }
            result.Vertices.AddRange(vertices);
            result.Indices.AddRange(indices);
            return result;
        }
    }
}
