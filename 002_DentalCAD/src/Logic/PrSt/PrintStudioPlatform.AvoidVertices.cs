/*
 * Rebuilds the set of mesh vertices to avoid: each item recomputes its preparation-area positions
 * against the current mesh and XY scaling, all items run concurrently, and the vertex sets they
 * return are merged and published. Nothing is changed when the mesh handle is null.
 */
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.VisLibPP;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace Dental.CAD.Logic.PrSt
{
    public partial class PrintStudioPlatform : SerializedPropertyChangedBase, IPrintStudioChecked
    {
        #region RenewAvoidVerticesAndItemsSizeMatrix

        private async Task RenewAvoidVerticesAndItemsSizeMatrixEx()
        {
            var meshHandle = MeshHandle.Value;

            if (!meshHandle.IsNull())
            {
                var avoidVertices = new HashSet<int>();
                var scale = PrintStudioCore.Instance.ScalingXY.Value;
                (Vector3, HashSet<int>)[] results;

                using (new RegionTimeMeasurer("Preparation areas remapping", true, false))
                {
                    // The timing region covers the whole await, so it measures all items together.
                    results = await Task.WhenAll(Items.Select(x => x.RenewPreparationAreaPositions(meshHandle, scale)));
                }

                // Only the vertex sets are merged; the hash set drops indices shared by several
                // items.
                foreach (var item in results)
                    avoidVertices.UnionWith(item.Item2);

                AvoidVerticesEx.Set(avoidVertices.ToArray(), false, true, true);
            }
        }

        #endregion
    }
}
