/*
 * Three concrete preset wrappers, one each for carving, support platform and support structure
 * presets. Each fixes DeletablePresetBase to its preset type and forwards the preset data and its
 * owning presets panel to the base constructor.
 */
using Dental.CAD.Logic.PrSt;
using Dental.CAD.ViewModels.BaseClasses;

namespace Dental.CAD.ViewModels.Expands
{
    /// <summary>
    /// Adds no members; all behaviour comes from the base.
    /// </summary>
    public class DeletableCPreset : DeletablePresetBase<CarvingPreset>
    {
        public DeletableCPreset(CarvingPreset data, PresetsExpandBase<CarvingPreset, DeletablePresetBase<CarvingPreset>> context) : base(data, context)
        {
        }
    }
    public class DeletableSPPreset : DeletablePresetBase<SupportPlatformPreset>
    {
        public DeletableSPPreset(SupportPlatformPreset data, PresetsExpandBase<SupportPlatformPreset, DeletablePresetBase<SupportPlatformPreset>> context) : base(data, context)
        {
        }
    }
    public class DeletableSSPreset : DeletablePresetBase<SupportStructurePreset>
    {
        public DeletableSSPreset(SupportStructurePreset data, PresetsExpandBase<SupportStructurePreset, DeletablePresetBase<SupportStructurePreset>> context) : base(data, context)
        {
        }
    }
}
