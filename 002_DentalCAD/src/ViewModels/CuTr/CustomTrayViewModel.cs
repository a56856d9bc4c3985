/*
 * Adapts the shared item view model to custom trays. It supplies the custom tray library, and when
 * an item is patched onto a jaw it copies that jaw's label placement from the tray info into the
 * CustomTrayCore singleton, then moves that jaw's tray by the given matrix. Initialization first
 * maps several mesh names to the custom tray mesh class and drops two teeth overrides.
 */
using Dental.CAD.Logic.CuTr;
using Dental.Utils;
using Dental.VisLib;
using Dental.VisLib.LibraryReaders;
using Dental.VisLib.LibraryReaders.Items;
using Dental.VisLib.Managing;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.XMLUtils;
using System.Numerics;

namespace Dental.CAD.ViewModels.CuTr;

//////////////////////////////////////////////////////////////////////////////////////////////////
/// <summary>
/// ViewModel to control up to two custom trays.
/// </summary>
public class CustomTrayViewModel : BaseItemViewModel<CustomTrays, CustomTray>
{
	#region Constructors

	/// <summary>
	/// Create a selection for up to two custom trays.
	/// </summary>
	public CustomTrayViewModel() : this(CtorArgs.Default) { }

	/// <summary>
	/// Create a selection for up to two custom trays.
	/// </summary>
	public CustomTrayViewModel(CtorArgs args) : base(args) { }

	#endregion

	#region Control Loop

	protected override IBaseItemsLPL<CustomTrays, CustomTray> GetLibrary() => CustomTraysLPL.Instance;

	protected override void Patch(eDentalObject h, CustomTray info, Matrix4x4 m)
	{
		CustomTrayCore core = CustomTrayCore.Instance;
		// The upper and lower checks are separate, so one object could update both jaws. A null
		// info skips the label update and the transform alike.
		if (h.IsUpper() && info != null)
		{
			core.UpperLabelPosition.Set(StrToVec (info.InformationUpperJaw.LabelPosition), false, true, true);
			core.UpperLabelXExtent.Set(StrToVec (info.InformationUpperJaw.LabelXExtent), false, true, true);
			core.UpperLabelYExtent.Set(StrToVec (info.InformationUpperJaw.LabelYExtent), false, true, true);

			core.TransformUpper(m);
		}

		if (h.IsLower() && info != null)
		{
			core.LowerLabelPosition.Set(StrToVec (info.InformationLowerJaw.LabelPosition), false, true, true);
			core.LowerLabelXExtent.Set(StrToVec (info.InformationLowerJaw.LabelXExtent), false, true, true);
			core.LowerLabelYExtent.Set(StrToVec (info.InformationLowerJaw.LabelYExtent), false, true, true);

			core.TransformLower(m);
		}
	}

	/// <summary>
	/// Parses "x;y;z" text. Empty parts are dropped first, so "1;;2;3" still gives (1, 2, 3). Any
	/// count other than three gives Vector3.Zero, and a part that AsFileFloat can't parse becomes
	/// 0, e.g. "1.5;abc;2" gives (1.5, 0, 2).
	/// </summary>
	internal static Vector3 StrToVec(string s)
	{
		if(string.IsNullOrWhiteSpace (s))
			return System.Numerics.Vector3.Zero;
		string[] values = s.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
		return values.Length != 3 ? System.Numerics.Vector3.Zero : new Vector3()
		{
			X = values[0].AsFileFloat() ?? 0,
			Y = values[1].AsFileFloat() ?? 0,
			Z = values[2].AsFileFloat() ?? 0
		};
	}

	#endregion

	#region Initialize Async

	protected override async Task InitializeAsync()
	{
		ClassOverrides classOverrides = ClassOverrides.Instance;
		classOverrides.AddOverride("solbeNorelectUpperJaw", "CustomTrayMesh");
		classOverrides.AddOverride("solbeNorelectLowerJaw", "CustomTrayMesh");
		classOverrides.AddOverride("Upper_SelectedTeethMaster_UMesh", "CustomTrayMesh");
		classOverrides.AddOverride("Lower_SelectedTeethMaster_UMesh", "CustomTrayMesh");
		classOverrides.AddOverride("Upper_GumAndBase_UMesh", "CustomTrayMesh");
		classOverrides.AddOverride("Lower_GumAndBase_UMesh", "CustomTrayMesh");
		classOverrides.RemoveOverride("Upper_Teeth_UMesh");
		classOverrides.RemoveOverride("Lower_Teeth_UMesh");

		// The overrides are registered before this call, so the base initialization already sees
		// them.
		await base.InitializeAsync();
	}

	#endregion

	#region No Flipping

	protected override bool DisableFlipping => false;

	protected override bool CanSplit() => true;

	#endregion
}
