// Stand-in for the ExocadAPI client library (not served): the result types the code reads.
namespace ExocadAPI.Models
{
    /// <summary>A module as stored on the dongle.</summary>
    public class ModuleInfo
    {
        public int ModuleId { get; set; }
        public string ModuleName { get; set; }
    }

    /// <summary>A module as the portal lists it for a dongle; the ID comes as text.</summary>
    public class ExoPortalDongleModuleInfo
    {
        public string ModuleId { get; set; }
        public string ModuleName { get; set; }
    }

    /// <summary>The portal's answer to an activation: an HTTP-like status and the activation data.</summary>
    public class ModuleActivationResult
    {
        public int Status { get; set; }
        public ModuleActivationData Data { get; set; }
    }

    public class ModuleActivationData
    {
        public string ID { get; set; }
    }
}
