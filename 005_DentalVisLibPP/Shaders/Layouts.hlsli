// Structured-buffer elements that several shader files bind, laid out as their C# element types.

struct BoundingBody
{
    int Type;   // 0 box (centre, size), 1 cylinder (A, B, radius A.w), 2 plane (point, normal: the side
                // it faces), 3 outflow channel (A, B, radii A.w and B.w)
    int Op;     // 1 add, 2 subtract, 4 not, 8 count
    float2 Pad;
    float4 Color;
    float4 A;
    float4 B;
};

struct OITNode
{
    uint Color;
    uint Color2;
    float Depth;
    uint Coverage;
    uint RendererID;
    uint Next;
    uint TriangleID;
    float Dummy;
};
