// Compose of the transparent fragments that BasicRendering's OIT pass put into per-pixel linked
// lists (OITRenderingShader): sorted back to front and put over one another. Target 0 takes the
// premultiplied result over the scene; targets 1 and 2 take the nearest transparent depth and the
// covered share for the SSAO patch.
#include "Layouts.hlsli"

Texture2D<uint> headBuffer : register(t0);
StructuredBuffer<OITNode> fragmentsList : register(t1);

static const uint MaxFragments = 16;
static const uint EndOfList = 0xffffffff;

struct ScreenVertex
{
    float4 Position : SV_Position;
    float2 UV : TEXCOORD0;
    float Opacity : TEXCOORD1;
};

struct Targets
{
    float4 Color : SV_Target0;
    float4 Depth : SV_Target1;
    float4 Factor : SV_Target2;
};

float4 VS_Compose(ScreenVertex v) : SV_Position
{
    return v.Position;
}

float4 Unpack(uint c)
{
    return float4(c & 0xff, (c >> 8) & 0xff, (c >> 16) & 0xff, c >> 24) / 255.0;
}

// byCoverage weighs each fragment by the share of the pixel's samples it covers.
Targets Compose(float4 pos, bool byCoverage)
{
    uint nodes[MaxFragments];
    uint n = 0;
    uint mask = 0;
    for (uint i = headBuffer[uint2(pos.xy)]; i != EndOfList && n < MaxFragments; i = fragmentsList[i].Next)
    {
        nodes[n++] = i;
        mask |= fragmentsList[i].Coverage;
    }
    if (n == 0)
        discard;
    for (uint a = 1; a < n; a++)
        for (uint b = a; b > 0 && fragmentsList[nodes[b - 1]].Depth < fragmentsList[nodes[b]].Depth; b--)
        {
            uint t = nodes[b];
            nodes[b] = nodes[b - 1];
            nodes[b - 1] = t;
        }
    float4 result = 0;
    for (uint k = 0; k < n; k++)
    {
        OITNode node = fragmentsList[nodes[k]];
        float4 c = Unpack(node.Color);
        if (byCoverage)
            c.a *= (float)countbits(node.Coverage) / max(countbits(mask), 1);
        result = float4(c.rgb * c.a, c.a) + result * (1 - c.a);
    }
    Targets t;
    t.Color = result;
    float nearest = fragmentsList[nodes[n - 1]].Depth;
    t.Depth = float4(nearest, nearest, nearest, 1);
    t.Factor = float4(result.aaa, 1);
    return t;
}

Targets PS_Compose(float4 pos : SV_Position)
{
    return Compose(pos, false);
}

Targets PS_ComposeCoSoGe(float4 pos : SV_Position)
{
    return Compose(pos, true);
}
