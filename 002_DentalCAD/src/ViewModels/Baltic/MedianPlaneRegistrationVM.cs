/*
 * Aligns a model to a median plane built from two picked points and the centre of the single
 * sphere in input slot 2. It previews the alignment and flags the result as inconsistent when the
 * sphere lies off the line or the line is tilted. CallbackAsync reads the active renderer's points
 * and asks GenSolution for a frame matrix, then positions the plane and mesh previews. Only
 * user-driven calls store the points, save history and move to the next missing point.
 * ValidateAsync asks the user about an inconsistent plane, and if they choose review it shows
 * aesthetic and anatomical planes until validation runs again in review mode.
 */
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Manager;
using Dental.CAD.ViewModels.CuTr;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Interaction;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using System;
using System.Numerics;

namespace Dental.CAD.ViewModels.Baltic;

public class MedianPlaneRegistrationVM : BaseRegistrationVM
{
	#region Bindings
	private readonly Property<string> _wizardImage;
	public readonly UIPropertyS<bool> IsMedianPlaneInconsistent;
	public readonly UIPropertyS<bool> IsReviewMode;
	#endregion

	protected PlaneRenderer AestheticMedianPlane = null;
	protected PlaneRenderer AnatomicalMedianPlane = null;

	#region Ctor & Dtor
	public MedianPlaneRegistrationVM() : this(CtorArgs.Default) { }
	public MedianPlaneRegistrationVM(CtorArgs args) : base(args)
	{
		#region Initialize bindings
		// The wizard image follows Mode, and its callback pushes each new value to the current
		// step's slider.
		_wizardImage = new(AutoCompute.Get(Mode, mode => mode switch
			{
			EMode.Point1 => "MedianPlaneRegistration_UpperJaw1",
			EMode.Point2 => "MedianPlaneRegistration_UpperJaw2",
			_ => "MedianPlaneRegistration_UpperJawBase",
			}, callback: static (enforce, fromCode, self) => {
				StepSequence.Instance.CurrentStep.ContentSlider?.ShowSliderImage(self.Value);
			}));
		IsReviewMode = new(UID(nameof(IsReviewMode)), null);
		IsMedianPlaneInconsistent = new(UID(nameof(IsMedianPlaneInconsistent)), null);
		// Under _dataLock, every indexed renderer that has a mapping needs a stored point set, but
		// only the currently selected adapter index must also have both of its first two points.
		_canGoNext = new(AutoCompute.Get(() => {
			lock (_dataLock)
				foreach ((var renderer, var key) in _index)
				{
					if (!_mapping.TryGetValue(renderer, out eDentalObject o)) continue;
					Vector3?[] data;
					if (!_pointSets.TryGetValue(key, out data)) return false;
					if (key == AdapterSelectedIndex.ReadonlyValue) if (data[0] == null || data[1] == null) return false;
				}
			return true;
		}));
		// The same computed flag gates both moving forward and switching.
		AddCondition(_canGoNext);
		AddCanSwitchCondition(_canGoNext);
		#endregion
	}
	#endregion

	#region Logic
	protected override bool UseAutoSuggestedView => false;
	protected override async Task CallbackAsync(bool induced)
	{
		if (_activeRenderer is not { } r) return;
		if (_plane is not { } p) return;

		await ToggleMedianPlanesVisibility(false);

		Vector3?[] data = PrepareStorageData(r);

		bool canPreview = false;
		var oketT = Matrix4x4.CreateTranslation(0, -28.109764f, 0);
		var oketS = Matrix4x4.CreateScale(108.37f, 86.7f, 1);
		var m = GenSolution(data);
		if (m != null)
		{
			canPreview = true;
			var apply = m.Value * r.VisibleWorld;
			_plane.World = oketS;
			// The preview uses the inverse of translation times solution times visible world, so
			// the mesh moves into the plane's frame while the plane keeps only its scale.
			_meshPreview.World = (oketT * apply).InvertM();
			_meshPreview.PostWorld = Matrix4x4.Identity;
		}
		// With no points in any of the five slots and no solution, a default orientation (X turned
		// by π, then Z by π/2) still gives a preview.
		if (data[0] == null && data[1] == null && data[2] == null && data[3] == null && data[4] == null && !canPreview)
		{
			canPreview = true;
			var apply = r.VisibleWorld * Matrix4x4.CreateRotationX(MathF.PI) * Matrix4x4.CreateRotationZ(MathF.PI / 2);
			_plane.World = oketS;
			_meshPreview.World = (oketT * apply).InvertM();
			_meshPreview.PostWorld = Matrix4x4.Identity;
		}

		_preview.Set(canPreview);

		await _plane.RefreshToStyle();
		await _meshPreview.RefreshToStyle();
		var target = _meshPreview.Target;
		var view = target.GetViewOf(_meshPreview.Position);
		view.View = Matrix4x4.Identity;

		// Induced calls, such as the one from OnVisibilityChanged, refresh the preview only and
		// leave storage, history and mode untouched.
		if (induced) return; //continuous callback not triggered by user input

		UpdateStorageData(r);

		await SaveHistoryAsync("HistoryItem_CTCustomRegistration_Modify");
		await AutoSelectModeAsync();
	}

	private Matrix4x4? GenSolution(Vector3?[] data)
	{
		bool hasData = data[0] != null && data[1] != null;
		if (!hasData)
		{
			// Without both points, the accumulated rotation is reused only when rotation is
			// allowed.
			if (CanRotate.Value && _cumulative != null) return _cumulative.Value;
			else return null;
		}

		eDentalObject[] os = ConvertInputSlot(2).ToArray();
		// Exactly one object must sit in slot 2; with none or several, there is no solution.
		if (os.Length != 1) return null;
		//Code exceuted on a continuous interactive workflow, no need to use async ones
		var sphere = App.Current.D3DMain.GetRenderer<SphereRenderer>(os.First());
		Vector3 ctr = sphere.OriginalCenter;

		//compute initial solution
		Vector3 left = data[0]!.Value;
		Vector3 right = data[1]!.Value;

		// The centre is taken relative to the left point, so the projections below measure along
		// and across the left-to-right line.
		ctr -= left;
		// The axis runs from right to left in the XY plane, with Z dropped: left (-10,0,0) and
		// right (10,0,0) give (-1,0,0).
		Vector3 xAxis = new Vector3((left - right).XY(), 0).PatchedNormalize();
		Vector3 zAxis = Vector3.UnitZ;
		Vector3 yAxis = xAxis.PatchedCross(zAxis);

		Vector3 parallel = Vector3.Dot(ctr, xAxis) * xAxis;
		Vector3 nonParallel = new Vector3(ctr.XY(), 0) - parallel;
		// dist is the XY distance of the centre from the line. With the points above and a centre
		// of (0,2,0), ctr is (10,2,0), parallel is (10,0,0), nonParallel is (0,2,0), and dist is
		// 2.
		float dist = nonParallel.Length();
		float angle = MathF.Acos(Vector3.Dot(xAxis, -Vector3.UnitX));

		// Consistent means closer than 3 units and tilted less than 4 degrees from -X. In the
		// example, dist 2 and angle 0 pass.
		bool isConsistent = dist < 3.0f && angle * 180 / Math.PI < 4;
		IsMedianPlaneInconsistent.Set(!isConsistent);

		Matrix4x4 sol = Matrix4x4.Identity;
		// The rows hold y, -x and -z, and the origin is the centre's foot on the line with its Z
		// dropped to 0.
		sol.SetRow1(new Vector4(yAxis, 0));
		sol.SetRow2(new Vector4(-xAxis, 0));
		sol.SetRow3(new Vector4(-zAxis, 0));
		sol.Translation = new Vector3((left + parallel).XY(), 0);
		return SymmetryEnforcement(sol);
	}

	private async Task ToggleMedianPlanesVisibility(bool show)
	{
		if (show) await TryShowMedianPlanes();
		else await HideMedianPlanes();
	}

	private async Task TryShowMedianPlanes()
	{
		//Show analytical median plane
		PlaneRenderer aesthetic = null;
		PlaneRenderer anatomical = null;
		// Early returns and exceptions all reach the finally block, which hides both planes and
		// clears review mode unless both planes were built.
		try
		{
			try
			{
				var size = new Vector3(25, 60, 5);
				aesthetic = CreateAestheticMedianPlane(25, size);
				if (aesthetic == null) return;

				anatomical = CreateAnatomicalMedianPlane(25, size);
				if (anatomical == null) return;

				await aesthetic.RefreshToStyle(Style.Visible);
				await anatomical.RefreshToStyle(Style.Visible);

				await Dental.Utils.Extensions.SafeReplaceAsync(ref AestheticMedianPlane, aesthetic);
				await Dental.Utils.Extensions.SafeReplaceAsync(ref AnatomicalMedianPlane, anatomical);
			}
			catch (Exception ex)
			{
				RunningLog.Instance.LogException(ex);
			}
		}
		finally
		{
			//Invalid plane
			bool visible = aesthetic != null && anatomical != null;
			if (!visible) await HideMedianPlanes();
			IsReviewMode.Set(visible);
		}
	}

	private static PlaneRenderer CreateAestheticMedianPlane(float displacement, Vector3 size)
	{
		D3DApp app = App.Current.D3DMain;
		var plane = new PlaneRenderer(app);
		plane.Initialize();
		plane.FillBuffers();
		plane.CurrentToolObject = eToolObject.AestheticMidlinePlane;
		plane.Position = ERendererPosition.EXTENSION_CTR1;
		// The unit plane is scaled, stood upright by the two rotations and offset by -displacement
		// along X, with no solution applied.
		plane.PostWorld = Matrix4x4.CreateScale(size)
			* Matrix4x4.CreateRotationX(MathF.PI / 2)
			* Matrix4x4.CreateRotationY(MathF.PI / 2)
			* Matrix4x4.CreateTranslation(-displacement, 0, 0);
		app.VList.Add(plane);
		return plane;
	}

	private PlaneRenderer CreateAnatomicalMedianPlane(float displacement, Vector3 size)
	{
		if (_activeRenderer is null) return null;
		var data = PrepareStorageData(_activeRenderer);
		Matrix4x4? m = GenSolution(data);
		if (m == null) return null;

		D3DApp app = App.Current.D3DMain;
		var plane = new PlaneRenderer(app);
		plane.Initialize();
		plane.FillBuffers();
		plane.CurrentToolObject = eToolObject.AnatomicalMidlinePlane;
		plane.Position = ERendererPosition.EXTENSION_CTR1;
		// Unlike the aesthetic plane, this one is carried by the computed solution, so it shows
		// the registered frame.
		plane.PostWorld = Matrix4x4.CreateScale(size)
			* Matrix4x4.CreateRotationY(MathF.PI / 2)
			* Matrix4x4.CreateTranslation(0, -displacement, 0)
			* m.Value;
		app.VList.Add(plane);
		return plane;
	}

	private async Task HideMedianPlanes()
	{
		//Hide analytical median plane
		await Dental.Utils.Extensions.SafeDisposeAsync(ref AestheticMedianPlane);
		await Dental.Utils.Extensions.SafeDisposeAsync(ref AnatomicalMedianPlane);
		IsReviewMode.Set(false);
	}

	public override async Task OnVisibilityChanged(bool show)
	{
		await base.OnVisibilityChanged(show);
		// The preview is refreshed as induced, so it adds no history entry.
		await CallbackAsync(true);
	}

	protected override Matrix4x4? GenFinalSolution(eDentalObject o, Vector3?[] data)
	{
		// The final transform is the inverse of the frame matrix followed by a half turn about Y.
		var extra = Matrix4x4.CreateRotationY(MathF.PI);
		if (GenSolution(data) is not { } sol) return null;
		sol = sol.InvertM();
		return sol * extra;
	}
	protected override void SavePoints(eDentalObject o, List<Vector3> points)
	{
		BalticCore.Instance.BasicModelAnalysisPoints.SyncCollection(points);
	}
	protected override async Task AutoSelectModeAsync()
	{
		if (_activeRenderer is not { } r) return;
		var data = PrepareStorageData(r);
		if (data is not null)
		{
			// The mode moves to the first missing point; once both exist, it stays as it is.
			if (data[0] == null) { await Mode.SetAsync(EMode.Point1); return; }
			if (data[1] == null) { await Mode.SetAsync(EMode.Point2); return; }
		}
	}
	public override Style GetStyle(int slot, eDentalObject o)
	{
		// The sphere in slot 2 serves only as an input and is never drawn.
		if (slot == 2) return Style.Invisible;
		return base.GetStyle(slot, o);
	}
	protected override async Task<bool> ValidateAsync()
	{
		// A consistent plane, or a plane already under review, passes. Otherwise, choosing review
		// shows the planes and blocks this attempt.
		if (!IsMedianPlaneInconsistent.Value) return true;
		if (IsReviewMode.Value) return true;
		bool needsReview = await MainViewModel.ConfirmationDialog(
			Resources.GetString("WarningMedianPlaneIsInconsistentTitle"),
			Resources.GetString("WarningMedianPlaneIsInconsistent")).ConfigureAwait(false);
		await ToggleMedianPlanesVisibility(needsReview);
		return !needsReview;
	}
	public override void ResetToStandardView()
	{
		base.ResetToStandardView();
		// Front view replaces whatever view the base reset chose.
		PreferredView = D3DApp.EViewProjection.FrontView;
	}
	#endregion
}
