/*
 * Undo/redo for the connector and axis points that prepare a print item, stored by SourceID. The
 * snapshot reads the item's Backup-suffixed properties, while SyncDataAsync writes those values
 * into the working ConnectorPoint, AxisPoint, ConnectorPoints and AxisPoints properties. For each
 * connector point and for the single axis point, it also regenerates the matching XML text through
 * PointRenderer.GenerateXML. It finishes by reselecting the item in PrintStudioCore.
 */
using Dental.Utils.Core.UndoRedo;
using SkiaSharp;
using System;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace Dental.CAD.Logic.PrSt
{
    public struct PIPBackup
    {
        public readonly String Path;
        /// <summary>
        /// A null point or a null array means nothing is stored. SyncDataAsync then sets the
        /// matching XML text to null as well.
        /// </summary>
        public readonly Vector3? ConnectorPoint;
        public readonly Vector3? AxisPoint;
        public readonly Vector3[] ConnectorPoints;
        public readonly Vector3[] AxisPoints;

        /// <summary>
        /// Takes the Backup-suffixed values, not the working point properties that SyncDataAsync
        /// later sets.
        /// </summary>
        public PIPBackup(PrintStudioItem item)
            : this(item, item.ConnectorPointBackup.Value, item.AxisPointBackup.Value, item.ConnectorPointsBackup.Value, item.AxisPointsBackup.Value)
        { }

        public PIPBackup(PrintStudioItem item, Vector3? connectorPoint, Vector3? axisPoint, Vector3[] connectorPoints, Vector3[] axisPoints)
        {
            this.Path = item.SourceID;
            this.ConnectorPoint = connectorPoint;
            this.AxisPoint = axisPoint;
            this.ConnectorPoints = connectorPoints;
            this.AxisPoints = axisPoints;
        }
    }

    public class PrintItemPrepareUndoRedoProvider : Dental.Utils.Core.UndoRedo.UndoRedoProviderBase<PIPBackup, PrintStudioItem>
    {
        public override Boolean IsHistoryAware => true;

        protected override PIPBackup Conversion(PrintStudioItem src) => new PIPBackup(src);
        protected override PrintStudioItem BackConversion(PIPBackup src) => PrintStudioCore.Instance.EnumAllItems().Where(pi => String.Equals(pi.SourceID, src.Path, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
        protected override PIPBackup Actualize(PrintStudioItem src1, PIPBackup src2) => new PIPBackup(src1);

        protected override async Task SyncDataAsync(PrintStudioItem item, PIPBackup u, Boolean undo)
        {
            PrintStudioCore core = PrintStudioCore.Instance;
            item.ConnectorPoint.Set(u.ConnectorPoint);
            // A present point becomes its XML string. An absent one sets the XML to null, so no
            // stale text remains.
            item.ConnectorPointXML.Set(u.ConnectorPoint.HasValue ? VisLibPP.Renderers.Primitive.PointRenderer.GenerateXML(u.ConnectorPoint.Value, -1, "connectorpointrequirement", null).ToString() : null);
            item.AxisPoint.Set(u.AxisPoint);
            item.AxisPointXML.Set(u.AxisPoint.HasValue ? VisLibPP.Renderers.Primitive.PointRenderer.GenerateXML(u.AxisPoint.Value, -1, "axispointrequirement", null).ToString() : null);
            item.ConnectorPoints.Set(u.ConnectorPoints);
            item.ConnectorPointsXML.Set(u.ConnectorPoints != null ? VisLibPP.Renderers.Primitive.PointRenderer.GenerateXML(u.ConnectorPoints, -1, "MultipleConnectorPoints", "MultipleConnectorPoints").ToString() : null);
            item.AxisPoints.Set(u.AxisPoints);
            // Awaited for each restored item, after all of its point values and XML strings are
            // set.
            await core.SelectedItem.SetAsync(item, true, true, true);
        }
    }
}
