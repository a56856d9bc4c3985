/*
 * Copies the inner-teeth meshes of the given set into the left orthogonal view's renderers, then
 * animates the raw renderer's vertex X values over 80 redrawn frames and puts them back over 16
 * more. After that it runs collision on the raw renderer, sets Rectangular to false and sets the
 * Type item to Individual.
 */
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Renderers;

namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioCore
{
	public async Task SetMesh(EditableMeshRenderer set)
	{
		EditableMeshRenderer left = PrintingViewsPanel!.EditableOrthognalView.LeftSide;
		MeshRenderer teethInnerRaw = left[EMeshType.TeethInnerRaw]!;
		MeshRenderer teethInnerPreprocessed = left[EMeshType.TeethInnerPreprocessed]!;
		MeshRenderer teethInnerRawOrFake = left[EMeshType.TeethInnerRaw]!;
		MeshRenderer teethInnerPreprocessedOrFake = left[EMeshType.TeethInnerPreprocessed]!;
		teethInnerRaw.SetData(set[EMeshType.TeethInnerRaw]!.MeshData!, false);
		teethInnerPreprocessed.SetData(set[EMeshType.TeethInnerPreprocessed]!.MeshData!.DeepCopy(), false);
		teethInnerRawOrFake.SetData(set[EMeshType.TeethInnerRawOrFake]!.MeshData!, false);
		teethInnerPreprocessedOrFake.SetData(set[EMeshType.TeethInnerPreprocessed]!.MeshData!.DeepCopy(), false);
		teethInnerRawOrFake.GlobalCorrectionMatrixInverse = Matrix4x4.Identity;
		VertexCollection? rawVertices = teethInnerRaw.MeshData!.Vertices;
		// With no vertices the method returns here, so collision, Rectangular and the Type item
		// are left as they were.
		if (rawVertices is null)
			return;
		const int c_steps = 80;
		// The original vertices and X values are captured once, so each frame scales from the
		// start state rather than from the previous frame.
		Vertex[] originalVertices = new Vertex[rawVertices.Length];
		float[] originalX = new float[rawVertices.Length];
		for (int i = 0; i < rawVertices.Length; i++)
		{
			originalVertices[i] = rawVertices[i];
			originalX[i] = rawVertices[i].X;
		}
		for (int step = 0; step < c_steps; step++)
		{
			for (int i = 0; i < rawVertices.Length; i++)
			{
				Vertex originalVertex = originalVertices[i];
				// Example: X = 100 at step 0 gives 100*320/400 = 80, then 20+60*1.1 = 86; at step
				// 79 it gives 99.75, then 107.725.
				float x = originalVertex.X*(320f+step)/400f;
				if (x < 20)
				{
					x = Math.Min(x, 20+(x-20)*0.75f);
				}
				else
				{
					x = Math.Min(400, 20+(x-20)*1.1f);
					rawVertices[i].X = x;
				}
			}
			// A forced refresh plus a 30 ms delay per step makes the 80 steps a visible animation
			// of at least 2.4 s.
			await teethInnerRaw.RefreshMeshMasterAsync(force: true);
			await Task.Delay(30);
		}
		for (int step = 0; step < 16; step++)
		{
			for (int i = 0; i < rawVertices.Length; i++)
			{
				// Adding the difference to the stored X puts each vertex back at its pre-animation
				// X.
				float dif = originalX[i]-rawVertices[i].X;
				rawVertices[i].X += dif;
			}
			await teethInnerRaw.RefreshMeshMasterAsync(force: true);
			await Task.Delay(30);
		}
		await CollideAsync(teethInnerRaw);
		Rectangular.Set(false, ignore: false);
		PrintingWTDLPL.Instance.PathSetDentalItemByName("Type", "Individual");
	}
}
