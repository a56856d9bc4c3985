/*
 * Instanced renderer that also reacts to hover and can export its geometry as a Geometry object,
 * as flat vertex and index lists, or as slicing data.
 */
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.FileFormats;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Numerics;

using Dental.VisLibPP.Renderers;

namespace Dental.VisLibPP.Renderers.Primitive;

[JsonConverter(typeof(RendererBaseJSON))]
public interface IInstancedRenderer : IRenderer, Dental.Utils.Core.IAsyncDisposable, IHoverRenderer
{
	/// <summary>
	/// Returns slicing vertices, indices and transformed vertices together as one tuple.
	/// </summary>
	Tuple<SlicingVertex[], int[], TransformedVertex[]> GetSlicingGeometry();
	
	Geometry ToGeometry();

	void ToLists(List<Vertex> dstV, List<int> dstI);

	void ToLists(List<Vertex> dstV, List<int> dstI, Matrix4x4 global);
	IReadOnlyList<object> InstanceMap { get; set; }
}
