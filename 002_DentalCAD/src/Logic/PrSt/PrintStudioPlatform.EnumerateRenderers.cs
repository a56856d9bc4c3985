/*
 * Gathers the platform's renderers into one lazily built sequence, exposed through
 * UnitedMeshAndSupportStructures. Because EnumerateRenderers is an iterator, nothing is read until
 * the sequence is walked, and each walk reads every source's current Value again. Single renderers
 * that are null are left out, and collection entries are passed on only when they also derive from
 * RendererBase.
 */
using Dental.Utils.MVVM;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using System.Collections.Generic;

namespace Dental.CAD.Logic.PrSt
{
    public partial class PrintStudioPlatform : SerializedPropertyChangedBase,
        IPrintStudioChecked
    {
        #region Properties
        public enum ESetup
        {
            /// <summary>
            /// Undefined is -1 so it stays distinct from Default, which holds zero, the value an
            /// unassigned field of this enum starts with.
            /// </summary>
            Undefined = -1,
            Default = 0,
            OneH = 1,
            TwoH = 2,
        }
        #endregion

        #region Functions
        /// <summary>
        /// The platform's own renderers: united mesh first, then the support structures, labels,
        /// rings, support platforms and carvings.
        /// </summary>
        public IEnumerable<RendererBase> UnitedMeshAndSupportStructures => EnumerateRenderers();

        private IEnumerable<RendererBase> EnumerateRenderers()
        {
            CorelessMeshRenderer unitedMesh = UnitedMesh.Value;
            if (unitedMesh != null)
            {
                // The flag is set each time enumeration reaches this point, so walking the
                // property changes the mesh's state as a side effect.
                unitedMesh.MinuendBody = true;
                yield return unitedMesh;
            }

            MaterialConesRenderer cones = SupportStructuresCones.Value;
            if (cones != null)
                yield return cones;

            MaterialCylindersRenderer cylinders = SupportStructuresCylinders.Value;
            if (cylinders != null)
                yield return cylinders;

            MaterialSpheresRenderer spheres = SupportStructuresSpheres.Value;
            if (spheres != null)
                yield return spheres;

            CorelessMeshRenderer textLabels = TextLabels.Value;
            if (textLabels != null)
                yield return textLabels;

            foreach (CorelessMeshRenderer ring in PlungerRings.Value)
                yield return ring;

            foreach (IInstancedRenderer platform in SupportPlatforms.Value)
            {
                // The type pattern filters at run time, so an implementation that does not derive
                // from RendererBase is skipped instead of causing a cast failure.
                if (platform is RendererBase renderer)
                    yield return renderer;
            }

            foreach (IGeometryShaderRenderer platform in SupportPlatforms2.Value)
            {
                if (platform is RendererBase renderer)
                    yield return renderer;
            }

            foreach (IInstancedRenderer carving in Carvings.Value)
            {
                if (carving is RendererBase renderer)
                    yield return renderer;
            }

            foreach (IGeometryShaderRenderer carving in Carvings2.Value)
            {
                if (carving is RendererBase renderer)
                    yield return renderer;
            }
        }
        #endregion
    }
}
