using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;
using Dental.VisLibPP.Core;

namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioItem
{
	/// <summary>
	/// Maps the item's preparation area onto the platform mesh h (laid out with the XY scale),
	/// together with the item's insertion direction.
	/// </summary>
	public async Task<(Vector3, HashSet<int>)> RenewPreparationAreaPositions(eDentalObject h, float scale)
		=> (InsertionDirection.Value, await MapPreparationAreaAsync(scale, h));
}
