/*
 * Lets the user choose a fixed and a moving mesh from one list and drives the inherited
 * registration on that pair. The list is rebuilt from input slot 0 with an empty placeholder at
 * index 0, so index 0 and -1 both map to eDentalObject.Null, and both selectors start there. A
 * change to either index reassigns Src and Dst, clears every point with history suppressed,
 * refreshes the UI state and, if points were removed, passes ChangedJaws to AddHistoryAsync. Both
 * indices are written into the history parameters and read back when the tool state is restored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Dental.CAD.History;
using Dental.CAD.Messages;
using Dental.CAD.Models;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib.Core;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Microsoft.Graphics.Display;
using Dental.VisLibPP.Application3D;
using static Dental.Utils.BusyMessage;
using PCollection = Dental.VisLibPP.Core.eDentalObject[];





namespace Dental.CAD.ViewModels;

public sealed class MeshEditorRegistrationViewModel : RegistrationViewModelBase
{
    #region Properties
    
    /// <summary>
    /// The placeholder slot that FetchElementsAsync inserts; selecting it means no object is
    /// chosen.
    /// </summary>
    public const int DefaultIndex = 0;
    
    public readonly ObservableCollection<FileListElement> Objects = new();

    /// <summary>
    /// Both indices share one change callback, so moving either one re-pairs the objects and clears
    /// the points.
    /// </summary>
    public readonly AsyncUIPropertyS<int> MovingIndex, FixedIndex;
    
    public readonly UIPropertyS<bool> CanStartOrAutoRegister;
    
    /// <summary>
    /// Keys for the two indices in the history parameters, which CollectOptionalParameters writes
    /// and RestoreToolStateAsync reads.
    /// </summary>
    private const string TagFixedIndex = "fixedindex", TagMovingIndex = "movingindex";

    #endregion

    #region Constructor
    
    /// <inheritdoc />
    public MeshEditorRegistrationViewModel() : this(CtorArgs.Default)
    {
    }
    

    /// <inheritdoc />
    public MeshEditorRegistrationViewModel(CtorArgs args) : base(args)
    {
        AffineAppMode = InAppModeOrDefault(EAppMode.EDT, EAppMode.NULL);
        
        BypassClickCheck = true;

        MovingIndex = new AsyncUIPropertyS<int>(UID(),
                                        Objects.GetCA(async (enforce, self) => await OnIndexChangedAsync()));
        
        Objects.BindIndexAndCollection(MovingIndex);

        FixedIndex = new AsyncUIPropertyS<int>(UID(),
                                        Objects.GetCA(async (enforce, self) => await OnIndexChangedAsync()));

        Objects.BindIndexAndCollection(FixedIndex);
        
        // True only when both indices point past the placeholder and differ; for example, f=2 and
        // m=1 give true, f=1 and m=1 give false, and f=0 gives false.
        ShowPair = new Property<bool>(AutoCompute.Get<bool, int, int>(FixedIndex, MovingIndex, (f, m) =>
        {
            // IDs identical should not happen
            
            if (f <= DefaultIndex || m <= DefaultIndex || f == m)
                return false;

            return true;
        }));

        // The aligned pair is shown only once a valid pair exists and registration has started.
        ShowAlignedPair = new UIPropertyS<bool>(UID(),
                                        UIAutoCompute.Get<bool, bool, bool>(ShowPair, Started, (a, b) => a && b));

        // A valid pair that is not yet shown aligned; this turns false once Started is set.
        CanStartOrAutoRegister = new UIPropertyS<bool>(UID(),
                                        UIAutoCompute.Get<bool, bool, bool>(ShowPair, ShowAlignedPair, (a, b) => a && !b));
    }

    #endregion

    #region Overrides

    /// <inheritdoc />
    public override void AfterInitialization()
    {
        base.AfterInitialization();

        GetNameAndIcon("SymbolImageRegistration");
    }

    /// <inheritdoc />
    protected override async Task InitializeAsync()
    {
        await base.InitializeAsync();

        await FetchElementsAsync();
    }
    
    /// <inheritdoc />
    public override async Task UninitializeAsync(bool cleanupVisualization)
    {
        // Restores the UI state before the list is cleared, while the current pair can still be
        // resolved.
        await RestoreUIStateAsync();
        
        Objects.UIClear();
        
        await base.UninitializeAsync(cleanupVisualization);
    }

    /// <inheritdoc />
    public override bool DelaySnapshotSaving => true;
    
    #endregion
    
    #region Helper

    private async Task FetchElementsAsync()
    {
        var slot0 = ConvertInputSlotH(0);

        var entries = slot0.Select(s => new FileListElement(s)).ToList();
        
        // The placeholder shifts every slot entry up by one, so slot entry k sits at index k+1.
        entries.Insert(0, FileListElement.Empty);

        Objects.UIClear();

        Objects.UIAddRange(entries);
        
        // Both indices go back to the placeholder, so no pair is active after a refetch.
        await MovingIndex.SetAsync(DefaultIndex,enforce: true);

        await FixedIndex.SetAsync(DefaultIndex,enforce: true);
    }

    private async Task OnIndexChangedAsync()
    {
        // Saves the caller's flag so that point removal adds no history, then restores the flag
        // instead of forcing it to false.
        var c = SkipHistoryGeneration;
        
        SkipHistoryGeneration = true;
        
        // The moving object becomes Dst and the fixed object becomes Src.
        Dst = GetMovingObject();
        
        Src = GetFixedObject();

        var shouldGenerateHistory = await RemoveAllPointsAsync();
        
        SkipHistoryGeneration = c;

        await SetUIStateAsync();

        // Only a change that actually removed points reaches the history step.
        if (shouldGenerateHistory)
        {
            await AddHistoryAsync(EReason.ChangedJaws);
        }
    }

    #endregion

    #region Overrides
    

    /// <inheritdoc />
    protected override eDentalObject GetMovingObject()
    {
        var i = MovingIndex.Value;
        
        // -1 and the placeholder both resolve to Null; any other index reads the list directly.
        return i switch
        {
            -1 or 0 => eDentalObject.Null,
            _ => Objects[i].ObjectHandle
        };
    }

    /// <inheritdoc />
    protected override eDentalObject GetFixedObject()
    {
        var i = FixedIndex.Value;
        
        return i switch
        {
            -1 or 0 => eDentalObject.Null,// when no element is selected: -1
        _ => Objects[i].ObjectHandle
        };
    }
    
    /// <inheritdoc />
    protected override ViewSettings GetFixedView()
    {
        // Once the aligned pair is shown, the fixed object uses the upper half view and otherwise
        // the global view.
        return ShowAlignedPair.Value 
            ? App.Current.D3DMain.UpperHalfView 
            : App.Current.D3DMain.GlobalView;
    }
    
    /// <inheritdoc />
    protected override eDentalObject GetUpperViewObject()
    {
        // The fixed object drives the upper view and the moving object drives the lower view.
        return GetFixedObject();
    }
    
    /// <inheritdoc />
    protected override eDentalObject GetLowerViewObject()
    {
        return GetMovingObject();
    }

    /// <inheritdoc />
    protected override IList<eDentalObject> GetObjects()
    {
        // Except drops the placeholder's Null handle and, being a set operation, also removes
        // duplicate handles.
        return Objects.Select(o => o.ObjectHandle).Except(new []{eDentalObject.Null}).ToList();
    }

    /// <inheritdoc />
    public override UIPropertyS<bool> ShowAlignedPair { get; }

    /// <inheritdoc />
    public override Property<bool> ShowPair { get; }

    /// <inheritdoc />
    protected override Task AddHistoryAsync(EReason reason)
    {
        // Adds an item only for FineAligned and only outside a restore, with history enabled and
        // not suppressed; any other reason, ChangedJaws included, returns a completed task.
        if (reason is EReason.FineAligned &&
            !IsRestoring && Operates &&
            !SkipHistoryGeneration && UseHistory && !StaticActivation)
        {
            Dictionary<string, object> parameters = new()
            {
                { TagFineAlignment, reason is EReason.FineAligned }
            };

            return History.HistoryManager.AddHistoryItemAsync(this,
                GetHistoryCode(reason),
                dict: parameters);
        }
        return Task.CompletedTask;
    }
    
    /// <inheritdoc />
    protected override async Task ResetObjectsPairAsync()
    {
        // Both selectors return to the placeholder, so both objects resolve to Null.
        await FixedIndex.SetAsync(0);

        await MovingIndex.SetAsync(0);
    }
    
    /// <inheritdoc />
    protected override Task FinalizeToolAsync()
    {
        return Task.CompletedTask;
    }
    
    /// <inheritdoc />
    public override string HelpID => "VM_MeshEditorRegistration";

    /// <inheritdoc />
    protected override void CollectOptionalParameters(Dictionary<string, object> parameters)
    {
        base.CollectOptionalParameters(parameters);
        
        // Records the list positions so that a restore after FetchElementsAsync can reselect the
        // same entries.
        parameters.AddOrReplaceNoCase(TagFixedIndex,FixedIndex.Value);
        parameters.AddOrReplaceNoCase(TagMovingIndex,MovingIndex.Value);
    }

    /// <inheritdoc />
    protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e)
    {
        if (!UseHistory)
            return;

        using (new RegionByResource("MessageStep_Registration_Restore", false))
        {
            // While this is true, AddHistoryAsync adds nothing, so replaying the selection creates
            // no new items.
            IsRestoring = true;
            
            await RemoveAllPointsAsync();

            await FetchElementsAsync();
            
            // A missing or unparsable value gives -1, which resolves to Null like the placeholder.
            e.ParseSafely(TagFixedIndex, out int i, -1, Conversions.AsInt);
            
            await FixedIndex.SetAsync(i);
            
            e.ParseSafely(TagMovingIndex, out i, -1, Conversions.AsInt);
            
            await MovingIndex.SetAsync(i);
            
            await base.RestoreToolStateAsync(e);

            IsRestoring = false;
        }
    }
    
    /// <inheritdoc />
    public override async Task OnStaticActivationAsync()
    {
        // Adds one to skip the placeholder; activation value 0 selects index 1, the first slot
        // entry, while the fixed side stays unselected.
        await MovingIndex.SetAsync(ActivationData.GetValueOrDefault() + 1,enforce: true);

        await FixedIndex.SetAsync(0,enforce: true);
    }
    
    #endregion
}
