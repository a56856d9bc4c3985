/*
 * Appends two fixed, mirrored batch layouts to a caller-supplied batch list. Each layout is a
 * complete table of parts for three configurations: Cfg100, Cfg200 and Cfg200TP. A part is a base,
 * a ring, one of three muffle shells, or one of three plungers, and each part carries its file
 * name, cylinder dimensions, local position and a type tag. Trix4AllMode() is queried while each
 * part is built. It switches the base and plunger files and sizes, lowers some parts by 4.5, and
 * retags the rings. The method keeps no state: everything it produces ends up in the list passed
 * in.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Windows.Storage;
using Windows.UI.Input.Inking;
using Dental.Utils;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;

namespace Dental.CAD.Logic.PrSt
{
    public partial class PrintStudioCore
    {
        /// <summary>
        /// Appends exactly two Batch objects to platformBatches and returns nothing. The first
        /// batch is centred at Y = -28.1 and the second at Y = +28.1. Entries already in the list
        /// are left untouched and nothing checks for earlier copies, so calling the method twice
        /// leaves four batches. A null list throws at the first Add, before either batch is added.
        /// Each batch holds 24 components: 3 bases, 3 rings, 9 muffle shells (three files for each
        /// of three configurations) and 9 plungers (three positions for each configuration).
        /// Consumers are expected to pick out the components whose Configuration matches the active
        /// one.
        /// </summary>
        public static void GetNonRectangularBatches(List<Batch> platformBatches)
        {
            // batchB is only another name for the caller's list, not a copy. The Add below
            // therefore writes straight into platformBatches, and the caller sees the new batch as
            // soon as the call returns.
            var batchB = platformBatches;
            // The batch Position offsets the whole layout along Y. Component positions are local
            // to this offset: bases, rings and muffles sit at X = 0 and Y = 0, and plungers sit
            // off-centre. The muffle shells have a height of 46 and a radius of 24.5, except the
            // three Cfg100 shells, which have a radius of 17. The muffle0 and muffle1 entries set
            // Occluder, while muffle2 does not. Cfg200TP reuses the 200g files, with the same
            // sizes as Cfg200. The plunger files carry no subfolder prefix, so all three
            // configurations share them.
            batchB.Add(new()
            {
                Position = new()
                {
                    X = 0f,
                    Y = -28.1f,
                    Z = 0f,
                },
                Components =
                [
                    new()
                    {
                        // In Trix4AllMode every configuration uses the same "base1.stc" file and
                        // its base drops to Z = -4.5. The Cfg100 ring also drops to -4.5, and all
                        // rings are tagged "N/A" instead of "Base". Otherwise each base comes from
                        // its own "100g" or "200g" subfolder at Z = 0. Trix4AllMode() is called
                        // again for every property that depends on it rather than once per method.
                        // Plungers likewise switch between "plunger1.stc" with radius 6.525 and
                        // "plunger0.stc" with radius 6.783. Their positions (15, 0), (-7.5, 12.99)
                        // and (-7.5, -12.99) lie about 15 from the centre, 120 degrees apart. For
                        // example, 7.5² + 12.99² is about 225, so the distance is about 15.
                        Filename = Trix4AllMode() ? "base1.stc" : "100g\\base.stc",
                        Configuration = Cfg100,
                        Dimensions = new()
                        {
                            Radius = (decimal)24.5,
                            Height = 12m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = Trix4AllMode() ? -4.5f : 0.0f,
                        },
                        Type = "Base",
                    },
                    new()
                    {
                        Filename = Trix4AllMode() ? "base1.stc" : "200g\\base.stc",
                        Configuration = Cfg200,
                        Dimensions = new()
                        {
                            Radius = (decimal)24.5,
                            Height = 12m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = Trix4AllMode() ? -4.5f : 0.0f,
                        },
                        Type = "Base",
                    },
                    new()
                    {
                        Filename = Trix4AllMode() ? "base1.stc" : "200g\\base.stc",
                        Configuration = Cfg200TP,
                        Dimensions = new()
                        {
                            Radius = (decimal)24.5,
                            Height = 12m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = Trix4AllMode() ? -4.5f : 0.0f,
                        },
                        Type = "Base",
                    },
                    new()
                    {
                        Filename = "100g\\ring.stc",
                        Configuration = Cfg100,
                        Dimensions = new()
                        {
                            Radius = (decimal)24.5,
                            Height = 12m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = Trix4AllMode() ? -4.5f : 0.0f,
                        },
                        Type = Trix4AllMode() ? "N/A" : "Base",
                    },
                    new()
                    {
                        Filename = "200g\\ring.stc",
                        Configuration = Cfg200,
                        Dimensions = new()
                        {
                            Radius = (decimal)24.5,
                            Height = 12m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Type = Trix4AllMode() ? "N/A" : "Base",
                    },
                    new()
                    {
                        Filename = "200g\\ring.stc",
                        Configuration = Cfg200TP,
                        Dimensions = new()
                        {
                            Radius = (decimal)24.5,
                            Height = 12m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Type = Trix4AllMode() ? "N/A" : "Base",
                    },
                    new()
                    {
                        Filename = "100g\\muffle0.stc",
                        Configuration = Cfg100,
                        Dimensions = new()
                        {
                            Radius = 17m,
                            Height = 46m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Occluder = true,
                        Type = "OuterCollisionObject",
                    },
                    new()
                    {
                        Filename = "200g\\muffle0.stc",
                        Configuration = Cfg200,
                        Dimensions = new()
                        {
                            Radius = (decimal)24.5,
                            Height = 46m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Occluder = true,
                        Type = "OuterCollisionObject",
                    },
                    new()
                    {
                        Filename = "200g\\muffle0.stc",
                        Configuration = Cfg200TP,
                        Dimensions = new()
                        {
                            Radius = (decimal)24.5,
                            Height = 46m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Occluder = true,
                        Type = "OuterCollisionObject",
                    },
                    new()
                    {
                        Filename = "100g\\muffle1.stc",
                        Configuration = Cfg100,
                        Dimensions = new()
                        {
                            Radius = 17m,
                            Height = 46m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Occluder = true,
                        Type = "OuterCollisionObject",
                    },
                    new()
                    {
                        Filename = "200g\\muffle1.stc",
                        Configuration = Cfg200,
                        Dimensions = new()
                        {
                            Radius = (decimal)24.5,
                            Height = 46m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Occluder = true,
                        Type = "OuterCollisionObject",
                    },
                    new()
                    {
                        Filename = "200g\\muffle1.stc",
                        Configuration = Cfg200TP,
                        Dimensions = new()
                        {
                            Radius = (decimal)24.5,
                            Height = 46m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Occluder = true,
                        Type = "OuterCollisionObject",
                    },
                    new()
                    {
                        Filename = "100g\\muffle2.stc",
                        Configuration = Cfg100,
                        Dimensions = new()
                        {
                            Radius = 17m,
                            Height = 46m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Type = "OuterCollisionObject",
                    },
                    new()
                    {
                        Filename = "200g\\muffle2.stc",
                        Configuration = Cfg200,
                        Dimensions = new()
                        {
                            Radius = (decimal)24.5,
                            Height = 46m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Type = "OuterCollisionObject",
                    },
                    new()
                    {
                        Filename = "200g\\muffle2.stc",
                        Configuration = Cfg200TP,
                        Dimensions = new()
                        {
                            Radius = (decimal)24.5,
                            Height = 46m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Type = "OuterCollisionObject",
                    },
                    new()
                    {
                        Filename = Trix4AllMode() ? "plunger1.stc" : "plunger0.stc",
                        Configuration = Cfg100,
                        Dimensions = new()
                        {
                            Radius = Trix4AllMode() ? 6.525m : 6.783m,
                            Height = 28.56m,
                        },
                        Position = new()
                        {
                            X = 15.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Type = "InnerPart",
                    },
                    new()
                    {
                        Filename = Trix4AllMode() ? "plunger1.stc" : "plunger0.stc",
                        Configuration = Cfg100,
                        Dimensions = new()
                        {
                            Radius = Trix4AllMode() ? 6.525m : 6.783m,
                            Height = 28.56m,
                        },
                        Position = new()
                        {
                            X = -7.5f,
                            Y = 12.99f,
                            Z = 0.0f,
                        },
                        Type = "InnerPart",
                    },
                    new()
                    {
                        Filename = Trix4AllMode() ? "plunger1.stc" : "plunger0.stc",
                        Configuration = Cfg100,
                        Dimensions = new()
                        {
                            Radius = Trix4AllMode() ? 6.525m : 6.783m,
                            Height = 28.56m,
                        },
                        Position = new()
                        {
                            X = -7.5f,
                            Y = -12.99f,
                            Z = 0.0f,
                        },
                        Type = "InnerPart",
                    },
                    new()
                    {
                        Filename = Trix4AllMode() ? "plunger1.stc" : "plunger0.stc",
                        Configuration = Cfg200,
                        Dimensions = new()
                        {
                            Radius = Trix4AllMode() ? 6.525m : 6.783m,
                            Height = 28.56m,
                        },
                        Position = new()
                        {
                            X = 15.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Type = "InnerPart",
                    },
                    new()
                    {
                        Filename = Trix4AllMode() ? "plunger1.stc" : "plunger0.stc",
                        Configuration = Cfg200,
                        Dimensions = new()
                        {
                            Radius = Trix4AllMode() ? 6.525m : 6.783m,
                            Height = 28.56m,
                        },
                        Position = new()
                        {
                            X = -7.5f,
                            Y = 12.99f,
                            Z = 0.0f,
                        },
                        Type = "InnerPart",
                    },
                    new()
                    {
                        Filename = Trix4AllMode() ? "plunger1.stc" : "plunger0.stc",
                        Configuration = Cfg200,
                        Dimensions = new()
                        {
                            Radius = Trix4AllMode() ? 6.525m : 6.783m,
                            Height = 28.56m,
                        },
                        Position = new()
                        {
                            X = -7.5f,
                            Y = -12.99f,
                            Z = 0.0f,
                        },
                        Type = "InnerPart",
                    },
                    new()
                    {
                        Filename = Trix4AllMode() ? "plunger1.stc" : "plunger0.stc",
                        Configuration = Cfg200TP,
                        Dimensions = new()
                        {
                            Radius = Trix4AllMode() ? 6.525m : 6.783m,
                            Height = 28.56m,
                        },
                        Position = new()
                        {
                            X = 15.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Type = "InnerPart",
                    },
                    new()
                    {
                        Filename = Trix4AllMode() ? "plunger1.stc" : "plunger0.stc",
                        Configuration = Cfg200TP,
                        Dimensions = new()
                        {
                            Radius = Trix4AllMode() ? 6.525m : 6.783m,
                            Height = 28.56m,
                        },
                        Position = new()
                        {
                            X = -7.5f,
                            Y = 12.99f,
                            Z = 0.0f,
                        },
                        Type = "InnerPart",
                    },
                    new()
                    {
                        Filename = Trix4AllMode() ? "plunger1.stc" : "plunger0.stc",
                        Configuration = Cfg200TP,
                        Dimensions = new()
                        {
                            Radius = Trix4AllMode() ? 6.525m : 6.783m,
                            Height = 28.56m,
                        },
                        Position = new()
                        {
                            X = -7.5f,
                            Y = -12.99f,
                            Z = 0.0f,
                        },
                        Type = "InnerPart",
                    },
                ],
            });
            // batchC is a second alias of the same caller list, not a separate collection. Because
            // it is added after batchB, the +Y batch always follows the -Y batch. Code that reads
            // the list by index will see the -Y batch first and the +Y batch second, after any
            // batches that were already there.
            var batchC = platformBatches;
            // This batch mirrors the first one across Y = 0. The centres are 28.1 + 28.1 = 56.2
            // apart. Each base has a radius of 24.5, so each is 49 across, which leaves 56.2 - 49
            // = 7.2 between the two base edges along Y. Inside the batch, the plungers are about
            // 25.98 apart centre to centre (2 · 15 · sin 60°). Minus two radii of 6.783, that
            // leaves about 12.4 of clearance between neighbouring plungers. Each plunger's outer
            // edge reaches 15 + 6.783 = 21.783 from the batch centre.
            batchC.Add(new()
            {
                Position = new()
                {
                    X = 0f,
                    Y = 28.1f,
                    Z = 0f,
                },
                Components =
                [
                    new()
                    {
                        // This component list uses the same order as the first batch: bases,
                        // rings, muffle0, muffle1, muffle2, then plungers, each in Cfg100, Cfg200,
                        // Cfg200TP order. Its sizes, file names, tags and plunger offsets follow
                        // the same Trix4AllMode switches. The two lists are written out separately
                        // rather than built from one shared list, so the batches never share
                        // component objects. A change to a part's size, file or offset in one
                        // batch must be repeated here for the two to stay alike.
                        Filename = Trix4AllMode() ? "base1.stc" : "100g\\base.stc",
                        Configuration = Cfg100,
                        Dimensions = new()
                        {
                            Radius = (decimal)24.5,
                            Height = 12m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = Trix4AllMode() ? -4.5f : 0.0f,
                        },
                        Type = "Base",
                    },
                    new()
                    {
                        Filename = Trix4AllMode() ? "base1.stc" : "200g\\base.stc",
                        Configuration = Cfg200,
                        Dimensions = new()
                        {
                            Radius = (decimal)24.5,
                            Height = 12m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = Trix4AllMode() ? -4.5f : 0.0f,
                        },
                        Type = "Base",
                    },
                    new()
                    {
                        Filename = Trix4AllMode() ? "base1.stc" : "200g\\base.stc",
                        Configuration = Cfg200TP,
                        Dimensions = new()
                        {
                            Radius = (decimal)24.5,
                            Height = 12m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = Trix4AllMode() ? -4.5f : 0.0f,
                        },
                        Type = "Base",
                    },
                    new()
                    {
                        Filename = "100g\\ring.stc",
                        Configuration = Cfg100,
                        Dimensions = new()
                        {
                            Radius = (decimal)24.5,
                            Height = 12m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = Trix4AllMode() ? -4.5f : 0.0f,
                        },
                        Type = Trix4AllMode() ? "N/A" : "Base",
                    },
                    new()
                    {
                        Filename = "200g\\ring.stc",
                        Configuration = Cfg200,
                        Dimensions = new()
                        {
                            Radius = (decimal)24.5,
                            Height = 12m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = Trix4AllMode() ? -4.5f : 0.0f,
                        },
                        Type = Trix4AllMode() ? "N/A" : "Base",
                    },
                    new()
                    {
                        Filename = "200g\\ring.stc",
                        Configuration = Cfg200TP,
                        Dimensions = new()
                        {
                            Radius = (decimal)24.5,
                            Height = 12m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Type = Trix4AllMode() ? "N/A" : "Base",
                    },
                    new()
                    {
                        Filename = "100g\\muffle0.stc",
                        Configuration = Cfg100,
                        Dimensions = new()
                        {
                            Radius = 17m,
                            Height = 46m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Occluder = true,
                        Type = "OuterCollisionObject",
                    },
                    new()
                    {
                        Filename = "200g\\muffle0.stc",
                        Configuration = Cfg200,
                        Dimensions = new()
                        {
                            Radius = (decimal)24.5,
                            Height = 46m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Occluder = true,
                        Type = "OuterCollisionObject",
                    },
                    new()
                    {
                        Filename = "200g\\muffle0.stc",
                        Configuration = Cfg200TP,
                        Dimensions = new()
                        {
                            Radius = (decimal)24.5,
                            Height = 46m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Occluder = true,
                        Type = "OuterCollisionObject",
                    },
                    new()
                    {
                        Filename = "100g\\muffle1.stc",
                        Configuration = Cfg100,
                        Dimensions = new()
                        {
                            Radius = 17m,
                            Height = 46m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Occluder = true,
                        Type = "OuterCollisionObject",
                    },
                    new()
                    {
                        Filename = "200g\\muffle1.stc",
                        Configuration = Cfg200,
                        Dimensions = new()
                        {
                            Radius = (decimal)24.5,
                            Height = 46m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Occluder = true,
                        Type = "OuterCollisionObject",
                    },
                    new()
                    {
                        Filename = "200g\\muffle1.stc",
                        Configuration = Cfg200TP,
                        Dimensions = new()
                        {
                            Radius = (decimal)24.5,
                            Height = 46m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Occluder = true,
                        Type = "OuterCollisionObject",
                    },
                    new()
                    {
                        Filename = "100g\\muffle2.stc",
                        Configuration = Cfg100,
                        Dimensions = new()
                        {
                            Radius = 17m,
                            Height = 46m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Type = "OuterCollisionObject",
                    },
                    new()
                    {
                        Filename = "200g\\muffle2.stc",
                        Configuration = Cfg200,
                        Dimensions = new()
                        {
                            Radius = (decimal)24.5,
                            Height = 46m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Type = "OuterCollisionObject",
                    },
                    new()
                    {
                        Filename = "200g\\muffle2.stc",
                        Configuration = Cfg200TP,
                        Dimensions = new()
                        {
                            Radius = (decimal)24.5,
                            Height = 46m,
                        },
                        Position = new()
                        {
                            X = 0.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Type = "OuterCollisionObject",
                    },
                    new()
                    {
                        Filename = Trix4AllMode() ? "plunger1.stc" : "plunger0.stc",
                        Configuration = Cfg100,
                        Dimensions = new()
                        {
                            Radius = Trix4AllMode() ? 6.525m : 6.783m,
                            Height = 28.56m,
                        },
                        Position = new()
                        {
                            X = 15.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Type = "InnerPart",
                    },
                    new()
                    {
                        Filename = Trix4AllMode() ? "plunger1.stc" : "plunger0.stc",
                        Configuration = Cfg100,
                        Dimensions = new()
                        {
                            Radius = Trix4AllMode() ? 6.525m : 6.783m,
                            Height = 28.56m,
                        },
                        Position = new()
                        {
                            X = -7.5f,
                            Y = 12.99f,
                            Z = 0.0f,
                        },
                        Type = "InnerPart",
                    },
                    new()
                    {
                        Filename = Trix4AllMode() ? "plunger1.stc" : "plunger0.stc",
                        Configuration = Cfg100,
                        Dimensions = new()
                        {
                            Radius = Trix4AllMode() ? 6.525m : 6.783m,
                            Height = 28.56m,
                        },
                        Position = new()
                        {
                            X = -7.5f,
                            Y = -12.99f,
                            Z = 0.0f,
                        },
                        Type = "InnerPart",
                    },
                    new()
                    {
                        Filename = Trix4AllMode() ? "plunger1.stc" : "plunger0.stc",
                        Configuration = Cfg200,
                        Dimensions = new()
                        {
                            Radius = Trix4AllMode() ? 6.525m : 6.783m,
                            Height = 28.56m,
                        },
                        Position = new()
                        {
                            X = 15.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Type = "InnerPart",
                    },
                    new()
                    {
                        Filename = Trix4AllMode() ? "plunger1.stc" : "plunger0.stc",
                        Configuration = Cfg200,
                        Dimensions = new()
                        {
                            Radius = Trix4AllMode() ? 6.525m : 6.783m,
                            Height = 28.56m,
                        },
                        Position = new()
                        {
                            X = -7.5f,
                            Y = 12.99f,
                            Z = 0.0f,
                        },
                        Type = "InnerPart",
                    },
                    new()
                    {
                        Filename = Trix4AllMode() ? "plunger1.stc" : "plunger0.stc",
                        Configuration = Cfg200,
                        Dimensions = new()
                        {
                            Radius = Trix4AllMode() ? 6.525m : 6.783m,
                            Height = 28.56m,
                        },
                        Position = new()
                        {
                            X = -7.5f,
                            Y = -12.99f,
                            Z = 0.0f,
                        },
                        Type = "InnerPart",
                    },
                    new()
                    {
                        Filename = Trix4AllMode() ? "plunger1.stc" : "plunger0.stc",
                        Configuration = Cfg200TP,
                        Dimensions = new()
                        {
                            Radius = Trix4AllMode() ? 6.525m : 6.783m,
                            Height = 28.56m,
                        },
                        Position = new()
                        {
                            X = 15.0f,
                            Y = 0.0f,
                            Z = 0.0f,
                        },
                        Type = "InnerPart",
                    },
                    new()
                    {
                        Filename = Trix4AllMode() ? "plunger1.stc" : "plunger0.stc",
                        Configuration = Cfg200TP,
                        Dimensions = new()
                        {
                            Radius = Trix4AllMode() ? 6.525m : 6.783m,
                            Height = 28.56m,
                        },
                        Position = new()
                        {
                            X = -7.5f,
                            Y = 12.99f,
                            Z = 0.0f,
                        },
                        Type = "InnerPart",
                    },
                    new()
                    {
                        Filename = Trix4AllMode() ? "plunger1.stc" : "plunger0.stc",
                        Configuration = Cfg200TP,
                        Dimensions = new()
                        {
                            Radius = Trix4AllMode() ? 6.525m : 6.783m,
                            Height = 28.56m,
                        },
                        Position = new()
                        {
                            X = -7.5f,
                            Y = -12.99f,
                            Z = 0.0f,
                        },
                        Type = "InnerPart",
                    },
                ],
            });
        }
    }
}
