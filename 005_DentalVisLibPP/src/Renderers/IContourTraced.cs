/*
 * Exposes 2D outlines traced from a source object, plus an instance map.
 */
using System.Collections.Generic;
using System.Numerics;

namespace Dental.VisLibPP.Renderers;

public interface IContourTraced
{
	List<List<Vector2>> GetOutlines(object srcO);
	IReadOnlyList<object> InstanceMap { get; set; }
}
