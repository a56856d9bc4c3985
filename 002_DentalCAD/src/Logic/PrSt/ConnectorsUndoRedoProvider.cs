/*
 * Supplies undo and redo for a print studio item's connector, axis and plunger points. CBackup
 * snapshots those arrays together with the item's SourceID. The provider turns items into
 * snapshots, finds the item again from a snapshot, and writes a snapshot back into the item.
 */
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.UndoRedo;
using System;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP.Renderers.Primitive;

namespace Dental.CAD.Logic.PrSt
{
    public struct CBackup
    {
        public readonly string Path;
        public readonly Vector3[] ConnectorPoints;
        public readonly Vector3[] AxisPoints;
        public readonly Vector3?[] PlungerPoints;
        /// <summary>
        /// Takes the current values from the item's three point properties.
        /// </summary>
        public CBackup(PrintStudioItem item) : this(item, item.ConnectorPoints.Value, item.AxisPoints.Value, item.PlungersPoints.Value)
        {
            
        }
        public CBackup(PrintStudioItem item, Vector3[] connectorPoints, Vector3[] axisPoints, Vector3?[] plungerPoints)
        {
            Path = item.SourceID;
            // Each array is passed through ToArrayCopy; a null array stays null.
            ConnectorPoints = connectorPoints?.ToArrayCopy();
            AxisPoints = axisPoints?.ToArrayCopy();
            PlungerPoints = plungerPoints?.ToArrayCopy();
        }
    }
    public class ConnectorsUndoRedoProvider : UndoRedoProviderBase<CBackup, PrintStudioItem>
    {
        public override bool IsHistoryAware => true;
        protected override CBackup Conversion(PrintStudioItem src) => new (src);
        /// <summary>
        /// Matches SourceID against the stored path, ignoring case, and returns null when no
        /// current item has that ID.
        /// </summary>
        protected override PrintStudioItem BackConversion(CBackup src) => PrintStudioCore.Instance.EnumAllItems().FirstOrDefault(pi => string.Equals(pi.SourceID, src.Path, StringComparison.InvariantCultureIgnoreCase));
        /// <summary>
        /// Ignores the previous snapshot and takes a fresh one from the item's current state.
        /// </summary>
        protected override CBackup Actualize(PrintStudioItem src1, CBackup src2) => new (src1);
        protected override async Task SyncDataAsync(PrintStudioItem item, CBackup u, bool undo)
        {
            item.ConnectorPoints.Set(u.ConnectorPoints);
            // The XML form is rebuilt from the restored points, or set to null when the snapshot
            // had none. UpdateConnectorAsync runs only after all four properties are set.
            item.ConnectorPointsXML.Set(u.ConnectorPoints == null ? null : PointRenderer.GenerateXML(u.ConnectorPoints, -1, "MultipleConnectorPoints", "MultipleConnectorPoints").ToString());
            item.AxisPoints.Set(u.AxisPoints);
            item.PlungersPoints.Set(u.PlungerPoints);
            await item.UpdateConnectorAsync();
        }
    }
}
