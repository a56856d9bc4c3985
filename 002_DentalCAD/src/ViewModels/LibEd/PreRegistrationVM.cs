/*
 * Loads the project folder's mesh files into dental objects before registration: the combined jaw
 * scan, the upper and lower jaw scans and the upper and lower blanks each go into their own
 * object. Any failed load returns false at once, leaving earlier loads in place and the
 * registration attribute and antagonist condition unset; only a full pass sets both.
 */
using Dental.CAD.Manager;
using Dental.Utils.Core.IO;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.FileFormats;

using System.Linq;
using System.Threading.Tasks;

namespace Dental.CAD.ViewModels.LibEd
{ 
    public class PreRegistrationVM : GenericToolViewModel
    {
        public PreRegistrationVM(CtorArgs args) : base(args)
        {
        }
        protected override async Task<bool> ExecuteCoreAsync()
        {
            var path = DataStorage.ProjectFolder.Value;
            if (path == null) return false;

            var types = GeometryManager.EnumSupportedExtensions().ToArray();
            var files = await path.GetFilesAsync(FolderDepth.Shallow, types);

            foreach (var file in files)
            {
                // Checked first because this name also contains 'JawScan'; a failed load returns
                // false.
                if (file.Name.Contains("CombinedJawScan", System.StringComparison.OrdinalIgnoreCase))
                {
                    eDentalObject? o = await VisLib.Core.Tools.SetMesh(file, eDentalObject.aResetterAligned, false).WaitUntilFinishedAndGetResultEx();
                    if (o != null)
                        continue;

                    return false;
                }

                bool upper = file.Name.Contains("Upper", System.StringComparison.OrdinalIgnoreCase);
                bool lower = file.Name.Contains("Lower", System.StringComparison.OrdinalIgnoreCase);
                // Names containing both or neither of Upper and Lower are skipped.
                if (upper == lower)
                    continue;
                
                if (file.Name.Contains("JawScan", System.StringComparison.OrdinalIgnoreCase))
                {
                    eDentalObject? o = await VisLib.Core.Tools.SetMesh(file, upper ? eDentalObject.aScanUpperAligned : eDentalObject.aScanLowerAligned, false).WaitUntilFinishedAndGetResultEx();
                    if (o == null)
                        return false;
                }
                // Not an else: a name containing both 'JawScan' and '-blank' is loaded into both
                // objects.
                if (file.Name.Contains("-blank", System.StringComparison.OrdinalIgnoreCase))
                {
                    eDentalObject? o = await VisLib.Core.Tools.SetMesh(file, upper ? eDentalObject.blankUpperBackup : eDentalObject.blankLowerBackup, false).WaitUntilFinishedAndGetResultEx();
                    if (o == null)
                        return false;
                }
            }
            // Reached only when no load failed.
            StateMachine.Instance.AddAttribute("meshesregisteredtogether");

            DataManager.Instance.SetConditionField("antagonistlowerjaw", true);
            return true;
        }
    }
}
