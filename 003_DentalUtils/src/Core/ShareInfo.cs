using System;
using System.Text.Json;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;

namespace Dental.Utils.Core;

/// <summary>
/// Sharing state of a project. Sender, CheckedOutByID, FileRevision and Status are serialized; the
/// other flags are runtime-only.
/// </summary>
public class ShareInfo : PropertyChangedBase
{
    /// <summary>
    /// The optionnal sender of the project.
    /// </summary>
    [JsonProperty]
    public readonly UIPropertyS<Guid> Sender;

    /// <summary>
    /// Who has check out the project.
    /// </summary>
    [JsonProperty]
    public readonly UIPropertyS<Guid> CheckedOutByID;

    [JsonProperty]
    public readonly UIPropertyS<int> FileRevision;

    /// <summary>
    /// <c>true</c> if other users have uploaded a project after the creator has checked his out.
    /// </summary>
    [JsonIgnore]
    public readonly UIPropertyS<bool> NewerVersion;

    [JsonIgnore]
    public readonly UIPropertyS<bool> IsCheckedOut;

    [JsonIgnore]
    public readonly UIPropertyS<bool> CanWrite;

    public ShareInfo()
    {
        // Guid.Empty stands for "no sender" and "not checked out".
        NewerVersion = new(UID("NewerVersion"));
        Sender = new(UID("Sender"), new UIPropertyCA<Guid>(null, Guid.Empty));
        CheckedOutByID = new(UID("CheckedOutByID"), new UIPropertyCA<Guid>(null, Guid.Empty));
        // Derived from CheckedOutByID, so it follows that value automatically and is never set
        // directly.
        IsCheckedOut = new(UID("IsCheckedOut"),
            UIAutoCompute.Get(CheckedOutByID, checkedOutByID =>
                    checkedOutByID != Guid.Empty));
        FileRevision = new(UID("FileRevision"));
        CanWrite = new(UID("CanWrite"));
    }

    private ProjectStatus _status = ProjectStatus.Created;

    /// <summary>
    /// Written as the enum name rather than its number, so renaming a ProjectStatus member changes
    /// stored data.
    /// </summary>
    [JsonProperty]
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public ProjectStatus Status
    {
        get => _status;
        set => Set(ref _status, value);
    }
}
