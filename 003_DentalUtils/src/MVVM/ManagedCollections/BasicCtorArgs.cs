/*
 * Bundles three read-only constructor settings for managed collections: a property-watching
 * switch, a synced Limited flag property, and an optional nullable integer Limit, all set once in
 * the constructor.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.ManagedCollections;

public class BasicCtorArgs
{
	public readonly bool                        DisablePropertyWatching;
	public readonly ISyncPropertyByType<bool>   Limited;
	public readonly int?                        Limit;

	public BasicCtorArgs(bool disablePropertyWatching, ISyncPropertyByType<bool> limited, int? limit)
	{
		DisablePropertyWatching = disablePropertyWatching;
		Limited                 = limited;
		Limit                   = limit;
	}
}
