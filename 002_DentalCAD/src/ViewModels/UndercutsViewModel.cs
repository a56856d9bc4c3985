using System.Globalization;
using System.Numerics;

using Dental.CAD.History;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.CAD.Tools;

using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;

using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;

using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.XMLUtils;
using static Dental.Utils.BusyMessage;


namespace Dental.CAD.ViewModels;

/// <summary>
/// This class is used for the undercuts tool.
/// </summary>
public class UndercutsViewModel : ToolViewModelBase
{
    #region Types

    public const string TagUndercutsAngle = "@Undercuts_Angle";
    public const string TagUndercutsAllowUndercutsUpTo = "@Undercuts_AllowUndercutsUpTo";

    #endregion Types

    #region Fields

    // Parameters
    private readonly Dental.Utils.Parameters.SingleRangeParameter _angleParameter;
    private readonly Dental.Utils.Parameters.SingleRangeParameter _retentionParameter;

    // Managed properties
    private readonly Property<Vector3> InsertionDirection = new(new PropertyCA<Vector3>(static (value, self) => value.IsZero() ? self.ReadonlyValue : value, default));
    public UIPropertyS<bool> CanRemoveUndercuts;

    private uint _textureID;

    #endregion Fields

    #region Internal

    public const string TagInsertionDirection = "insertiondirection";

    /// <summary>
    /// Gets the name of the grant attribute.
    /// </summary>
    /// <returns>The name of the grant.</returns>
    protected virtual string GrantAttribute()
    {
        // Store the attribute name in a local variable
        const string attributeName = "Undercut";

        // Return the attribute name
        return attributeName;
    }

    #endregion Internal

    #region CTORs

    /// <summary>
    /// Constructor, which initializes a new runtime instance of the <see cref="UndercutsViewModel" /> class.
    /// </summary>
    public UndercutsViewModel() : this(CtorArgs.Default) { }

    /// <summary>
    /// Constructor, which initializes a new runtime instance of the <see cref="UndercutsViewModel" /> class.
    /// </summary>
    public UndercutsViewModel(CtorArgs args) : base(args)
    {
        // ValueChanged-Eventhandler
        Dental.Utils.Core.Async.AsyncEventHandler<Dental.Utils.Parameters.IValueParameter>.TargetDelegate async_valueChanged
            = async (s) =>
            {
                // We explictly ignore when hold = true
                if (s.Hold || HistoryManager.Instance.IsRestoring)
                    return;

                // Calculated undercuts
                bool result = await CalculateUndercuts();

                // Were at least partly hold undercuts calculated?
                if (result)
                {
                    // Complements history list
                    await AddHistoryEntryIdentifyUndercutsAsync();
                }
            };

        // Angle Parameter
        SettingsManager settingsManager = SettingsManager.Instance;
        NumericParameter numericAngle = settingsManager.GetNumericParameter(ENumericParameterEnum.Undercuts_Angle, this);
        // Angle range is -20 to 20 degrees, with a default of -10 and a step of 1.
        _angleParameter = new SingleRangeParameter(DefaultPrefix(args) + TagUndercutsAngle, numericAngle, -20f, 20f, -10f, 1f)
        {
            Unit = Resources.GetString("Unit_DEG"),
        };
        _angleParameter.ValueChangedAsync.Add(async_valueChanged);
        RegisterParameter(_angleParameter, true);

        // Retention Parameter
        NumericParameter numericRetention = settingsManager.GetNumericParameter(ENumericParameterEnum.Undercuts_Undercut, this);
        // The allowed undercut depth ranges from 0 to 1 mm, with a default of 0.1 and a step of
        // 0.1.
        _retentionParameter = new SingleRangeParameter(DefaultPrefix(args) + TagUndercutsAllowUndercutsUpTo, numericRetention, 0f, 1f, 0.1f, 0.1f)
        {
            Unit = Resources.GetString("Unit_MM"),
        };
        _retentionParameter.ValueChangedAsync.Add(async_valueChanged);
        RegisterParameter(_retentionParameter, true);

        // Managed properties
        CanRemoveUndercuts = new(UID(nameof(CanRemoveUndercuts)), null);

        // Commands
        ApplyCommand = new AsyncRelayCommand(RCCA(nameof(ApplyCommand)), null, this.ApplyImplAsync);
        // The command is enabled only while CanRemoveUndercuts is true, which is after a
        // calculation that returned false.
        RemoveUndercutsCommand = new AsyncRelayCommand(RCCA(nameof(RemoveUndercutsCommand)), new(true, CanRemoveUndercuts), this.RemoveUndercutsAsync);
    }

    #endregion CTORs

    #region Initialization

    protected override async Task InitializeAsync()
    {
        // Base call
        await base.InitializeAsync();

        // Initialcheck relevant commands for running tasks
        CanRemoveUndercuts.Set(false);
        // Starts from the jaw-dependent default so that a zero direction is never used before the
        // first restore.
        InsertionDirection.Set(DefaultInsertionDirection);

        DerivePreferredViewFromReference(false);
    }

    /// <summary>
    /// Points along +Z for an upper-jaw input and along -Z otherwise. It is also used as the
    /// fallback whenever a zero or unparsable direction is restored, and it resets the arrow when
    /// the tool is hidden.
    /// </summary>
    private Vector3 DefaultInsertionDirection
        => Vector3.UnitZ * (GetInputSlotItem(0).IsUpper() ? 1 : -1);

    #endregion Initialization

    #region Bindings

    /// <summary>
    /// Gets the identify undercuts command to manage item.
    /// </summary>
    /// <returns>The identify undercuts command to manage item.</returns>
    public IRelayCommand ApplyCommand { get; private set; }

    /// <summary>
    /// Gets the remove undercuts command to manage item.
    /// </summary>
    /// <returns>The remove undercuts command to manage item.</returns>
    public IRelayCommand RemoveUndercutsCommand { get; private set; }

    #endregion Bindings

    #region Public Methods

    /// <summary>
    /// Calculates undercuts.
    /// </summary>
    /// <returns>True if the calculation delivered a result.</returns>
    private async Task<bool> CalculateUndercuts()
    {
        // Identify undercuts
        eDentalObject o = GetInputSlotItem(0);     // Model instance

        // Remove attribute information
        string attr = GrantAttribute();
        // The grant attribute is dropped before the calculation starts. The existence condition
        // from OnInputsChange therefore fails until the calculation succeeds again.
        Dental.VisLib.Core.StateMachine.Instance.GetHandleExOf(o)?.RemoveAttribute(attr);

        // Calculate undercuts
        using RegionByResource busyMessage = new("MessageCalcUndercuts");
        var task = Tools.Tools.CalculateUndercuts(o, InsertionDirection.Value, _angleParameter.Value, _retentionParameter.Value, _textureID);
        bool? success = await task.WaitUntilFinishedAndGetResult();
        if (success.HasValue)
        {
            CanRemoveUndercuts.Set(!success.Value);
            // On a successful calculation removal is not offered and the grant attribute is added
            // back. On a false result removal becomes possible. A null result leaves the button
            // state unchanged.
            if (success.Value)
                Dental.VisLib.Core.StateMachine.Instance.GetHandleExOf(o)?.AddAttribute(attr);
        }
        // A false result still counts as a calculation, so callers add a history entry unless the
        // result is null.
        return success.HasValue;
    }

    /// <summary>
    /// Removes the undercuts.
    /// </summary>
    /// <returns>The task result contains the remove undercuts.</returns>
    private async Task RemoveUndercutsAsync()
    {
        // Identify undercuts
        eDentalObject o = GetInputSlotItem(0);     // Model instance

        // Remove attribute information
        string attr = GrantAttribute();
        // The attribute is removed before removal runs, so if removal fails the model is left
        // without the grant the step's condition checks for.
        Dental.VisLib.Core.StateMachine.Instance.GetHandleExOf(o)?.RemoveAttribute(attr);

        // Remove undercuts
        using RegionByResource busyMessage = new("MessageRemoveUndercuts");
        var task = Tools.Tools.RemoveUndercuts(o, InsertionDirection.Value, _angleParameter.Value, _retentionParameter.Value);
        bool success = await task.WaitUntilFinishedAndReportStatus(null);
        CanRemoveUndercuts.Set(!success);
        if (success)
            Dental.VisLib.Core.StateMachine.Instance.GetHandleExOf(o)?.AddAttribute(attr);

        // Add History
        if (success)
            await AddHistoryEntryRemoveUndercutsAsync();
    }

    /// <summary>
    /// Applies.
    /// </summary>
    /// <returns>The task result contains the apply.</returns>
    private async Task ApplyImplAsync()
    {
        // Take the insertion direction from the arrow renderer
        var r = App.Current.D3DMain.GetRenderer<UndercutsArrowRenderer>(eToolObject.UndercutsArrow);
        // SetInsertionDirection is called with no argument here and its result is taken as the new
        // direction. If no arrow renderer exists, the current direction is kept.
        InsertionDirection.Set(r?.SetInsertionDirection() ?? InsertionDirection.Value);

        // Identify undercuts
        if (await CalculateUndercuts())
        {
            // Add history item
            await AddHistoryEntryIdentifyUndercutsAsync(true);
        }
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Writes the parameters.
    /// </summary>
    private void WriteParameters()
    {
        // Write parameters
        Vector3 v = InsertionDirection.Value;
        // The components are written with the invariant culture and up to four decimals, space
        // separated. For example, (0, 0.70711, -0.70711) becomes "0 0.7071 -0.7071", which keeps
        // the decimal point independent of the user's locale.
        string insertionDirection = v.X.ToString("0.####", CultureInfo.InvariantCulture) + " " +
                                        v.Y.ToString("0.####", CultureInfo.InvariantCulture) + " " +
                                        v.Z.ToString("0.####", CultureInfo.InvariantCulture);

        eDentalObject? reference = GetReference();
        // Each value goes to either the upper-jaw or the lower-jaw key, depending on the reference
        // object.
        DataManager.Instance.AddData(reference, EDataManagerDataType.Undercuts_Angle_UpperJaw, EDataManagerDataType.Undercuts_Angle_LowerJaw, _angleParameter.Value);
        DataManager.Instance.AddData(reference, EDataManagerDataType.Undercuts_Undercut_UpperJaw, EDataManagerDataType.Undercuts_Undercut_LowerJaw, _retentionParameter.Value);
        DataManager.Instance.AddData(reference, EDataManagerDataType.InsertionDirection_UpperJaw, EDataManagerDataType.InsertionDirection_LowerJaw, insertionDirection);
    }

    /// <summary>
    /// Adds the history entry identify undercuts.
    /// This method adds a history entry for identifying undercuts.
    /// </summary>
    private async Task AddHistoryEntryIdentifyUndercutsAsync(bool insertionDirectionChanged = false)
    {
        // Add History
        List<float> values = new() { _angleParameter.Value, _retentionParameter.Value };
        string message = insertionDirectionChanged ? "HistoryItem_SetInsertionDirection".FormatResourceStringWithValues(values, null) : "HistoryItem_Identify_Undercuts".FormatResourceStringWithValues(values, null);
        await HistoryManager.AddHistoryItemAsync(this, message);
    }

    /// <summary>
    /// Adds a history entry to remove undercuts.
    /// </summary>
    private async Task AddHistoryEntryRemoveUndercutsAsync()
    {
        // Add History
        await HistoryManager.AddHistoryItemAsync(this, "HistoryItem_Remove_Undercuts");
    }

    #endregion Private Methods

    #region IViewModel

    /// <summary>
    /// This method is called from the parent view when the visibility changes for this viewmodel.
    /// </summary>
    /// <param name="show">Indicates whether the view model is shown.</param>
    /// <returns>A representing the asynchronous operation.</returns>
    public override async Task OnVisibilityChanged(bool show)
    {
        // Call base
        await base.OnVisibilityChanged(show);

        // Notify the renderer (insertion direction can change interactively)
        var r = App.Current.D3DMain.GetRenderer<UndercutsArrowRenderer>(eToolObject.UndercutsArrow);
        if (r != null)
        {
            if (show)
            {
                // The handler is subscribed only while the tool is visible, so a hidden tool never
                // reacts to arrow drags.
                r.InsertionDirectionChanged.Add(this.OnInteractiveChange);
            }
            else
            {
                r.InsertionDirectionChanged.Remove(this.OnInteractiveChange);
                // After unsubscribing, the arrow is reset to the default direction so the next
                // display starts from it. The direction stored in this view model is left
                // unchanged.
                r.SetInsertionDirection(DefaultInsertionDirection);
            }
        }

        // Load the color palette texture
        if (show)
        {
            // The palette is loaded once and cached by the texture manager. Its id is passed to
            // every undercut calculation while the tool is shown.
            uint[] ret = await App.Current.D3DMain.TextureManager.LoadOnceAndGetAsync("AppResources\\icons\\ucutcolors.png".PrependIfNotRooted());
            _textureID = ret.ToSingleId();
        }

        // Tool hidden, we can release the palette again
        else
        {
            // The legend texture is cleared before the palette is disposed, so the renderer no
            // longer points at the freed texture id.
            App.Current.D3DMain.ColorLegendTextureID = 0;
            App.Current.D3DMain.TextureManager.DeleteAndDispose(ref _textureID);
        }
    }

    /// <summary>
    /// Executes the core asynchronously.
    /// </summary>
    /// <returns>The task result contains the execute core.</returns>
    protected override Task<bool> ExecuteCoreAsync()
    {
        // Write parameters
        WriteParameters();

        // Base call
        return base.ExecuteCoreAsync();
    }

    protected override void OnInputsChange()
    {
        // Call base
        base.OnInputsChange();

        // Delete all conditions from inputs
        ClearConditions();

        eDentalObject inArg1 = GetInputSlotItem(0);        // Model instance

        // Add new ones
        AddCondition(Dental.VisLib.Core.StateMachine.Instance.GetExistenceProperty(inArg1, GrantAttribute()));
    }

    #endregion IViewModel

    /// <summary>
    /// This is called by the arrow renderer while the tool is shown. A history entry is always
    /// added, even when the calculation returns no result.
    /// </summary>
    private async Task OnInteractiveChange(Vector3 newDirection)
    {
        InsertionDirection.Set(newDirection);
        await CalculateUndercuts();
        await AddHistoryEntryIdentifyUndercutsAsync(true);
    }

    #region IToolViewModel

    /// <summary>
    /// Gets the items of the object
    /// </summary>
    /// <param name="o">The tool object to get</param>
    /// <returns>The styles of the items to create</returns>
    public override Style GetStyle(eToolObject o)
    {
        return o switch
        {
            eToolObject.UndercutsArrow => new Style { CanGrab = true, Reference = GetReference() },
            _ => base.GetStyle(o),
        };
    }

    protected override void CollectOptionalParameters(Dictionary<string, object> parameters)
    {
        base.CollectOptionalParameters(parameters);
        // Update insertion direction parameter
        parameters.AddOrReplaceNoCase(TagInsertionDirection, InsertionDirection.Value);
    }

    protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e)
    {
        // Optional data of the restored state
        var processed = e?.OptionalData;

        // A missing or unparsable value falls back to the default direction. The zero check below
        // also catches a value that parses as the zero vector.
        e.ParseSafely(TagInsertionDirection, out Vector3 insertionDirection, DefaultInsertionDirection, v => v.ParseVector3WithoutCulture());

        if (insertionDirection.IsZero())
            insertionDirection = DefaultInsertionDirection;

        // Update insertion direction
        InsertionDirection.Set(insertionDirection);

        // Notify the renderer (insertion direction can change interactively)
        var r = App.Current.D3DMain.GetRenderer<UndercutsArrowRenderer>(eToolObject.UndercutsArrow);
        if (r != null)
        {
            // The arrow renderer may adjust the direction it is given, so its returned value
            // becomes the stored direction.
            InsertionDirection.Set(r.SetInsertionDirection(InsertionDirection.Value));
        }

        // Recalculation only happens when the restored message carries optional data. Without it,
        // the direction is set but the colouring is not refreshed.
        if (processed != null)
        {
            await CalculateUndercuts();
        }

        // This waits for queued background work, so the restore is complete before the method
        // returns.
        await ParallelAsyncTaskDispatcher.Instance.WaitUntilCompletedAsync();
    }

    #endregion IToolViewModel
}
