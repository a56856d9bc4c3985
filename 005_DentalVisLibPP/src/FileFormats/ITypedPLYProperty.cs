/*
 * Extends a PLY property with its values held as a typed list.
 */
using System.Collections.Generic;

namespace Dental.VisLibPP.FileFormats;

public interface ITypedPLYProperty<T> : IPLYProperty
{
	List<T> Data { get; }
}
