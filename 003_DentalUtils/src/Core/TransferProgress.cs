/*
 * Holds observable progress state for a project upload or download and derives the display text
 * from it. The constructor assigns the input properties Mode, CustomProgressMessage, GroupPosition
 * and QueueLength before the computed ProgressMessage and FileProgressMessage, which read them. It
 * also assigns ProgressMessage before FileProgressMessage, which reads it.
 */
using Dental.Utils.Models;
using Newtonsoft.Json;
using System;
using System.Text;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Core;

public class TransferProgress : NotificationBaseModel
{
    [JsonIgnore]
    public UIPropertyS<TransferMode> Mode;

    public TransferProgress()
    {
        ProjectName = new();
        ProjectId = new();
        Mode = new(UID("Mode"));
        IsFinished =
            new(UID("IsFinished"),
                new UIPropertyCA<bool>((value, self) =>
                {
                    if (value)
                        Mode.Set(TransferMode.None);

                    return value;
                }, true));

        // The cast truncates toward zero rather than rounding, so 42.9 is stored as 42.
        float ValidatePercentComplete(float value, PropertyBase<float> self) =>
            (int)value;

        string ComputeProgressMessage(string customProgressMessage,
            TransferMode mode)
        {
            // A non-blank custom message overrides the mode text, and a whitespace-only message
            // counts as blank.
            if (!string.IsNullOrWhiteSpace(customProgressMessage))
                return customProgressMessage;

            return mode switch
            {
                TransferMode.Upload => Resources.GetString("Project_Upload"),
                TransferMode.Download => Resources.GetString("Project_Download"),
                _ => "No mode"
            };
        }

        string ComputeFileProgressMessage(string progressMessage, int groupPosition,
            int queueLength)
        {
            // With ProgressMessage "Sending", GroupPosition 3 and QueueLength 10, this gives
            // "Sending | 3/10 " followed by the localized Files text.
            return $"{progressMessage} | {groupPosition}/{queueLength} {Resources.GetString("Files")}";
        }

        PercentComplete = new(UID("PercentComplete"),
            new UIPropertyCA<float>(
                ValidatePercentComplete));

        GroupPosition = new(UID("GroupPosition"));
        QueueLength = new(UID("QueueLength"));

        CustomProgressMessage = new(UID("CustomProgressMessage"));

        ProgressMessage = new(UID("ProgressMessage"),
            UIAutoCompute.Get(CustomProgressMessage, Mode, ComputeProgressMessage));

        FileProgressMessage = new(UID("FileProgressMessage"),
            UIAutoCompute.Get(ProgressMessage, GroupPosition, QueueLength,
                ComputeFileProgressMessage));
    }

    [JsonIgnore]
    public UIPropertyS<bool> IsFinished { get; }

    [JsonIgnore]
    public UIPropertyS<float> PercentComplete { get; }

    [JsonIgnore]
    public UIPropertyS<int> GroupPosition { get; }

    [JsonIgnore]
    public UIPropertyS<int> QueueLength { get; }

    [JsonIgnore]
    public Property<string> ProjectName { get; }

    public Property<Guid> ProjectId { get; }

    [JsonIgnore]
    public UIPropertyC<string> CustomProgressMessage { get; }

    [JsonIgnore]
    public UIPropertyC<string> ProgressMessage { get; }

    [JsonIgnore]
    public UIPropertyC<string> FileProgressMessage { get; }
}
