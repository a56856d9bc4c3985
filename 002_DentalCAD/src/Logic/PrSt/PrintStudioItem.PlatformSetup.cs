using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.CAD.Logic.PrSt;

// The per-item values a platform aggregates over its multi-teeth items.
public partial class PrintStudioItem
{
    public readonly Property<bool> ComputeCollisions = new();
    public readonly Property<string> Configuration = new();
    public readonly Property<bool> IsPressProgramConservative = new();
    public readonly Property<bool> SupportsComputed = new();
    public readonly Property<string> NeuralNetworkOutput = new();
    public readonly Property<string> NeuralNetworkOutputStability = new();
    public readonly Property<bool> DisablePreSetSupports = new();
}
