/*
 * Lists correction plane modes; because Undefined is -1, a default-initialized value is None.
 */
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.Utils.MVVM.ManagedProperties;
using Windows.Storage;
using Dental.Utils.Core;
using System.Numerics;

namespace Dental.CAD.ViewModels
{
	public enum ECorrectionPlanesMode { Undefined = -1, None, Colliding, All }
}
