/*
 * Builds the per-jaw orientation matrices used by an export, and writes a construction info file
 * for an export's file list. BalticExportOrientation tries four strategies in a fixed order:
 * matrices stored in the CAM profile, compensation for blanks, alignment to scans, and internal
 * printing or OKET. It takes the first one that is selected and whose anchor transforms resolve,
 * and returns null otherwise. In the profile, scan and printing strategies the last two returned
 * matrices are each jaw's anchor transform multiplied by its first two. WriteConstructionInfoFile
 * works out a project name from the current application state and writes only when that name is
 * not blank.
 */
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Models;
using Dental.CAD.ViewModels;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.FileFormats;
using static Dental.Utils.Resources;

namespace Dental.CAD.Tools
{
    public static partial class Tools
    {
        /// <summary>
        /// The order of the checks decides the result: a profile holding any matrix returns before
        /// its ToBlanks, ToScans or printing flags are looked at. A strategy whose anchor transform
        /// comes back null falls through to the next check. teeth and upper affect only the blanks
        /// strategy.
        /// </summary>
        private static async Task<OrientationInfo?> BalticExportOrientation(
            ExportContext ctx,
            Guid cfg,
            bool teeth,
            bool upper)
        {
            // When cam is null, every later cam?. test is false, so only comparisons of cfg with
            // the view model's fixed ids can select a strategy.
            var cam = BalticExportViewModel.GetCAM(cfg);
            if (cam is not null)
            {
                var upper_acp = eDentalObject.AnatomUpper;
                var lower_acp = eDentalObject.AnatomLower;

                // A jaw that is an antagonist gets the identity instead of its scene transform.
                // GetTotalTransformAsync yields a nullable matrix, which the null checks below
                // depend on.
                var upper_acp_anchor_mx = ctx.U.IsNotAntagonist
                    ? await VisLib.Core.Tools.GetTotalTransformAsync(upper_acp)
                    : Matrix4x4.Identity;
                var lower_acp_anchor_mx = ctx.L.IsNotAntagonist
                    ? await VisLib.Core.Tools.GetTotalTransformAsync(lower_acp)
                    : Matrix4x4.Identity;

                var upper_new_mx = cam.MatrixU?.Matrix.ToArray();
                var lower_new_mx = cam.MatrixL?.Matrix.ToArray();

                // Proceeds when at least one profile matrix exists; ToMatrixOrIdentity turns the
                // other, possibly null array into the identity.
                if ((lower_new_mx ?? upper_new_mx) is not null
                    && upper_acp_anchor_mx is not null
                    && lower_acp_anchor_mx is not null)
                {
                    var upper_orient_matrix = ToMatrixOrIdentity(upper_new_mx);
                    var lower_orient_matrix = ToMatrixOrIdentity(lower_new_mx);

                    // System.Numerics uses row vectors, so anchor * orient applies the anchor
                    // transform first and the orientation second.
                    return new(
                        upper_orient_matrix, lower_orient_matrix,
                        upper_acp_anchor_mx.Value * upper_orient_matrix,
                        lower_acp_anchor_mx.Value * lower_orient_matrix);
                }
                else
                {
                    upper_new_mx = null;
                    lower_new_mx = null;
                }
            }

            // Also reached when a profile exists but has no matrices or an anchor could not be
            // resolved.
            if (cfg == BalticExportViewModel.ToBlanks || cam?.ToBlanks == true)
            {
                var upper_static = eDentalObject.AnatomUpper;
                var lower_static = eDentalObject.AnatomLower;

                // Inverting the total transform maps the static anatomy back into its own local
                // frame. The result stays null when the transform is unavailable.
                var upper_static_anchor_inv = ctx.U.IsNotAntagonist
                    ? (await VisLib.Core.Tools.GetTotalTransformAsync(upper_static))?.GetInverted()
                    : Matrix4x4.Identity;

                var lower_static_anchor_inv = ctx.L.IsNotAntagonist
                    ? (await VisLib.Core.Tools.GetTotalTransformAsync(lower_static))?.GetInverted()
                    : Matrix4x4.Identity;

                var compensation_upper_mx = Matrix4x4.Identity;
                var compensation_lower_mx = Matrix4x4.Identity;

                if (upper_static_anchor_inv is not null
                    && lower_static_anchor_inv is not null)
                {
                    // Because && binds tighter than ||, each line is one case: a printed or
                    // generic milled base when exporting a base, or milled teeth when exporting
                    // teeth, each for the jaw chosen by upper. Compensation is still computed for
                    // both jaws.
                    if (BalticCore.Instance.UpperBaseConfiguration.Value == EBaseConfiguration.Printed && !teeth && upper
                        || BalticCore.Instance.LowerBaseConfiguration.Value == EBaseConfiguration.Printed && !teeth && !upper
                        || BalticCore.Instance.UpperBaseConfiguration.Value == EBaseConfiguration.MilledGeneric && !teeth && upper
                        || BalticCore.Instance.LowerBaseConfiguration.Value == EBaseConfiguration.MilledGeneric && !teeth && !upper
                        || BalticCore.Instance.UpperTeethConfiguration.Value == ETeethConfiguration.Milled && teeth && upper
                        || BalticCore.Instance.LowerTeethConfiguration.Value == ETeethConfiguration.Milled && teeth && !upper)
                    {
                        // Stays an empty geometry for an antagonist or when no mesh comes back,
                        // and its bounding box then drives the translation below.
                        var upper_geom = new Geometry(string.Empty, false);
                        if (ctx.U.IsNotAntagonist)
                        {
                            var visMesh = await VisLib.Core.Tools.GetMesh(upper_static).WaitUntilFinishedAndGetResult();
                            upper_geom = visMesh?.AsGeometry() ?? upper_geom;
                        }
                        var lower_geom = new Geometry(string.Empty, false);
                        if (ctx.L.IsNotAntagonist)
                        {
                            var visMesh = await VisLib.Core.Tools.GetMesh(lower_static).WaitUntilFinishedAndGetResult();
                            lower_geom = visMesh?.AsGeometry() ?? lower_geom;
                        }

                        // Applied before the bounding box is read, so that center and size are
                        // measured in the jaw's local frame.
                        upper_geom.Transform(upper_static_anchor_inv.Value);
                        lower_geom.Transform(lower_static_anchor_inv.Value);

                        // Despite the name, this is the bounding-box center, not its minimum
                        // corner.
                        var minU = upper_geom.BBCenter;
                        var sizeU = upper_geom.BBSize;

                        var minL = lower_geom.BBCenter;
                        var sizeL = lower_geom.BBSize;

                        // Moves the box center to the origin, flips the upper jaw 180° about X,
                        // turns it 90° about Z and lifts it by half its height minus 6. For
                        // sizeU.Z = 20 the final lift is 20/2 − 6 = 4.
                        compensation_upper_mx = Matrix4x4.CreateTranslation(-minU)
                            * Matrix4x4.CreateRotationX((float)Math.PI)
                            * Matrix4x4.CreateRotationZ((float)Math.PI / 2)
                            * Matrix4x4.CreateTranslation(0, 0, sizeU.Z / 2 - 6);

                        // Same steps as the upper jaw without the X flip, since the lower jaw
                        // already faces the other way.
                        compensation_lower_mx = Matrix4x4.CreateTranslation(-minL)
                            * Matrix4x4.CreateRotationZ((float)Math.PI / 2)
                            * Matrix4x4.CreateTranslation(0, 0, sizeL.Z / 2 - 6);

                        // Row-vector order: the inverse anchor is applied first, then the
                        // compensation.
                        upper_static_anchor_inv = upper_static_anchor_inv.Value * compensation_upper_mx;
                        lower_static_anchor_inv = lower_static_anchor_inv.Value * compensation_lower_mx;
                    }
                    else
                    {
                        // Otherwise uses the jaw's MatrixToLoads from the TM information, and the
                        // identity whenever any link in that chain is null.
                        compensation_upper_mx = ctx.U.TM?.InformationUpperJaw?.MatrixToLoads?.Matrix ?? Matrix4x4.Identity;
                        compensation_lower_mx = ctx.L.TM?.InformationLowerJaw?.MatrixToLoads?.Matrix ?? Matrix4x4.Identity;

                        upper_static_anchor_inv = upper_static_anchor_inv.Value * compensation_upper_mx;
                        lower_static_anchor_inv = lower_static_anchor_inv.Value * compensation_lower_mx;
                    }
                }

                // Unlike the other strategies, this one returns the combined matrices first and
                // the compensation alone second.
                if (upper_static_anchor_inv is not null && lower_static_anchor_inv is not null)
                    return new(upper_static_anchor_inv.Value, lower_static_anchor_inv.Value, compensation_upper_mx, compensation_lower_mx);
            }
            // Reached when the earlier strategies were not selected or could not resolve their
            // anchors.
            if (cfg == BalticExportViewModel.ToScans || cam?.ToScans == true)
            {
                var upper_acp = eDentalObject.AnatomUpper;
                var lower_acp = eDentalObject.AnatomLower;
                var bitescan = eDentalObject.BiteScan;
                var upper_ex_static = eDentalObject.ExternalJawScanAntagonist;
                var lower_ex_static = eDentalObject.ExternalJawScanPrep;

                var upper_acp_anchor_mx = ctx.U.IsNotAntagonist
                    ? await VisLib.Core.Tools.GetTotalTransformAsync(upper_acp)
                    : Matrix4x4.Identity;
                var lower_acp_anchor_mx = ctx.L.IsNotAntagonist
                    ? await VisLib.Core.Tools.GetTotalTransformAsync(lower_acp)
                    : Matrix4x4.Identity;

                var upper_new_mx = Matrix4x4.Identity;
                var lower_new_mx = Matrix4x4.Identity;

                // In Stat and Dyna modes the anatomy anchors are ignored, so the returned pair
                // equals the scan orientation.
                if (AppModeProperty.Value == EAppMode.Stat || AppModeProperty.Value == EAppMode.Dyna)
                {
                    upper_acp_anchor_mx = lower_acp_anchor_mx = Matrix4x4.Identity;
                }

                // Precedence is decided by overwriting: the bite scan sets both jaws, and an
                // external jaw scan then replaces the bite scan's value for its own jaw. A scan
                // that is missing or has no transform leaves the identity in place.
                if (bitescan.ExistsInSm())
                {
                    var bitescan_anchor_inv = (await VisLib.Core.Tools.GetTotalTransformAsync(bitescan))?.GetInverted();
                    if (bitescan_anchor_inv is not null)
                    {
                        upper_new_mx = lower_new_mx = bitescan_anchor_inv.Value;
                    }
                }
                // The upper jaw follows ExternalJawScanAntagonist and the lower jaw follows
                // ExternalJawScanPrep.
                if (upper_ex_static.ExistsInSm())
                {
                    var upper_ex_static_anchor_inv = (await VisLib.Core.Tools.GetTotalTransformAsync(upper_ex_static))?.GetInverted();
                    if (upper_ex_static_anchor_inv is not null)
                    {
                        upper_new_mx = upper_ex_static_anchor_inv.Value;
                    }
                }
                if (lower_ex_static.ExistsInSm())
                {
                    var lower_ex_static_anchor_inv = (await VisLib.Core.Tools.GetTotalTransformAsync(lower_ex_static))?.GetInverted();
                    if (lower_ex_static_anchor_inv is not null)
                        lower_new_mx = lower_ex_static_anchor_inv.Value;
                }

                // Only the anatomy anchors can be null here; the scan matrices always default to
                // the identity.
                if (upper_acp_anchor_mx is not null && lower_acp_anchor_mx is not null)
                {
                    return new(
                        upper_new_mx, lower_new_mx,
                        upper_acp_anchor_mx.Value * upper_new_mx,
                        lower_acp_anchor_mx.Value * lower_new_mx);
                }
            }
            // Selected by either of two fixed ids or either of two profile flags. The orientation
            // stays the identity and only the anatomy anchors are exported.
            if (cfg == BalticExportViewModel.ToInternalPrinting
                || cfg == BalticExportViewModel.ToOKET
                || cam?.ToOKET == true
                || cam?.InternalPrinting == true)
            {
                var upper_acp = eDentalObject.AnatomUpper;
                var lower_acp = eDentalObject.AnatomLower;

                var upper_acp_anchor_mx = ctx.U.IsNotAntagonist
                    ? await VisLib.Core.Tools.GetTotalTransformAsync(upper_acp)
                    : Matrix4x4.Identity;
                var lower_acp_anchor_mx = ctx.L.IsNotAntagonist
                    ? await VisLib.Core.Tools.GetTotalTransformAsync(lower_acp)
                    : Matrix4x4.Identity;

                // As in the scan strategy, these modes drop the anchors, so the result is four
                // identity matrices.
                if (AppModeProperty.Value == EAppMode.Stat || AppModeProperty.Value == EAppMode.Dyna)
                    upper_acp_anchor_mx = lower_acp_anchor_mx = Matrix4x4.Identity;

                if (upper_acp_anchor_mx is not null && lower_acp_anchor_mx is not null)
                {
                    return new(Matrix4x4.Identity, Matrix4x4.Identity, upper_acp_anchor_mx.Value, lower_acp_anchor_mx.Value);
                }
            }
            // Reached when no strategy was selected, or when each selected one failed to resolve
            // its anchors.
            return null;
        }

        /// <summary>
        /// destinationFolder and files are passed straight to the scanner, which does the writing.
        /// </summary>
        public static async Task WriteConstructionInfoFile(
            LTSFolder? destinationFolder,
            List<ExportFileListElement> files)
        {
            // Tries the internal project name, then the start file's display name, then the
            // project file's name, and finally an empty string.
            var projectName = App.Current.ProjectFile.Value?.InternalProjectName.Value ??
                                        App.Current.StartFile?.DisplayName ??
                                        App.Current.ProjectFile.Value?.Name?.Value ??
                                        string.Empty;
            var scanner = new ConstructionInfoScanner { ProjectName = projectName };

            // A null or whitespace-only name means no file is written and the method completes
            // without error.
            if (!string.IsNullOrWhiteSpace(scanner.ProjectName))
            {
                await scanner.WriteConstructionInfoFile(destinationFolder, files);
            }
        }
    }
}
