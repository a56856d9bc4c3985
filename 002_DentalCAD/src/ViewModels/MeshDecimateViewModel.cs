/*
 * Reduces a mesh's vertex count to a chosen percentage, either across the whole mesh or only
 * within a vertex selection. Before processing, it shows an estimate of the resulting vertex count
 * and file size. Process calls thinoutMesh on the destination renderer, and UpdateMeshInfoAfter
 * reports the actual counts and sizes of source and result.
 */
using Core3D_WinRT;
using Dental.CAD.Tools;
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dental.CAD.ViewModels;

public class MeshDecimateViewModel : ModifyMeshViewModeBase
{
    private readonly SingleRangeParameter _decimationPct;

    public MeshDecimateViewModel() : this(CtorArgs.Default) { }

    public MeshDecimateViewModel(CtorArgs args) : base(args)
    {
        var unit = Resources.GetString("Unit_PCT");
        // Percentage of vertices to keep. It ranges from 10 to 100 in steps of 1 and starts at 75.
        // Each change is passed to CallbackForParametersAsync.
        _decimationPct = new SingleRangeParameter($"{DefaultPrefix(args)}@MeshDecimate_ParamName", 10, 100, 75, 1) { Unit = unit };
        _decimationPct.ValueChangedAsync.Add(async s => await CallbackForParametersAsync(s.Hold));
        RegisterParameter(_decimationPct);
    }

    public override string HelpID => "VM_MeshDecimate";

    public override void AfterInitialization()
    {
        base.AfterInitialization();
        GetNameAndIcon("SymbolImage_MeshDecimate");
    }

	protected override void UpdateMeshInfoBefore(RendererBase src)
	{
		// Estimates the vertex count: selected vertices are scaled by pct and the rest are
		// unchanged. With 1000 vertices, 200 selected and 75%, the estimate is 200*0.75+800 = 950.
		// With no selection, it is 750. The result is clamped to between 10 and the current count.
		var pct = Math.Min(_decimationPct.Value / 100, 1);
		var vs = src.NumVertices;
		var vsCurObj = src.CurrentDentalObject;
		var selection = D3DApp.GetVertexSelectionLater(vsCurObj);
		var vsSelCount = selection?.Count ?? 0;
		if (vsSelCount == 0) vsSelCount = vs;
		var after = (int)(vsSelCount * pct + vs - vsSelCount);
		after = Math.Max(after, 10);
		after = Math.Min(after, vs);
		EditingInfo.Set(Resources.GetString("MeshDecimate_Before", vs, src.GetFileSizeInMB(), after, AssessFileSizeInMB(after, src.ExtIndices.Length / (float)vs)), false);
	}

	protected override bool Process(DispatchedParallelTask t, RendererBase src, RendererBase dst)
	{
		float pct = Math.Min(_decimationPct.Value / 100, 1);
		// At 100% nothing would be removed, so the method returns false without calling
		// thinoutMesh.
		if (pct >= 1) return false;

		var curObj = src.CurrentDentalObject;
		var selection = D3DApp.GetVertexSelectionLater(curObj);
		// With no selection, the whole mesh is thinned. Otherwise only the selected vertex indices
		// are passed on.
		if (selection is null || selection.Count == 0)
			return t.FailTaskIf(API.thinoutMesh((ulong)dst.CurrentDentalObject, pct), "thinoutMesh", dst.CurrentDentalObject);

		int[] selArray = new int[selection.Count];
		selection.CopyTo(selArray);

		return t.FailTaskIf(API.thinoutMesh((ulong)dst.CurrentDentalObject, pct, selArray), "thinoutMesh", dst.CurrentDentalObject);
	}

	protected override void UpdateMeshInfoAfter(RendererBase dst, RendererBase src)
	{
		if (src is null || dst is null)
		{
			EditingInfo.Set(string.Empty, false);
			return;
		}
		EditingInfo.Set(Resources.GetString("MeshDecimate_After", src.NumVertices, src.GetFileSizeInMB(), dst.NumVertices, dst.GetFileSizeInMB()), false);
	}

	private static float AssessFileSizeInMB(int vs, float vertex2indexRatio)
    {
        // Estimates the size as 80 bytes plus 16 bytes per index. For 750 vertices at 6 indices
        // per vertex, this is 80+750*96 = 72080 bytes, about 0.069 MB.
        return (80 + (vs * (vertex2indexRatio * 4 * 4))) / 1024 / 1024;
    }
}
