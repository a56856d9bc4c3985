// Volume rendering of the sliced volume by view-aligned slices (HASlicingShader), marched back to
// front: SlicingStep puts the slice at the current depth over what the slices behind gave
// (GeometryIn to GeometryOut) and adds its opacity to the light attenuation (LightIn to LightOut);
// NextStep counts the steps, so the depth is Ray.x - steps * Ray.y; BlittingStep copies the result
// out.
cbuffer VolumeRendererCall : register(b0)
{
    float4x4 InvViewProjection;
    float3 Origin;
    float Pad0;
    float3 AxisR;
    float Pad1;
    float3 AxisG;
    float Pad2;
    float3 AxisB;
    float Pad3;
    float4 Ray;     // farthest depth, step, width, height
    int4 Sizes;
    int4 Stride;
};

// One bit per voxel, 32 planes to a word.
StructuredBuffer<uint> Volume : register(t0);
Texture2D<float4> ColorMap : register(t1);
Texture2D<float4> GeometryIn : register(t2);
Texture2D<float4> LightIn : register(t3);
SamplerState Sampler : register(s0);
RWStructuredBuffer<int> countBuffer : register(u0);
RWTexture2D<float4> GeometryOut : register(u1);
RWTexture2D<float4> LightOut : register(u2);

bool Voxel(int3 ijk)
{
    if (any(ijk < 0) || any(ijk >= Sizes.xyz))
        return false;
    uint word = Volume[ijk.x * Stride.x + ijk.y * Stride.y + (ijk.z / 32) * Stride.z];
    return (word >> (ijk.z % 32)) & 1;
}

[numthreads(32, 32, 1)]
void CS_SlicingStep(uint3 id : SV_DispatchThreadID)
{
    if (id.x >= (uint)Ray.z || id.y >= (uint)Ray.w)
        return;
    float depth = Ray.x - countBuffer[0] * Ray.y;
    float2 ndc = float2((id.x + 0.5) / Ray.z * 2 - 1, 1 - (id.y + 0.5) / Ray.w * 2);
    // InvViewProjection comes untransposed (a System.Numerics row-vector matrix), so it multiplies
    // from the left; Origin is the box centre and the axes its half-extents.
    float4 p = mul(InvViewProjection, float4(ndc, depth, 1));
    float3 rel = p.xyz / p.w - Origin;
    float3 uvw = float3(dot(rel, AxisR) / dot(AxisR, AxisR), dot(rel, AxisG) / dot(AxisG, AxisG), dot(rel, AxisB) / dot(AxisB, AxisB));
    bool inside = Voxel(int3(floor((uvw * 0.5 + 0.5) * Sizes.xyz)));
    float4 c = ColorMap.SampleLevel(Sampler, float2(inside ? 1 : 0, 0.5), 0);
    c.a = inside ? c.a : 0;
    float light = LightIn[id.xy].x;
    float3 lit = c.rgb * (1 - 0.5 * light);
    GeometryOut[id.xy] = float4(lit * c.a, c.a) + GeometryIn[id.xy] * (1 - c.a);
    float attenuation = light + c.a * (1 - light);
    LightOut[id.xy] = float4(attenuation, attenuation, attenuation, 1);
}

[numthreads(1, 1, 1)]
void CS_NextStep(uint3 id : SV_DispatchThreadID)
{
    countBuffer[0] = countBuffer[0] + 1;
}

[numthreads(32, 32, 1)]
void CS_BlittingStep(uint3 id : SV_DispatchThreadID)
{
    if (id.x >= (uint)Ray.z || id.y >= (uint)Ray.w)
        return;
    GeometryOut[id.xy] = GeometryIn[id.xy];
}
