// Screen-space passes of D3DApp (SSRenderingShader): copy with the SSAO term, the AOIT compose,
// the theme blend, the colour legend, the sliced volume drawn as slices or as volume layers, and
// the blit of the volume layers. Colours are premultiplied: the blend states put them over the
// target.
cbuffer ShaderCall : register(b0)
{
    float4 Call;
};

cbuffer VolumeRendererCall : register(b1)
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
    float4 Ray;
    int4 Sizes;
    int4 Stride;
};

Texture2D<float4> Input1 : register(t0);
Texture2D<float4> Input2 : register(t1);
Texture2D<float4> ColorMap : register(t2);
// The sliced volume: one bit per voxel, 32 planes to a word.
StructuredBuffer<uint> Input4 : register(t3);
SamplerState Sampler : register(s0);

struct ScreenVertex
{
    float4 Position : SV_Position;
    float2 UV : TEXCOORD0;
    float Opacity : TEXCOORD1;
};

struct SliceVertex
{
    float4 Position : SV_Position;
    float4 UV : TEXCOORD0;
};

struct ScreenFrag
{
    float4 Pos : SV_Position;
    float4 UV : TEXCOORD0;
    float Opacity : TEXCOORD1;
};

ScreenFrag FromScreen(ScreenVertex v)
{
    ScreenFrag f;
    f.Pos = v.Position;
    f.UV = float4(v.UV, 0, 0);
    f.Opacity = v.Opacity;
    return f;
}

ScreenFrag FromSlice(SliceVertex v)
{
    ScreenFrag f;
    f.Pos = v.Position;
    f.UV = v.UV;
    f.Opacity = 1;
    return f;
}

ScreenFrag VS_Copy(ScreenVertex v)
{
    return FromScreen(v);
}

ScreenFrag VS_Blend(ScreenVertex v)
{
    return FromScreen(v);
}

ScreenFrag VS_Slice(SliceVertex v)
{
    return FromSlice(v);
}

// The layer quad comes with w = 0 (D3DApp.AxesAndSlices.cs, VolumeRenderSlicesSimple): it is put at w = 1.
ScreenFrag VS_VSR(SliceVertex v)
{
    ScreenFrag f = FromSlice(v);
    f.Pos = float4(v.Position.xy, 0, 1);
    return f;
}

// The scene, darkened by the occlusion term when SSAO is on (Call.w).
float4 PS_Copy(ScreenFrag f) : SV_Target
{
    float4 c = Input1.Sample(Sampler, f.UV.xy);
    if (Call.w > 0)
        c.rgb *= Input2.Sample(Sampler, f.UV.xy).r;
    return c;
}

// Input1 holds the sums of the transparent premultiplied colours and of their opacities, Input2.r
// the product of their transparencies (1 where none lies): their average colour covers the rest.
float4 PS_AOITCompose(ScreenFrag f) : SV_Target
{
    float4 sum = Input1.Sample(Sampler, f.UV.xy);
    float coverage = 1 - Input2.Sample(Sampler, f.UV.xy).r;
    if (coverage <= 0 || sum.a <= 0)
        discard;
    return float4(sum.rgb / sum.a, 1) * coverage;
}

float4 PS_Blend(ScreenFrag f) : SV_Target
{
    return Input1.Sample(Sampler, f.UV.xy);
}

float4 PS_ColorLegend(ScreenFrag f) : SV_Target
{
    float4 c = ColorMap.Sample(Sampler, f.UV.xy);
    return float4(c.rgb, 1) * f.Opacity;
}

float4 PS_Blit(ScreenFrag f) : SV_Target
{
    return Input1.Sample(Sampler, f.UV.xy);
}

bool Voxel(int3 ijk)
{
    if (any(ijk < 0) || any(ijk >= Sizes.xyz))
        return false;
    uint word = Input4[ijk.x * Stride.x + ijk.y * Stride.y + (ijk.z / 32) * Stride.z];
    return (word >> (ijk.z % 32)) & 1;
}

float4 Colored(bool inside, float opacity)
{
    float4 c = ColorMap.Sample(Sampler, float2(inside ? 1 : 0, 0.5));
    c.a *= inside ? saturate(opacity) : 0;
    return float4(c.rgb * c.a, c.a);
}

// One plane of the volume (Ray.x, counted with the two border planes) across the quad.
float4 PS_Slice(ScreenFrag f) : SV_Target
{
    int3 ijk = int3(f.UV.xy * Sizes.xy, (int)Ray.x);
    return Colored(Voxel(ijk), 1);
}

// One view-aligned layer of the volume at view depth Ray.x; Ray.y scales its opacity. The quad's
// UV is y-up like clip space. InvViewProjection comes untransposed (a System.Numerics row-vector
// matrix), so it multiplies from the left; Origin is the box centre and the axes its half-extents.
float4 PS_VSR(ScreenFrag f) : SV_Target
{
    float4 p = mul(InvViewProjection, float4(f.UV.xy * 2 - 1, Ray.x, 1));
    float3 rel = p.xyz / p.w - Origin;
    float3 uvw = float3(dot(rel, AxisR) / dot(AxisR, AxisR), dot(rel, AxisG) / dot(AxisG, AxisG), dot(rel, AxisB) / dot(AxisB, AxisB));
    return Colored(Voxel(int3(floor((uvw * 0.5 + 0.5) * Sizes.xyz))), Ray.y * 0.001);
}
