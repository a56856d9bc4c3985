/*
 * Carries a selected index together with a set of integers that make up the selected loop. Both
 * fields are assigned once in the constructor; readonly protects only the reference, so the set is
 * the caller's own instance and later changes to it show through.
 */
using Dental.Utils;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Drawing;
using System.Numerics;
using System.Security.Cryptography;
using Vortice;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Vortice.Mathematics;
using Windows.Devices.PointOfService;
using Windows.System;
using static Vortice.Direct3D11.D3D11;
using static Vortice.DXGI.DXGI;

namespace Dental.VisLibPP.Application3D
{
    public partial class D3DApp
    {
        public class BoundarySelection
        {
            public readonly int SelectedIndex;
            public readonly HashSet<int> SelectedLoop;

            public BoundarySelection(int selectedIndex, HashSet<int> selectedLoop)
            {
                SelectedIndex = selectedIndex;
                SelectedLoop = selectedLoop;
            }
        }
    }
}
