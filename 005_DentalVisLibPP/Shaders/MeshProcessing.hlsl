// Mesh jobs of RendererBase (MeshProcessingShader): counting the vertices inside the bounding
// bodies, and the nearest triangle that each ray meets.
#include "Layouts.hlsli"

struct ObjectArgs
{
    float4x4 GlobalV;
    float4x4 GlobalN;
    float4x4 WorldV;
    float4x4 WorldN;
    float4x4 ModelV;
    float4x4 ModelN;
    int4 Counts;
};

StructuredBuffer<float3> Vertices : register(t0);
StructuredBuffer<BoundingBody> BoundingBodies : register(t1);
StructuredBuffer<ObjectArgs> Args : register(t2);
StructuredBuffer<int3> Indices : register(t3);
StructuredBuffer<float3> Rays : register(t4);
StructuredBuffer<int3> Counters : register(t5);
RWStructuredBuffer<int> Count : register(u0);
RWStructuredBuffer<int3> Hits : register(u1);

bool InsideAxis(float3 p, float3 a, float3 b, float ra, float rb)
{
    float3 ab = b - a;
    float t = dot(p - a, ab) / max(dot(ab, ab), 1e-12);
    return t >= 0 && t <= 1 && distance(p, a + t * ab) <= lerp(ra, rb, t);
}

bool Inside(BoundingBody body, float3 p)
{
    switch (body.Type)
    {
    case 0: return all(abs(p - body.A.xyz) <= body.B.xyz * 0.5);
    case 1: return InsideAxis(p, body.A.xyz, body.B.xyz, body.A.w, body.A.w);
    case 2: return dot(p - body.A.xyz, body.B.xyz) >= 0;
    default: return InsideAxis(p, body.A.xyz, body.B.xyz, body.A.w, body.B.w);
    }
}

[numthreads(1024, 1, 1)]
void CS_CountVerticesInBBs(uint3 id : SV_DispatchThreadID)
{
    uint vertices, bodies, stride;
    Vertices.GetDimensions(vertices, stride);
    BoundingBodies.GetDimensions(bodies, stride);
    if (id.x >= vertices)
        return;
    float3 p = mul(float4(Vertices[id.x], 1), Args[0].WorldV).xyz;
    // Op: 1 add, 2 subtract, 4 not, 8 count (BoundingBodyGPU.EOp). A counting body counts the
    // vertices it holds, whatever the other bodies add or subtract; a subtracting one holds what
    // lies outside it (a round platform's cylinder and plane: a part stays inside both).
    bool inside = false, counted = false;
    for (uint i = 0; i < bodies; i++)
    {
        bool hit = Inside(BoundingBodies[i], p) != ((BoundingBodies[i].Op & 4) != 0);
        if ((BoundingBodies[i].Op & 8) != 0)
            counted = counted || hit != ((BoundingBodies[i].Op & 2) != 0);
        else if (hit)
            inside = (BoundingBodies[i].Op & 2) == 0;
    }
    if (inside || counted)
        InterlockedAdd(Count[0], 1);
}

// Hits: one-based triangle number (0 for a miss) and the weights of its second and third corner
// as float bits.
[numthreads(512, 1, 1)]
void CS_MeshRaysTest(uint3 id : SV_DispatchThreadID)
{
    int3 counts = Counters[0];
    if ((int)id.x >= counts.x)
        return;
    float3 o = Rays[2 * id.x], d = Rays[2 * id.x + 1];
    float nearest = 3.4e38;
    int3 hit = int3(0, 0, 0);
    for (int t = 0; t < counts.y; t++)
    {
        int3 e = Indices[t];
        float3 p0 = Vertices[e.x], e1 = Vertices[e.y] - p0, e2 = Vertices[e.z] - p0;
        float3 q = cross(d, e2);
        float det = dot(e1, q);
        if (abs(det) < 1e-12)
            continue;
        float3 s = o - p0;
        float a = dot(s, q) / det;
        float3 r = cross(s, e1);
        float b = dot(d, r) / det;
        float dist = dot(e2, r) / det;
        if (a >= 0 && b >= 0 && a + b <= 1 && dist >= 0 && dist < nearest)
        {
            nearest = dist;
            hit = int3(t + 1, asint(a), asint(b));
        }
    }
    Hits[id.x] = hit;
}
