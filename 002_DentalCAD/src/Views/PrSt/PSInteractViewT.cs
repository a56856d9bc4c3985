/*
 * Declares an abstract view base bound to PSInteractVM, and imports System.Linq project-wide.
 */
global using System.Linq;
using Dental.CAD.ViewModels.PrSt;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml;
using PixelSize = System.Drawing.Size;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace Dental.CAD.Views.PrSt;

public abstract class PSInteractViewT : TypedUserControl<PSInteractVM>
{
	/// <summary>
	/// Passes false for both init and initOnSwitch to the base constructor.
	/// </summary>
	protected PSInteractViewT() : base(init: false, initOnSwitch: false)
	{
	}
}
