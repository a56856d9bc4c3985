/*
 * Carries a machine identity: machine name and system ID as managed properties, plus a hardware ID
 * map whose setter goes through Set for change notification. The static JSON returns null for null
 * or blank input and otherwise deserializes. The instance methods produce either the whole object
 * or a one-field JSON fragment.
 */
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dental.Utils.Portal;

public class MachineKey : MVVM.PropertyChangedBase
{
    private Dictionary<ushort, List<ushort>> _hardwareID;

    [JsonProperty]
    public UIPropertyC<string> MachineName { get; }

    [JsonProperty]
    public UIPropertyC<string> SystemID { get; }
    public Dictionary<ushort, List<ushort>> HardwareID { get => _hardwareID; set => Set(ref _hardwareID, value); }

    public MachineKey()
    {
        MachineName = new UIPropertyC<string>(UID(nameof(MachineName)));
        SystemID = new UIPropertyC<string>(UID(nameof(SystemID)));
    }

    public static MachineKey JSON(string machineKey)
    {
        if (!string.IsNullOrWhiteSpace(machineKey))
        {
            return JsonConvert.DeserializeObject<MachineKey>(machineKey);
        }
        else
        {
            return null;
        }
    }

    public string JSON() => JsonConvert.SerializeObject(this);

    public string JSONSystemID() => "{\"" + $"{SystemID.PropertyName}" + "\":\"" + $"{SystemID.Value}" + "\"}";

    /// <summary>
    /// The anonymous object makes the output a single "HardwareID" key wrapping the map.
    /// </summary>
    public string JSONHardwareID() => JsonConvert.SerializeObject(new { HardwareID });
}
