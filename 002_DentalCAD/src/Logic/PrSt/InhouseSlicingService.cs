/*
 * Slices the united print model into a voxel volume and hands it to the 3D view. The constructor
 * only stores settings; SliceAsync does all the work. It builds one Z step from the thicknesses of
 * the model, of special layer ranges read from core parameters and of an optional fast range, then
 * maps those ranges onto step indexes. Next it fills slicing parameters from these fields and the
 * platform, slices on a worker thread, stores the volume on the core and resets the slice position
 * control. Some fields are changed during slicing, so a second call starts from changed settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Graphics;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Vortice.Mathematics;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.Logic.PrSt;

public class InhouseSlicingService : ISlicingService
{
    private readonly int _xMarginPx;
    private readonly int _yMarginPx;
    private readonly decimal _printStepZ;
    private readonly bool _snap;
    private readonly decimal _xResolutionUm;
    private readonly decimal _yResolutionUm;
    /// <summary>
    /// Not readonly because SliceAsync sets it to false for previews before passing it to the
    /// slicer.
    /// </summary>
    private bool _noFloodFill;
    private readonly bool _rectangular;

    private readonly decimal? _compressionStart;
    private readonly decimal? _compressionEnd;
    private readonly int _fastLayerStepZ;
    private readonly RendererBase _united;
    private readonly List<IInstancedRenderer> _instances;
    private readonly List<RendererBase> _additionalRenderers;
    private readonly List<INegativeVolume> _negativeVolumes;
    private readonly PrintStudioPlatform _pla;
    /// <summary>
    /// Not readonly because its Z value is replaced by a height taken from the mesh when clamping
    /// to the mesh.
    /// </summary>
    private Decimal3 _printDimensions;
    private readonly bool _fromCode;
    private readonly Int3? _aa;
    private readonly bool _storePlanes;
    private readonly bool _storeVolume;
    private readonly bool _unslab;
    /// <summary>
    /// Not readonly because SliceAsync ORs _noFloodFill into it.
    /// </summary>
    private bool _clampToMesh;
    private readonly bool _preview;
    private readonly SoftwareImage1? _lookup;

    public InhouseSlicingService(int xMarginPx, int yMarginPx, decimal printStepZ, bool snap, decimal xResolutionUm,
        decimal yResolutionUm,
        bool noFloodFill, bool rectangular, decimal? compressionStart, decimal? compressionEnd, int fastLayerStepZ,
        RendererBase united, List<IInstancedRenderer> instances,
        List<RendererBase> additionalRenderers, List<INegativeVolume> negativeVolumes, PrintStudioPlatform pla,
        Decimal3 printDimensions, bool fromCode = false, Int3? aa = null, bool storePlanes = false,
        bool storeVolume = true, bool unslab = false, bool clampToMesh = false, bool preview = false,
        SoftwareImage1? lookup = null)
    {
        _xMarginPx = xMarginPx;
        _yMarginPx = yMarginPx;
        _printStepZ = printStepZ;
        _snap = snap;
        _xResolutionUm = xResolutionUm;
        _yResolutionUm = yResolutionUm;
        _noFloodFill = noFloodFill;
        _rectangular = rectangular;
        _compressionStart = compressionStart;
        _compressionEnd = compressionEnd;
        _fastLayerStepZ = fastLayerStepZ;
        _united = united;
        _instances = instances;
        _additionalRenderers = additionalRenderers;
        _negativeVolumes = negativeVolumes;
        _printDimensions = printDimensions;
        _pla = pla;
        _fromCode = fromCode;
        _aa = aa;
        _storePlanes = storePlanes;
        _storeVolume = storeVolume;
        _unslab = unslab;
        _clampToMesh = clampToMesh;
        _preview = preview;
        _lookup = lookup;
    }

    public ISlicingService.ExportDestination Destination => ISlicingService.ExportDestination.File;

    public async Task SliceAsync()
    {
        var core = PrintStudioCore.Instance;
        var target = App.Current.D3DMain;

        SlicingRequest.SlicingLayer? fastLayer = null;

        var modelThickness = _printStepZ;

        decimal desiredStepZ = modelThickness;
        string tag = "Thickness";
        // Every parameter whose short name ends with "Thickness" gives a prefix once that suffix
        // is removed, so "BaseThickness" gives "Base". Each distinct prefix is kept once, and
        // "SPlatform" is dropped.
        var layerPrefixes = core.Parameters.Source
            .Where(px => px.ShortName.EndsWith(tag, StringComparison.OrdinalIgnoreCase))
            .Select(c => c.ShortName.Replace(tag, string.Empty, StringComparison.OrdinalIgnoreCase))
            .Distinct()
            .Except(["SPlatform"])
            .ToList()!;
        var thicknesses = new List<decimal> { modelThickness };
        var specialLayers = new List<Tuple<int, int, int, string>>();
        // A prefix becomes a special layer only if it has a nonzero thickness and a valid range.
        // "Model" is always skipped because the model thickness is already in the list. "Empty"
        // and "Ninth" are only used for rectangular prints.
        foreach (var lp in layerPrefixes)
        {
            if (string.Equals(lp, "Empty", StringComparison.OrdinalIgnoreCase) && !_rectangular)
                continue;
            if (string.Equals(lp, "Model", StringComparison.OrdinalIgnoreCase))
                continue;
            if (string.Equals(lp, "Ninth", StringComparison.OrdinalIgnoreCase) && !_rectangular)
                continue;

            var thickness = core.GetIntParameter(lp + tag, "0");
            if (thickness == 0)
                continue;

            var min = core.GetIntParameter(lp + "LayerRangeMin", "0");
            var max = core.GetIntParameter(lp + "LayerRangeMax", "0");
            // Ranges are one-based and inclusive, so both ends must be positive and ordered.
            if (min <= 0 || max <= 0 || min > max)
                continue;

            thicknesses.Add(thickness);
            specialLayers.Add(new Tuple<int, int, int, string>(thickness, min, max, lp));
        }

        {
            // The fast layer thickness must also divide into the common step, so it joins the list
            // whenever both compression bounds are set.
            var cs = _compressionStart;
            var ce = _compressionEnd;
            if (cs is not null && ce is not null)
            {
                thicknesses.Add(_fastLayerStepZ);
            }
        }

        if (thicknesses.Count > 1)
        {
            // Duplicates are removed so that equal thicknesses do not each enter the GCD loop.
            thicknesses = thicknesses.Distinct().ToList();
        }

        if (thicknesses.Count == 1)
        {
            // Only model thickness
            desiredStepZ = thicknesses[0];
        }

        // The step must divide every thickness, so it is the GCD of all of them. For example, 50
        // and 30 give 10, so a 50 layer spans 5 steps and a 30 layer spans 3.
        if (thicknesses.Count > 1)
        {
            desiredStepZ = thicknesses[0];
            for (var i = 1; i < thicknesses.Count; i++)
            {
                // Greatest common divisor
                desiredStepZ = GreatestCommonDivisor(desiredStepZ, thicknesses[i]);
            }
        }

        // A preview slices at model thickness only, and its layer list is discarded further down.
        if (_preview)
        {
            desiredStepZ = modelThickness;
        }

        var desiredSteps = new Decimal3(_xResolutionUm, _yResolutionUm, desiredStepZ);
        List<SlicingRequest.SlicingLayer>? layers = null;
        {
            var cs = _compressionStart;
            var ce = _compressionEnd;
            if (cs is not null && ce is not null)
            {
                fastLayer = SlicingRequest.SlicingLayer.Generate(cs.Value, ce.Value, _fastLayerStepZ, desiredStepZ,
                    "Fast");
                layers = [fastLayer];
            }
        }

        // The "Model" entry with range -1..-1 is added only when the common step is finer than the
        // model thickness.
        if (desiredStepZ != modelThickness)
        {
            layers ??= new List<SlicingRequest.SlicingLayer>();
            layers.Add(new SlicingRequest.SlicingLayer(-1, -1, modelThickness, "Model"));
        }

        if (specialLayers.Any())
        {
            layers ??= new List<SlicingRequest.SlicingLayer>();

            // Trace with model thickness 50, step 10 and one layer of thickness 20 over range
            // 3..4: two model layers come first, so sum = 2*50/10 = 10 = start. Then sum +=
            // 2*20/10, giving 14, and the entry covers steps 10..13. lastSlice becomes 5, so any
            // following layer counts model layers from there.
            int lastSlice = 1;
            decimal sum = 0;
            foreach (var specialLayer in specialLayers.OrderBy(x => x.Item2))
            {
                var thickness = specialLayer.Item1;
                var min = specialLayer.Item2;
                var max = specialLayer.Item3;
                var name = specialLayer.Item4;

                var inModel = min - lastSlice;
                sum += (inModel * modelThickness) / desiredStepZ;
                var start = sum;

                // interesting layers are specified like they go between first and last model layer (inclusive)
                // but really they are 1-len(layer) range, starting at 1
                sum += ((max - min + 1) * thickness) / desiredStepZ;

                // Both bounds are truncated to int, so a fractional step count is rounded down.
                layers.Add(new SlicingRequest.SlicingLayer(
                    (int)start,
                    (int)sum - 1,
                    thickness,
                    name));
                lastSlice = max + 1;
            }
        }

        if (_preview)
        {
            layers = null;
        }

        {
            // The busy message stays up until this block ends, after slicing and the view update.
            using var _ = new RegionByResource("Message_PS_ProcessSlicing");

            // Without flood fill the print height has to come from the mesh, so no flood fill
            // always implies clamping.
            _clampToMesh |= _noFloodFill;

            // The extremes are chosen so that the first value UpdateZRange supplies replaces them.
            float zMin = float.MaxValue;
            float zMax = float.MinValue;
            core.UpdateZRange(_united, ref zMin, ref zMax);

            if (_clampToMesh)
            {
                // For example, zMax 12.3 gives ceil(12.4) = 13.
                var necessaryHeight = (int)Math.Ceiling(zMax + 0.1f);
                _printDimensions.Z = necessaryHeight;
            }

            var interactiveScaleVector = core.GetInteractiveScaleVector();

            // This runs after the clamp flag has already taken the old value, so a preview still
            // clamps but does flood fill.
            if (_preview && _noFloodFill)
            {
                _noFloodFill = false;
            }
            var pars = core.Target.ComputeParamsForSlicing(_printDimensions, desiredSteps, _aa, null, null, layers,
                fastLayer, _noFloodFill, core.MirrorAlongShortestAxis());
            pars.Lookup = _lookup;
            pars.StoreVolume = _storeVolume;
            pars.Unslab = _unslab;
            pars.StorePlanes = _storePlanes;
            pars.DoNotTranslate = true;
            pars.LockZ = true;
            pars.Thickenings = _pla.GenerateThickenings(pars);
            pars.ProbePos = _pla.GenerateProbe();
            // The model is turned a quarter turn about Z, clockwise, before slicing.
            pars.PreRotation = Matrix4x4.CreateRotationZ(-MathF.PI / 2);
            pars.Renderer = _united;
            pars.Scaling3 = interactiveScaleVector;
            pars.Snap = _snap;
            pars.Instances.AddRange(_instances);
            pars.AdditionalRenderers.AddRange(_additionalRenderers);
            pars.NegativeVolumes.AddRange(_negativeVolumes);

            if (_preview)
            {
                pars.MarginX = 0;
                pars.MarginY = 0; 
            }
            else
            {
                pars.MarginX = _yMarginPx;
                pars.MarginY = _xMarginPx;
            }

            // Slicing runs on the thread pool; the rest of the method resumes after it ends.
            var volume = await Task.Run(() => target.Slice(pars));

            // Stored even when null, so the core never keeps an earlier volume.
            core._volume = volume;

            if (volume is not null && _storePlanes)
            {
                // Planes are only usable once the volume has finished converting.
                await volume.WaitUntilConvertedAsync();
            }

            if (volume is not null && !_fromCode)
            {
                target.SetSlicesData(volume);

                // adjust layer count
                if (core._slicePosition is not null)
                {
                    // zMax is scaled by 1000 to match the step's units. For example, 12.3 at step
                    // 50 gives ceil(246) = 246 slices. The usable range is capped by the slices
                    // the volume actually holds.
                    var finalSliceNum = (int)Math.Ceiling(zMax * 1000 / (float)desiredSteps.Z);
                    core._slicePosition.Max = finalSliceNum;
                    core._actualSliceRange = Math.Min(volume.Results.Slices, finalSliceNum);

                    await core._slicePosition.SetValueAsync(1);
                }
            }
        }
    }

    public Task<bool> ExportAsync(string destinationPath)
    {
        throw new NotSupportedException();
    }

    public void Dispose()
    {
    }
    
    /// <summary>
    /// Subtraction-based GCD. Example: GreatestCommonDivisor(50, 20) goes 30,20 → 10,20 → 10,10 and returns 10.
    /// </summary>
    internal static decimal GreatestCommonDivisor(decimal a, decimal b)
    {
        // https://stackoverflow.com/a/11175604
        while (a != b)
        {
            // Both inputs must be positive: if one is zero, subtracting it changes nothing and the
            // loop never ends. Decimals work as well, so 0.05 and 0.02 give 0.01.
            if (a > b)
            {
                a -= b;
            }
            else
            {
                b -= a;
            }
        }

        return a;
    }
}
