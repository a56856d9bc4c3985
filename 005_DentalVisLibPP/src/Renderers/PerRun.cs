/*
 * Per-run values with 4-byte packing; the ulong and two ints fill 16 bytes, so both colors start
 * on 16-byte boundaries.
 */
using System.Numerics;

using System.Runtime.InteropServices;

namespace Dental.VisLibPP.Renderers;

[StructLayout(LayoutKind.Sequential, Pack = 4)]
public struct PerRun
{
	public ulong CurrentSnapshot;
	public int SSAOEnabled;
	public int SelectionColorOverride;
	public Vector4 SelectionColor;
	public Vector4 HatchingColor;
}
