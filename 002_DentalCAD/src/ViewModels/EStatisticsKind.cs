/*
 * Lists six statistic kinds; because Undefined is -1, the zero default is EdgeLength.
 */
using Microsoft.UI;
using static Microsoft.UI.ColorHelper;
using Microsoft.UI.Xaml.Media;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.CAD.ViewModels
{
	public enum EStatisticsKind
	{
		Undefined=-1,
		EdgeLength,
		TriangleAreas,
		Valency,
		Curvature,
		Density,
		Irregularity
	}
}
