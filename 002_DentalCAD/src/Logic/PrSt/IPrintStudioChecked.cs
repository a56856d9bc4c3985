/*
 * Declares an observable view model contract that reports check results as boolean flags, exposes
 * identifying strings for platform, plunger, item and address, and offers one click command.
 * Through IPropertyChanged, views can follow changes to any of these values.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.CAD.Logic.PrSt;

public interface IPrintStudioChecked : IPropertyChanged
{
    UIPropertyS<bool> OverhangsDetected { get; }
    UIPropertyS<bool> AirBubblesDetected { get; }
    UIPropertyS<bool> CollisionsDetected { get; }
    UIPropertyS<bool> PartialCollisionsDetected { get; }
    UIPropertyS<bool> SeamLineCollisionsDetected { get; }
    UIPropertyS<bool> NarrowConnectorDetected { get; }
    UIPropertyS<bool> BadConnectorDetected { get; }
    UIPropertyS<bool> PlungerCollisionsDetected { get; }
    UIPropertyS<bool> HasUncontrolledPrepLine { get; }
    UIPropertyS<bool> NotReady { get; }

    /// <summary>
    /// Platform, plunger and item numbers are exposed as strings, not numeric types.
    /// </summary>
    UIPropertyC<string> PlatformNr { get; }
    UIPropertyC<string> PlungerNr { get; }
    UIPropertyC<string> ItemNr { get; }
    UIPropertyC<string> Address { get; }

    Utils.MVVM.RelayCommands.IRelayCommand ClickCmd { get; }
}
