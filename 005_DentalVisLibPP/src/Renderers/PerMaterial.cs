using System;
using System.Runtime.InteropServices;

using Vortice.Mathematics;

namespace Dental.VisLibPP.Renderers;

/// <summary>
/// Material constants of one draw. Each Color3 is followed by a 4-byte field so that together they
/// fill one 16-byte register; the struct is five registers long.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 4)]
public struct PerMaterial
{
	[Flags]
	public enum EFlags : uint
	{
		None = 0,
		FlatShadingOnly = 1 << 0,
		GlobalHatching = 1 << 1,
		GlobalSelection = 1 << 2,
		SubtrahendBody = 1 << 3,
		MinuendBody = 1 << 4,
		DualHighlight = 1 << 5,
		FresnelTransparency = 1 << 6,
		ZShadow = 1 << 7,
		ForceBinaryTransparency = 1 << 8,
		HAS_TEX_DIFFUSE = 1 << 9,
	}

	public Color3 DiffuseFront;
	public float Opacity;
	public Color3 DiffuseBack;
	public float SpecularPower;
	public Color3 Specular;
	public uint RendererID;
	public Color3 Ambient;
	public uint TextureID;
	public Color3 Emissive;
	public EFlags Flags;

	/// <summary>
	/// A new material is opaque; every other field starts at zero.
	/// </summary>
	public PerMaterial()
	{
		Opacity = 1f;
	}

	public bool EqualsTo(PerMaterial other) => Equal(ref this, ref other);

	public static bool Equal(ref PerMaterial a, ref PerMaterial b)
	{
		return a.DiffuseFront.Equals(b.DiffuseFront) && a.Opacity == b.Opacity
			&& a.DiffuseBack.Equals(b.DiffuseBack) && a.SpecularPower == b.SpecularPower
			&& a.Specular.Equals(b.Specular) && a.RendererID == b.RendererID
			&& a.Ambient.Equals(b.Ambient) && a.TextureID == b.TextureID
			&& a.Emissive.Equals(b.Emissive) && a.Flags == b.Flags;
	}
}
