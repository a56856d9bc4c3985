/*
 * Draws one support connector and records where it ends up. ComputeConnectorPointsRaw turns the
 * raw anchor, plunger and optional pick points into the points the method uses, along with flags
 * for any clamping it applied. The method then checks the connector's length and angle, raises the
 * item's violation and fix messages, shapes the mesh and shows a red tooltip warning on rule
 * breaches. It stores the endpoints on the item, either as one pair or per index when MultiTeeth
 * is set, and adds the connector's mass to a total shared under a lock.
 */
using System;
using System.ComponentModel.Design;
using System.IO.Compression;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.SearchHost;
using Dental.Utils.XMLUtils.ConstructionInfo;
using Dental.VisLibPP;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Microsoft.UI.Xaml.Documents;
using Nito.AsyncEx;
using EConstraints = Dental.VisLibPP.Application3D.D3DApp.EConstraints;

namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioItem : TileItem, IDirectSearchable, IPrintStudioChecked
{
    #region Print Studio
    /// <summary>
    /// The index c selects the slot in ConnectorsB, and the mass step runs only when c is not -1;
    /// canSet allows a derived plunger point to be written back.
    /// </summary>
    public async Task DrawConnectorAsync(Vector3 cp, Vector3 ap, Vector3? pp, RendererBase r, PrintStudioPlunger plu, int c, CorelessMeshRenderer dst, bool isVisible, bool canSet)
    {
        // 캡쳐되는 지역 변수 및 공통 전처리
        var inst = PrintStudioCore.Instance;
        var w = r.VisibleWorld;
        var (rcp, rpp, rap, exceedMin, exceedMax, exceedBounds, fromPlunger, lowerBound) = ComputeConnectorPointsRaw(cp, ap, pp, w, plu);
        // The plunger point is written back only when it did not come from the plunger itself.
        if (!fromPlunger && canSet)
            SetPlungerPointFromGlobal(rpp, plu, c, false);

        RotationRadius.Set((rap - rpp).Length());
        // The lower bound from the point computation is passed to the renderer as its forced
        // radius.
        r.ForceRadius = lowerBound;

        float len;

        // ('지지대 적합성' 알림) While visible and violated the connector shows the text as its
        // tooltip and is drawn red; otherwise both are cleared.
        Task TruefitWarning(bool visible, bool violated, string text)
        {
            // The warning shows only when the connector is both visible and violated, so hiding it
            // also clears the red colour and tooltip.
            var warn = visible && violated;
            dst.TooltipText = warn ? text : string.Empty;
            dst.ForcedDiffuseColor = warn ? new Vortice.Mathematics.Color3(1f, 0f, 0f) : null;
            return Task.CompletedTask;
        }

        // 화면에 표시되는 커넥터 렌더링
        {
            // Interactive only when the mode is on, the item's plunger ownership matches whether a
            // plunger is selected (both unset or both set), and the connector is visible.
            bool connectorsInteractive = inst.ConnectorInteractionMode.Value && (OwnerPlu.Value == null) == (inst.PlungerIdx.Value == -1) && isVisible;
            var constraints = r.Target.Constraints.Value;
            var frontSide = constraints == EConstraints.CreateMesh_CreatorFront || constraints == EConstraints.CreateMesh_CreatorBack;
            dst.AnchorPoint = !connectorsInteractive ? null : frontSide ? rcp : rpp;

            // 길이체크
            var diff = (rpp - rcp);
            var normDiff = diff.PatchedNormalize();
            var cosX = Math.Abs(normDiff.Z);
            // This is the tangent of the angle from vertical: at 45°, cosX is about 0.707 and
            // perpLen is 1. A horizontal connector gives infinity and a zero-length one NaN; both
            // fall back to 0 below, and the result is capped at 3.
            var perpLen = Math.Sqrt(1 - cosX * cosX) / cosX;
            if (double.IsInfinity(perpLen)) perpLen = 0;
            if (double.IsNaN(perpLen)) perpLen = 0;
            perpLen = Math.Min(perpLen, 3);

            // len keeps the unextended length; the checks and the stored endpoint use it, not the
            // lengthened one.
            len = diff.Length();
            // Lengthens the drawn connector by 1.5 × perpLen: len 4 at 45° becomes 5.5.
            diff = normDiff * (float)(diff.Length() + 1.5 * perpLen);
            rpp = rcp + diff;

            var newDiff = rpp - rcp;
            var normNewDiff = newDiff.PatchedNormalize();
            // A connector pointing straight down (Z = -1) gives 90, and a horizontal one gives 0.
            var angleToHorz = -Math.Asin(normNewDiff.Z) / Math.PI * 180; // 0 : 수평, 90 : 수직

            var cyViolated1 = (len > 8);
            var cyViolated2 = (len < 1);
            // Valid angles run from 45 to 90 degrees, with a 0.01 tolerance at each end.
            var angleViolated = angleToHorz is < 44.99f or > 90.01f;

            // 잘못되었을 때 대응
            var strCyViolated1 = cyViolated2
                ? Resources.GetString("PrintStudio_Violation_TooShort", len)
                : "";
            var strCyViolated2 = cyViolated1
                ? Resources.GetString("PrintStudio_Violation_TooLong", len)
                : "";
            var strAngleViolated = angleViolated
                ? Resources.GetString("PrintStudio_Violation_BadAngle", angleToHorz)
                : "";

            var strFixedMin = exceedMin ? Resources.GetString("PrintStudio_Violation_ForceOnPlungerMin") : "";
            var strFixedMax = exceedMax ? Resources.GetString("PrintStudio_Violation_ForceOnPlungerMax") : "";
            var strFixedBounds = exceedBounds ? Resources.GetString("PrintStudio_Violation_ForceOnPlungerBounds") : "";

            // These properties are only set here when a check fails; nothing in this method resets
            // them.
            if (cyViolated2)
                TooShortConnector.Set(strCyViolated1);
            if (cyViolated1)
                TooLongConnector.Set(strCyViolated2);
            if (angleViolated)
                BadAngleConnector.Set(strAngleViolated);

            if (exceedMin)
                ForcedConnectorMin.Set(strFixedMin);
            if (exceedMax)
                ForcedConnectorMax.Set(strFixedMax);
            if (exceedBounds)
                ForcedConnectorBounds.Set(strFixedBounds);

            var strViolation = Resources.GetString("PrintStudio_Violation_Connector");
            if (!string.IsNullOrEmpty(strCyViolated1)) strViolation += $"\r\n{strCyViolated1}";
            if (!string.IsNullOrEmpty(strCyViolated2)) strViolation += $"\r\n{strCyViolated2}";
            if (!string.IsNullOrEmpty(strAngleViolated)) strViolation += $"\r\n{strAngleViolated}";
            // With no length or angle problem, the header is dropped so that the text stays empty.
            if (string.IsNullOrEmpty(strCyViolated1) && string.IsNullOrEmpty(strCyViolated2) && string.IsNullOrEmpty(strAngleViolated))
                strViolation = "";

            var strFixes = Resources.GetString("PrintStudio_Fixes_Connector");
            if (!string.IsNullOrEmpty(strFixedMin)) strFixes += $"\r\n{strFixedMin}";
            if (!string.IsNullOrEmpty(strFixedMax)) strFixes += $"\r\n{strFixedMax}";
            if (!string.IsNullOrEmpty(strFixedBounds)) strFixes += $"\r\n{strFixedBounds}";
            if (string.IsNullOrEmpty(strFixedMin) && string.IsNullOrEmpty(strFixedMax) && string.IsNullOrEmpty(strFixedBounds))
                strFixes = "";

            // A line break separates the two blocks only when both have content. Fix messages
            // alone still reach the tooltip text but do not turn the warning on.
            if (!string.IsNullOrEmpty(strViolation) && !string.IsNullOrEmpty(strFixes))
                strViolation += "\r\n";

            // 지지대 렌더링
            dst.TransformAsShape(rcp, rpp, 1.5f);

            // ('지지대 적합성' 비정상 알림)
            await TruefitWarning(isVisible, cyViolated1 || cyViolated2 || angleViolated, strViolation + strFixes);
        }

        // 커넥터 위치 적용 (xml | plunger 포함)
        {
            var connectorDir = (rpp - rcp).PatchedNormalize();

            var cA = rcp;
            // cB lies at the original length along the drawn direction, so the stored endpoint
            // excludes the drawing extension.
            var cB = rcp + connectorDir * len;

            if (MultiTeeth.Value)
            {
                var connectorsB = ConnectorsB.Value;
                // The array is resized around index c and NumConnectors before slot c is written.
                Dental.Utils.Extensions.EnsureCapacity(ref connectorsB, c + 1);
                Dental.Utils.Extensions.ShrinkCapacity(ref connectorsB, NumConnectors);
                connectorsB[c] = cB;
                ConnectorsB.Set(connectorsB);
            }
            else
            {
                ConnectorA.Set(cA);
                ConnectorB.Set(cB);
            }

            // 멀티 초과 질량 측정 (self 질량은 1회성 측정, 연결 파트는 추가 측정 없이 접근)
            if (c != -1)
            {
                // The volume of a cylinder with radius 1.5 times 0.00097: a length of 4 gives
                // about 0.0274.
                var elasticMass = (float)((cA - cB).Length() * Math.PI * 1.5f * 1.5f * 0.00097f);
                
                // Each connector also carries an equal share of the connector-less mass, with null
                // treated as 0.
                elasticMass += (MassWithoutConnector.Value ?? 0) / NumConnectors;
                // The lock keeps concurrent callers from losing increments to the shared total.
                lock (MultiTeethExactMassUsage)
                {
                    _multiTeethExactMassUsage += elasticMass;
                }
            }
        }
    }
    #endregion
}
