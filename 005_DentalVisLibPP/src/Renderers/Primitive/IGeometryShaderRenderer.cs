/*
 * Renderer whose data can be flattened into vertex and index lists, optionally under a global
 * matrix, or into a list of instance objects.
 */
using System.Collections.Generic;
using System.Numerics;

using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Renderers;
using Newtonsoft.Json;

namespace Dental.VisLibPP.Renderers.Primitive;

/// <summary>
/// JSON conversion goes through RendererBaseJSON.
/// </summary>
[JsonConverter(typeof(RendererBaseJSON))]
public interface IGeometryShaderRenderer : IRenderer, Dental.Utils.Core.IAsyncDisposable
{
	void ToLists(List<Vertex> dstV, List<int> dstI);

	/// <summary>
	/// Same as the two-list overload, but takes a global matrix as well.
	/// </summary>
	void ToLists(List<Vertex> dstV, List<int> dstI, Matrix4x4 global);
	void ToInstances(List<object> dstO);
	IReadOnlyList<object> InstanceMap { get; set; }
	int VerticesPerDataItem { get; }
}
