using System.Numerics;
using System.Runtime.InteropServices;

namespace Dental.VisLibPP.Renderers;

/// <summary>
/// Object constants of one draw: the vertex (V) and normal (N) transformations into clip space
/// (Global), world space (World) and model space (Model), and the object's counts.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 4)]
public struct PerObject
{
	public Matrix4x4 GlobalV;
	public Matrix4x4 GlobalN;
	public Matrix4x4 WorldV;
	public Matrix4x4 WorldN;
	public Matrix4x4 ModelV;
	public Matrix4x4 ModelN;
	public int BoundingBodies;
	public int Vertices;
	/// <summary>
	/// Pads the two ints to a full 16 bytes.
	/// </summary>
	private readonly Vector2 _dummy;

	/// <summary>
	/// Transposes every matrix into the shader's column-major layout.
	/// </summary>
	public void Transpose()
	{
		GlobalV = Matrix4x4.Transpose(GlobalV);
		GlobalN = Matrix4x4.Transpose(GlobalN);
		WorldV = Matrix4x4.Transpose(WorldV);
		WorldN = Matrix4x4.Transpose(WorldN);
		ModelV = Matrix4x4.Transpose(ModelV);
		ModelN = Matrix4x4.Transpose(ModelN);
	}
}
