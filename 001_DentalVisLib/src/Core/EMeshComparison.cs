/*
 * Numeric codes for ways of comparing meshes, with -1 meaning no comparison is chosen.
 */
namespace Dental.VisLib.Core
{
	/// <summary>
	/// sv_include.h#eMeshComparison
	/// </summary>
	public enum EMeshComparison
	{
		Undefined = -1,
		Distance = 0,
		SideBySide = 1,
		Overlaid = 2,
		Shaded = 3
	};
}
