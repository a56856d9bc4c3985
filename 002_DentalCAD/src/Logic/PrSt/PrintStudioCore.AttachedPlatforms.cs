using Dental.VisLibPP.Renderers;

namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioCore
{
	/// <summary>
	/// The raft and carving renderers attached to all platforms, rebuilt whenever one of a
	/// platform's raft or carving sets is attached or detached.
	/// </summary>
	public readonly HashSet<object> AttachedPlatforms = [];

	public void BuildAttachedPlatformsHashSet()
	{
		AttachedPlatforms.Clear();
		foreach (var pla in Platforms.Source)
		{
			AttachedPlatforms.UnionWith(pla.SupportPlatforms.Value ?? []);
			AttachedPlatforms.UnionWith(pla.Carvings.Value ?? []);
		}
	}
}
