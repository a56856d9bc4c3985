/*
 * Sequential structs with 4-byte packing: per-frame color, direction, camera and view values, and
 * a ray hit record with screen and object space points, IDs and normal.
 */
using System.Numerics;

using System.Runtime.InteropServices;

using Vortice.Mathematics;

namespace Dental.VisLibPP.Renderers;

//	list is 16B aligned
[StructLayout(LayoutKind.Sequential, Pack = 4)]
public struct PerFrame
{
	public Color4 Color;
	/// <summary>
	/// Twelve bytes plus the float below fill one 16-byte row.
	/// </summary>
	public Vector3 Direction;   
	public float AspectRatio;
	public Vector3 CameraPosition;
	public float Scale;
	public Vector4 Region;
	public int ClippingPlanes;
	public int AllowTransparency;
	/// <summary>
	/// Pads the two ints to a full 16-byte row, making the struct 80 bytes, a multiple of 16.
	/// </summary>
	private readonly Vector2 _dummy;
}

public struct RayHit
{
	public Vector3 PointScreenSpace;
	public Vector3 PointObjectSpace;
	public int PrimitiveID;
	public uint RendererID;
	public uint InstanceID;
	public Vector3 NormalObjectSpace;
}
