// Raster jobs of the slicing (FloodFillShader). The raster holds one bit per voxel: the word of
// column (x, y) and word index k sits at byte x * StrideM4.x + y * StrideM4.y + k * StrideM4.z,
// with Args1.w words to a column, and bit b of word k is the slab plane 32 k + b. Raster plane i
// (IJK, with the two border planes) lies at slab plane i - SlabRange.x, data plane z at z + 2 -
// SlabRange.x; the slab's own raster planes run from SlabRange.z to SlabRange.y.
cbuffer globals : register(b0)
{
    int4 Sizes;
    int4 Stride;
    int4 Args0;
    int4 Args1;
    int4 SlabRange;
    int4 StrideM4;
};

cbuffer carving : register(b1)
{
    int4 CarvingSizes;
    float4x4 CarvingXYZ2IJK;
    float4x4 CarvingIJK2XYZ;
};

ByteAddressBuffer rasterBufferR : register(t0);
StructuredBuffer<int2> kernel : register(t1);
Texture2D<uint2> morphologyR : register(t2);
StructuredBuffer<int3> objectsBufferR : register(t3);
StructuredBuffer<int> selectBufferR : register(t4);
StructuredBuffer<int> dstBufferR : register(t5);
ByteAddressBuffer clusterBufferR : register(t6);
Texture2D<uint> negativeTopR : register(t7);
StructuredBuffer<int> trianglesBuffer : register(t8);
ByteAddressBuffer lastMapXR : register(t9);
StructuredBuffer<int4> lastMapR : register(t10);
Texture2D<uint> clusterMapR : register(t11);

// Views that no job binds together share a slot.
RWByteAddressBuffer rasterBufferW : register(u0);
RWStructuredBuffer<uint> countBufferCPU : register(u1);
RWStructuredBuffer<uint> countBuffer : register(u1);
RWStructuredBuffer<uint> intersectionBuffer : register(u2);
RWTexture2D<uint2> morphologyW : register(u2);
RWStructuredBuffer<uint> dstBufferW0 : register(u2);
RWStructuredBuffer<uint> planeP : register(u2);
RWStructuredBuffer<uint> planeM : register(u3);
RWByteAddressBuffer verticesBuffer : register(u2);
RWByteAddressBuffer lastMapXW : register(u2);
RWByteAddressBuffer clusterBufferW : register(u2);
RWTexture2D<uint> clusterMapW : register(u3);
RWStructuredBuffer<int> matchBuffer : register(u4);
RWStructuredBuffer<int4> lastMapW : register(u5);
RWStructuredBuffer<int> dstBufferW : register(u5);
RWStructuredBuffer<int> selectBufferW : register(u6);
RWTexture2D<uint> negativeTopW : register(u2);

uint Address(int x, int y, int k)
{
    return x * StrideM4.x + y * StrideM4.y + k * StrideM4.z;
}

int Words()
{
    return Args1.w;
}

int SlabPlane(int dataPlane)
{
    return dataPlane + 2 - SlabRange.x;
}

int Local(int rasterPlane)
{
    return rasterPlane - SlabRange.x;
}

bool InColumn(int x, int y, int plane)
{
    return x >= 0 && y >= 0 && x < Sizes.x && y < Sizes.y && plane >= 0 && plane < 32 * Words();
}

bool ReadVoxel(int x, int y, int plane)
{
    return InColumn(x, y, plane) && ((rasterBufferW.Load(Address(x, y, plane / 32)) >> (plane % 32)) & 1);
}

bool ReadSource(int x, int y, int plane)
{
    return InColumn(x, y, plane) && ((rasterBufferR.Load(Address(x, y, plane / 32)) >> (plane % 32)) & 1);
}

void SetVoxel(int x, int y, int plane, bool on)
{
    if (!InColumn(x, y, plane))
        return;
    uint bit = 1u << (plane % 32);
    if (on)
        rasterBufferW.InterlockedOr(Address(x, y, plane / 32), bit);
    else
        rasterBufferW.InterlockedAnd(Address(x, y, plane / 32), ~bit);
}

bool OutsideXY(uint3 id)
{
    return (int)id.x >= Sizes.x || (int)id.y >= Sizes.y;
}

// Clears the slab's raster before the mesh is drawn into it.
[numthreads(32, 32, 1)]
void CS_FF_Stage0(uint3 id : SV_DispatchThreadID)
{
    if (OutsideXY(id))
        return;
    for (int k = 0; k < Words(); k++)
        rasterBufferW.Store(Address(id.x, id.y, k), 0);
}

// The cluster stages fill the empty regions that the surface leaves enclosed. A cluster is a run
// of empty voxels in one column; clusterBuffer holds (x | y << 16, first | last raster plane << 16,
// next run of the column + 1) for each, clusterMap the column's first run + 1. FF_Stage1 counts
// the runs slab by slab (lastMapX: the column's last own plane is empty), FF_Stage2_A records
// them (lastMap: open run + 1, last run + 1, first plane of the open run) and FF_Stage2_B closes
// the runs still open after the last slab. In matchBuffer, a union-find forest, FF_Stage3_A makes
// every run its own label, B and C join it with the runs of the next column in X and in Y that
// share a plane with it, and D leaves each run its label. E hands the labels on, F takes the label
// of column (0, 0), which lies in the empty border and so outside, and G fills the runs of every
// other label in the slab's own planes.
[numthreads(32, 32, 1)]
void CS_FF_Stage1(uint3 id : SV_DispatchThreadID)
{
    if (OutsideXY(id))
        return;
    uint i = (id.x + id.y * Sizes.x) * 4, runs = 0;
    bool open = lastMapXR.Load(i) != 0;
    for (int p = SlabRange.z; p < SlabRange.y; p++)
    {
        bool empty = !ReadSource(id.x, id.y, Local(p));
        runs += empty && !open ? 1 : 0;
        open = empty;
    }
    lastMapXW.Store(i, open ? 1 : 0);
    InterlockedAdd(countBuffer[0], runs);
}

[numthreads(32, 32, 1)]
void CS_FF_Stage2_A(uint3 id : SV_DispatchThreadID)
{
    if (OutsideXY(id))
        return;
    int4 s = lastMapR[id.x + id.y * Sizes.x];
    for (int p = SlabRange.z; p < SlabRange.y; p++)
    {
        bool empty = !ReadSource(id.x, id.y, Local(p));
        if (empty && s.x == 0)
        {
            uint c;
            InterlockedAdd(countBuffer[0], 1, c);
            clusterBufferW.Store3(c * 12, uint3(id.x | id.y << 16, 0, 0));
            if (s.y != 0)
                clusterBufferW.Store((s.y - 1) * 12 + 8, c + 1);
            else
                clusterMapW[id.xy] = c + 1;
            s = int4(c + 1, c + 1, p, 0);
        }
        else if (!empty && s.x != 0)
        {
            clusterBufferW.Store((s.x - 1) * 12 + 4, s.z | (p - 1) << 16);
            s.x = 0;
        }
    }
    lastMapW[id.x + id.y * Sizes.x] = s;
}

[numthreads(32, 32, 1)]
void CS_FF_Stage2_B(uint3 id : SV_DispatchThreadID)
{
    if (OutsideXY(id))
        return;
    int4 s = lastMapR[id.x + id.y * Sizes.x];
    if (s.x != 0)
        clusterBufferW.Store((s.x - 1) * 12 + 4, s.z | (SlabRange.y - 1) << 16);
}

int Find(int c)
{
    while (matchBuffer[c] != c)
        c = matchBuffer[c];
    return c;
}

// Hooks the larger root under the smaller; a failed exchange hands back the new parent.
void Union(int a, int b)
{
    a = Find(a);
    b = Find(b);
    while (a != b)
    {
        int hi = max(a, b), lo = min(a, b), old;
        InterlockedCompareExchange(matchBuffer[hi], hi, lo, old);
        if (old == hi)
            return;
        a = Find(old);
        b = Find(lo);
    }
}

// Joins run c with the runs of the column (dx, dy) further on that share a plane with it.
void Join(int c, int dx, int dy)
{
    uint column = clusterBufferR.Load(c * 12), planes = clusterBufferR.Load(c * 12 + 4);
    int x = (column & 0xffff) + dx, y = (column >> 16) + dy;
    if (x >= Sizes.x || y >= Sizes.y)
        return;
    for (uint n = clusterMapR[uint2(x, y)]; n != 0; n = clusterBufferR.Load((n - 1) * 12 + 8))
    {
        uint other = clusterBufferR.Load((n - 1) * 12 + 4);
        if ((other & 0xffff) <= (planes >> 16) && (planes & 0xffff) <= (other >> 16))
            Union(c, n - 1);
    }
}

bool PastClusters(uint3 id)
{
    return (int)id.x >= SlabRange.w;
}

[numthreads(1024, 1, 1)]
void CS_FF_Stage3_A(uint3 id : SV_DispatchThreadID)
{
    if (!PastClusters(id))
        matchBuffer[id.x] = id.x;
}

[numthreads(1024, 1, 1)]
void CS_FF_Stage3_B(uint3 id : SV_DispatchThreadID)
{
    if (!PastClusters(id))
        Join(id.x, 1, 0);
}

[numthreads(1024, 1, 1)]
void CS_FF_Stage3_C(uint3 id : SV_DispatchThreadID)
{
    if (!PastClusters(id))
        Join(id.x, 0, 1);
}

[numthreads(1024, 1, 1)]
void CS_FF_Stage3_D(uint3 id : SV_DispatchThreadID)
{
    if (!PastClusters(id))
        matchBuffer[id.x] = Find(id.x);
}

[numthreads(1024, 1, 1)]
void CS_FF_Stage3_E(uint3 id : SV_DispatchThreadID)
{
    if (!PastClusters(id))
        dstBufferW[id.x] = matchBuffer[id.x];
}

[numthreads(1, 1, 1)]
void CS_FF_Stage3_F(uint3 id : SV_DispatchThreadID)
{
    selectBufferW[0] = matchBuffer[clusterMapR[uint2(0, 0)] - 1];
}

[numthreads(1024, 1, 1)]
void CS_FF_Stage3_G(uint3 id : SV_DispatchThreadID)
{
    if (PastClusters(id) || dstBufferR[id.x] == selectBufferR[0])
        return;
    uint3 r = clusterBufferR.Load3(id.x * 12);
    for (int p = max((int)(r.y & 0xffff), SlabRange.z); p <= min((int)(r.y >> 16), SlabRange.y - 1); p++)
        SetVoxel(r.x & 0xffff, r.x >> 16, Local(p), true);
}

// Thickenings (SlabRange.w of them): two entries each, (x, y, first plane) and (last plane,
// radius at the first plane, radius at the last plane), all in voxels; the disc of each plane
// becomes solid.
[numthreads(1024, 1, 1)]
void CS_FF_Stage4_A(uint3 id : SV_DispatchThreadID)
{
    if ((int)id.x >= SlabRange.w)
        return;
    int3 a = objectsBufferR[2 * id.x], b = objectsBufferR[2 * id.x + 1];
    for (int z = a.z; z <= b.x; z++)
    {
        int plane = SlabPlane(z);
        if (plane < 0 || plane >= 32 * Words())
            continue;
        float r = lerp(b.y, b.z, b.x > a.z ? (float)(z - a.z) / (b.x - a.z) : 0);
        int ri = (int)ceil(r);
        for (int dy = -ri; dy <= ri; dy++)
            for (int dx = -ri; dx <= ri; dx++)
                if (dx * dx + dy * dy <= r * r)
                    SetVoxel(a.x + dx, a.y + dy, plane, true);
    }
}

// Negative volumes: below the imprint's height (in planes) the column is emptied.
[numthreads(32, 32, 1)]
void CS_FF_Stage4_B(uint3 id : SV_DispatchThreadID)
{
    if (OutsideXY(id))
        return;
    int top = negativeTopR[id.xy];
    for (int z = 0; z < top; z++)
        SetVoxel(id.x, id.y, SlabPlane(z), false);
}

// Counts the solid voxels of the slab's own planes.
[numthreads(32, 32, 1)]
void CS_FF_Stage5_A(uint3 id : SV_DispatchThreadID)
{
    if (OutsideXY(id))
        return;
    uint n = 0;
    for (int i = SlabRange.z; i < SlabRange.y; i++)
        n += ReadVoxel(id.x, id.y, Local(i)) ? 1 : 0;
    InterlockedAdd(countBufferCPU[0], n);
}

// Covered samples (Args1.xyz per axis, at most 15) of output pixel (c, r) in plane p.
uint Samples(uint c, uint r, int p)
{
    uint n = 0;
    for (int sz = 0; sz < Args1.z; sz++)
        for (int sy = 0; sy < Args1.y; sy++)
            for (int sx = 0; sx < Args1.x; sx++)
                n += ReadVoxel(2 + c * Args1.x + sx, 2 + r * Args1.y + sy, SlabPlane(p * Args1.z + sz)) ? 1 : 0;
    return min(n, 15);
}

// Layer images: Args0 = (first plane, 2, columns, rows). One uint per pixel holds a nibble per
// plane: with anti-aliasing along Z (fullZ) one plane per pixel thread, else eight planes per
// column thread. countBufferCPU[i] counts the pixels of plane i that hold anything. The _M jobs
// (MirrorAlongShortestAxis) write the rows bottom up, as GetTransformation2Resolved then keeps
// the flipped Y of XYZ2IJK.
void Layers(uint3 id, bool fullZ, bool mirror)
{
    uint cols = Args0.z, rows = Args0.w;
    if (id.x >= cols || id.y >= rows)
        return;
    uint planes = fullZ ? 1 : 8;
    uint used[8] = { 0, 0, 0, 0, 0, 0, 0, 0 };
    uint rFrom = fullZ ? id.y : 0, rTo = fullZ ? id.y + 1 : rows;
    for (uint r = rFrom; r < rTo; r++)
    {
        uint packed = 0;
        for (uint i = 0; i < planes; i++)
        {
            uint n = Samples(id.x, r, Args0.x + i);
            packed |= n << (4 * i);
            used[i] += n > 0 ? 1 : 0;
        }
        dstBufferW0[(mirror ? rows - 1 - r : r) * cols + id.x] = packed;
    }
    for (uint j = 0; j < planes; j++)
        if (used[j] > 0)
            InterlockedAdd(countBufferCPU[j], used[j]);
}

[numthreads(32, 32, 1)]
void CS_FF_Stage5_1_AZ_B(uint3 id : SV_DispatchThreadID) { Layers(id, true, false); }
[numthreads(32, 32, 1)]
void CS_FF_Stage5_1_AZ_M_B(uint3 id : SV_DispatchThreadID) { Layers(id, true, true); }
[numthreads(1024, 1, 1)]
void CS_FF_Stage5_1_NZ_B(uint3 id : SV_DispatchThreadID) { Layers(id, false, false); }
[numthreads(1024, 1, 1)]
void CS_FF_Stage5_1_NZ_M_B(uint3 id : SV_DispatchThreadID) { Layers(id, false, true); }
[numthreads(32, 32, 1)]
void CS_FF_Stage5_2_AZ_B(uint3 id : SV_DispatchThreadID) { Layers(id, true, false); }
[numthreads(32, 32, 1)]
void CS_FF_Stage5_2_AZ_M_B(uint3 id : SV_DispatchThreadID) { Layers(id, true, true); }
[numthreads(1024, 1, 1)]
void CS_FF_Stage5_2_NZ_B(uint3 id : SV_DispatchThreadID) { Layers(id, false, false); }
[numthreads(1024, 1, 1)]
void CS_FF_Stage5_2_NZ_M_B(uint3 id : SV_DispatchThreadID) { Layers(id, false, true); }
[numthreads(32, 32, 1)]
void CS_FF_Stage5_4_AZ_B(uint3 id : SV_DispatchThreadID) { Layers(id, true, false); }
[numthreads(32, 32, 1)]
void CS_FF_Stage5_4_AZ_M_B(uint3 id : SV_DispatchThreadID) { Layers(id, true, true); }
[numthreads(1024, 1, 1)]
void CS_FF_Stage5_4_NZ_B(uint3 id : SV_DispatchThreadID) { Layers(id, false, false); }
[numthreads(1024, 1, 1)]
void CS_FF_Stage5_4_NZ_M_B(uint3 id : SV_DispatchThreadID) { Layers(id, false, true); }

// Height maps: the highest and lowest solid raster plane of each column in the slab's own planes,
// 0xffffffff where there is none.
[numthreads(32, 32, 1)]
void CS_FF_Stage5_C(uint3 id : SV_DispatchThreadID)
{
    if ((int)id.x >= Args0.z || (int)id.y >= Args0.w)
        return;
    uint top = 0xffffffff, bottom = 0xffffffff;
    for (int i = SlabRange.z; i < SlabRange.y; i++)
        if (ReadVoxel(id.x, id.y, Local(i)))
        {
            top = i;
            bottom = min(bottom, (uint)i);
        }
    planeP[id.x + id.y * Args0.z] = top;
    planeM[id.x + id.y * Args0.z] = bottom;
}

// Morphology. A copies the raster to the morphology raster, B empties the raster, C clears the
// per-column state; D then builds one word (countBufferCPU[0]) of every column from the copy, E
// moves on to the next word. The kernel holds one quadrant of the ellipsoid: entry (x << 16 | y,
// from << 16 | to) stands for the columns (+-x, +-y) over planes from..to. Args1.x holds two bits
// per rule (1 to background, 2 to foreground): has background, no background, has foreground,
// no foreground, from the low bits up; Args0.w is the kernel's entry count.
[numthreads(32, 32, 1)]
void CS_FF_Stage6_A(uint3 id : SV_DispatchThreadID)
{
    if (OutsideXY(id))
        return;
    for (int k = 0; k < Words(); k++)
        rasterBufferW.Store(Address(id.x, id.y, k), rasterBufferR.Load(Address(id.x, id.y, k)));
}

[numthreads(32, 32, 1)]
void CS_FF_Stage6_B(uint3 id : SV_DispatchThreadID)
{
    if (OutsideXY(id))
        return;
    for (int k = 0; k < Words(); k++)
        rasterBufferW.Store(Address(id.x, id.y, k), 0);
}

[numthreads(32, 32, 1)]
void CS_FF_Stage6_C(uint3 id : SV_DispatchThreadID)
{
    if (OutsideXY(id))
        return;
    morphologyW[id.xy] = uint2(0, 0);
}

bool Rule(uint rule, bool voxel)
{
    return rule == 1 ? false : rule == 2 ? true : voxel;
}

[numthreads(32, 32, 1)]
void CS_FF_Stage6_D(uint3 id : SV_DispatchThreadID)
{
    int k = countBufferCPU[0];
    if (OutsideXY(id) || k >= Words())
        return;
    uint rules = Args1.x, word = 0;
    for (int b = 0; b < 32; b++)
    {
        int plane = 32 * k + b;
        bool voxel = ReadSource(id.x, id.y, plane), hasFore = false, hasBack = false;
        for (int e = 0; e < Args0.w; e++)
        {
            int2 entry = kernel[e];
            int kx = entry.x >> 16, ky = entry.x & 0xffff, from = entry.y >> 16, to = (entry.y << 16) >> 16;
            for (int q = 0; q < 4; q++)
            {
                int x = id.x + ((q & 1) ? -kx : kx), y = id.y + ((q & 2) ? -ky : ky);
                for (int dz = from; dz <= to; dz++)
                {
                    bool n = ReadSource(x, y, plane + dz);
                    hasFore = hasFore || n;
                    hasBack = hasBack || !n;
                }
            }
        }
        bool result = Rule(hasFore ? (rules >> 4) & 3 : (rules >> 6) & 3, voxel);
        result = Rule(hasBack ? rules & 3 : (rules >> 2) & 3, result);
        word |= result ? 1u << b : 0;
    }
    rasterBufferW.Store(Address(id.x, id.y, k), word);
    morphologyW[id.xy] = uint2(morphologyR[id.xy].x + countbits(word), k);
}

[numthreads(1, 1, 1)]
void CS_FF_Stage6_E(uint3 id : SV_DispatchThreadID)
{
    countBufferCPU[0] = countBufferCPU[0] + 1;
}

// Surface triangles of the solid voxels: two triangles for every voxel face that borders an empty
// voxel, split by the first two index triples of trianglesBuffer; vertices in raster voxel units.
// A counts them, B writes them (nine floats each) at the place countBufferCPU hands out.
static const int3 FaceDirections[6] = { int3(1, 0, 0), int3(-1, 0, 0), int3(0, 1, 0), int3(0, -1, 0), int3(0, 0, 1), int3(0, 0, -1) };

uint Faces(uint3 id, int plane)
{
    uint faces = 0;
    if (ReadVoxel(id.x, id.y, plane))
        for (int f = 0; f < 6; f++)
            if (!ReadVoxel(id.x + FaceDirections[f].x, id.y + FaceDirections[f].y, plane + FaceDirections[f].z))
                faces |= 1u << f;
    return faces;
}

[numthreads(1024, 1, 1)]
void CS_FF_Stage7_A(uint3 id : SV_DispatchThreadID)
{
    if (OutsideXY(id))
        return;
    uint n = 0;
    for (int i = SlabRange.z; i < SlabRange.y; i++)
        n += 2 * countbits(Faces(id, Local(i)));
    if (n > 0)
        InterlockedAdd(countBufferCPU[0], n);
}

[numthreads(1024, 1, 1)]
void CS_FF_Stage7_B(uint3 id : SV_DispatchThreadID)
{
    if (OutsideXY(id))
        return;
    for (int i = SlabRange.z; i < SlabRange.y; i++)
    {
        uint faces = Faces(id, Local(i));
        for (int f = 0; f < 6; f++)
        {
            if ((faces & (1u << f)) == 0)
                continue;
            int3 d = FaceDirections[f];
            float3 centre = float3(id.x, id.y, i) + 0.5 + 0.5 * d;
            float3 u = d.x != 0 ? float3(0, 0.5, 0) : float3(0.5, 0, 0);
            float3 v = d.z != 0 ? float3(0, 0.5, 0) : float3(0, 0, 0.5);
            // Corners 0 and 1 lie on one diagonal, 2 and 3 on the other.
            float3 corners[4] = { centre - u - v, centre + u + v, centre + u - v, centre - u + v };
            uint slot;
            InterlockedAdd(countBufferCPU[0], 2, slot);
            for (int t = 0; t < 6; t++)
            {
                float3 p = corners[trianglesBuffer[t]];
                verticesBuffer.Store3((slot * 9 + t * 3) * 4, asuint(p));
            }
        }
    }
}

// Without flood filling, each pixel's surface crossings sit in intersectionBuffer from offset
// countBuffer[i] to countBuffer[i + 1] as float depths in planes. Stage8 is one pass of sorting
// them, Stage9 turns them into the first plane behind each crossing, and Stage10 makes the
// planes between each pair of crossings solid.
uint2 Crossings(uint3 id)
{
    uint i = id.x + id.y * Sizes.x;
    return uint2(countBuffer[i], countBuffer[i + 1]);
}

[numthreads(32, 32, 1)]
void CS_FF_Stage8(uint3 id : SV_DispatchThreadID)
{
    if (OutsideXY(id))
        return;
    uint2 range = Crossings(id);
    for (uint j = range.x; j + 1 < range.y; j++)
    {
        uint a = intersectionBuffer[j], b = intersectionBuffer[j + 1];
        if (asfloat(a) > asfloat(b))
        {
            intersectionBuffer[j] = b;
            intersectionBuffer[j + 1] = a;
        }
    }
}

[numthreads(32, 32, 1)]
void CS_FF_Stage9(uint3 id : SV_DispatchThreadID)
{
    if (OutsideXY(id))
        return;
    uint2 range = Crossings(id);
    for (uint j = range.x; j < range.y; j++)
        intersectionBuffer[j] = (uint)max(ceil(asfloat(intersectionBuffer[j]) - 0.5), 0);
}

[numthreads(32, 32, 1)]
void CS_FF_Stage10(uint3 id : SV_DispatchThreadID)
{
    if (OutsideXY(id))
        return;
    uint2 range = Crossings(id);
    for (uint j = range.x; j + 1 < range.y; j += 2)
        for (uint p = intersectionBuffer[j]; p < intersectionBuffer[j + 1]; p++)
            SetVoxel(id.x, id.y, Local(p), true);
}
