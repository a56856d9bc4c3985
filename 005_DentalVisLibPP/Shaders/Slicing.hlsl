// Slicing draws of D3DApp (SlicingShader). The mesh goes through XYZ2IJK (transposed, so row
// vectors). SliceMesh: XYZ2IJK gives voxel coordinates (i, h - j, k) of the square raster; pixel
// (i, j) stands for raster column (i, j), as in ChSliceMesh, and flips the bits of its column from
// the surface depth on, so after all triangles a bit is set exactly where the column is inside the
// mesh (the slice as the inside/outside coverage of each plane).
// ChSliceMesh (no flood filling): XYZ2IJK gives clip space with the depth in [0, 1]; pass I counts
// the surface crossings per pixel, pass II stores their voxel depths at the pixel's offset.
cbuffer PerFrame : register(b0)
{
    float4x4 XYZ2IJK;
    float4 Sizes;      // w, h, s, side of the square raster
    int4 Stride;       // byte strides of the raster words
    int4 SlabRange;    // first plane of the slab, end, first own plane, clusters
};

// Render target 0 is bound, so the pixel-stage access views start at u1.
RWByteAddressBuffer rasterBufferW : register(u1);
RWStructuredBuffer<uint> countBufferCPU : register(u2);
RWStructuredBuffer<uint> intersectionBufferCPU : register(u3);

struct SlicingVertex
{
    float4 Position : SV_Position;
};

struct Placed
{
    float4 Pos : SV_Position;
    float Depth : TEXCOORD0;
};

float4 VS_SliceMesh(SlicingVertex v) : POSITION
{
    return mul(float4(v.Position.xyz, 1), XYZ2IJK);
}

float4 VS_SliceInstancedMesh(SlicingVertex v, float4 v0 : INSTANCE_V0, float4 v1 : INSTANCE_V1, float4 v2 : INSTANCE_V2, float4 v3 : INSTANCE_V3) : POSITION
{
    float4 p = mul(float4(v.Position.xyz, 1), float4x4(v0, v1, v2, v3));
    return mul(float4(p.xyz, 1), XYZ2IJK);
}

[maxvertexcount(3)]
void GS_SliceMesh(triangle float4 t[3] : POSITION, inout TriangleStream<Placed> s)
{
    for (int i = 0; i < 3; i++)
    {
        Placed p;
        p.Pos = float4(t[i].x * 2 / Sizes.w - 1, 1 - (Sizes.y - t[i].y) * 2 / Sizes.w, 0.5, 1);
        p.Depth = t[i].z;
        s.Append(p);
    }
}

[maxvertexcount(3)]
void GS_ChSliceMesh(triangle float4 t[3] : POSITION, inout TriangleStream<Placed> s)
{
    for (int i = 0; i < 3; i++)
    {
        Placed p;
        p.Pos = float4(t[i].xy / t[i].w, 0.5, 1);
        p.Depth = t[i].z / t[i].w * Sizes.z;
        s.Append(p);
    }
}

uint4 PS_SliceMesh(Placed p) : SV_Target
{
    uint2 xy = uint2(p.Pos.xy);
    if (xy.x >= (uint)Sizes.x || xy.y >= (uint)Sizes.y)
        discard;
    // Voxel centres behind the surface flip; the slab's words start at plane SlabRange.x.
    int first = (int)ceil(p.Depth - 0.5) - SlabRange.x;
    uint bytes;
    rasterBufferW.GetDimensions(bytes);
    uint words = bytes / (uint)Stride.z;
    bool touched = false;
    for (uint w = 0; w < words; w++)
    {
        int from = first - (int)(w * 32);
        if (from >= 32)
            continue;
        uint mask = from <= 0 ? 0xffffffff : ~((1u << from) - 1);
        rasterBufferW.InterlockedXor(xy.x * Stride.x + xy.y * Stride.y + w * Stride.z, mask);
        touched = true;
    }
    if (touched)
        InterlockedAdd(countBufferCPU[0], 1);
    return uint4(1, 0, 0, 0);
}

uint4 PS_ChSliceMeshI(Placed p) : SV_Target
{
    uint2 xy = uint2(p.Pos.xy);
    if (xy.x >= (uint)Sizes.x || xy.y >= (uint)Sizes.y)
        discard;
    InterlockedAdd(countBufferCPU[xy.x + xy.y * (uint)Sizes.x], 1);
    return uint4(1, 0, 0, 0);
}

uint4 PS_ChSliceMeshII(Placed p) : SV_Target
{
    uint2 xy = uint2(p.Pos.xy);
    if (xy.x >= (uint)Sizes.x || xy.y >= (uint)Sizes.y)
        discard;
    uint slot;
    InterlockedAdd(countBufferCPU[xy.x + xy.y * (uint)Sizes.x], 1, slot);
    intersectionBufferCPU[slot] = asuint(max(p.Depth, 0));
    return uint4(1, 0, 0, 0);
}
