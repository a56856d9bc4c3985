/*
 * Shared core contracts and value sets: an undo/redo provider whose state is held in observable
 * Property values and whose history is measured in UTC times, an application that exposes its main
 * WinUI window with its native handle, AppWindow and WindowId, and enums and string constants for
 * JSON apply scopes, contact kinds, order steps, project statuses and transfer direction.
 * ProjectStatus members carry StatusEnum attributes that give a display-text key and, on every
 * member but None, an image key.
 */
using Dental.Utils.MVVM.ManagedProperties;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using System;
using System.Threading.Tasks;
using Windows.System.Profile;

namespace Dental.Utils.Core
{
    /// <summary>
    /// CanUndo, CanRedo and both captions are Property values rather than plain bools or strings,
    /// so bound views can follow them as they change, while the undo and redo actions themselves
    /// are awaited.
    /// </summary>
    public interface IUndoRedoProvider
    {
        Property<bool> CanUndo { get; }
        Property<bool> CanRedo { get; }
        Property<string> UndoCaption { get; }
        Property<string> RedoCaption { get; }

        Task UndoAsync();
        Task RedoAsync();
        void CleanHistory();
        /// <summary>
        /// These timestamps, BalanceByTimeUTC and HasUnsavedHistory all take or return UTC times,
        /// so compare them only with UTC values.
        /// </summary>
        DateTime UndoTimestampUTC();
        DateTime RedoTimestampUTC();
        void BalanceByTimeUTC(DateTime start, DateTime end);

        bool IsHistoryAware { get; }
        Property<bool> NoHistoryEvents { get; }

        void CleanRedo();
        bool HasUnsavedHistory(DateTime stampUtc);
    }

    public interface IWindowedApplication
    {
        Window MainWindow { get; }
        /// <summary>
        /// The handle is an nint, so its width follows the process pointer size.
        /// </summary>
        nint WindowHandle { get; }
        AppWindow AppWindow { get; }
        WindowId WindowId { get; }

        void SetTitle(string t);

        HardwareToken HWToken { get; }

        void AcquireHWToken();
    }

    /// <summary>
    /// Each value is given explicitly, so reordering the members does not change their numbers.
    /// </summary>
    public enum JsonApplyType
    {
        Tooth = 0,
        UpperJaw = 1,
        LowerJaw = 2,
        BothJaws = 3,
        TwoSidedApplyHalf = 4,
        TwoSidedApplyWhole = 5,
    }

    public enum JsonContactType
    {
        User = 0,
        Group = 1,
    }

    public static class OrderStepNames
    {
        /// <summary>
        /// Each value equals its member name, and as a C# const it is copied into the code that
        /// uses it, so changing a value only reaches other assemblies once they are rebuilt.
        /// </summary>
        public const string None = "None";
        public const string Uploading = "Uploading";
        public const string ToConfirm = "ToConfirm";
        public const string Verification = "Verification";
        public const string Approved = "Approved";
        public const string Design = "Design";
        public const string InProgress = "InProgress";
        public const string InProduction = "InProduction";
        public const string QualityCheck = "QualityCheck";
        public const string ReadyDispatch = "ReadyDispatch";
        public const string InTransit = "InTransit";
        public const string Completed = "Completed";
        public const string Revision = "Revision";
        public const string Canceled = "Canceled";
    }

    public enum ProjectStatus
    {
        /// <summary>
        /// Four members use the image key "MI_Approved" (Approved, Canceled, Commisioned,
        /// Completed), every member from Created to VerifyPending uses "MI_Created", and None has
        /// no image key.
        /// </summary>
        [StatusEnum(DisplayTextKey = "none")]
        None = 0,
        [StatusEnum(DisplayTextKey = "approved", ImageKey = "MI_Approved")]
        Approved = 1,
        [StatusEnum(DisplayTextKey = "canceled", ImageKey = "MI_Approved")]
        Canceled = 2,
        [StatusEnum(DisplayTextKey = "comissioned", ImageKey = "MI_Approved")]
        Commisioned = 3,
        [StatusEnum(DisplayTextKey = "completed", ImageKey = "MI_Approved")]
        Completed = 4,
        [StatusEnum(DisplayTextKey = "created", ImageKey = "MI_Created")]
        Created = 5,
        [StatusEnum(DisplayTextKey = "designed", ImageKey = "MI_Created")]
        Designed = 6,
        [StatusEnum(DisplayTextKey = "hold", ImageKey = "MI_Created")]
        Hold = 7,
        [StatusEnum(DisplayTextKey = "inprogress", ImageKey = "MI_Created")]
        InProgress = 8,
        [StatusEnum(DisplayTextKey = "intransit", ImageKey = "MI_Created")]
        InTransit = 9,
        [StatusEnum(DisplayTextKey = "manufacturing", ImageKey = "MI_Created")]
        Manufacturing = 10,
        [StatusEnum(DisplayTextKey = "qualitycontrol", ImageKey = "MI_Created")]
        QualityControl = 11,
        [StatusEnum(DisplayTextKey = "readyfordispatch", ImageKey = "MI_Created")]
        ReadyForDispatch = 12,
        [StatusEnum(DisplayTextKey = "reconfirm", ImageKey = "MI_Created")]
        Reconfirm = 13,
        [StatusEnum(DisplayTextKey = "revision", ImageKey = "MI_Created")]
        Revsision = 14,
        [StatusEnum(DisplayTextKey = "scanned", ImageKey = "MI_Created")]
        Scanned = 15,
        [StatusEnum(DisplayTextKey = "shipping", ImageKey = "MI_Created")]
        Shipping = 16,
        [StatusEnum(DisplayTextKey = "specified", ImageKey = "MI_Created")]
        Specified = 17,
        [StatusEnum(DisplayTextKey = "verfiypending", ImageKey = "MI_Created")]
        VerifyPending = 18,
    }

    [Flags]
    public enum TransferMode
    {
        /// <summary>
        /// Undefined is -1, which sets every bit, so a bitwise test for Upload or Download also
        /// succeeds on it; Upload | Download gives 3.
        /// </summary>
        Undefined = -1,
        None = 0,
        Upload = 1,
        Download = 2,
    }
}
