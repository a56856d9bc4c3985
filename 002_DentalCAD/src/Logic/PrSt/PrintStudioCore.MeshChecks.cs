using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioCore
{
	/// <summary>
	/// Checks the meshes of every platform for holes; a platform with holes is marked, and the
	/// issues text of the calling tool tells whether any platform has them.
	/// </summary>
	public async Task CheckMeshesAsync(UIPropertyC<string> dst)
	{
		foreach (var pla in Platforms)
		{
			if (await pla.CheckMeshesAsync()) pla.HadHoles.Set(true);
		}
		await UpdatePlatformIssuesMessageAsync(dst);
	}
}
