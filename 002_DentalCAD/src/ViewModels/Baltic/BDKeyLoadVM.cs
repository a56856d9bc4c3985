/*
 * Loads the key mesh that matches the configured key size into each output of the tool. The size
 * comes from the settings, and the key library is loaded once before its entries are searched.
 * Each lower output gets the entry's lower-jaw file and each upper output gets the upper-jaw file,
 * placed by that jaw's occlusion matrix.
 */
using Dental.VisLibPP;
using Dental.CAD.Logic;
using Dental.CAD.LibraryReaders;
using Dental.CAD.Managing;
using Dental.CAD.Manager;
using Dental.VisLib.Managing;
using Dental.VisLibPP.Core;
using Dental.CAD.Tools;
using System;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace Dental.CAD.ViewModels.Baltic
{
    public class BDKeyLoadVM : GenericToolViewModel
    {
        public BDKeyLoadVM(CtorArgs args) : base(args)
        {
        }

        protected override async Task<bool> ExecuteCoreAsync()
        {
            string size = SettingsManager.Instance.KeySize;

            // A blank size setting means there is nothing to load, and it counts as success with
            // the outputs left untouched.
            if (string.IsNullOrWhiteSpace(size)) return true;

            BDKeysLPL lib = BDKeysLPL.Instance;

            await lib.LoadOnceAsync();

            // A null Config or AllItems gives null, the same as no match. The match ignores case,
            // so a setting of "m" finds an entry named "M".
            var bdKeyLibEntry = lib.Config?.AllItems?.FirstOrDefault(o => o.DisplayName.Equals(size, StringComparison.OrdinalIgnoreCase));

            if (null == bdKeyLibEntry) return true;

            bool result = true;

            foreach (var o in Outputs)
            {
                // An output moves on only if SetMesh returns non-null for its jaw. Any output that
                // is neither lower nor upper, or whose mesh fails to load, falls through to the
                // failure below.
                if (o.IsLower() && !(await Tools.Tools.SetMesh(bdKeyLibEntry.LibraryFolder, bdKeyLibEntry.LowerJawFilename, o, bdKeyLibEntry.InformationLowerJaw?.OcclusionPositionMatrix?.Matrix, Matrix4x4.Identity)).IsNull()) continue;
                if (o.IsUpper() && !(await Tools.Tools.SetMesh(bdKeyLibEntry.LibraryFolder, bdKeyLibEntry.UpperJawFilename, o, bdKeyLibEntry.InformationUpperJaw?.OcclusionPositionMatrix?.Matrix, Matrix4x4.Identity)).IsNull()) continue;

                // The first failing output stops the loop, so later outputs are not processed and
                // the result is false.
                result = false;
                break;
            }
            return result;
        }
    }
}
