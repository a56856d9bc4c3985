// Screen-space ambient occlusion of D3DApp (SSAOShader), on the depth images of the main pass
// (1 - depth in x, as SSAODepths is cleared to 0 and blended with Max: larger is nearer, 0 where
// nothing was drawn). ResolveR_<samples> reduces the multisampled values to the farthest and
// nearest per pixel, PatchR puts the transparent surfaces' depth and share in, and DetectR compares
// each pixel's value with its neighbours': the share of nearer neighbours darkens the pixel.
Texture2DMS<float4> ResolveSrc : register(t0);
Texture2D<float4> FilterSrc0 : register(t1);
Texture2D<float4> FilterSrc1 : register(t2);
Texture2D<float4> FilterSrc2 : register(t3);
RWTexture2D<float4> FilterDst0 : register(u0);
RWTexture2D<float4> FilterDst1 : register(u1);
RWTexture2D<float4> FilterDst2 : register(u2);

static const int Radius = 4;
static const float Bias = 0.0005;

void Resolve(uint2 xy, uint samples)
{
    uint w, h, n;
    ResolveSrc.GetDimensions(w, h, n);
    if (xy.x >= w || xy.y >= h)
        return;
    float far = 1, near = 0;
    for (uint i = 0; i < samples; i++)
    {
        float d = ResolveSrc.Load(xy, i).x;
        far = min(far, d);
        near = max(near, d);
    }
    FilterDst0[xy] = float4(far, far, far, 1);
    FilterDst1[xy] = float4(1, 1, 1, 1);
    FilterDst2[xy] = float4(near, near, near, 1);
}

[numthreads(32, 32, 1)]
void CS_ResolveR_2(uint3 id : SV_DispatchThreadID)
{
    Resolve(id.xy, 2);
}

[numthreads(32, 32, 1)]
void CS_ResolveR_4(uint3 id : SV_DispatchThreadID)
{
    Resolve(id.xy, 4);
}

[numthreads(32, 32, 1)]
void CS_ResolveR_8(uint3 id : SV_DispatchThreadID)
{
    Resolve(id.xy, 8);
}

// Where a transparent surface lies in front, it becomes the pixel's depth and its share the factor.
// The OIT depth image holds z itself (cleared to 1, written as is by OITRendering's Compose).
[numthreads(32, 32, 1)]
void CS_PatchR(uint3 id : SV_DispatchThreadID)
{
    uint w, h;
    FilterSrc0.GetDimensions(w, h);
    if (id.x >= w || id.y >= h)
        return;
    float d = FilterSrc0[id.xy].x;
    if (d >= 1)
        return;
    d = 1 - d;
    float share = FilterSrc1[id.xy].x;
    FilterDst0[id.xy] = float4(d, d, d, 1);
    FilterDst1[id.xy] = float4(share, share, share, 1);
    FilterDst2[id.xy] = float4(d, d, d, 1);
}

[numthreads(32, 32, 1)]
void CS_DetectR(uint3 id : SV_DispatchThreadID)
{
    uint w, h;
    FilterSrc0.GetDimensions(w, h);
    if (id.x >= w || id.y >= h)
        return;
    float d = FilterSrc2[id.xy].x;
    float ao = 1;
    if (d > 0)
    {
        int nearer = 0, total = 0;
        for (int y = -Radius; y <= Radius; y += 2)
            for (int x = -Radius; x <= Radius; x += 2)
            {
                int2 q = clamp(int2(id.xy) + int2(x, y), int2(0, 0), int2(w - 1, h - 1));
                nearer += FilterSrc0[q].x > d + Bias ? 1 : 0;
                total++;
            }
        ao = 1 - 0.5 * nearer / total;
        ao = lerp(1, ao, saturate(FilterSrc1[id.xy].x));
    }
    FilterDst0[id.xy] = float4(ao, ao, ao, 1);
}
