/*
 * Builds orientation matrices for jaw meshes from a suggested pair of view directions, and loads
 * LTS mesh files into flat position and index arrays. Both orientation overloads fall back to the
 * identity matrix when there is no mesh or no suggestion. The two loaders share one pattern: a
 * local Run function does the loading, and a callback is built that attaches the loaded file as
 * runtime information for a dispatched task.
 */
using Core3D_WinRT;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.FileFormats;
using Newtonsoft.Json.Linq;
using Nito.AsyncEx;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Vortice.Direct3D11;
using Newtonsoft.Json;

namespace Dental.VisLib.Core
{
    using ColorSpaces;

    public static partial class Tools
    {
        /// <summary>
        /// Signature for a step that works on a task and a destination object with one extra
        /// argument, reporting success as a bool.
        /// </summary>
        public delegate bool CoreMethod<T1>(DispatchedParallelTask t, eDentalObject dst, T1 arg1);

        /// <summary>
        /// Callback that records runtime information for object o on task t.
        /// </summary>
        delegate void AddRuntimeInformation(DispatchedParallelTask t, eDentalObject o);

        /// <summary>
        /// Orients the view on the first mesh only; the resulting columns are right, up and the
        /// negated forward direction.
        /// </summary>
        static async Task<Matrix4x4> _GetOrientationMatrixRequestAsync(IList<eDentalObject> meshes, bool isAllInOne, bool isUshaped, bool isRegistered)
        {
            if (meshes.Any())
            {
                var mesh = meshes.FirstOrDefault();
                // The first mesh is viewed from the front only when it is the vestibular scan; any
                // other mesh gets the side view.
                var isFrontal = mesh == eDentalObject.Vestibular_UMesh;
                var pair = await Tools.SuggestJawMeshView(mesh, isAllInOne, isFrontal, isUshaped, isRegistered);
                if (null != pair)
                {
                    // Only the lengths are normalized here, so the columns are orthonormal only if
                    // the suggested forward and right are already perpendicular.
                    var forward = pair.Item1.PatchedNormalize();
                    var right = pair.Item2.PatchedNormalize();
                    var matrix = Matrix4x4.Identity;
                    // The operand order of the cross product sets the sign of up, and swapping it
                    // would mirror the basis.
                    var up = right.PatchedCross(forward);
                    matrix.SetColumn1(new Vector4(right, 0));
                    matrix.SetColumn2(new Vector4(up, 0));
                    matrix.SetColumn3(new Vector4(-1 * forward, 0));
                    return matrix;
                }
                else
                {
                    return Matrix4x4.Identity;
                }
            }
            else
            {
                return Matrix4x4.Identity;
            }
        }

        /// <summary>
        /// Orients the view on the mesh with the largest size, for example sizes [null, 5, 5, 3]
        /// pick index 1.
        /// </summary>
        static async Task<Matrix4x4> _GetOrientationMatrixRequestAsync(IList<eDentalObject> meshes, bool isUshaped)
        {
            if (meshes.Any())
            {
                var jaw_sizes = await Task.WhenAll(
                    meshes.Select(m => GetMeshSizes(m).WaitUntilFinishedAndGetResultEx(null)));
                eDentalObject mesh = default;
                var largest_value = 0;
                for (var j = 0; j < jaw_sizes.Length; j++)
                {
                    var s = jaw_sizes[j];
                    // Because the comparison is strict, a tie keeps the earlier mesh. Null sizes
                    // and sizes of 0 or less are never picked, so if every size is like that, mesh
                    // stays default and the method returns identity.
                    if (null != s && s > largest_value)
                    {
                        largest_value = s.Value;
                        mesh = meshes[j];
                    }
                }

                if (mesh.IsNull())
                {
                    return Matrix4x4.Identity;
                }
                // The view is requested as frontal, not all-in-one and not registered, whatever
                // the input was.
                var pair = await Tools.SuggestJawMeshView(mesh, false, true, isUshaped, isRegistered: false);
                if (null != pair)
                {
                    // needs orthogonal 0 to ensure AABB
                    var forward = pair.Item1.PatchedNormalize();
                    var right = pair.Item2.PatchedNormalize();

                    // Forward and right are snapped by reference only in this app mode, and before
                    // the basis is built, so the snapped values reach every column.
                    if (Dental.Utils.Resources.AppModeProperty.Value == EAppMode.TreadBackend)
                    {
                        Snap(ref forward, ref right);
                    }

                    var matrix = Matrix4x4.Identity;
                    var up = right.PatchedCross(forward);
                    // This column layout differs from the other overload: the negated forward,
                    // right and up fill columns 1 to 3.
                    matrix.SetColumn1(new Vector4(-forward, 0));
                    matrix.SetColumn2(new Vector4(right, 0));
                    matrix.SetColumn3(new Vector4(up, 0));
                    return matrix;
                }
                else
                {
                    return Matrix4x4.Identity;
                }
            }
            else
            {
                return Matrix4x4.Identity;
            }
        }

        public static Task<Tuple<float[], int[]>> GetPairFromHonestLTS(string file, LTSFolder folder, GeometryManager gManager, bool dropCache)
        {
            // A one-element array lets the callback see the file entry that Run finds later.
            var local = new LTSFile[1];
            return Run((DispatchedParallelTask t, eDentalObject r) =>
            {
                t.RuntimeInformation.Add(new Tuple<eDentalObject, StateMachine.RuntimeInformation>(r, new StateMachine.RuntimeInformation() { Source = local[0], ExReading = true }));
            });

            async Task<Tuple<float[], int[]>> Run(AddRuntimeInformation runtimeInformationAdder)
            {
                // An empty or null name, or a file the folder does not have, yields null rather
                // than an exception.
                if (string.IsNullOrEmpty(file))
                {
                    return null;
                }

                var entry = local[0] = await folder.TryGetFileAsync(file);
                if (null == entry)
                {
                    return null;
                }

                // The geometry is loaded through the manager once, and its single id is used for
                // lookup and release.
                var id = (await gManager.LoadOnceAndGetAsync(entry.Path)).ToSingleId();
                var g = gManager.GetValue(id);
                // Both arrays are null when the manager has no geometry for the id.
                var r = new Tuple<float[], int[]>(
                    g?.Vertices.CombineUniformIntoArray(v => v.Position.ToArray()),
                    g?.Indices.ToArray()
                    );
                // With dropCache, the geometry is deleted and disposed only after the tuple has
                // been built from it.
                if (dropCache)
                {
                    gManager.DeleteAndDispose(ref id, true);
                }
                return r;
            }
        }

        /// <summary>
        /// Same as GetPairFromHonestLTS, but the file is given directly, so there is no name check
        /// or folder lookup.
        /// </summary>
        public static Task<Tuple<float[], int[]>> GetPairFromFlippedLTS(LTSFile file, LTSFolder folder, GeometryManager gManager, bool dropCache)
        {
            return Run((DispatchedParallelTask t, eDentalObject r) =>
            {
                t.RuntimeInformation.Add(new Tuple<eDentalObject, StateMachine.RuntimeInformation>(r, new StateMachine.RuntimeInformation() { Source = file, ExReading = true }));
            });

            async Task<Tuple<float[], int[]>> Run(AddRuntimeInformation runtimeInformationAdder)
            {
                var id = (await gManager.LoadOnceAndGetAsync(file.Path)).ToSingleId();
                var g = gManager.GetValue(id);
                var r = new Tuple<float[], int[]>(
                    g?.Vertices.CombineUniformIntoArray(v => v.Position.ToArray()),
                    g?.Indices.ToArray()
                    );
                if (dropCache)
                {
                    gManager.DeleteAndDispose(ref id, true);
                }
                return r;
            }
        }
    }
}
