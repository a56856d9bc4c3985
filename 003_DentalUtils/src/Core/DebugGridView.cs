/*
 * Counts how many item containers a GridView creates against how many it prepares, and
 * periodically logs the share of preparations that reused an existing container.
 */
using System;
using Dental.Utils.Core.Sync;
using Microsoft.UI.Xaml.Controls;

namespace Dental.Utils.Core
{
    public class DebugGridView : GridView
    {
        public static int GetContainerCount;
        public static int PrepareContainerCount;

        static DebugGridView()
        {
            // The counters are static and shared by all instances. E.g. 20 created and 200
            // prepared logs 100 - 10 = 90%; before any preparation the float division is by zero
            // and the logged value is not finite.
            TaskTimer x = new TaskTimer(() => RunningLog.Instance.WriteLine("Virtualization efficiency is {0}%",
                100 - Math.Round((double)((GetContainerCount * 100.0f) / PrepareContainerCount))), 5.0);
            x.Enabled = true;
        }

        protected override Microsoft.UI.Xaml.DependencyObject GetContainerForItemOverride()
        {
            GetContainerCount++;
            return base.GetContainerForItemOverride();
        }

        protected override void PrepareContainerForItemOverride(Microsoft.UI.Xaml.DependencyObject element, object item)
        {
            PrepareContainerCount++;
            base.PrepareContainerForItemOverride(element, item);
        }
    }

}
