/*
 * Builds the expandable panel of extra free-forming tools: remeshing and pocket generation for
 * each jaw, plus a teeth removal offset parameter for each jaw. The constructor wires everything
 * to the owning FreeFormingViewModel. Enable conditions come from its gingiva edit flags, its full
 * mode and the jaw configurations in BalticCore. The commands call back into that root with a jaw
 * slot: 1 for the upper jaw, 0 for the lower. The panel's own lifecycle and execute members do
 * nothing.
 */
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;

namespace Dental.CAD.ViewModels.Expands;

public class AdditionalToolsInFFExpand : ParameterizedVMBase, IExpandVM
{
    /// <summary>
    /// These tags are appended to Root.ToolPrefix, so each parameter's name is scoped to the owning
    /// tool.
    /// </summary>
    public const string TagFreeformingTeethRemovalOffsetU = "@FreeFormingTeethRemovalOffsetU";
    public const string TagFreeformingTeethRemovalOffsetL = "@FreeFormingTeethRemovalOffsetL";

    /// <summary>
    /// Gets the the TeethRemovalOffset Parameter, tracks user settings, limits range to valid
    /// values
    /// </summary>
    public readonly SingleRangeParameter TeethRemovalOffsetParameterU;
    public readonly SingleRangeParameter TeethRemovalOffsetParameterL;

    public readonly FreeFormingViewModel Root;
    public readonly UIPropertyS<bool> ShowRemeshing;

    public AdditionalToolsInFFExpand(FreeFormingViewModel root)
    {
        Root = root;

        var core = BalticCore.Instance;

        // True only outside Dentist mode and while no gingiva recording is active, for example
        // false in Dentist mode even when not recording.
        ShowRemeshing = new UIPropertyS<bool>
        (
            UID(nameof(ShowRemeshing)),
            UIAutoCompute.Get
            (
                Resources.AppModeProperty, root.IsGingivaRecordingActive,
                (am, rec) => am != EAppMode.Dentist && !rec
            )
        );

        // Slot 1 here and slot 0 below select the upper and lower jaw in Root.RemeshImplAsync,
        // matching the "UJ"/"LJ" naming in PocketCmdAsync.
        RemeshUJCmd = new AsyncRelayCommand
        (
            RCCA(nameof(RemeshUJCmd)),
            new AsyncRelayCommand.CA
            (
                true,
                root.CanEditGingivaUJ
            ),
            () => root.RemeshImplAsync(1)
        );

        RemeshLJCmd = new AsyncRelayCommand
        (
            RCCA(nameof(RemeshUJCmd)),
            new AsyncRelayCommand.CA
            (
                true,
                root.CanEditGingivaLJ
            ),
            () => root.RemeshImplAsync(0)
        );

        // Pockets need gingiva editing and full mode. They are also blocked when the teeth are
        // PremanufacturedTeeth and the base is MilledLoad, for example premanufactured teeth on a
        // milled load give false even in full mode. Any other pairing passes this check.
        var canEditPocketUJ = new Property<bool>
        (
            AutoCompute.Get
            (
                Root.CanEditGingivaUJ,
                core.UpperTeethConfiguration,
                core.UpperBaseConfiguration,
                Root.FullMode,
                (a, b, c, d) => a &&
                                // Can only do pocket if Dentist has a choice between setting-up
                                // or full treatment
                                (b != ETeethConfiguration.PremanufacturedTeeth || c != EBaseConfiguration.MilledLoad) &&
                                d
            )
        );

        var canEditPocketLJ = new Property<bool>
        (
            AutoCompute.Get
            (
                Root.CanEditGingivaLJ,
                core.LowerTeethConfiguration,
                core.LowerBaseConfiguration,
                Root.FullMode,
                (a, b, c, d) => a &&
                                // Can only do pocket if Dentist has a choice between setting-up
                                // or full treatment
                                (b != ETeethConfiguration.PremanufacturedTeeth || c != EBaseConfiguration.MilledLoad) &&
                                d
            )
        );

        // The null-forgiving operator assumes the settings manager returns a value for this key.
        // Both jaw parameters below are built from this one fetched setting.
        var nullableValue = SettingsManager.Instance.GetNumericParameter
        (
            ENumericParameterEnum.FreeForming_TeethRemovalOffset,
            root
        )!;

        // Create upper parameter
        TeethRemovalOffsetParameterU = new SingleRangeParameter
        (
            Root.ToolPrefix + TagFreeformingTeethRemovalOffsetU,
            nullableValue,
            0.0f, 0.5f,
            0.05f, 0.01f
        )
        {
            Unit = Resources.GetString("Unit_MM")
        };

        // Create lower parameter
        TeethRemovalOffsetParameterL = new SingleRangeParameter
        (
            Root.ToolPrefix + TagFreeformingTeethRemovalOffsetL,
            nullableValue,
            0.0f, 0.5f,
            0.05f, 0.01f
        )
        {
            Unit = Resources.GetString("Unit_MM")
        };

        // Add them to super.
        RegisterParameter(TeethRemovalOffsetParameterU, false);
        // Passing false here applies to both jaw parameters alike.
        RegisterParameter(TeethRemovalOffsetParameterL, false);

        // Pocket commands go through PocketCmdAsync rather than Root directly, so a history entry
        // can follow a successful run.
        PocketUJCmd = new AsyncRelayCommand
        (
            RCCA(nameof(PocketUJCmd)),
            new AsyncRelayCommand.CA
            (
                true,
                canEditPocketUJ
            ),
            () => PocketCmdAsync(1)
        );

        PocketLJCmd = new AsyncRelayCommand
        (
            RCCA(nameof(PocketLJCmd)),
            new AsyncRelayCommand.CA
            (
                true,
                canEditPocketLJ
            ),
            () => PocketCmdAsync(0)
        );

        // The focus callback completes at once, so a change in focus starts no work.
        Focused = new AsyncUIPropertyS<bool>
        (
            UID(nameof(Focused)),
            new AsyncUIPropertyCA<bool>((_, _) => Task.CompletedTask)
        );
    }

    /// <summary>
    /// Each read builds a new one-element array around the same parameter for binding.
    /// </summary>
    public IValueParameter[] BindingTeethRemovalOffsetParameterU => [TeethRemovalOffsetParameterU];
    public IValueParameter[] BindingTeethRemovalOffsetParameterL => [TeethRemovalOffsetParameterL];

    public IRelayCommand RemeshUJCmd { get; }
    public IRelayCommand RemeshLJCmd { get; }

    public IRelayCommand PocketUJCmd { get; }
    public IRelayCommand PocketLJCmd { get; }

    /// <summary>
    /// History is saved only when Root.PocketImplAsync reports true. The entry name ends in "UJ"
    /// for slot 1 and "LJ" for every other slot.
    /// </summary>
    private async Task PocketCmdAsync(int slot)
    {
        if (await Root.PocketImplAsync(slot))
            await Root.SaveHistoryAsync(null, "HistoryItem_GeneratePockets_" + (slot == 1 ? "UJ" : "LJ"));
    }

    /// <summary>
    /// From here on, these interface members have no behaviour of their own: lifecycle hooks
    /// complete at once and settings are neither collected nor saved.
    /// </summary>
    public async Task InitializeAsync() { }

    public Task OnHidingAsync() => Task.CompletedTask;

    public Task OnShowingAsync() => Task.CompletedTask;

    public Task OnReactivatingAfterSettingsAsync() => Task.CompletedTask;

    public Task RestoreStateAsync(RestoreToolStateMessage e) => Task.CompletedTask;

    public void CollectOptionalParameters(Dictionary<string, object> parameters) { }

    /// <summary>
    /// Reports success without doing anything; the real work runs through the commands above.
    /// </summary>
    public Task<bool> ExecuteAsync()
    {
        return Task.FromResult(true);
    }

    public Task UndoExecuteAsync()
    {
        return Task.CompletedTask;
    }

    public void SaveSettings() { }

    public ISyncPropertyByType<bool>? Active => null;

    public AsyncUIPropertyS<bool> Focused { get; }
    /// <summary>
    /// ExpandType and ExpandIcon produce the same string, "Expand_AdditionalToolsInFFExpand".
    /// </summary>
    public string ExpandType => "Expand_" + nameof(AdditionalToolsInFFExpand);
    public EAppMode? License => null;
    public string ExpandIcon => "Expand_" + nameof(AdditionalToolsInFFExpand);
}
