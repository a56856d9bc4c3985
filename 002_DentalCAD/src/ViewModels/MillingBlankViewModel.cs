/*
 * Loads milling blanks for the upper and lower jaws as a tool action. ExecuteCoreAsync takes a key
 * from settings, or else from the selected teeth master stored as JSON in DataManager. It builds
 * candidate names from that key, asks Solbenor for upper and lower teeth masters, and loads or
 * replaces the blank for each jaw that qualifies. If a load fails, a message is shown, chosen by
 * the base configuration, and the method still returns true.
 */
using System.Threading.Tasks;
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Manager;
using Dental.CAD.Tools;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.Popups;
using Dental.VisLib.LibraryReaders;
using Dental.VisLib.LibraryReaders.Items;
using Dental.VisLib.Models;
using Dental.VisLibPP.Core;
using Newtonsoft.Json;

namespace Dental.CAD.ViewModels
{
    public class MillingBlankViewModel : GenericToolViewModel
    {
        public MillingBlankViewModel(CtorArgs args)
            : base(args)
        {
        }

        protected override async Task<bool> ExecuteCoreAsync()
        {
            string key = SettingsManager.Instance.SolbeNorelection;
            // A lone "-" in settings counts as no key, so the selected teeth master is used
            // instead.
            if (key?.Equals("-") == true)
                key = null;

            if(string.IsNullOrEmpty(key))
            {
                var jTeethMaster = DataManager.Instance.GetData(EDataManagerDataType.SelectedTeethMaster);
                // Missing data gives a null master and a null key. Nothing is loaded and the
                // method returns true.
                var master = string.IsNullOrEmpty(jTeethMaster) ? null : JsonConvert.DeserializeObject<TeethMasterModel>(jTeethMaster);
                key = master?.Key;
            }
            
            bool status = true;
            if (!string.IsNullOrWhiteSpace(key))
            {
                int idx = key.IndexOf('-');
                // Only the first hyphen splits the key. Key "A-B" gives BDLoad_XP_A, BDLoad_XP_B
                // and "A-B", while key "A" gives BDLoad_XP_A and "A". The array order sets the
                // lookup priority.
                var searchFor = idx == -1 ? new[] { "BDLoad_XP_" + key, key } : new[] { "BDLoad_XP_" + key.Substring(0, idx), "BDLoad_XP_" + key[(idx + 1)..], key };
                // A jaw counts as available when ExistsInSm reports false for its static
                // background standard object.
                bool hasUpper = !Dental.VisLib.Extensions.ExistsInSm(eDentalObject.JAW_UPPER_STATIC_BACKGROUND_STANDARD);
                bool hasLower = !Dental.VisLib.Extensions.ExistsInSm(eDentalObject.JAW_LOWER_STATIC_BACKGROUND_STANDARD);

                // An antagonist condition set for the opposite jaw excludes this jaw.
                bool upper = hasUpper && !DataManager.Instance.GetConditionValue("antagonistlowerjaw");
                bool lower = hasLower && !DataManager.Instance.GetConditionValue("antagonistupperjaw");
                if (upper || lower)
                {
                    Teethmaster teethMasterUpper = null;
                    Teethmaster teethMasterLower = null;
                    foreach(var s in searchFor)
                    {
                        var (u, l) = await Solbenor.GetTeethmasterAsync(s);

                        // Each candidate fills only a slot that is still empty, so earlier names
                        // win. The loop stops once both slots are filled, and either may stay null
                        // if no name matches.
                        teethMasterUpper = teethMasterUpper ?? u;
                        teethMasterLower = teethMasterLower ?? l;

                        if (teethMasterUpper != null && teethMasterLower != null)
                            break;
                    }

                    if (upper)
                    {
                        // The &= makes a failure of either jaw turn the status false.
                        status &= await Tools.Tools.LoadOrReplaceMillingBlankAsync(teethMasterUpper, true);
                    }

                    if (lower)
                    {
                        status &= await Tools.Tools.LoadOrReplaceMillingBlankAsync(teethMasterLower, false);
                    }

                    if (!status)
                    {
                        var core = BalticCore.Instance;
                        // Legacy means both jaws' base configuration is Undefined or NoSelection.
                        // This choice only selects which message is shown, and the key is inserted
                        // into it.
                        bool legacy = (core.UpperBaseConfiguration.Value == EBaseConfiguration.Undefined || core.UpperBaseConfiguration.Value == EBaseConfiguration.NoSelection)
                                        && (core.LowerBaseConfiguration.Value == EBaseConfiguration.Undefined || core.LowerBaseConfiguration.Value == EBaseConfiguration.NoSelection);
                        if(legacy)
                            await MessageBox.ShowOkAsync(Dental.Utils.Resources.GetString("TeethmasterLPLLegacy_Title"), Dental.Utils.Resources.GetString("TeethmasterLPLLegacy", key));
                        else
                            await MessageBox.ShowOkAsync(Dental.Utils.Resources.GetString("TeethmasterLPLNotFound_Title"), Dental.Utils.Resources.GetString("TeethmasterLPLNotFound", key));

                        // After the message, the failure is treated as handled and the action
                        // still reports success.
                        status = true;
                    }
                }
            }

            return status;
        }
    }
}
