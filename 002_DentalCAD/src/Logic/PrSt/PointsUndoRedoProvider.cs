/*
 * Supports undo and redo of an item's connector, axis and plunger points, both the single points
 * and the point arrays. PBackup records them under the item's SourceID, with each array passed
 * through ToArrayCopy. On restore the provider finds the item by SourceID, sets each value
 * together with its XML form where one exists, and then refreshes the connector.
 */
using Dental.Utils.Core.UndoRedo;
using System;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.VisLibPP.Renderers.Primitive;

namespace Dental.CAD.Logic.PrSt
{
    public struct PBackup
    {
        public readonly string Path;
        public readonly Vector3? ConnectorPoint;
        public readonly Vector3? AxisPoint;
        public readonly Vector3? PlungerPoint;
        public readonly Vector3[] ConnectorPoints;
        public readonly Vector3[] AxisPoints;
        public readonly Vector3?[] PlungerPoints;
        public PBackup(PrintStudioItem item) : this(item, item.ConnectorPoint.Value, item.AxisPoint.Value, item.PlungerPoint.Value, item.ConnectorPoints.Value, item.AxisPoints.Value, item.PlungersPoints.Value) { }
        public PBackup(PrintStudioItem item, Vector3? connectorPoint, Vector3? axisPoint, Vector3? plungerPoint, Vector3[] connectorPoints, Vector3[] axisPoints, Vector3?[] plungerPoints)
        {
            Path = item.SourceID;
            ConnectorPoint = connectorPoint;
            AxisPoint = axisPoint;
            PlungerPoint = plungerPoint;
            // A null array stays null, so an absent point list is restored as absent.
            ConnectorPoints = connectorPoints?.ToArrayCopy();
            AxisPoints = axisPoints?.ToArrayCopy();
            PlungerPoints = plungerPoints?.ToArrayCopy();
        }
    }
    public class PointsUndoRedoProvider : UndoRedoProviderBase<PBackup, PrintStudioItem>
    {
        public override bool IsHistoryAware => true;

        protected override PBackup Conversion(PrintStudioItem src) => new(src);

        /// <summary>
        /// Items are matched by SourceID ignoring case; the result is null when the item no longer
        /// exists.
        /// </summary>
        protected override PrintStudioItem? BackConversion(PBackup src) =>
            PrintStudioCore.Instance.EnumAllItems().FirstOrDefault(pi => String.Equals(pi.SourceID, src.Path, StringComparison.InvariantCultureIgnoreCase));
        /// <summary>
        /// Ignores the stored backup and snapshots the item as it is now.
        /// </summary>
        protected override PBackup Actualize(PrintStudioItem src1, PBackup src2) => new(src1);
        protected override async Task SyncDataAsync(PrintStudioItem item, PBackup u, bool undo)
        {
            item.ConnectorPoint.Set(u.ConnectorPoint, false, true, true);
            // The XML twin is rebuilt from the restored point and is set to null when the point is
            // absent, so the two never disagree after a restore.
            item.ConnectorPointXML.Set(u.ConnectorPoint.HasValue ? PointRenderer.GenerateXML(u.ConnectorPoint.Value, -1, "connectorpointrequirement").ToString() : null, false, true, true);

            item.AxisPoint.Set(u.AxisPoint, false, true, true);
            item.AxisPointXML.Set(u.AxisPoint.HasValue ? PointRenderer.GenerateXML(u.AxisPoint.Value, -1, "axispointrequirement").ToString() : null, false, true, true);

            item.PlungerPoint.Set(u.PlungerPoint, false, true, true);

            item.ConnectorPoints.Set(u.ConnectorPoints, false, true, true);
            item.ConnectorPointsXML.Set(u.ConnectorPoints != null ? PointRenderer.GenerateXML(u.ConnectorPoints, -1, "MultipleConnectorPoints", "MultipleConnectorPoints").ToString() : null, false, true, true);

            // Axis point arrays and plunger points have no XML property here, so only the value
            // itself is restored.
            item.AxisPoints.Set(u.AxisPoints, false, true, true);

            item.PlungersPoints.Set(u.PlungerPoints, false, true, true);
            // Runs after every point has been set, so the connector update sees the fully restored
            // state.
            await item.LightUpdateConnectorAsync();
        }
    }

}
