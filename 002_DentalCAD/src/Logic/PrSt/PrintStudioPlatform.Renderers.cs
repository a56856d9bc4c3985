using Dental.VisLibPP.Renderers;

namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioPlatform
{
	/// <summary>
	/// The platform's united mesh and its support structure renderers, leaving out those not made
	/// yet.
	/// </summary>
	public IEnumerable<IRenderer> UnitedMeshAndSupportStructures
	{
		get
		{
			IRenderer?[] renderers = [UnitedMesh.Value, SupportStructuresCones.Value, SupportStructuresCylinders.Value, SupportStructuresSpheres.Value];
			return renderers.Where(r => r is not null)!;
		}
	}
}
