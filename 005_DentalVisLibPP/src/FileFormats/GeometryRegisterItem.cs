/*
 * Builds geometry register keys by passing file names through Legacy.PrependIfNotRooted and
 * lowercasing them, so names differing only in case share a key.
 */
using Dental.Utils.Core.IO;

namespace Dental.VisLibPP.FileFormats
{
	public class GeometryRegisterItem : RegisterItem<Geometry>
	{
		protected override string FormatKey(string fn)
		{
			fn = Legacy.PrependIfNotRooted(fn);
			return fn.ToLowerInvariant();
		}
	}
}
