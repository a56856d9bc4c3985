// Depth pass of the articulator's occlusion pipeline (GPUCollision): a jaw's triangles go to a
// depth-only target through the world-to-map matrix; nothing is written but the depth.
cbuffer PerDraw : register(b0)
{
    float4x4 WorldToMap;
};

struct VSIn
{
    float3 Position : SV_Position;
};

float4 VS_Depth(VSIn i) : SV_Position
{
    return mul(float4(i.Position, 1), WorldToMap);
}

void PS_Depth(float4 p : SV_Position)
{
}
