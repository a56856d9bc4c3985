/*
 * Arranges print items on the platform's projection fields and computes the platform's own bounds.
 * The advanced path builds one box per rotation for each item, runs simulated annealing over
 * growing sets of fields in parallel tasks, and takes the first successful result in queue order.
 * It then writes the chosen rotation and translation into each item's world matrix. The simple
 * path places enlarged boxes greedily, largest first, and retries on joined regions when the seam
 * line may be crossed. Callers pass getBox and setShift, so the same code either moves items
 * directly or collects shifts in a matrix dictionary.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Dental.Utils;
using Dental.VisLibPP;
using System.Linq;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using ColorCode.Common;



using Dental.CAD.Logic.PrSt.Anneal;


using static Dental.CAD.Logic.PrSt.PrintStudioItem;
using System.Threading.Tasks;

namespace Dental.CAD.Logic.PrSt
{
    public partial class PrintStudioPlatform : SerializedPropertyChangedBase, IPrintStudioChecked
    {
        #region Col. Sol.

        /// <summary>
        /// Places the items using a simulated annealing search over rotations and translations.
        /// </summary>
        private static void ApplyAdvancedNesting(PrintStudioItem[] pis, IList<QuickBoundingBox> projFields)
        {
            if (!pis.Any()) return;

            bool avoidSeamline = PrintStudioCore.Instance.AvoidSeamLine.Value;


            Anneal.Item[] sItems = new Anneal.Item[pis.Length];

            var rotations = new List<Matrix3x2>();
            // 36 rotations in 10-degree steps, from 0 up to 350 degrees; an item's RotationIndex
            // later picks its matrix from this list.
            for (int i = 0; i < 36; i++) rotations.Add(Matrix3x2.CreateRotation(i * 2 * MathF.PI / 36));

            var translations = new List<Vector2>();
            Random rnd = new Random();
            // Makes 1000 candidate offsets in opposite pairs. Taking the square root of a uniform
            // number as the length spreads the points evenly over the area of a disk of radius 2,
            // rather than crowding them near the centre.
            for (int i = 0; i < 500; i++)
            {
                float ANG1 = (float)rnd.NextDouble() * MathF.PI;
                float ANG2 = ANG1 + MathF.PI;
                float translateBoundaryLength = 2 * MathF.Sqrt((float)rnd.NextDouble());
                translations.Add(translateBoundaryLength * new Vector2(MathF.Cos(ANG1), MathF.Sin(ANG1)));
                translations.Add(translateBoundaryLength * new Vector2(MathF.Cos(ANG2), MathF.Sin(ANG2)));
            }


            // Each iteration writes only its own slot of sItems, so the parallel loop needs no
            // locking.
            System.Threading.Tasks.Parallel.For(0, pis.Length, i =>
            {
                var pi = pis[i];

                QuickBoundingBox boundingBox = pi.GetBoundingBox(true);

                QuickBoundingBox[] queryBBFields = new QuickBoundingBox[rotations.Count];
                for (int j = 0; j < rotations.Count; ++j)
                {
                    var m = rotations[j];
                    // Lifts the 2D rotation into a 4x4 matrix with no translation, so the box is
                    // rotated about the origin.
                    var m4 = new Matrix4x4(m.M11, m.M12, 0, 0, m.M21, m.M22, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
                    // Subtracts the unrotated box's XY centre, so all rotated boxes of an item
                    // share one reference point.
                    queryBBFields[j] = boundingBox.Transform(m4).Translate(-boundingBox.Center.XY());
                }

                // One box per rotation, as Min.X, Min.Y, Max.X, Max.Y.
                sItems[i] = new Anneal.Item(queryBBFields.Select(b => new[] { new Vector4(b.Min.X, b.Min.Y, b.Max.X, b.Max.Y) }), Vector2.Zero);
            });



            // Orders by descending area of the first geometry entry, so larger items are packed
            // first. OrderBy is stable, so equal areas keep their input order.
            var sortedItms = sItems.ToList().Select((x, i) => new Tuple<Item, int>(x, i)).OrderBy(x => -x.Item1.Geometry[0].Area()).ToList().Select(x => x.Item1).ToArray();



            // Uses the same ordering as sortedItms, so indices[k] is the pis index of
            // sortedItms[k].
            int[] indices = sItems.ToList().Select((x, i) => new Tuple<Item, int>(x, i)).OrderBy(x => -x.Item1.Geometry[0].Area()).ToList().Select(x => x.Item2).ToArray();

            QuickBoundingBox entireBox = new QuickBoundingBox(projFields);

            // Setup i holds the first i+1 fields, so searches start with one field and grow. With
            // three fields this gives [f0], [f0,f1] and [f0,f1,f2].
            var setups = new List<Vector4[]>();
            for (int i = 0; i < projFields.Count; i++)
            {
                Vector4[] vectors = new Vector4[i + 1];
                for (int j = 0; j < vectors.Length; j++) vectors[j] = BBToVec4(projFields[j]);
                setups.Add(vectors);
            }

            // When the seam line may be crossed, each joined region is added as a further
            // single-field setup after the prefixes.
            if (!avoidSeamline)
            {
                var extras = Placement.ComputeJoinedRegions(projFields);
                foreach (var extra in extras)
                {
                    Vector4[] vectors = new Vector4[] { BBToVec4(extra) };
                    setups.Add(vectors);
                }
            }

            Anneal.Item[] resultArray = null;

            var tokenSource = new System.Threading.CancellationTokenSource();
            var token = tokenSource.Token;


            static Vector4 BBToVec4(QuickBoundingBox bb)
            {
                return new Vector4(bb.Min.X, bb.Min.Y, bb.Max.X, bb.Max.Y);
            }


            // Uses the shared token, so cancelling after the first success signals every running
            // search.
            async Task<(bool, Dental.CAD.Logic.PrSt.Anneal.Item[])> doTaskAsync(Vector4[] platFields)
            {
                // Each setup packs its own copies, since the setups run side by side. A setup
                // succeeds when every item fits its fields.
                return await Task.Run(() =>
                {
                    return SimulatedAnnealing(sortedItms.Select(x => x.ShallowCopy()).ToArray(), translations, platFields, token);
                });
            }

            // The queue is drained in order, so an earlier setup wins over a later one even if the
            // later one finishes first.
            Queue<System.Threading.Tasks.Task<(bool, Dental.CAD.Logic.PrSt.Anneal.Item[])>> tasks = new Queue<Task<(bool, Item[])>>(setups.Select(doTaskAsync).ToList());


            int skip = 1;

            // Queues the setup at skip and advances it; does nothing once every setup index has
            // been used.
            void startNewTask()
            {
                if (skip >= setups.Count) return;
                var platFields = setups[skip++];
                tasks.Enqueue(doTaskAsync(platFields));
            }



            // Tops the queue up to at most 20 pending tasks.
            while (tasks.Count < 20)
            {
                if (!(setups.Count > skip))
                {
                    break;
                }

                startNewTask();
            }




            while (tasks.Any())
            {
                var task = tasks.Dequeue();
                // Cancellation only happens just before the loop exits, so this wait does not meet
                // an already cancelled token.
                task.Wait(token);


                // A failed setup frees a slot, which is refilled with the next setup.
                if (!task.Result.Item1)
                {
                    startNewTask();
                }
                else
                {
                    resultArray = task.Result.Item2;


                    // Stops the remaining searches; their results are not awaited.
                    tokenSource.Cancel();


                    break;

                }
            }




            // Items that annealing did not place are taken from the front of the sorted order,
            // which holds the largest items. With 10 items and a result of 7, the first 3 are
            // placed in front of the platform. With no result, all 10 are.
            int NUM_BEST_ITEMS = resultArray == null ? sortedItms.Length : sortedItms.Length - resultArray.Length;

            QuickBoundingBox[] queryBBSorted = new QuickBoundingBox[NUM_BEST_ITEMS];
            for (int index = 0; index < NUM_BEST_ITEMS; ++index)
            {
                // Uses the item's unrotated box, because these items keep no annealing rotation.
                queryBBSorted[index] = pis[indices[index]].GetBoundingBox(true);
            }


            for (int index = 0; index < pis.Length; ++index)
            {
                var pi = pis[indices[index]];

                Anneal.Item item;
                if (index < NUM_BEST_ITEMS)
                {
                    item = sortedItms[index];

                    // Passes a copy of all boxes and this item's index. Each box is moved after
                    // placement, so later items see where earlier ones went.
                    Vector2 translation = Placement.InFrontOfPlatformTranslation(queryBBSorted[index], queryBBSorted.ToArray(), index, entireBox);

                    item.Translation += translation;
                    queryBBSorted[index] = queryBBSorted[index].Translate(translation);
                }
                else
                {
                    // Maps the remaining sorted positions onto resultArray in order. With 10 items
                    // and 7 results, index 3 reads resultArray[0] and index 9 reads
                    // resultArray[6].
                    item = resultArray[index - sItems.Length + resultArray.Length];
                }



                // Merges world and post-world, then drops the translation, so the item's old
                // position does not add to the new one.
                var matrix = pi.MeshRendererWorld.Value.Cvt() * pi.MeshRendererPostWorld.Value.Cvt();
                matrix.Translation = Vector3.Zero;


                // With System.Numerics row vectors, the existing orientation applies first, then
                // the chosen rotation, then the XY translation.
                pi.MeshRendererWorld.Set((matrix * new Matrix4x4(rotations[item.RotationIndex]) * Matrix4x4.CreateTranslation(new Vector3(item.Translation, 0))).Cvt(), callCallback: false);
                // Post-world is reset because the whole pose now lives in the world matrix.
                pi.MeshRendererPostWorld.Set(Matrix4x4.Identity.Cvt(), callCallback: false);





            }
        }




        private void ApplySimpleNestingGlobal(IList<PrintStudioItem> pis, IList<QuickBoundingBox> projFields, float itemD)
        {
            // The nesting works on a matrix dictionary, so items move only when post-world is set
            // below.
            var matrices = SimpleNestingGlobal(pis.ToArray(), projFields.ToList(), itemD);
            foreach (var pi in pis)
            {
                pi.MeshRendererPostWorld.Set(matrices[pi].Cvt(), callCallback: false);
            }

        }



        private static void ApplySimpleNesting(IList<PrintStudioItem> fixedItems, IList<PrintStudioItem> freeItems, IList<QuickBoundingBox> projFields, float itemD)
        {
            var core = PrintStudioCore.Instance;
            // Each shift is multiplied onto the current post-world, so repeated calls add up.
            SimpleNesting(fixedItems, freeItems, projFields, itemD, core.AvoidSeamLine.Value,
                pi => pi.GetBoundingBox(true),
                (pi, shift) => pi.MeshRendererPostWorld.Set((pi.MeshRendererPostWorld.Value.Cvt() * Matrix4x4.CreateTranslation(shift)).Cvt(), callCallback: false));
        }


        private static void SimpleNesting(IList<PrintStudioItem> fixedItems, IList<PrintStudioItem> freeItems, IList<QuickBoundingBox> projFields, float itemD, bool avoidSeamline,
            Func<PrintStudioItem, QuickBoundingBox> getBox, Action<PrintStudioItem, Vector3> setShift)
        {
            // Stops after the first attempt if it succeeds or if the seam line must be avoided.
            // Otherwise each joined region is tried alone, until one fits. Shifts from earlier
            // attempts have already been applied through setShift.
            if (SimpleNesting(fixedItems, freeItems, projFields, itemD, getBox, setShift) || avoidSeamline) return;

            var projFields2 = Placement.ComputeJoinedRegions(projFields);
            foreach (var f in projFields2)
            {
                if (SimpleNesting(fixedItems, freeItems, new List<QuickBoundingBox>() { f }, itemD, getBox, setShift))
                    break;
            }
        }

        /// <summary>
        /// Returns true only when every free item's placed box overlaps the platform area; with no
        /// free items it returns true.
        /// </summary>
        private static bool SimpleNesting(IList<PrintStudioItem> fixedItems, IList<PrintStudioItem> freeItems, IList<QuickBoundingBox> projFields, float itemD,
            Func<PrintStudioItem, QuickBoundingBox> getBox, Action<PrintStudioItem, Vector3> setShift)
        {
            bool hasAllNonColliding = true;

            // Enlarges each side by half the distance, so two touching boxes keep itemD between
            // the items.
            Vector3 enlarge = new Vector3(itemD / 2, itemD / 2, 0);

            // Fixed items fill the first slots and free items follow in placement order; the
            // centering step relies on this to map an index back to its item.
            QuickBoundingBox[] existingBounds = new QuickBoundingBox[fixedItems.Count + freeItems.Count];

            for (int p = 0; p < fixedItems.Count; p++)
            {
                var pi = fixedItems[p];

                existingBounds[p] = getBox(pi).Enlarge(enlarge);
            }

            List<Vector2> translations = new List<Vector2>();

            // Sorts the caller's list in place, largest box area first, because the comparer
            // returns 1 when e1 is smaller.
            freeItems.SortStable((e1, e2) => getBox(e1).Area < getBox(e2).Area ? 1 : -1);

            QuickBoundingBox entireBox = new QuickBoundingBox(projFields);

            bool hasAggressivePrinsItem = false;
            int existingBoundsCount = fixedItems.Count;
            foreach (var pi in freeItems)
            {
                var box = getBox(pi).Enlarge(enlarge);

                // Checks whether the enlarged box is wider or deeper than the first field.
                bool doesNotfitWithoutOverlaping0 = box.Extent.X > projFields.First().Extent.X || box.Extent.Y > projFields.First().Extent.Y;

                // Placement is passed the aggressive flag when fixed items exist, when this item
                // is too big for the first field, or when an earlier oversized item landed on the
                // platform.
                bool aggressive = fixedItems.Count > 0 | doesNotfitWithoutOverlaping0 | hasAggressivePrinsItem;
                var bestTrans = Placement.BestAddTranslation(box, existingBounds, existingBoundsCount, projFields, translations, aggressive);
                // The XY shift works out to bestTrans. The Z shift puts the box bottom at the
                // first field's Min.Z plus the item's level.
                var translation = new Vector3(bestTrans.X + box.Min.X, bestTrans.Y + box.Min.Y, projFields.First().Min.Z + pi.RectangularLevelNoNull);

                var oldPos = box.Min;
                var shift = translation - oldPos;
                setShift(pi, shift);

                // Moves the box the same way setShift moved the item, so later placements test
                // against its new position.
                box = new QuickBoundingBox(box.Min + shift, box.Max + shift);


                existingBounds[existingBoundsCount++] = box;


                // The 1e-32 threshold counts only real overlap, so a box that merely touches the
                // platform edge is not a hit.
                bool hit = entireBox.Intersection(box).Area > 1e-32f;

                if (doesNotfitWithoutOverlaping0 && hit)
                {
                    hasAggressivePrinsItem = true;
                }

                hasAllNonColliding &= hit;
            }



            // With no fixed items, each field's group of boxes is centred on that field. When an
            // oversized item was placed, the whole platform is used as one field instead.
            if (fixedItems.Count == 0)
            {
                var projFields2 = hasAggressivePrinsItem ? new List<QuickBoundingBox>() { entireBox } : projFields.ToList();

                foreach (var field in projFields2)
                {

                    var thisPlatformIndices = existingBounds.Select((bb, idx) => new { bb, idx }).Where(t => field.Intersection(t.bb).Area > 1e-32f).Select(t => t.idx);

                    QuickBoundingBox mixed = new QuickBoundingBox(thisPlatformIndices.Select(idx => existingBounds[idx]));

                    // Only XY is moved; Z keeps the level set during placement.
                    var trans = field.Center - mixed.Center;
                    trans.Z = 0;

                    foreach (var index in thisPlatformIndices)
                    {
                        var pi = index < fixedItems.Count ? fixedItems[index] : freeItems[index - fixedItems.Count];
                        setShift(pi, trans);
                        existingBounds[index] = existingBounds[index].Translate(trans.XY());
                    }
                }


            }
            return hasAllNonColliding;
        }


        private static void Center(IList<PrintStudioItem> items, QuickBoundingBox entire, Func<PrintStudioItem, QuickBoundingBox> getBox, Action<PrintStudioItem, Vector3> setShift)
        {
            // Starts empty so that an empty list leaves every item unmoved.
            QuickBoundingBox? mixedBB = null;

            foreach (var pi in items)
            {
                var bb = getBox(pi);
                // Grows the union box one item at a time.
                mixedBB = mixedBB == null ? bb : new QuickBoundingBox(mixedBB.Value, bb);
            }

            if (mixedBB != null)
            {
                float offsetX = entire.Center.X - mixedBB.Value.Center.X;
                float offsetY = entire.Center.Y - mixedBB.Value.Center.Y;

                foreach (var pi in items)
                {
                    // Every item gets the same XY offset, so their layout relative to each other
                    // is kept while the group moves to the centre of entire.
                    setShift(pi, new Vector3(offsetX, offsetY, 0));
                }
            }
        }



        #endregion



        #region Col.

        private Dictionary<PrintStudioItem, Matrix4x4> SimpleNestingGlobal(PrintStudioItem[] pis, List<QuickBoundingBox> projFields, float itemD)
        {
            var matrices = new Dictionary<PrintStudioItem, Matrix4x4>();

            foreach (var pi in pis)
            {
                // Every item starts at identity; Dictionary.Add throws if pis holds the same item
                // twice.
                matrices.Add(pi, Matrix4x4.Identity);
            }

            // getBox reads each box through its accumulated matrix, so the items' own transforms
            // are left unchanged.
            SimpleNesting(new List<PrintStudioItem>(), pis.ToList(), projFields, itemD, PrintStudioCore.Instance.AvoidSeamLine.Value,
                pi => pi.GetBoundingBox(false, matrices[pi]),
                (pi, shift) => matrices[pi] *= Matrix4x4.CreateTranslation(shift));
            return matrices;
        }



        #endregion



        #region Col. Asn.

        private async Task<Dictionary<PrintStudioItem, Matrix4x4>> EstimatePlacementGloballyAsync_DEPRECATED(PrintStudioItem[] pis, List<QuickBoundingBox> projFields, float itemD)
        {
            var matrices = new Dictionary<PrintStudioItem, Matrix4x4>();

            // Items with a custom orientation are treated as fixed and free items are placed
            // around them.
            var fixedItems = pis.Where(item => item.CustomOrientation.Value).ToList();
            var freeItems = pis.Where(item => !item.CustomOrientation.Value).ToList();


            bool isAutomatedFlow = PrintStudioCore.Instance.PreselectedEntities.Value;
            // Outside the preselected flow, every item is free to move.
            if (!isAutomatedFlow)
            {
                freeItems.AddRange(fixedItems);
                fixedItems.Clear();
            }


            if (fixedItems.Any())
            {
                var parallel = new Dental.VisLib.Core.DispatchedParallelTaskC<Matrix4x4[]>(t =>
                {
                    t.SetTaskResult(fixedItems.Select(o => o.MeshRendererWorld.Value.Cvt().InvertM()).ToArray());
                }, fixedItems.Select(o => o.MeshHandle.Value).ToArray());

                var ms = await parallel.WaitUntilFinishedAndGetResultEx();

                for (int i = 0; i < fixedItems.Count; i++)
                {
                    var pi = fixedItems[i];
                    var m = pi.MeshRendererWorld.Value.Cvt();
                    m = m.InvertM();

                    // Each fixed item's entry combines the inverse of its world matrix with the
                    // matrix returned by the dispatched task for that item.
                    matrices.Add(pi, m * ms[i]);
                }
            }

            foreach (var pi in freeItems)
            {
                matrices.Add(pi, Matrix4x4.Identity);
            }


            // Runs nesting off the calling thread; both lambdas read and write the shared
            // dictionary.
            await Task.Run(() => { SimpleNesting(fixedItems, freeItems, projFields, itemD, PrintStudioCore.Instance.AvoidSeamLine.Value,
                pi => pi.GetBoundingBox(false, matrices[pi]),
                (pi, shift) => matrices[pi] *= Matrix4x4.CreateTranslation(shift)); });




            return matrices;
        }





        private async Task PlaceItemsGloballyAsync_DEPRECATED(PrintStudioItem[] pis, List<QuickBoundingBox> projFields, float itemD)
        {
            var matrices = await EstimatePlacementGloballyAsync_DEPRECATED(pis, projFields, itemD);

            foreach (var pi in pis)
            {
                pi.MeshRendererPostWorld.Set((matrices[pi]).Cvt(), callCallback: false);
            }
        }



        private async Task OptimizeOrientationAsync(PrintStudioItem[] optimize)
        {
            // ms[i] is read as the suggestion for optimize[i].
            var ms = await optimize.WhenAllOptimizedAsync(pi => pi.SuggestItemOrientationAsync());

            for (int i = 0; i < ms.Length; i++)
            {
                var pi = optimize[i];

                // With Rectangular set, FromFile and FromMetadata orientations skip both the
                // suggestion and the custom-orientation check.
                if (Rectangular.Value)
                {
                    switch (pi.Orientation.Value)
                    {
                        case EOrientation.FromFile:
                            pi.MeshRendererWorld.Set(Matrix4x4.Identity.Cvt(), callCallback: false);
                            continue;
                        case EOrientation.FromMetadata:
                            // Uses M if set, else CI_M, else identity, and keeps only its rotation
                            // part.
                            var m = pi.M.Value ?? pi.CI_M.Value ?? Matrix4x4.Identity.Cvt();
                            var xm = m.Cvt();
                            xm.Translation = System.Numerics.Vector3.Zero;
                            m = xm.Cvt();
                            pi.MeshRendererWorld.Set(m, callCallback: false);
                            continue;
                    }
                }

                // Items with a custom orientation keep their current world matrix.
                if (pi.CustomOrientation.Value) continue;

                // A missing suggestion falls back to identity.
                pi.MeshRendererWorld.Set((ms[i] ?? Matrix4x4.Identity).Cvt(), callCallback: false);
            }
        }


        #endregion

        #region Col.

        public Dental.VisLibPP.QuickBoundingBox GetPlatformBoundingBox()
        {
            float collisionDistance = Parent.ActualCollisionDToMuffle;

            float scale = PrintStudioCore.Instance.ScalingXY.Value;

            float bufferXY = 0.01f;

            // Width and depth are unscaled, then pulled in on each side by the collision distance
            // plus 0.01. With width 100, scale 1 and distance 2, X runs from -47.99 to 47.99. Z
            // runs from 0.01 to height minus 0.01.
            return new QuickBoundingBox(
                new Vector3(
                    -Width.Value / 2 / scale + collisionDistance + bufferXY,
                    -Depth.Value / 2 / scale + collisionDistance + bufferXY,
                    bufferXY),
                new Vector3(
                    Width.Value / 2 / scale - collisionDistance - bufferXY,
                    Depth.Value / 2 / scale - collisionDistance - bufferXY,
                    Height.Value - bufferXY));
        }


        public Dental.VisLibPP.Application3D.BoundingBox GetPlatformBoundingBody(bool forCounting)
        {
            var core = PrintStudioCore.Instance;
            float scale = core.ScalingXY.Value;

            var center = Shift.Value ?? Vector3.Zero;
            float width_ = Width.Value / scale;
            float height = Height.Value;
            float depth_ = Depth.Value / scale;


            // The box is centred on Shift, or the origin if there is none, and raised by half its
            // height, so it runs from z=0 up to the platform height.
            var bb = new Dental.VisLibPP.Application3D.BoundingBox
            {
                Center = center + new Vector3(0, 0, height / 2),
                Size = new Vector3(width_, depth_, height)
            };
            // Always uses Add, and adds Not when the body is used for counting.
            bb.Op = Dental.VisLibPP.Application3D.BoundingBodyGPU.EOp.Add | (forCounting ? Dental.VisLibPP.Application3D.BoundingBodyGPU.EOp.Not : 0);
            bb.Color = PrintStudioCore.CollidingColor;
            return bb;
        }



        #endregion
    }
}
