// Mesh passes of D3DApp (BasicRenderingShader): the vertex, geometry and pixel stages that
// DX_Shader_Pass names, with plain Lambert / Phong shading of the material and style colours.
// Matrices arrive transposed (PerObject.Transpose), so positions are row vectors: mul(p, M).
cbuffer PerObject : register(b0)
{
    float4x4 GlobalV;
    float4x4 GlobalN;
    float4x4 WorldV;
    float4x4 WorldN;
    float4x4 ModelV;
    float4x4 ModelN;
    int BoundingBodiesCount;
    int VerticesCount;
    float2 PerObjectPad;
};

cbuffer PerFrame : register(b1)
{
    float4 FrameColor;
    float3 Direction;
    float AspectRatio;
    float3 CameraPosition;
    float Scale;
    float4 Region;
    int ClippingPlanesCount;
    int AllowTransparency;
    float2 PerFramePad;
};

// The materials of the draw (D3DApp.MaxNumberOfMaterials): entry 0 is the renderer's own
// (SetMaterial), the others those of MaterialManager or SetMaterials. A vertex picks one by its
// MaterialID, an instance by INSTANCE_M.
static const uint MaxMaterials = 256;

struct Material
{
    float3 DiffuseFront;
    float Opacity;
    float3 DiffuseBack;
    float SpecularPower;
    float3 Specular;
    uint RendererID;
    float3 Ambient;
    uint TextureID;
    float3 Emissive;
    uint Flags;
};

cbuffer PerMaterial : register(b2)
{
    Material Materials[MaxMaterials];
};

cbuffer PerRun : register(b3)
{
    uint2 CurrentSnapshot;
    int SSAOEnabled;
    int SelectionColorOverride;
    float4 SelectionColor;
    float4 HatchingColor;
};

// x, y: the target's width and height; z: 1 when a lookup texture is bound
cbuffer ShaderCall : register(b4)
{
    float4 Call;
};

struct HighlightPoint
{
    float4 XYZR;
    float4 Color;
};

#include "Layouts.hlsli"

struct HitNode
{
    uint InstanceID;
    float Depth;
    uint RendererID;
    int PrimitiveID;
    float3 Normal;
    uint Next;
};

StructuredBuffer<float4> ClippingPlanes : register(t0);
Texture2D<float4> Texture0 : register(t1);
Texture2D<float4> lookup : register(t2);
StructuredBuffer<HighlightPoint> HighlightPoints : register(t3);
StructuredBuffer<BoundingBody> BoundingBodies : register(t4);
StructuredBuffer<float2> scrObjs : register(t5);
SamplerState lookupSampler : register(s0);
SamplerState Sampler : register(s1);
// Pixel-stage access views follow the three render targets of the main pass.
RWTexture2D<uint> headBuffer : register(u3);
RWStructuredBuffer<OITNode> fragmentsList : register(u4);
RWStructuredBuffer<HitNode> hitTestFragmentsList : register(u5);
RWStructuredBuffer<uint> rendererTestBuffer : register(u6);
RWStructuredBuffer<uint> vertexTestBuffer : register(u7);

static const uint FlatShadingFlag = 1;
static const uint SelectedFlag = 2;
static const uint HatchingFlag = 4;
static const uint FlatShadingOnly = 1;
static const uint GlobalHatching = 2;
static const uint GlobalSelection = 4;
static const uint HasTexDiffuse = 512;

struct MeshVertex
{
    float3 Position : SV_Position;
    float3 Normal : NORMAL;
    float Value : TEXCOORD0;
    float2 UV : TEXCOORD1;
    uint MaterialID : COLOR0;
    uint Flags : COLOR1;
    float4 Color : COLOR2;
};

struct InstanceData
{
    float4 V0 : INSTANCE_V0;
    float4 V1 : INSTANCE_V1;
    float4 V2 : INSTANCE_V2;
    float4 V3 : INSTANCE_V3;
    float4 N0 : INSTANCE_N0;
    float4 N1 : INSTANCE_N1;
    float4 N2 : INSTANCE_N2;
    float4 N3 : INSTANCE_N3;
};

struct PointCloudVertex
{
    float3 Position : SV_Position;
    float3 Normal : NORMAL;
};

struct Frag
{
    float4 Pos : SV_Position;
    float3 Normal : NORMAL;
    float3 ObjPos : TEXCOORD0;
    float3 ObjNormal : TEXCOORD1;
    float3 WorldPos : TEXCOORD2;
    float Value : TEXCOORD3;
    float2 UV : TEXCOORD4;
    float4 Color : COLOR0;
    nointerpolation uint Flags : COLOR1;
    nointerpolation uint Id : COLOR2;
    nointerpolation uint Prim : COLOR3;
    nointerpolation uint Mat : COLOR4;
    nointerpolation uint Rend : COLOR5;
};

struct Targets
{
    float4 Color : SV_Target0;
    float4 Accum : SV_Target1;
    float4 Depth : SV_Target2;
};

Frag Make(float3 p, float3 n, float value, float2 uv, uint flags, float4 color, uint id, uint mat)
{
    Frag f;
    f.Pos = mul(float4(p, 1), GlobalV);
    f.Normal = mul(float4(n, 0), GlobalN).xyz;
    f.ObjPos = p;
    f.ObjNormal = n;
    f.WorldPos = mul(float4(p, 1), WorldV).xyz;
    f.Value = value;
    f.UV = uv;
    f.Color = color;
    f.Flags = flags;
    f.Id = id;
    f.Prim = 0;
    f.Mat = mat < MaxMaterials ? mat : 0;
    f.Rend = Materials[0].RendererID;
    return f;
}

Frag VS_MainMesh(MeshVertex v)
{
    return Make(v.Position, v.Normal, v.Value, v.UV, v.Flags, v.Color, 0, v.MaterialID);
}

Frag VS_MainScreenspace(MeshVertex v)
{
    Frag f = Make(v.Position, v.Normal, v.Value, v.UV, v.Flags, v.Color, 0, v.MaterialID);
    f.Pos = float4(v.Position, 1);
    return f;
}

Frag VS_Vertices(MeshVertex v, uint id : SV_VertexID)
{
    return Make(v.Position, v.Normal, v.Value, v.UV, v.Flags, v.Color, id, v.MaterialID);
}

Frag VS_PointCloud(PointCloudVertex v)
{
    return Make(v.Position, v.Normal, -1, float2(-1, -1), 0, float4(0, 0, 0, 0), 0, 0);
}

Frag Instance(MeshVertex v, InstanceData i, uint id)
{
    float3 p = mul(float4(v.Position, 1), float4x4(i.V0, i.V1, i.V2, i.V3)).xyz;
    float3 n = mul(float4(v.Normal, 0), float4x4(i.N0, i.N1, i.N2, i.N3)).xyz;
    return Make(p, n, v.Value, v.UV, v.Flags, v.Color, id, v.MaterialID);
}

Frag VS_Instanced(MeshVertex v, InstanceData i, uint id : SV_InstanceID)
{
    return Instance(v, i, id);
}

// The instance brings its own material and renderer (MaterialTransformedInstance).
Frag VS_MaterialInstanced(MeshVertex v, InstanceData i, float zBias : INSTANCE_Z, int mat : INSTANCE_M, int rend : INSTANCE_R,
                          uint id : SV_InstanceID)
{
    Frag f = Instance(v, i, id);
    f.Pos.z += zBias * f.Pos.w;
    f.Mat = (uint)mat < MaxMaterials ? (uint)mat : 0;
    f.Rend = rend;
    return f;
}

// Carving cell: a rectangle in the XY plane centred on M, D.x wide along X and D.y along Y.
struct CarvingCell
{
    float3 M : POSITION0;
    float2 D : TEXCOORD0;
};

CarvingCell VS_CarvingType1Mesh(CarvingCell c)
{
    return c;
}

// Carving groove: a strip in the XY plane from A to B, Width wide.
struct CarvingGroove
{
    float3 A : POSITION0;
    float3 B : POSITION1;
    float Width : TEXCOORD0;
};

CarvingGroove VS_CarvingType2Mesh(CarvingGroove g)
{
    return g;
}

// Raft edge point: the 2D point, its outward normal, two heights and three offsets along it.
struct RaftPoint
{
    float2 Position : POSITION;
    float2 Normal : NORMAL;
    float2 Heights : TEXCOORD0;
    float3 Offsets : TEXCOORD1;
};

// RaftType6Vertex names the point SV_Position; a vertex stage passes that on only as a float4, so
// the point goes to the geometry stage as POSITION.
RaftPoint VS_RaftType6Mesh(float2 p : SV_Position, float2 n : NORMAL, float2 h : TEXCOORD0, float3 o : TEXCOORD1)
{
    RaftPoint r = { p, n, h, o };
    return r;
}

float4 VS_RaftType7Mesh(float4 p : SV_Position) : POSITION
{
    return p;
}

void Emit(inout TriangleStream<Frag> s, float3 p, float3 n, uint prim)
{
    Frag f = Make(p, n, -1, float2(-1, -1), 0, float4(0, 0, 0, 0), 0, 0);
    f.Prim = prim;
    s.Append(f);
}

[maxvertexcount(3)]
void GS_MainMesh(triangle Frag t[3], uint prim : SV_PrimitiveID, inout TriangleStream<Frag> s)
{
    float3 face = normalize(cross(t[1].ObjPos - t[0].ObjPos, t[2].ObjPos - t[0].ObjPos));
    float3 faceN = mul(float4(face, 0), GlobalN).xyz;
    for (int i = 0; i < 3; i++)
    {
        Frag f = t[i];
        f.Prim = prim;
        if ((f.Flags & FlatShadingFlag) != 0 || (Materials[f.Mat].Flags & FlatShadingOnly) != 0)
        {
            f.Normal = faceN;
            f.ObjNormal = face;
        }
        s.Append(f);
    }
}

// A line becomes a screen-space quad of the material's thickness (SpecularPower) in pixels.
[maxvertexcount(4)]
void GS_ThickLines(line Frag l[2], uint prim : SV_PrimitiveID, inout TriangleStream<Frag> s)
{
    float2 a = l[0].Pos.xy / l[0].Pos.w, b = l[1].Pos.xy / l[1].Pos.w;
    float2 d = normalize((b - a) * Call.xy + 1e-6);
    float2 o = float2(-d.y, d.x) * max(Materials[l[0].Mat].SpecularPower, 1) / max(Call.xy, 1);
    for (int i = 0; i < 4; i++)
    {
        Frag f = l[i / 2];
        f.Prim = prim;
        f.Pos.xy += ((i % 2) ? -o : o) * f.Pos.w;
        s.Append(f);
    }
}

// A point becomes a small screen-space square.
[maxvertexcount(4)]
void GS_Points(point Frag p[1], uint prim : SV_PrimitiveID, inout TriangleStream<Frag> s)
{
    float2 o = 2 / max(Call.xy, 1);
    for (int i = 0; i < 4; i++)
    {
        Frag f = p[0];
        f.Prim = prim;
        f.Pos.xy += float2((i % 2) ? o.x : -o.x, (i / 2) ? o.y : -o.y) * f.Pos.w;
        s.Append(f);
    }
}

[maxvertexcount(4)]
void GS_CarvingType1Mesh(point CarvingCell c[1], uint prim : SV_PrimitiveID, inout TriangleStream<Frag> s)
{
    float3 h = float3(c[0].D * 0.5, 0);
    Emit(s, c[0].M + float3(-h.x, -h.y, 0), float3(0, 0, 1), prim);
    Emit(s, c[0].M + float3(h.x, -h.y, 0), float3(0, 0, 1), prim);
    Emit(s, c[0].M + float3(-h.x, h.y, 0), float3(0, 0, 1), prim);
    Emit(s, c[0].M + float3(h.x, h.y, 0), float3(0, 0, 1), prim);
}

[maxvertexcount(4)]
void GS_CarvingType2Mesh(point CarvingGroove g[1], uint prim : SV_PrimitiveID, inout TriangleStream<Frag> s)
{
    float2 d = g[0].B.xy - g[0].A.xy;
    if (dot(d, d) <= 0)
        return;
    float3 side = float3(normalize(float2(-d.y, d.x)) * g[0].Width * 0.5, 0);
    Emit(s, g[0].A - side, float3(0, 0, 1), prim);
    Emit(s, g[0].B - side, float3(0, 0, 1), prim);
    Emit(s, g[0].A + side, float3(0, 0, 1), prim);
    Emit(s, g[0].B + side, float3(0, 0, 1), prim);
}

float3 RaftAt(RaftPoint r, float height, float offset)
{
    float2 n = normalize(r.Normal + 1e-12);
    return float3(r.Position + n * offset, height);
}

// The edge's side strip: from the top at the first height, out along the normal at both heights,
// down to the base at z = 0.
[maxvertexcount(10)]
void GS_RaftType6MeshA(line RaftPoint e[2], uint prim : SV_PrimitiveID, inout TriangleStream<Frag> s)
{
    float3 n = float3(normalize(e[0].Normal + e[1].Normal + 1e-12), 0);
    for (int i = 0; i < 2; i++) Emit(s, RaftAt(e[i], e[i].Heights.x, 0), n, prim);
    for (int j = 0; j < 2; j++) Emit(s, RaftAt(e[j], e[j].Heights.x, e[j].Offsets.x), n, prim);
    for (int k = 0; k < 2; k++) Emit(s, RaftAt(e[k], e[k].Heights.y, e[k].Offsets.y), n, prim);
    for (int l = 0; l < 2; l++) Emit(s, RaftAt(e[l], e[l].Heights.y, e[l].Offsets.z), n, prim);
    for (int m = 0; m < 2; m++) Emit(s, RaftAt(e[m], 0, e[m].Offsets.z), n, prim);
}

// The edge's bottom cap.
[maxvertexcount(6)]
void GS_RaftType6MeshB(line RaftPoint e[2], uint prim : SV_PrimitiveID, inout TriangleStream<Frag> s)
{
    for (int i = 0; i < 2; i++) Emit(s, RaftAt(e[i], e[i].Heights.x, 0), float3(0, 0, -1), prim);
    for (int j = 0; j < 2; j++) Emit(s, RaftAt(e[j], 0, e[j].Offsets.y), float3(0, 0, -1), prim);
    for (int k = 0; k < 2; k++) Emit(s, RaftAt(e[k], 0, e[k].Offsets.z), float3(0, 0, -1), prim);
}

[maxvertexcount(3)]
void GS_RaftType7Mesh(triangle float4 t[3] : POSITION, uint prim : SV_PrimitiveID, inout TriangleStream<Frag> s)
{
    float3 n = normalize(cross(t[1].xyz - t[0].xyz, t[2].xyz - t[0].xyz));
    for (int i = 0; i < 3; i++) Emit(s, t[i].xyz, n, prim);
}

bool Clipped(float3 worldPos)
{
    for (int i = 0; i < ClippingPlanesCount; i++)
        if (dot(float4(worldPos, 1), ClippingPlanes[2 * i]) < 0)
            return true;
    return false;
}

float4 Shade(Frag f, bool front)
{
    if (Clipped(f.WorldPos))
        discard;
    Material m = Materials[f.Mat];
    float3 diffuse = front ? m.DiffuseFront : m.DiffuseBack;
    if ((m.Flags & HasTexDiffuse) != 0 && f.UV.x >= 0)
        diffuse = Texture0.Sample(lookupSampler, f.UV).rgb;
    if (Call.z > 0 && f.Value >= 0)
        diffuse = lookup.Sample(lookupSampler, float2(f.Value, 0.5)).rgb;
    diffuse = lerp(diffuse, f.Color.rgb, f.Color.a);
    uint count, stride;
    HighlightPoints.GetDimensions(count, stride);
    for (uint h = 0; h < count; h++)
        if (distance(f.ObjPos, HighlightPoints[h].XYZR.xyz) < HighlightPoints[h].XYZR.w)
            diffuse = HighlightPoints[h].Color.rgb;
    // The material's global flags select or hatch the whole object, as the vertex flags do.
    uint flags = f.Flags | ((m.Flags & GlobalSelection) != 0 ? SelectedFlag : 0) | ((m.Flags & GlobalHatching) != 0 ? HatchingFlag : 0);
    if ((flags & SelectedFlag) != 0 && SelectionColorOverride != 0)
        diffuse = SelectionColor.rgb;
    if ((flags & HatchingFlag) != 0)
        diffuse = lerp(diffuse, HatchingColor.rgb, HatchingColor.a * step(0.5, frac((f.Pos.x + f.Pos.y) / 8)));
    // The light comes from the camera, along the viewing direction.
    float nl = abs(dot(normalize(f.Normal + 1e-12), normalize(Direction)));
    float3 color = m.Ambient + diffuse * nl + m.Specular * pow(nl, max(m.SpecularPower, 1)) + m.Emissive;
    return float4(saturate(color), m.Opacity);
}

// The targets blend as premultiplied colour over what they hold, so a zero output keeps them.
// Target 2 (SSAODepths) is cleared to 0 and keeps the maximum, so it takes 1 - z: nearer is more.
Targets Output(float4 color, float4 accum, float4 depth)
{
    Targets t;
    t.Color = color;
    t.Accum = accum;
    t.Depth = depth;
    return t;
}

Targets PS_MainMesh(Frag f, bool front : SV_IsFrontFace)
{
    float4 c = Shade(f, front);
    return Output(float4(c.rgb, 1), float4(0, 0, 0, 0), float4(1 - f.Pos.zzz, 1));
}

// Depth only: the colour targets stay as they are under the additive blend.
Targets PS_ZPrefetch(Frag f)
{
    if (Clipped(f.WorldPos))
        discard;
    return Output(float4(0, 0, 0, 0), float4(0, 0, 0, 0), float4(1 - f.Pos.zzz, 1));
}

// Transparent fragments go into the per-pixel linked list that OITRendering composes.
Targets PS_OIT(Frag f, bool front : SV_IsFrontFace, uint coverage : SV_Coverage)
{
    float4 c = Shade(f, front);
    uint index = fragmentsList.IncrementCounter();
    uint old;
    InterlockedExchange(headBuffer[uint2(f.Pos.xy)], index, old);
    OITNode n;
    n.Color = (uint)(c.r * 255) | ((uint)(c.g * 255) << 8) | ((uint)(c.b * 255) << 16) | ((uint)(c.a * 255) << 24);
    n.Color2 = 0;
    n.Depth = f.Pos.z;
    n.Coverage = coverage;
    n.RendererID = f.Rend;
    n.Next = old;
    n.TriangleID = f.Prim;
    n.Dummy = 0;
    fragmentsList[index] = n;
    return Output(float4(0, 0, 0, 0), float4(0, 0, 0, 0), float4(0, 0, 0, 0));
}

// Approximate transparency: target 0 sums the premultiplied colours and the opacities, target 1
// (cleared to 1, times 1 - red) keeps the product of the transparencies; AOITCompose averages.
Targets PS_AOIT(Frag f, bool front : SV_IsFrontFace)
{
    float4 c = Shade(f, front);
    return Output(float4(c.rgb * c.a, c.a), float4(c.a, 0, 0, 0), float4(0, 0, 0, 0));
}

float4 PS_MainScreenspace(Frag f) : SV_Target
{
    return f.Color;
}

// Every fragment along the pick ray is recorded with its renderer, primitive and normal;
// transparent materials only when the frame allows them. The C# sizes the list at HitSlots nodes
// per head cell and makes the large path's list without a counter, so each cell fills its own
// nodes: its head, cleared to EndOfList, is the last node taken, and a node's Next the one before.
static const uint HitSlots = 32;
static const uint EndOfList = 0xffffffff;

float4 PS_HitTest(Frag f) : SV_Target
{
    if (Clipped(f.WorldPos) || (AllowTransparency == 0 && Materials[f.Mat].Opacity < 1))
        discard;
    uint2 cell = uint2(f.Pos.xy - Region.xy);
    uint w, h;
    headBuffer.GetDimensions(w, h);
    uint first = (cell.x + cell.y * w) * HitSlots, index = first, old = EndOfList, seen = EndOfList;
    [allow_uav_condition]
    for (; index < first + HitSlots; index = seen + 1)
    {
        InterlockedCompareExchange(headBuffer[cell], old, index, seen);
        if (seen == old)
            break;
        old = seen;
    }
    if (index >= first + HitSlots)
        discard;
    HitNode n;
    n.InstanceID = f.Id;
    n.Depth = f.Pos.z;
    n.RendererID = f.Rend;
    n.PrimitiveID = f.Prim;
    n.Normal = normalize(f.ObjNormal + 1e-12);
    n.Next = old;
    hitTestFragmentsList[index] = n;
    return float4(0, 0, 0, 0);
}

// A visible fragment marks its renderer's slot.
float4 PS_RendererQuadTest(Frag f) : SV_Target
{
    if (Clipped(f.WorldPos))
        discard;
    InterlockedMax(rendererTestBuffer[f.Rend], 1);
    return float4(0, 0, 0, 0);
}

uint PolygonCount()
{
    uint count, stride;
    scrObjs.GetDimensions(count, stride);
    return count;
}

void MarkVertex(Frag f, bool inside)
{
    if (Clipped(f.WorldPos) || !inside)
        discard;
    InterlockedAdd(vertexTestBuffer[f.Id], 1);
}

// Closed lasso, even-odd rule over the edges of scrObjs.
float4 PS_VertexLasso(Frag f) : SV_Target
{
    bool inside = false;
    uint n = PolygonCount();
    for (uint i = 0; i + 1 < n; i++)
    {
        float2 a = scrObjs[i], b = scrObjs[i + 1];
        if ((a.y > f.Pos.y) != (b.y > f.Pos.y) && f.Pos.x < a.x + (f.Pos.y - a.y) * (b.x - a.x) / (b.y - a.y))
            inside = !inside;
    }
    MarkVertex(f, inside);
    return float4(0, 0, 0, 0);
}

// Closed lasso, non-zero winding rule.
float4 PS_VertexLassoNZ(Frag f) : SV_Target
{
    int winding = 0;
    uint n = PolygonCount();
    for (uint i = 0; i + 1 < n; i++)
    {
        float2 a = scrObjs[i], b = scrObjs[i + 1];
        float side = (b.x - a.x) * (f.Pos.y - a.y) - (f.Pos.x - a.x) * (b.y - a.y);
        if (a.y <= f.Pos.y && b.y > f.Pos.y && side > 0) winding++;
        if (a.y > f.Pos.y && b.y <= f.Pos.y && side < 0) winding--;
    }
    MarkVertex(f, winding != 0);
    return float4(0, 0, 0, 0);
}

// Open lasso: vertices within a pixel of the polyline.
float4 PS_VertexLassoPoly(Frag f) : SV_Target
{
    bool inside = false;
    uint n = PolygonCount();
    for (uint i = 0; i + 1 < n; i++)
    {
        float2 a = scrObjs[i], ab = scrObjs[i + 1] - a;
        float t = saturate(dot(f.Pos.xy - a, ab) / max(dot(ab, ab), 1e-6));
        inside = inside || distance(f.Pos.xy, a + t * ab) <= 1;
    }
    MarkVertex(f, inside);
    return float4(0, 0, 0, 0);
}

// Brush: scrObjs[0] holds the brush size, the other entries its nodes.
float4 PS_VertexBrush(Frag f) : SV_Target
{
    bool inside = false;
    uint n = PolygonCount();
    for (uint i = 1; i < n; i++)
        inside = inside || distance(f.Pos.xy, scrObjs[i]) <= scrObjs[0].x;
    MarkVertex(f, inside);
    return float4(0, 0, 0, 0);
}
