using System;
using System.Collections.Generic;
using System.Linq;
using Dental.Utils;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;

namespace Dental.CAD.Tools
{
    public static partial class Tools
    {
        /// <summary>
        /// Undercut depths per vertex from CalculateUndercutsEx, kept so the colour map can be
        /// shown again later without asking the engine a second time.
        /// </summary>
        public class UndercutInfo
        {
            public readonly float[] Depths;
            public readonly float Retention;

            public UndercutInfo(float[] depths, float retention)
            {
                Depths = depths ?? new float[0];
                Retention = retention;
            }

            /// <summary>
            /// True when a vertex reaches the retention, the opposite of what CalculateUndercuts
            /// reports as its result.
            /// </summary>
            public bool HasUndercuts => Depths.Any(d => d >= Retention);

            /// <summary>
            /// Colours the renderer of o and sets the shared vertical legend; CalculateUndercuts
            /// shows its result through this as well.
            /// </summary>
            public void ApplyToRenderer(eDentalObject o, uint textureID)
            {
                var ll = new List<float>(Depths);
                ll.Sort();
                // Picks the value at the 99.5th percentile as the top of the colour scale, so a
                // few extreme vertices do not squash every other vertex into the lowest colours.
                // With 1000 values the index is 994.
                var over = ll.Count == 0 ? Retention : ll[Math.Max((int)(ll.Count * 0.995f) - 1, 0)];
                // The scale is never smaller than the retention, so the division below can't blow
                // up the values when undercuts are shallow.
                over = Math.Max(over, Retention);

                // Maps each depth to the range [-1, 1] relative to the retention. With retention
                // 0.1 and over 0.5, a depth of 0.35 becomes 0.5 and a depth of 0.0 becomes -0.2.
                var values = Depths.Select(d => Math.Max(Math.Min((d - Retention) / over, 1.0f), -1.0f)).ToArray();

                var m = App.Current.D3DMain;
                var r = m.GetRenderer<DentalMeshRenderer>(o);

                if (r != null)
                {
                    r.SetVertexValues(values);
                    r.LookupTextureID = textureID;
                    r.GrayscaleOnTexture = true;
                }

                m.LegendOrientation = D3DApp.ELegendOrientation.Vertical;
                m.ColorLegendBounds = D3DApp.DefaultLegendBoundsV;
                m.LegendMin = 0;
                m.LegendMax = 1;
                // Bias and scale undo the mapping above, so the legend labels show depths in
                // millimetres and not normalised values.
                m.LegendBias = -Retention / over;
                m.LegendScale = over;
                m.LegendLog = null;
                m.LegendReverse = false;
                m.LegendTitle = Resources.GetString("Undercuts_Legend_Title");
                m.LegendUnit = Resources.GetString("Unit_MM");

                m.ColorLegendTextureID = textureID;
            }
        }

        public partial class DistanceInfo
        {
            /// <summary>
            /// Colours the renderer of o by distance and sets the horizontal legend from minus to
            /// plus the largest distance, as the mesh comparison does.
            /// </summary>
            public void ApplyToRenderer(eDentalObject o, uint textureID)
            {
                // NaN and infinity count as zero distance, so a bad value shows as unchanged.
                var ds = Distances.Select(d => float.IsFinite(d) ? d : 0f).ToArray();
                var range = ds.Length == 0 ? 0f : ds.Max(Math.Abs);
                if (range <= 0f) range = 1f;

                var m = App.Current.D3DMain;
                var r = m.GetRenderer<DentalMeshRenderer>(o);

                if (r != null)
                {
                    r.SetVertexValues(ds.Select(d => D3DApp.LegendNormalize(d, -range, range)).ToArray());
                    r.LookupTextureID = textureID;
                    r.GrayscaleOnTexture = true;
                }

                m.LegendOrientation = D3DApp.ELegendOrientation.Horizontal;
                m.ColorLegendBounds = D3DApp.DefaultLegendBoundsH;
                m.LegendMin = -(double)range;
                m.LegendMax = range;
                m.LegendBias = 0;
                m.LegendScale = 1;
                m.LegendLog = null;
                m.LegendReverse = false;
                m.LegendTitle = Resources.GetString("Value_2MeshesDistance");
                m.LegendUnit = Resources.GetString("Unit_MM");

                m.ColorLegendTextureID = textureID;
            }
        }
    }
}
