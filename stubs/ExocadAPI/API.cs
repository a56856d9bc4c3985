// Stand-in for the ExocadAPI client library (dongle and portal licence client, not served).
// No dongle is reachable and the licence portal is not rebuilt: the stand-in finds no dongle and
// refuses every activation, so the licence checks built on it stay in force.
using System.Collections.Generic;
using ExocadAPI.Models;

namespace ExocadAPI
{
    public class API
    {
        private readonly string _exePath;
        private readonly string _id;
        private readonly string _secret;

        /// <summary>A client that talks to the dongle through the activator program at exePath.</summary>
        public API(string exePath)
        {
            _exePath = exePath;
        }

        /// <summary>A client that also signs in to the portal with the given credentials.</summary>
        public API(string id, string secret, string exePath)
        {
            _id = id;
            _secret = secret;
            _exePath = exePath;
        }

        /// <summary>No dongle is connected.</summary>
        public bool IsDongleConnected() => false;

        /// <summary>Null: no dongle to read a serial from.</summary>
        public string GetDongleSerial() => null;

        /// <summary>Null: no dongle to read information from.</summary>
        public string GetDongleInfoXML() => null;

        /// <summary>The modules stored on the dongle: none.</summary>
        public List<ModuleInfo> GetDongleModulesDirectly() => new();

        /// <summary>The modules the portal reports active for the dongle: none.</summary>
        public List<ExoPortalDongleModuleInfo> GetActiveModules() => new();

        /// <summary>The portal call is refused: null, which callers treat as a failed call.</summary>
        public ModuleActivationResult ActivateModule(int moduleId) => null;
    }
}
