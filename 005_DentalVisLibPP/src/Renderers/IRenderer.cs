/*
 * Declares the shared renderer contract: the target app, world matrices, minuend and subtrahend
 * flags, style refresh, tool object, data path, read-only flag and extra vertices. IRendererBase
 * is a lighter read-only view holding a reference dental object and a world matrix.
 */
using Dental.Utils;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.XMLUtils;
using System.Numerics;
using System.Threading.Tasks;

namespace Dental.VisLibPP.Renderers;

public interface IRenderer : Dental.Utils.Core.IAsyncDisposable
{
	D3DApp Target { get; }
			
	Matrix4x4 World { get; set; }
	/// <summary>
	/// Read-only, unlike World, which can be set.
	/// </summary>
	Matrix4x4 VisibleWorld { get; }
		
	bool SubtrahendBody { get; set; }
	bool MinuendBody { get; set; }
	/// <summary>
	/// Both parameters are optional, so callers may refresh with no explicit style.
	/// </summary>
	Task RefreshToStyle(Style codeStyle = null, bool doNotSearchVMStyles = false);

	eToolObject CurrentToolObject { get; set; }

	string DataPath { get; set; }
	bool Readonly { get; set; }
	DirectX.Vertex[] ExtVertices { get; }
}

public interface IRendererBase
{
	eDentalObject ReferenceDentalObject { get; }
	Matrix4x4 World { get; }
}
