/*
 * Pairs a world matrix with the string ID of a renderer.
 */
using System.Numerics;

namespace Dental.VisLibPP.Renderers;

public struct LocalTransformation
{
	public Matrix4x4 World;
	public string RendererID;
}
