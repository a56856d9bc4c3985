using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Vortice.Mathematics;

namespace Dental.VisLibPP.DirectX.Utils;

public static class GeometricPrimitives
{
    public const int MinimalTessellation = 3;

    /// <summary>
    /// Creates a new geometric plane primitive, with the supplied width, height, and depth.
    /// </summary>
    /// <param name="vertices">When this method returns, contains an array of Vertex structs that represent the vertices of the plane primitive.</param>
    /// <param name="indices">When this method returns, contains an array of Int32 values that represent the vertex indices that define the plane primitive.</param>
    /// <param name="width">Width for the plane primitive.</param>
    /// <param name="depth">Depth for the plane primitive. Plane is on the XZ plane.</param>
    /// <param name="height">Height for the plane primitive.</param>
    /// <param name="color">Color for vertices of the plane primitive.</param>
    public static void GeneratePlane(
        out Vertex[] vertices,
        out int[] indices,
        float width, float depth, float height,
        Color4 color, uint materialID = 0)
    {
        Vector3 normal;
        // The smallest of width, depth and height picks the plane's normal axis. On ties the
        // normal falls back to X. For example, width 10, depth 2 and height 5 give a normal along
        // +Z.
        if (depth < width && depth < height)
            normal = new Vector3(0.0f, 0.0f, 1.0f);
        else if (height < width && height < depth)
            normal = new Vector3(0.0f, 1.0f, 0.0f);
        else
            normal = new Vector3(1.0f, 0.0f, 0.0f);

        Vector2[] texCoords = new Vector2[]
        {
                new Vector2(0, 0),
                new Vector2(0, 1),
                new Vector2(1, 0),
                new Vector2(1, 1),
                new Vector2(0, 0),
                new Vector2(0, 0),
                new Vector2(0, 0),
                new Vector2(0, 0),
                new Vector2(0, 0),
                new Vector2(0, 0),
                new Vector2(0, 0),
                new Vector2(0, 0),
        };

        // The first six indices form the two face triangles over vertices 0 to 3. The remaining 24
        // indices use vertices 4 to 11, which lie on the faces of the full size box, so the
        // plane's thin side band is built from them.
        List<int> resIndices = new(6)
        {
            0,1,2,2,1,3,
            4,5,6,4,6,7,
            6,7,8,6,8,9,
            8,9,10,8,10,11,
            10,11,4,10,4,5
        };

        // This is the half extent per axis. Each unit corner direction below is scaled by it, so
        // for example width 4 gives X coordinates of plus or minus 2.
        Vector3 size = Vector3.UnitX * width / 2 + Vector3.UnitZ * depth / 2 + Vector3.UnitY * height / 2;

        Color packedColor = new(color);
        List<Vertex> resVertices;

        // The vertex layout must use the same axis test as the normal above, or the face would be
        // flat along a different axis than the normal claims.
        if (depth < width && depth < height )
        {
            resVertices = new(4)
            {
                new(new Vector3(1.0f, 1.0f, 0.0f) * size, normal,  packedColor, texCoords[0], materialID),
                new(new Vector3(1.0f, -1.0f, 0.0f) * size, normal,  packedColor, texCoords[1],   materialID),
                new(new Vector3(-1.0f, 1.0f, 0.0f) * size, normal,  packedColor, texCoords[2],   materialID),
                new(new Vector3(-1.0f, -1.0f, 0.0f) * size, normal,  packedColor, texCoords[3],   materialID),
                new(new Vector3(-1.0f, -1.0f, -1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
                new(new Vector3(-1.0f, -1.0f,  1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
                new(new Vector3(-1.0f, 1.0f, 1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
                new(new Vector3(-1.0f, 1.0f, -1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
                new(new Vector3(1.0f, 1.0f, -1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
                new(new Vector3(1.0f, 1.0f, 1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
                new(new Vector3(1.0f, -1.0f, 1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
                new(new Vector3(1.0f, -1.0f, -1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
            };
        } else if (height < width && height < depth)
        {
            resVertices = new(4)
            {
                new(new Vector3(1.0f, 0.0f, 1.0f) * size, normal,  packedColor, texCoords[0],   materialID),
                new(new Vector3(1.0f, 0.0f, -1.0f) * size, normal,  packedColor, texCoords[1],   materialID),
                new(new Vector3(-1.0f, 0.0f, 1.0f) * size, normal,  packedColor, texCoords[2],   materialID),
                new(new Vector3(-1.0f, 0.0f, -1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
                new(new Vector3(-1.0f, -1.0f, -1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
                new(new Vector3(-1.0f, 1.0f, -1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
                new(new Vector3(-1.0f, 1.0f, 1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
                new(new Vector3(-1.0f, -1.0f,  1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
                new(new Vector3(1.0f, -1.0f, 1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
                new(new Vector3(1.0f, 1.0f, 1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
                new(new Vector3(1.0f, 1.0f, -1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
                new(new Vector3(1.0f, -1.0f, -1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
            };
        } else
        {
            resVertices = new(4)
            {
                new(new Vector3(0.0f, 1.0f, 1.0f) * size, normal,  packedColor, texCoords[0],  materialID),
                new(new Vector3(0.0f, 1.0f, -1.0f) * size, normal,  packedColor, texCoords[1],   materialID),
                new(new Vector3(0.0f, -1.0f, 1.0f) * size, normal,  packedColor, texCoords[2],   materialID),
                new(new Vector3(0.0f, -1.0f, -1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
                new(new Vector3(-1.0f, -1.0f, -1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
                new(new Vector3(1.0f, -1.0f,  -1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
                new(new Vector3(1.0f, -1.0f, 1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
                new(new Vector3(-1.0f, -1.0f, 1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
                new(new Vector3(-1.0f, 1.0f, 1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
                new(new Vector3(1.0f, 1.0f, 1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
                new(new Vector3(1.0f, 1.0f, -1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
                new(new Vector3(-1.0f, 1.0f, -1.0f) * size, normal,  packedColor, texCoords[3],   materialID),
            };
        }

        vertices = resVertices.ToArray();
        indices = resIndices.ToArray();
    }

    /// <summary>
    /// Creates a box centred at the origin: width along X, depth along Y and height along Z. With
    /// shareNormals the eight corners are shared by the faces and carry averaged normals (smooth
    /// shading); otherwise every face has its own four vertices with the face normal.
    /// </summary>
    public static void GenerateCuboid(
        out Vertex[] vertices, out int[] indices,
        float width = 1, float depth = 1, float height = 1,
        Color4? color = null, bool shareNormals = false, uint materialID = 0)
    {
        var c = new Color(color ?? Colors.White);
        var h = new Vector3(width, depth, height) * 0.5f;
        // Each face: its outward normal n and two in-face axes with u x v = n, so the triangles
        // below wind like the other primitives (edge cross product pointing outward).
        (Vector3 n, Vector3 u, Vector3 v)[] faces =
        [
            (Vector3.UnitX, Vector3.UnitY, Vector3.UnitZ), (-Vector3.UnitX, Vector3.UnitZ, Vector3.UnitY),
            (Vector3.UnitY, Vector3.UnitZ, Vector3.UnitX), (-Vector3.UnitY, Vector3.UnitX, Vector3.UnitZ),
            (Vector3.UnitZ, Vector3.UnitX, Vector3.UnitY), (-Vector3.UnitZ, Vector3.UnitY, Vector3.UnitX),
        ];

        var vs = new List<Vertex>(shareNormals ? 8 : 24);
        var es = new List<int>(36);
        if (shareNormals)
        {
            for (int k = 0; k < 8; k++)
            {
                var sign = new Vector3((k & 1) != 0 ? 1 : -1, (k & 2) != 0 ? 1 : -1, (k & 4) != 0 ? 1 : -1);
                vs.Add(new Vertex(sign * h, Vector3.Normalize(sign), c, materialID));
            }
        }

        foreach (var (n, u, v) in faces)
        {
            // Corners in the order -u-v, +u-v, -u+v, +u+v.
            Vector3[] corners = [n - u - v, n + u - v, n - u + v, n + u + v];
            var idx = new int[4];
            for (int k = 0; k < 4; k++)
            {
                if (shareNormals)
                {
                    var p = corners[k];
                    idx[k] = (p.X > 0 ? 1 : 0) | (p.Y > 0 ? 2 : 0) | (p.Z > 0 ? 4 : 0);
                }
                else
                {
                    idx[k] = vs.Count;
                    vs.Add(new Vertex(corners[k] * h, n, c, materialID));
                }
            }
            es.AddRange([idx[0], idx[1], idx[2], idx[1], idx[3], idx[2]]);
        }

        vertices = vs.ToArray();
        indices = es.ToArray();
    }

    /// <summary>
    /// Creates a new geometric sphere primitive, with the supplied radius and tessellation.
    /// </summary>
    /// <param name="vertices">When this method returns, contains an array of Vertex structs that represent the vertices of the sphere primitive.</param>
    /// <param name="indices">When this method returns, contains an array of Int32 values that represent the vertex indices that define the sphere primitive.</param>
    /// <param name="radius">The radius of the sphere.</param>
    /// <param name="tessellation">The number of vertical tessellations of the sphere.</param>
    /// <param name="clockWiseWinding">
    /// True to emit the triangles with clockwise winding, false for counter-clockwise winding.
    /// Default is true.
    /// </param>
    /// <param name="color">Color for vertices of the sphere primitive.</param>
    /// <exception cref="ArgumentOutOfRangeException">The tessellation parameter is out of range.</exception>
    public static void GenerateSphere(
        out Vertex[] vertices, out int[] indices,
        Color4 color,
        float radius,
        int tessellation = 16,
        bool clockWiseWinding = true, uint materialID = 0)
    {
        if (tessellation < 3)
            throw new ArgumentOutOfRangeException("tessellation", "Must be >= 3");

        var _tessellation = tessellation;
        // The ring count around the axis is 3.2 times the pole-to-pole band count. For example,
        // tessellation 16 gives 51 columns per ring.
        var hTessellation = (int)(tessellation * 3.2);
        // There are tessellation + 1 latitude rows, counting both poles. Each pole row repeats one
        // point hControl times, so pole triangles are degenerate but the indexing stays uniform.
        vertices = new Vertex[(_tessellation + 1) * hTessellation];
        // Each row band times each column gives one quad, which is two triangles or six indices.
        indices = new int[_tessellation * hTessellation * 6];

        var color1 = new Color(color);

        int vertexIndex = 0;
        int indicesIndex = 0;
        for (int i = 0; i <= _tessellation; ++i)
        {
            // The angle runs from -pi/2 to +pi/2, so vertex rows go from the south pole (Y = -1)
            // to the north pole.
            float longitude = (float)(i * Math.PI / _tessellation - Math.PI / 2);
            float sinLon = (float)Math.Sin(longitude);
            float cosLon = (float)Math.Cos(longitude);

            for (int j = 0; j < hTessellation; ++j)
            {
                float latitude = (float)(j * 2.0 * Math.PI / hTessellation);
                float sinLat = (float)Math.Sin(latitude);
                float cosLat = (float)Math.Cos(latitude);

                // The circle is scaled by the cosine of the row angle, so the point lies on the
                // unit sphere and can serve directly as the normal.
                sinLat *= cosLon;
                cosLat *= cosLon;

                Vector3 normal = new(sinLat, sinLon, cosLat);
                Vector3 position = normal * radius;

                vertices[vertexIndex++] = new(
                    position,
                    normal,
                    color1, materialID);
            }
        }

        indicesIndex = 0;
        for (int i = 0; i < _tessellation; ++i)
        {
            for (int j = 0; j < hTessellation; ++j)
            {
                int nextI = i + 1;
                // The column index wraps to 0, which closes the seam without a duplicate column of
                // vertices.
                int nextJ = (j + 1) % hTessellation;

                indices[indicesIndex++] = (i * hTessellation + j);
                if (clockWiseWinding)
                {
                    indices[indicesIndex++] = (i * hTessellation + nextJ);
                    indices[indicesIndex++] = (nextI * hTessellation + j);
                }
                else
                {
                    indices[indicesIndex++] = (nextI * hTessellation + j);
                    indices[indicesIndex++] = (i * hTessellation + nextJ);
                }

                indices[indicesIndex++] = (i * hTessellation + nextJ);
                if (clockWiseWinding)
                {
                    indices[indicesIndex++] = (nextI * hTessellation + nextJ);
                    indices[indicesIndex++] = (nextI * hTessellation + j);
                }
                else
                {
                    indices[indicesIndex++] = (nextI * hTessellation + j);
                    indices[indicesIndex++] = (nextI * hTessellation + nextJ);
                }
            }
        }
    }

    /// <summary>
    /// Creates a new cylinder primitive, with the supplied height, radius, and tessellation.
    /// </summary>
    /// <param name="vertices">When this method returns, contains an array of Vertex structs that represent the vertices of the cylinder primitive.</param>
    /// <param name="indices">When this method returns, contains an array of Int32 values that represent the vertex indices that define the cylinder primitive.</param>
    /// <param name="height">Height of the cylinder.</param>
    /// <param name="radius">Radius of the cylinder.</param>
    /// <param name="tessellation">The number of horizontal tessellations of the cylinder.</param>
    /// <param name="clockWiseWinding">
    /// True to emit the triangles with clockwise winding, false for counter-clockwise winding.
    /// Default is true.
    /// </param>
    /// <param name="color">Color for vertices of the cylinder primitive.</param>
    /// <param name="m">Transformation matrix for the cylinder primitive.</param>
    /// <param name="caps">True to fill the caps on the ends of the cylinder, false for none.</param>
    public static void GenerateCylinder(
        out Vertex[] vertices, out int[] indices,
        float height, float radius, Color4 color,
        int tessellation = 16,
        bool clockWiseWinding = true, uint materialID = 0,
        Matrix4x4? m = null, bool caps = true)
    {
        GenerateCone(out vertices, out indices, height, radius, radius, color, tessellation, clockWiseWinding, materialID, m, caps);
    }

    /// <summary>
    /// Creates a new geometric cone primitive, with the supplied height, bottom and top radius, tessellation and color.
    /// </summary>
    /// <param name="vertices">When this method returns, contains an array of Vertex structs that represent the vertices of the cone primitive.</param>
    /// <param name="indices">When this method returns, contains an array of Int32 values that represent the vertex indices that define the cone primitive.</param>
    /// <param name="height">Height of the cone.</param>
    /// <param name="topRadius">Top cap radius of the cone.</param>
    /// <param name="bottomRadius">Bottom cap radius of the cone.</param>
    /// <param name="tessellation">Amount of tessellation to use.</param>
    /// <param name="clockWiseWinding">True to emit the triangles with clockwise winding, false for counter-clockwise winding.</param>
    /// <param name="color">Color for vertices of the cone primitive.</param>
    /// <param name="m">Optional transformation matrix for the cone primitive. Set to null (default) for no transformation.</param>
    /// <param name="caps">True to fill the caps on the ends of the cone, false for none.</param>
    public static void GenerateCone(
        out Vertex[] vertices, out int[] indices,
        float height, float topRadius, float bottomRadius,
        Color4 color,
        int tessellation = 16,
        bool clockWiseWinding = true, uint materialID = 0,
        Matrix4x4? m = null, bool caps = true)
    {
        if (tessellation < 3)
            throw new ArgumentOutOfRangeException("tessellation", "Must be >= 3");

        // This is only a capacity hint. For tessellation n it covers 2(n+1) side vertices plus up
        // to 2n cap vertices.
        var verticesList = new List<Vertex>((tessellation + 1) * 2 + tessellation * 2);
        var indicesList = new List<int>((tessellation + 1) * 6 + (tessellation - 2) * 6);

        GenerateCone(height, topRadius, bottomRadius, color, tessellation, clockWiseWinding, materialID, m, caps, verticesList, indicesList);

        vertices = verticesList.ToArray();
        indices = indicesList.ToArray();
    }

    /// <summary>
    /// Creates a new geometric raft strip of type 2.
    /// </summary>
    /// <param name="vertices">When this method returns, contains an array of Vertex structs that represent the vertices of the cone primitive.</param>
    /// <param name="indices">When this method returns, contains an array of Int32 values that represent the vertex indices that define the cone primitive.</param>
    /// <param name="color">Color for vertices of the cone primitive.</param>
    /// <param name="materialID">Material identifier to be used in the vertices.</param>
    /// <param name="m">Optional transformation matrix for the cone primitive. Set to null (default) for no transformation.</param>
    public static void GenerateRaftType2(
        out Vertex[] vertices, out int[] indices,
        Color4 color, uint materialID = 0,
        Matrix4x4? m = null)
    {
        var verticesList = new List<Vertex>((24 + 1) * 2 + 24 * 2);
        var indicesList = new List<int>((24 + 1) * 6 + (24 - 2) * 6);

        // The X rotation is applied before m, so the cone's Y axis becomes Z in m's space. This
        // piece has height 1, top radius 2, bottom radius 1.5 and 24 segments.
        GenerateCone(1, 2, 1.5f, color, 24, true, materialID, Matrix4x4.CreateRotationX((float)Math.PI / 2) * (m ?? Matrix4x4.Identity), true, verticesList, indicesList);

        vertices = verticesList.ToArray();
        indices = indicesList.ToArray();
    }

    /// <summary>
    /// Creates a new geometric raft strip of type 4.
    /// </summary>
    /// <param name="vertices">When this method returns, contains an array of Vertex structs that represent the vertices of the cone primitive.</param>
    /// <param name="indices">When this method returns, contains an array of Int32 values that represent the vertex indices that define the cone primitive.</param>
    /// <param name="color">Color for vertices of the cone primitive.</param>
    /// <param name="materialID">Material identifier to be used in the vertices.</param>
    /// <param name="m">Optional transformation matrix for the cone primitive. Set to null (default) for no transformation.</param>
    public static void GenerateRaftType4(
        out Vertex[] vertices, out int[] indices,
        Color4 color, uint materialID = 0,
        Matrix4x4? m = null)
    {
        var verticesList = new List<Vertex>((24 + 1) * 2 + 24 * 2);
        var indicesList = new List<int>((24 + 1) * 6 + (24 - 2) * 6);

        // This piece is the same as type 2, but as a cylinder of radius 0.5.
        GenerateCone(1, .5f, .5f, color, 24, true, materialID, Matrix4x4.CreateRotationX((float)Math.PI / 2) * (m ?? Matrix4x4.Identity), true, verticesList, indicesList);

        vertices = verticesList.ToArray();
        indices = indicesList.ToArray();
    }

    private static void GenerateCone(
        float height, float topRadius, float bottomRadius,
        Color4 color, int tessellation, bool clockWiseWinding,
        uint materialID,
        Matrix4x4? mV,
        bool caps,
        List<Vertex> verticesList,
        List<int> indicesList)
    {
        float lengthRoot = (topRadius - bottomRadius);
        // This is the Y component of the side normal. The slope depends on the radius difference
        // over the height, so a cylinder (equal radii) gets 0 and a purely radial normal.
        float slantRoot = -lengthRoot / (float)Math.Sqrt(height * height + lengthRoot * lengthRoot);
        float radioRoot = (float)Math.Sqrt(1 - slantRoot * slantRoot);

        var stride = tessellation + 1;
        var verticeIndexOffset = verticesList.Count;
        var mN = mV != null ? Vertex.GetNormalTransformation(mV.Value) : (Matrix4x4?)null;
        var packedColor = new Color(color);
        for (int i = 0; i <= tessellation; ++i)
        {
            var circlePos2 = GetCircleVector(i, tessellation);
            // For i = 0 this gives -1 % n = -1 in C#, which is the angle one step before 0. That
            // is the same direction as step n-1, because the circle functions are periodic.
            var circlePrev2 = GetCircleVector((i - 1) % tessellation, tessellation);

            // The bottom-ring normal is the average of this direction and the previous one,
            // rotated half a step back, while the top ring uses the direction at this step.
            var normal = ((circlePos2 + circlePrev2) * 0.5f).PatchedNormalize();

            var sideOffsetTop = circlePos2 * topRadius;
            var sideOffsetBottom = circlePos2 * bottomRadius;

            circlePos2.Y = slantRoot;
            circlePos2.X *= radioRoot;
            circlePos2.Z *= radioRoot;

            normal.Y = slantRoot;
            normal.X *= radioRoot;
            normal.Z *= radioRoot;

            var topPos = sideOffsetTop + Vector3.UnitY * height;
            var bottomPos = sideOffsetBottom;
            var normalTop = circlePos2;
            var normalBottom = normal;

            if (mV != null)
            {
                topPos = Vector3.Transform(topPos, mV.Value);
                bottomPos = Vector3.Transform(bottomPos, mV.Value);
                normalTop = Vector3.TransformNormal(normalTop, mN!.Value).PatchedNormalize();
                normalBottom = Vector3.TransformNormal(normalBottom, mN!.Value).PatchedNormalize();
            }

            // Vertices are interleaved as top then bottom per step, so vertex 2i is on the top
            // ring and 2i+1 on the bottom. The index math below relies on this order.
            verticesList.Add(
                new(
                    topPos,
                    topRadius > 0 ? normalTop : normalBottom,
                    packedColor, materialID));

            verticesList.Add(
                new(
                    bottomPos,
                    bottomRadius > 0 ? normalTop : normalBottom,
                    packedColor, materialID));

            if (i < tessellation)
            {
                // On a conical shape, the top or bottom circles may disappear
                if (topRadius > 0)
                {
                    indicesList.Add(verticeIndexOffset + i * 2);

                    if (clockWiseWinding)
                    {
                        indicesList.Add(verticeIndexOffset + i * 2 + 1);
                        // Step n duplicates step 0 at the seam, so (2i+2) never reaches 2*stride
                        // and the modulo never wraps.
                        indicesList.Add(verticeIndexOffset + (i * 2 + 2) % (stride * 2));
                    }
                    else
                    {
                        indicesList.Add(verticeIndexOffset + (i * 2 + 2) % (stride * 2));
                        indicesList.Add(verticeIndexOffset + i * 2 + 1);
                    }
                }

                if (bottomRadius > 0)
                {
                    indicesList.Add(verticeIndexOffset + i * 2 + 1);

                    if (clockWiseWinding)
                    {
                        indicesList.Add(verticeIndexOffset + (i * 2 + 3) % (stride * 2));
                        indicesList.Add(verticeIndexOffset + (i * 2 + 2) % (stride * 2));
                    }
                    else
                    {
                        indicesList.Add(verticeIndexOffset + (i * 2 + 2) % (stride * 2));
                        indicesList.Add(verticeIndexOffset + (i * 2 + 3) % (stride * 2));
                    }
                }
            }
        }

        // A cap is added only for a ring with positive radius, and each cap appends its own n
        // vertices after the side vertices.
        if (caps)
        {
            if (topRadius > 0)
                CreateCylinderCap(verticesList, indicesList, tessellation, height, topRadius, color, true, clockWiseWinding, materialID, mV);

            if (bottomRadius > 0)
                CreateCylinderCap(verticesList, indicesList, tessellation, 0, bottomRadius, color, false, clockWiseWinding, materialID, mV);
        }
    }

    private static void CreateCylinderCap(
        List<Vertex> vertices,
        List<int> indices,
        int tessellation, float height, float radius, Color4 color,
        bool isTop, bool clockWiseWinding,
        uint materialID,
        Matrix4x4? mV = null
        )
    {
        // The cap is a fan of n-2 triangles from the cap's first vertex. Top and bottom swap fan
        // order so both caps face outward.
        for (int i = 0; i < tessellation - 2; ++i)
        {
            int i1 = (i + 1) % tessellation;
            int i2 = (i + 2) % tessellation;

            if (isTop)
            {
                var tmp = i1;
                i1 = i2;
                i2 = tmp;
            }

            // The fan indices are written before the cap vertices are appended, so vbase equals
            // the index of the first cap vertex added by the loop below.
            var vbase = vertices.Count;
            indices.Add(vbase);
            if (clockWiseWinding)
            {
                indices.Add(vbase + i2);
                indices.Add(vbase + i1);
            }
            else
            {
                indices.Add(vbase + i1);
                indices.Add(vbase + i2);
            }
        }

        var normalUp = Vector3.UnitY;
        // The disc is mapped into UV 0..1 around a centre of 0.5. The bottom cap mirrors U so the
        // texture is not reversed when seen from below.
        var texScale = new Vector2(-0.5f);
        if (!isTop)
        {
            normalUp = -normalUp;
            texScale.X = -texScale.X;
        }
        var mN = mV != null ? Vertex.GetNormalTransformation(mV.Value) : (Matrix4x4?)null;
        var packedColor = new Color(color);
        for (int i = 0; i < tessellation; ++i)
        {
            var circleVec = GetCircleVector(i, tessellation);
            var pos = circleVec * radius + normalUp * height;
            var uv = new Vector2(circleVec.X * texScale.X + 0.5f, circleVec.Z * texScale.Y + 0.5f);
            var normal = normalUp;

            if (mV != null)
            {
                pos = Vector3.Transform(pos, mV.Value);
                normal = Vector3.TransformNormal(normal, mN!.Value).PatchedNormalize();
            }

            vertices.Add(new(pos, normal, packedColor, uv, materialID));
        }
    }

    private static Vector3 GetCircleVector(int i, int tessellation, float startAngle = 0f, float endAngle = (float)Math.PI * 2f)
    {
        // Angle 0 maps to +Z and increases toward +X. Step i = n returns to the start direction,
        // give or take float rounding.
        float angle = startAngle + i * (endAngle - startAngle) / tessellation;
        float dx = (float)Math.Sin(angle);
        float dz = (float)Math.Cos(angle);
        return new(dx, 0, dz);
    }

    public static void GenerateTorus(List<Vertex> vertices, List<int> indices,
            Matrix4x4 m, Color4 color, float outerRadius, float innerRadius, float height,
            int tessellation = 50, uint materialID = 0,
            bool onlyPositive = false, float horizontalGap = -1)
    {
        // The gap half-angle is asin(gap / outerRadius), so a gap wider than the diameter gives
        // NaN. NaN is not greater than 0, so the torus is treated as having no gap.
        var gapAngle = horizontalGap > 0 ? (float)Math.Asin(horizontalGap / outerRadius) : -1;
        var outerTessellation = tessellation;
        // The tube is built over half a turn, from 0 to pi, and mirrored in Z. This uses a quarter
        // of the tessellation, so for example 50 gives 12 steps.
        var innerTessellation = tessellation / 4;

        var verticesList = new List<Vertex>();
        var indicesList = new List<int>();

        Vector3 makeTorusVertex(int outer, int inner, bool previous)
        {
            var mainAngel = 2 * Math.PI * outer / outerTessellation;
            var innerAngle = Math.PI * inner / innerTessellation;

            var mac = outer == outerTessellation;
            var inc = inner == innerTessellation;

            if (mac)
                mainAngel = 0;

            // With a gap, each half of the ring spans from gapAngle to pi - gapAngle. This leaves
            // openings around 0 and pi. The middle column is built twice, once for each half, and
            // "previous" picks which half it belongs to.
            if (gapAngle > 0)
            {
                var outerMid = outerTessellation / 2;
                if (outer < outerMid)
                    mainAngel = gapAngle + (Math.PI - gapAngle * 2) * outer / outerMid;
                else if (outer == outerMid)
                {
                    if (previous)
                        mainAngel = Math.PI + gapAngle + (Math.PI - gapAngle * 2) * (outer - outerMid) / outerMid;
                    else
                        mainAngel = gapAngle + (Math.PI - gapAngle * 2) * outer / outerMid;
                }
                else
                    mainAngel = Math.PI + gapAngle + (Math.PI - gapAngle * 2) * (outer - outerMid) / outerMid;
            }
            var x = (float)(Math.Cos(mainAngel) * (outerRadius + innerRadius * Math.Cos(innerAngle) * (inner == -1 ? 0 : 1)));
            var y = (float)(Math.Sin(mainAngel) * (outerRadius + innerRadius * Math.Cos(innerAngle) * (inner == -1 ? 0 : 1)));
            // At the last tube step (angle pi) Z is forced to exactly 0, so the mirrored halves
            // meet without a rounding seam.
            var z = inc ? 0 : (float)(height * Math.Sin(innerAngle));

            return new(x, y, z);
        }

        Vector3 makeTorusTransformedVertex(Vector3 p)
        {
            // The mirror reflects the upper half across Z = 0. With onlyPositive the lower half is
            // flattened onto that plane.
            return new(p.X, p.Y, onlyPositive ? 0 : -p.Z);
        }

        var packedColor = new Color(color);

        for (int i = 0; i < outerTessellation; ++i)
        {
            for (int j = 0; j < innerTessellation; ++j)
            {
                Vector3 a1 = makeTorusVertex(i, j, true);
                Vector3 b1 = makeTorusVertex(i, j + 1, true);
                Vector3 a2 = makeTorusVertex(i + 1, j, false);
                Vector3 b2 = makeTorusVertex(i + 1, j + 1, false);

                var k = verticesList.Count;
                verticesList.Add(new(a1, packedColor, materialID));
                verticesList.Add(new(b1, packedColor, materialID));
                verticesList.Add(new(a2, packedColor, materialID));
                verticesList.Add(new(b2, packedColor, materialID));

                verticesList.Add(new(makeTorusTransformedVertex(a1), packedColor, materialID));
                verticesList.Add(new(makeTorusTransformedVertex(b1), packedColor, materialID));
                verticesList.Add(new(makeTorusTransformedVertex(a2), packedColor, materialID));
                verticesList.Add(new(makeTorusTransformedVertex(b2), packedColor, materialID));

                // The mirrored quad is wound in reverse of the original quad, because reflecting
                // in Z flips orientation.
                indicesList.Add(k);
                indicesList.Add(k + 2);
                indicesList.Add(k + 1);

                indicesList.Add(k + 1);
                indicesList.Add(k + 2);
                indicesList.Add(k + 3);

                indicesList.Add(k + 4);
                indicesList.Add(k + 5);
                indicesList.Add(k + 6);

                indicesList.Add(k + 6);
                indicesList.Add(k + 5);
                indicesList.Add(k + 7);
            }
        }

        // These four fans close the cut ends at angle 0, at the full turn, and on both sides of
        // the middle column. Each fan centres on tube step 0.
        if (gapAngle > 0)
        {
            var mid = outerTessellation / 2;
            for (int j = 0; j < innerTessellation; ++j)
            {
                var a1 = makeTorusVertex(0, 0, false);
                var a2 = makeTorusVertex(0, j, false);
                var a3 = makeTorusVertex(0, j + 1, false);

                var k = verticesList.Count;
                verticesList.Add(new(a1, packedColor, materialID));
                verticesList.Add(new(a2, packedColor, materialID));
                verticesList.Add(new(a3, packedColor, materialID));
                verticesList.Add(new(makeTorusTransformedVertex(a2), packedColor, materialID));
                verticesList.Add(new(makeTorusTransformedVertex(a3), packedColor, materialID));

                indicesList.Add(k);
                indicesList.Add(k + 1);
                indicesList.Add(k + 2);

                indicesList.Add(k);
                indicesList.Add(k + 4);
                indicesList.Add(k + 3);
            }
            for (int j = 0; j < innerTessellation; ++j)
            {
                var a1 = makeTorusVertex(outerTessellation, 0, false);
                var a2 = makeTorusVertex(outerTessellation, j, false);
                var a3 = makeTorusVertex(outerTessellation, j + 1, false);

                var k = verticesList.Count;
                verticesList.Add(new(a1, packedColor, materialID));
                verticesList.Add(new(a2, packedColor, materialID));
                verticesList.Add(new(a3, packedColor, materialID));
                verticesList.Add(new(makeTorusTransformedVertex(a2), packedColor, materialID));
                verticesList.Add(new(makeTorusTransformedVertex(a3), packedColor, materialID));

                indicesList.Add(k);
                indicesList.Add(k + 2);
                indicesList.Add(k + 1);

                indicesList.Add(k);
                indicesList.Add(k + 3);
                indicesList.Add(k + 4);
            }

            for (int j = 0; j < innerTessellation; ++j)
            {
                Vector3 a1 = makeTorusVertex(mid, 0, true);
                Vector3 a2 = makeTorusVertex(mid, j, true);
                Vector3 a3 = makeTorusVertex(mid, j + 1, true);

                var k = verticesList.Count;

                verticesList.Add(new(a1, packedColor, materialID));
                verticesList.Add(new(a2, packedColor, materialID));
                verticesList.Add(new(a3, packedColor, materialID));
                verticesList.Add(new(makeTorusTransformedVertex(a2), packedColor, materialID));
                verticesList.Add(new(makeTorusTransformedVertex(a3), packedColor, materialID));

                indicesList.Add(k);
                indicesList.Add(k + 1);
                indicesList.Add(k + 2);

                indicesList.Add(k);
                indicesList.Add(k + 4);
                indicesList.Add(k + 3);
            }

            for (int j = 0; j < innerTessellation; ++j)
            {
                Vector3 a1 = makeTorusVertex(mid, 0, false);
                Vector3 a2 = makeTorusVertex(mid, j, false);
                Vector3 a3 = makeTorusVertex(mid, j + 1, false);

                var k = verticesList.Count;

                verticesList.Add(new(a1, packedColor, materialID));
                verticesList.Add(new(a2, packedColor, materialID));
                verticesList.Add(new(a3, packedColor, materialID));
                verticesList.Add(new(makeTorusTransformedVertex(a2), packedColor, materialID));
                verticesList.Add(new(makeTorusTransformedVertex(a3), packedColor, materialID));

                indicesList.Add(k);
                indicesList.Add(k + 2);
                indicesList.Add(k + 1);

                indicesList.Add(k);
                indicesList.Add(k + 3);
                indicesList.Add(k + 4);
            }
        }

        // Vertices are appended to the caller's lists, so local indices are offset by the count
        // already present. An identity matrix skips the transform.
        var mN = Vertex.GetNormalTransformation(m);
        var verticeIndexOffset = vertices.Count;
        if (m.IsIdentity)
            vertices.AddRange(verticesList);
        else
            vertices.AddRange(verticesList.Select(v => v.Transform(ref m, ref mN)));

        indices.AddRange(indicesList.Select(i => i + verticeIndexOffset));
    }

    /// <summary>
    /// Creates a new geometric torus primitive, optionally limited to the arc between two angles.
    /// </summary>
    /// <param name="vertices">List to which the vertices of the torus primitive are appended.</param>
    /// <param name="indices">List to which the vertex indices that define the torus primitive are appended.</param>
    /// <param name="m">Transformation matrix for the torus primitive.</param>
    /// <param name="color">Color for vertices of the torus primitive.</param>
    /// <param name="outerRadius">Radius of the torus centre line.</param>
    /// <param name="innerRadius">Radius of the torus tube.</param>
    /// <param name="height">Half height of the torus tube.</param>
    /// <param name="tessellation">Amount of tessellation to use.</param>
    /// <param name="onlyPositive">True to flatten the lower half of the torus.</param>
    /// <param name="angle0">Start angle of the arc; equal angles give a closed torus.</param>
    /// <param name="angle1">End angle of the arc.</param>
    public static void GenerateTorus(List<Vertex> vertices, List<int> indices,
        Matrix4x4 m, Color4 color, float outerRadius, float innerRadius, float height,
        int tessellation = 50, uint materialID = 0,
        bool onlyPositive = false, float angle0 = 0, float angle1 = 0)
    {
        // At least two segments are always built around the ring. innerTessellation still comes
        // from the raw value, so a tessellation below 4 gives 0 tube steps and no triangles.
        var outerTessellation = Math.Max(2, tessellation);
        var innerTessellation = tessellation / 4;

        var doublePI = Math.PI * 2;

        // Both angles are clamped to 0..2pi. Equal angles mean a full torus, so for example 0 and
        // 2pi are also treated as an arc of 2pi.
        angle0 = (float)Math.Clamp(angle0, 0, doublePI);
        angle1 = (float)Math.Clamp(angle1, 0, doublePI);

        var hasGap = angle0 != angle1;

        var outerAngle = doublePI;

        if (hasGap)
        {
            // When the arc crosses 0, angle1 is moved up one turn. For example, 5 and 1 give a
            // span of about 2.28 rad.
            if (angle0 > angle1) angle1 += (float)doublePI;
            outerAngle = angle1 - angle0;
            // The arc keeps roughly the same segment density as a full torus. For example, half a
            // turn at 50 gives 25 segments.
            outerTessellation = Math.Max(2, (int)Math.Ceiling(tessellation * outerAngle / doublePI));
        }
        else
        {
            angle0 = 0;
        }

        var outerAngleDelta = outerAngle / outerTessellation;

        var verticesList = new List<Vertex>();
        var indicesList = new List<int>();

        Vector3 makeTorusVertex(int outer, int inner)
        {
            var mainAngel = angle0 + outer * outerAngleDelta;
            var innerAngle = Math.PI * inner / innerTessellation;

            var mac = outer == outerTessellation;
            var inc = inner == innerTessellation;

            // Only a closed torus snaps the last column to angle 0, so the seam matches exactly.
            // An arc keeps its real end angle.
            if (!hasGap && mac) mainAngel = 0;

            var x = (float)(Math.Cos(mainAngel) * (outerRadius + innerRadius * Math.Cos(innerAngle) * (inner == -1 ? 0 : 1)));
            var y = (float)(Math.Sin(mainAngel) * (outerRadius + innerRadius * Math.Cos(innerAngle) * (inner == -1 ? 0 : 1)));
            var z = inc ? 0 : (float)(height * Math.Sin(innerAngle));

            return new(x, y, z);
        }
        Vector3 makeTorusTransformedVertex(Vector3 p)
        {
            return new(p.X, p.Y, onlyPositive ? 0 : -p.Z);
        }

        var packedColor = new Color(color);

        for (int i = 0; i < outerTessellation; ++i)
        {
            for (int j = 0; j < innerTessellation; ++j)
            {
                Vector3 a1 = makeTorusVertex(i, j);
                Vector3 b1 = makeTorusVertex(i, j + 1);
                Vector3 a2 = makeTorusVertex(i + 1, j);
                Vector3 b2 = makeTorusVertex(i + 1, j + 1);

                var k = verticesList.Count;
                verticesList.Add(new(a1, packedColor, materialID));
                verticesList.Add(new(b1, packedColor, materialID));
                verticesList.Add(new(a2, packedColor, materialID));
                verticesList.Add(new(b2, packedColor, materialID));

                verticesList.Add(new(makeTorusTransformedVertex(a1), packedColor, materialID));
                verticesList.Add(new(makeTorusTransformedVertex(b1), packedColor, materialID));
                verticesList.Add(new(makeTorusTransformedVertex(a2), packedColor, materialID));
                verticesList.Add(new(makeTorusTransformedVertex(b2), packedColor, materialID));

                indicesList.Add(k);
                indicesList.Add(k + 2);
                indicesList.Add(k + 1);

                indicesList.Add(k + 1);
                indicesList.Add(k + 2);
                indicesList.Add(k + 3);

                indicesList.Add(k + 4);
                indicesList.Add(k + 5);
                indicesList.Add(k + 6);

                indicesList.Add(k + 6);
                indicesList.Add(k + 5);
                indicesList.Add(k + 7);
            }
        }

        if (hasGap)
        {
            // Each end cap is a fan from the tube's centre-line point at that end angle, and
            // covers both the original and the mirrored halves.
            var p = new Vector3(0, 0, 0);
            p.X = (float)(Math.Cos(angle0) * outerRadius);
            p.Y = (float)(Math.Sin(angle0) * outerRadius);

            for (int j = 0; j < innerTessellation; ++j)
            {
                var a = makeTorusVertex(0, j);
                var b = makeTorusVertex(0, j + 1);
                var ta = makeTorusTransformedVertex(a);
                var tb = makeTorusTransformedVertex(b);

                var k = verticesList.Count;

                verticesList.Add(new(p, packedColor, materialID));
                verticesList.Add(new(a, packedColor, materialID));
                verticesList.Add(new(b, packedColor, materialID));
                verticesList.Add(new(ta, packedColor, materialID));
                verticesList.Add(new(tb, packedColor, materialID));

                indicesList.Add(k);
                indicesList.Add(k + 1);
                indicesList.Add(k + 2);

                indicesList.Add(k);
                indicesList.Add(k + 4);
                indicesList.Add(k + 3);
            }

            p.X = (float)(Math.Cos(angle1) * outerRadius);
            p.Y = (float)(Math.Sin(angle1) * outerRadius);
            for (int j = 0; j < innerTessellation; ++j)
            {
                var a = makeTorusVertex(outerTessellation, j);
                var b = makeTorusVertex(outerTessellation, j + 1);
                var ta = makeTorusTransformedVertex(a);
                var tb = makeTorusTransformedVertex(b);

                var k = verticesList.Count;

                verticesList.Add(new(p, packedColor, materialID));
                verticesList.Add(new(a, packedColor, materialID));
                verticesList.Add(new(b, packedColor, materialID));
                verticesList.Add(new(ta, packedColor, materialID));
                verticesList.Add(new(tb, packedColor, materialID));

                indicesList.Add(k);
                indicesList.Add(k + 2);
                indicesList.Add(k + 1);

                indicesList.Add(k);
                indicesList.Add(k + 3);
                indicesList.Add(k + 4);
            }
        }

        var mN = Vertex.GetNormalTransformation(m);
        var verticeIndexOffset = vertices.Count;
        if (m.IsIdentity)
            vertices.AddRange(verticesList);
        else
            vertices.AddRange(verticesList.Select(v => v.Transform(ref m, ref mN)));

        indices.AddRange(indicesList.Select(i => i + verticeIndexOffset));
    }

    /// <summary>
    /// Creates a new geometric ring primitive with a rectangular cross section.
    /// </summary>
    /// <param name="vertices">List to which the vertices of the ring primitive are appended.</param>
    /// <param name="indices">List to which the vertex indices that define the ring primitive are appended.</param>
    /// <param name="m">Transformation matrix for the ring primitive.</param>
    /// <param name="color">Color for vertices of the ring primitive.</param>
    /// <param name="outerRadius">Radius of the ring centre line.</param>
    /// <param name="innerRadius">Half width of the ring cross section.</param>
    /// <param name="height">Half height of the ring cross section.</param>
    /// <param name="tessellation">Amount of tessellation to use.</param>
    public static void GenerateRing(List<Vertex> vertices, List<int> indices,
        Matrix4x4 m, Color4 color, float outerRadius, float innerRadius, float height,
        int tessellation = 50, uint materialID = 0)
    {
        var mTessellation = tessellation;

        var verticesList = new List<Vertex>();
        var indicesList = new List<int>();

        Vector3 makeTorusVertex(int outer, int inner)
        {
            var mainAngel = 2 * Math.PI * outer / mTessellation;

            // The four cross-section corners are visited in order (+,+), (-,+), (-,-), (+,-), as
            // radial offset then Z. Step j+1 = 4 wraps back to corner 0, which closes the
            // rectangle.
            var multipliers = (inner % 4) switch
            {
                0 => (1.0, 1.0),
                1 => (-1.0, 1.0),
                2 => (-1.0, -1.0),
                _ => (1.0, -1.0),
            };
            var x = (float)(Math.Cos(mainAngel) * (outerRadius + innerRadius * multipliers.Item1));
            var y = (float)(Math.Sin(mainAngel) * (outerRadius + innerRadius * multipliers.Item1));
            var z = (float)(height * multipliers.Item2);
            return new(x, y, z);
        }

        Vector3 ve(Vector3 p)
        {
            // The mirrored copy duplicates faces that already cover the whole rectangle, with
            // reversed winding.
            return new(p.X, p.Y, -p.Z);
        }

        var packedColor = new Color(color);

        for (int i = 0; i < mTessellation; ++i)
        {
            for (int j = 0; j < 4; ++j)
            {
                Vector3 a1 = makeTorusVertex(i, j);
                Vector3 b1 = makeTorusVertex(i, j + 1);
                Vector3 a2 = makeTorusVertex(i + 1, j);
                Vector3 b2 = makeTorusVertex(i + 1, j + 1);

                var k = verticesList.Count;
                verticesList.Add(new(a1, packedColor, materialID));
                verticesList.Add(new(b1, packedColor, materialID));
                verticesList.Add(new(a2, packedColor, materialID));
                verticesList.Add(new(b2, packedColor, materialID));

                verticesList.Add(new(ve(a1), packedColor, materialID));
                verticesList.Add(new(ve(b1), packedColor, materialID));
                verticesList.Add(new(ve(a2), packedColor, materialID));
                verticesList.Add(new(ve(b2), packedColor, materialID));

                indicesList.Add(k);
                indicesList.Add(k + 2);
                indicesList.Add(k + 1);

                indicesList.Add(k + 1);
                indicesList.Add(k + 2);
                indicesList.Add(k + 3);

                indicesList.Add(k + 4);
                indicesList.Add(k + 5);
                indicesList.Add(k + 6);

                indicesList.Add(k + 6);
                indicesList.Add(k + 5);
                indicesList.Add(k + 7);
            }
        }

        var mN = Vertex.GetNormalTransformation(m);
        var verticeIndexOffset = vertices.Count;
        if (m.IsIdentity)
            vertices.AddRange(verticesList);
        else
            vertices.AddRange(verticesList.Select(v => v.Transform(ref m, ref mN)));

        indices.AddRange(indicesList.Select(i => i + verticeIndexOffset));
    }


    public static float? IntersectRing(Ray r, float outerRadius, float innerRadius, float h, bool any, out Vector3? pt)
    {
        var unitr = r.Direction.NormalizeVector();

        // The time to reach the plane Z = h and the time to reach Z = -h are compared, and the
        // nearer is kept. A ray with Direction.Z equal to zero gives an infinite or NaN time,
        // which pvalid rejects.
        var t = MathF.Min((h - r.Position.Z) / r.Direction.Z, (-h - r.Position.Z) / r.Direction.Z);

        Vector3 p = r.Position + r.Direction * t;

        // A flat-face hit counts only when it is ahead of the origin, the ray is not near-parallel
        // to the XY plane, and, unless "any" is set, the hit lies in the annulus between
        // outerRadius - innerRadius and outerRadius + innerRadius.
        var pvalid = !(t < 0 || double.IsNaN(t) || double.IsInfinity(t) || MathF.Abs(unitr.Z) < 1e-5f) && (any || p.XY().Length() >= (outerRadius - innerRadius) && p.XY().Length() <= (outerRadius + innerRadius));

        var o2 = r.Position.XY();
        var d2 = r.Direction.XY();

        // The terms a, b and c are the quadratic |o + t d|^2 = R^2 in the XY plane. Here R is the
        // outer wall, outerRadius + innerRadius.
        var a = d2.X * d2.X + d2.Y * d2.Y;
        var b = 2 * o2.X * d2.X + 2 * o2.Y * d2.Y;
        var c = o2.X * o2.X + o2.Y * o2.Y - (outerRadius + innerRadius) * (outerRadius + innerRadius);

        // Discriminant
        var D = b * b - 4 * a * c;

        // The smaller root is the entry through the outer wall. A negative discriminant gives -1,
        // which the validity checks reject.
        var t1 = D < 0 ? -1 : (-b - MathF.Sqrt(D)) / (2 * a);

        c = o2.X * o2.X + o2.Y * o2.Y - (outerRadius - innerRadius) * (outerRadius - innerRadius);

        // Discriminant
        D = b * b - 4 * a * c;

        // The larger root is used for the inner wall, outerRadius - innerRadius, because the ray
        // leaves the inner hole at that wall and strikes the ring material from inside.
        var t2 = D < 0 ? -1 : (-b + MathF.Sqrt(D)) / (2 * a);

        var p1 = r.Position + r.Direction * t1;
        var p2 = r.Position + r.Direction * t2;

        // A wall hit counts only when it is ahead of the ray and within the slab -h..h.
        var t1invalid = p1.Z < -h || p1.Z > h || t1 < 0 || double.IsNaN(t1) || double.IsInfinity(t1);
        var t2invalid = p2.Z < -h || p2.Z > h || t2 < 0 || double.IsNaN(t2) || double.IsInfinity(t2);
        var ddInvalid = MathF.Max(t1, t2) < 0;

        t1invalid = t1invalid || ddInvalid;
        t2invalid = t2invalid || ddInvalid;

        // Return which one is the smallest if both are valid
        if (t1invalid && t2invalid)
        {
            // When neither wall is hit, the flat face hit is the fallback.
            if (pvalid)
            {
                pt = p;
                return t;
            }

            pt = null;
            return null;
        }

        // A flat face hit nearer than each valid wall hit is the first surface the ray reaches.
        if (pvalid && (t1invalid || t < t1) && (t2invalid || t < t2))
        {
            pt = p;
            return t;
        }

        if (t1invalid)
        {
            pt = p2;
            return t2;
        }

        if (t2invalid)
        {
            pt = p1;
            return t1;
        }

        // When both wall hits are valid, the nearer one is returned.
        var which = t1 < t2;
        pt = which ? p1 : p2;
        return which ? t1 : t2;
    }

    /// <summary>
    /// Closest approach between two lines in space
    /// </summary>
    /// <param name="a1">Origin of the first line</param>
    /// <param name="a2">Direction of the first line</param>
    /// <param name="b1">Origin of the second line</param>
    /// <param name="b2">Direction of the second line</param>
    /// <returns>Parameter along the first line of its point closest to the second line, or NAN if the lines are parallel</returns>
    private static float Distance(Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2)
    {
        // (a1 + ta a2) - (b1 + tb b2) = 0
        // ta a2 - tb b2 = b1 - a1
        // ta = ((b1 - a1) x b2) . (a2 x b2) / |a2 x b2|^2

        var a = Extensions.NormalizeVector(a2);
        var b = Extensions.NormalizeVector(b2);

        // Directions whose unit vectors are parallel or anti-parallel give a zero cross product
        // and a zero denominator below, so NaN is returned before the division.
        if (MathF.Abs(MathF.Abs(Vector3.Dot(a, b)) - 1) < 1e-10f) return float.NaN;

        // The sign of this numerator is flipped by using b2 x a2 instead of a2 x b2, which the
        // negation in the return undoes.
        var num = Vector3.Dot(Vector3.Cross(b1 - a1, b2), Vector3.Cross(b2, a2));
        var denom = Vector3.Dot(Vector3.Cross(b2, a2), Vector3.Cross(b2, a2));

        return -num / denom;
    }

    public static float? IntersectCylinder(Ray r, float height, float radius, bool any, out Vector3? pt)
    {
        // (dx t + ox)^2 + (dz t + oz)^2 - R^2 = 0

        var o2 = r.Position.XZ();
        var d2 = r.Direction.XZ();
        // A ray with Direction.Y equal to zero divides by zero here, giving an infinite or NaN
        // time that the next checks turn into NaN.
        var a1 = (1 - r.Position.Y) / r.Direction.Y;
        var a2 = (-r.Position.Y) / r.Direction.Y;

        // We find the minimum t point, because it must be the closest in time to the incident.
        var p1 = r.Position + r.Direction * a1;
        // The top cap sits at Y = 1, not at "height". A cap hit counts only when it is ahead of
        // the ray and lands inside the radius, and a NaN cap time is skipped when picking the
        // minimum below.
        if (float.IsNaN(a1) || float.IsInfinity(a1) || a1 < 0 || (p1.XZ()).Length() > radius) a1 = float.NaN;

        var p2 = r.Position + r.Direction * a2;
        if (float.IsNaN(a2) || float.IsInfinity(a2) || a2 < 0 || (p2.XZ()).Length() > radius) a2 = float.NaN;

        // Othwerwise arbitrary very big cylinders are too slow to compute because it doesn't find smaller voxels easily,
        // in that case we make it error free and assume that the ray start in a void and segment the void at the intersectios
        var t0 = height <= 50.0f ? (float.IsNaN(a1) ? a2 : float.IsNaN(a2) ? a1 : MathF.Min(a1, a2)) : Distance(r.Position, r.Direction, Vector3.Zero, Vector3.UnitY);
        var s0 = r.Position + r.Direction * t0;
        var p0valid = !(float.IsNaN(t0) || float.IsInfinity(t0));

        var a = d2.X * d2.X + d2.Y * d2.Y;
        var b = 2 * (o2.X * d2.X + o2.Y * d2.Y);
        var c = o2.X * o2.X + o2.Y * o2.Y - radius * radius;

        // Discriminant
        var D = b * b - 4 * a * c;

        // When the ray misses the infinite side surface, the cap or axis fallback t0 is still
        // returned if it is finite.
        if (D < 0)
        {
            if (p0valid)
            {
                pt = s0;
                return t0;
            }

            pt = null;
            return null;
        }

        var tcat1 = (-b - MathF.Sqrt(D)) / (2 * a);
        var tcat2 = (-b + MathF.Sqrt(D)) / (2 * a);

        // When both side roots lie behind the origin, only the fallback can give a result.
        if (MathF.Max(tcat1, tcat2) < 0)
        {
            if (p0valid)
            {
                pt = s0;
                return t0;
            }

            pt = null;
            return null;
        }

        var s1 = r.Position + r.Direction * tcat1;
        var s2 = r.Position + r.Direction * tcat2;

        var unitr = r.Direction.NormalizeVector();
        var parallel = MathF.Abs(MathF.Abs(Vector3.Dot(Vector3.UnitY, unitr)) - 1) < 1e-10f;
        // With "any", the height bound is ignored and only a negative t rejects a side hit. A ray
        // parallel to Y never hits the side, because a is zero and the roots are not finite. A
        // side hit behind a valid cap hit is dropped, so the nearer cap hit is returned.
        var t1invalid = ((s1.Y < 0 || s1.Y > height) && !any || tcat1 < 0) || parallel || height <= 50.0f && t0 < tcat1;
        var t2invalid = ((s2.Y < 0 || s2.Y > height) && !any || tcat2 < 0) || parallel || height <= 50.0f && t0 < tcat2;

        // Return which one is the smallest if both are valid
        if (t1invalid && t2invalid)
        {
            if (p0valid)
            {
                pt = s0;
                return t0;
            }

            pt = null;
            return null;
        }

        if (t1invalid)
        {
            pt = s2;
            return tcat2;
        }

        if (t2invalid)
        {
            pt = s1;
            return tcat1;
        }

        var which = tcat1 < tcat2;
        pt = which ? s1 : s2;
        return which ? tcat1 : tcat2;
    }

    public static float? IntersectBox(Ray r, float width, float height, float depth, out Vector3? pt)
    {
        // The axis-closest fallback is used only when a box dimension exceeds 50, with X checked
        // first, then Y, then Z. If all dimensions are 50 or less, t0 is NaN and no fallback
        // exists.
        var t0 =
            width <= 50.0f ?
                (height <= 50 ?
                    (depth <= 50 ?
                        float.NaN :
                        Distance(r.Position, r.Direction, Vector3.Zero, Vector3.UnitZ)
                    ) :
                    Distance(r.Position, r.Direction, Vector3.Zero, Vector3.UnitY)
                ) :
                Distance(r.Position, r.Direction, Vector3.Zero, Vector3.UnitX);
        var s0 = r.Position + r.Direction * t0;
        var p0valid = !(float.IsNaN(t0) || float.IsInfinity(t0));

        var boxMin = new Vector3(width / -2f, height / -2f, depth / -2f);
        var boxMax = new Vector3(width / 2f, height / 2f, depth / 2f);

        // This is the slab method. A zero direction component divides to plus or minus infinity,
        // and Min and Max then keep the slab test consistent as long as the origin lies strictly
        // inside or outside that slab.
        var t1 = (boxMin - r.Position) / r.Direction;
        var t2 = (boxMax - r.Position) / r.Direction;

        var t3 = Vector3.Min(t1, t2);
        var t4 = Vector3.Max(t1, t2);

        var tMin = MathF.Max(MathF.Max(t3.X, t3.Y), t3.Z);
        var tMax = MathF.Min(MathF.Min(t4.X, t4.Y), t4.Z);

        // Entry after exit means the ray misses the box.
        if (tMin > tMax)
        {
            if (p0valid)
            {
                pt = s0;
                return t0;
            }

            pt = null;
            return null;
        }
        // A negative entry time means the origin lies inside the box, so the exit point is used
        // instead.
        var t = tMin;
        if (t < 0)
            t = tMax;
        // When both entry and exit are behind the origin, the box lies entirely behind the ray.
        if (t < 0)
        {
            if (p0valid)
            {
                pt = s0;
                return t0;
            }

            pt = null;
            return null;
        }

        pt = r.Position + r.Direction * t;
        return t;
    }
}
