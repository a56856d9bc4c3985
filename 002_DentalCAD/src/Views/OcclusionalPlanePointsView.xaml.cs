using System.Net.NetworkInformation;
using Dental.CAD.ViewModels;
using Dental.CAD.ViewModels.Implant;
using Dental.Format;
using Dental.Graphics;
using Dental.IO.Format.Baltic;
using Dental.IO.Format.Baltic.BaseFolder;
using Dental.IO.Format.Baltic.FoldData;
using Dental.IO.Format.Baltic.LayoutFile;
using Dental.Math;
using Dental.Tools.Diagnostics;
using Dental.UI.SimpleWrapper;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Dialogs;
using Dental.Utils.I18N;
using Dental.Utils.Maths;
using Microsoft.UI.Xaml.Controls;
using Nito.AsyncEx;
using Vortice.Mathematics;
using Point3 = Dental.Graphics.Point3;

namespace Dental.CAD.Views;

public sealed partial class OcclusionalPlanePointsView : UserControl
{
    /// <summary>
    /// Unlike the other two views, this one derives from plain UserControl and has no typed view
    /// model.
    /// </summary>
    public OcclusionalPlanePointsView()
    {
        // Its XAML declares no content, so this loads an empty control.
        this.InitializeComponent();
    }
}
