using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Newtonsoft.Json;

namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioCore : SerializedPropertyChangedBase, IAsyncInitializable, IPrintStudioChecked
{
	/// <summary>
	/// Support platform base inner radius in mm.
	/// </summary>
	[JsonProperty]
	public float SupportPlatformInnerRadius { get; set; }
	
	/// <summary>
	/// Support platform outer height in mm.
	/// </summary>
	[JsonProperty]
	public float SupportPlatformOuterHeight { get; set; }

	/// <summary>
	/// Support platform inner height in mm.
	/// </summary>
	[JsonProperty]
	public float SupportPlatformInnerHeight { get; set; }
	
	/// <summary>
	/// Support platform z shift in mm.
	/// </summary>
	[JsonProperty]
	public float SupportPlatformShift { get; set; }

	/// <summary>
	/// If true the support platform outline is shown.
	/// </summary>
	[JsonProperty]
	public bool SupportPlatform { get; set; }

	/// <summary>
	/// If true the model is printed sparse on the support platform. Not the full model is printed but only sparse points at end points of the supports.
	/// Makes printing faster. If false the model is printed up to the full bounding box height.
	/// </summary>
	[JsonProperty]
	public bool? SparseSupportPlatform { get; set; }
}
