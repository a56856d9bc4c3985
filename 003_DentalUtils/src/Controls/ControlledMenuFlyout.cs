using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml.Controls;

namespace Dental.Utils.Controls
{
    /// <summary>
    /// Menu flyout that keeps track of its open instances, so a menu item can close every open menu
    /// with CloseAll.
    /// </summary>
    public class ControlledMenuFlyout : MenuFlyout
    {
        // Flyouts open and close on the UI thread only.
        private static readonly HashSet<ControlledMenuFlyout> OpenFlyouts = new();

        public ControlledMenuFlyout()
        {
            Opened += (_, _) => OpenFlyouts.Add(this);
            Closed += (_, _) => OpenFlyouts.Remove(this);
        }

        public static void CloseAll()
        {
            foreach (var flyout in OpenFlyouts.ToList())
            {
                flyout.Hide();
            }
        }
    }
}
