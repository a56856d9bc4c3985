/*
 * Keeps the item's current renderer and mirrors that renderer's visibility into IsChecked.
 * Swapping the renderer moves the opacity-change subscription to the new one, and each opacity
 * change re-reads visibility and then refreshes the ancestors' check states.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using Microsoft.UI.Xaml;



namespace Dental.CAD.ViewModels.VisibilityList;

public partial class VisibilityItem
{

    private readonly Dental.Utils.MVVM.ManagedProperties.IAsyncPropertyByType<float>? _opacity;
    private readonly float                                                            _desiredOpacity;

    public readonly UIPropertyS<bool>          IsThreeState;
    public readonly AsyncUIPropertyN<bool>     IsChecked;

    /// <summary>
    /// Width taken off per ancestor level in the width computations; for example, three ancestors
    /// remove 46.5.
    /// </summary>
    public const double LevelShift = 15.5;
    public readonly UIPropertyS<double>    FullWidthD;
    public readonly UIPropertyS<double>    ShrunkWidthD;
    public readonly UIPropertyS<GridLength> ShrunkWidth;

    /// <summary>
    /// Swaps the renderer atomically, and swapping in the same instance does nothing.
    /// </summary>
    private void ChangeRenderer(RendererBase? next)
    {
        var previous = Interlocked.Exchange(ref _renderer, next);
        if (ReferenceEquals(previous, next))
            return;

        if (previous is not null)
            previous.NotifyOnOpacityChange -= NotifyOnRendererOpacityChange;

        if (next is not null)
        {
            // Removing before adding leaves at most one subscription of this handler, even if it
            // was already attached.
            next.NotifyOnOpacityChange -= NotifyOnRendererOpacityChange;
            next.NotifyOnOpacityChange += NotifyOnRendererOpacityChange;
        }
    }

    private void NotifyOnRendererOpacityChange(object? sender, EventArgs e)
    {
        // Runs off the raising thread. A missing renderer sets IsChecked to null, and ancestors
        // recompute only after the new value is set.
        AsyncTasks.FireAndForget(Task.Run(async () =>
        {
            await IsChecked.SetAsync(_renderer?.IsVisible);
            await UpdateAscendantsAsync();
        }));
    }
}
