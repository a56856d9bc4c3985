/*
 * Aligns the moving objects from input slot 1 to the reference objects in slot 0 with key-based
 * auto-alignment, and records the outcome in the "keyalignmentsuccess" condition field. When the
 * "meshesregisteredtogether" attribute is set, moving objects that are not jaws are merged into
 * one temporary object, which is passed to a single alignment of all moving objects and then
 * destroyed. Otherwise each moving object is aligned to the reference of its own jaw. The field
 * ends true only if every step reported success, while the method itself always returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CadTools = Dental.CAD.Tools.Tools;
using Dental.VisLibPP.Core;
using D = Dental.Utils;
using VL = Dental.VisLib;
using Dental.CAD.Manager;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Renderers;
using Dental.VisLib.Renderer;
using Dental.VisLib;
using Dental.CAD.History;
using Dental.Utils.Parameters;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP.XMLUtils;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.VisLib.Core;
using Dental.Utils.Controls;

namespace Dental.CAD.ViewModels
{
    public class KeyBasedAutoAlignViewModel : GenericToolViewModel
    {
        public KeyBasedAutoAlignViewModel(CtorArgs args) : base(args)
        {
        }

        // slot 0 = ref
        // slot 1 = syn

        protected override async Task<bool> ExecuteCoreAsync()
        {
            // Cleared first, so an early return or any failed step leaves the field false.
            DataManager.Instance.SetConditionField("keyalignmentsuccess", false);
            var refOs = ConvertInputSlot(0).ToArray();
            // With an empty reference slot or an empty moving slot there is nothing to align, and
            // the tool still reports completion.
            if (!refOs.Any()) return true;

            var movOs = ConvertInputSlot(1).ToArray();
            if (!movOs.Any()) return true;

            var together = VisLib.Core.StateMachine.Instance.TestAttribute("meshesregisteredtogether");
            var success = true;
            if (together)
            {
                eDentalObject refO = refOs.FirstOrDefault();
                var m = await VisLib.Core.Tools.CreateObjectAsync(eDentalObject.MODIFICATION_DATA_TYPE);

                var first = true;
                foreach (var o in movOs)
                {
                    // Lower and upper jaw objects are left out of the merged object but still go
                    // to the alignment call below.
                    if (o.IsLower() || o.IsUpper())
                    {
                        continue;
                    }
                    // The first kept object is copied into m and each later one is merged into m.
                    // For example, moving objects [lower, a, b] give: skip lower, copy a, add b.
                    if (first)
                    {
                        success &= await CadTools.Copy(new[] { o }, new[] { m }).WaitUntilFinishedAndReportStatusEx();
                    }
                    else
                    {
                        success &= await CadTools.AddMeshes(m, o, m).WaitUntilFinishedAndReportStatusEx();
                    }
                    first = false;
                }

                // A null alignment result counts as failure through GetValueOrDefault.
                success &= (await CadTools.KeyBasedAutoAlignment(movOs, refO, m).WaitUntilFinishedAndGetResult()).GetValueOrDefault();
                // Failing to destroy the temporary object also clears success.
                success &= await VisLib.Core.Tools.Destroy(new[] { m }).WaitUntilFinishedAndReportStatusEx();
            }
            else
            {
                foreach (var movO in movOs)
                {
                    // A lower moving object takes the first lower reference and an upper one takes
                    // the first upper reference. Any other object, or a jaw with no match, falls
                    // back to the first reference.
                    var refO = refOs.FirstOrDefault();
                    if (movO.IsLower()) refO = refOs.FirstOrDefault(o => o.IsLower());
                    if (movO.IsUpper()) refO = refOs.FirstOrDefault(o => o.IsUpper());
                    if (refO.IsNull()) refO = refOs.FirstOrDefault();

                    success &= (await CadTools.KeyBasedAutoAlignment(new[] { movO }, refO, movO).WaitUntilFinishedAndGetResult()).GetValueOrDefault();
                }
            }

            if (success)
            {
                DataManager.Instance.SetConditionField("keyalignmentsuccess", true);
            }

            // The result lives only in the condition field; returning true happens even after
            // failures.
            return true;
        }
    }
}
