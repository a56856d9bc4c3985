/*
 * Drives a tooth-marking tool in which the user places one point per tooth on the upper or lower
 * jaw mesh, previews the segmentation for each point and then segments the whole jaw.
 * FillButtonElements reads the tooth buttons from a canvas into two parallel lists and then
 * selects the upper jaw, which moves the selection to the first open tooth. Mesh clicks place or
 * move the current tooth's point, and Accept or Skip mark that tooth and move on.
 * _currentToothIndex is the shared cursor that every handler reads or rewrites. The hit-test and
 * visibility handlers are attached only while the view is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text.Json;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Microsoft.UI.Xaml.Controls;
using Button = Microsoft.UI.Xaml.Controls.Button;
using SolidColorBrush = Microsoft.UI.Xaml.Media.SolidColorBrush;
using Color = Windows.UI.Color;
using FrameworkElement = Microsoft.UI.Xaml.FrameworkElement;
using static Dental.CAD.Tools.Tools;

namespace Dental.CAD.ViewModels;

[Obsolete("Hack with 2-way radio buttons")]
public class CMDTViewModel : ToolViewModelBase
{
	/// <summary>
	/// One entry per canvas button, in canvas order. Each entry holds the button name, the point
	/// placed for that tooth (null until a point is placed) and its handled state.
	/// </summary>
	private readonly List<ToothListElement> _toothList;
	/// <summary>
	/// Index into _toothList of the tooth that mesh clicks act on. Accept and Skip write their
	/// result to this entry.
	/// </summary>
	private int _currentToothIndex;

	/// <summary>
	/// Jaw properties, CurrentMeshRenderer and GetStyle test only for Upper, so Undefined and Lower
	/// both act as the lower jaw.
	/// </summary>
	public enum EJaw {Undefined = -1, Lower, Upper}
	public readonly AsyncUIPropertyS<EJaw> SelectedJaw;
	public readonly UIPropertyS<bool> IsUpperJaw;
	public readonly UIPropertyS<bool> IsLowerJaw;

	/// <summary>
	/// Kept in the same order as _toothList, so each button lines up with its entry. Its names are
	/// used to repaint button backgrounds.
	/// </summary>
	private List<Button> _teethPaths { get; set; }

	public CMDTViewModel() : this(CtorArgs.Default) {}
	public CMDTViewModel(CtorArgs args) : base(args)
	{
		// The callback ignores the new value. SetAsync reads SelectedJaw.Value itself.
		SelectedJaw   = new (UID(nameof(SelectedJaw)), new (async (@value, property) => await SetAsync()));
		IsUpperJaw    = new (UID(nameof(IsUpperJaw)),
			UIAutoCompute.Get(SelectedJaw, s => s == EJaw.Upper));
		IsLowerJaw    = new (UID(nameof(IsLowerJaw)),
			UIAutoCompute.Get(SelectedJaw, s => s != EJaw.Upper));

		_teethPaths = new ();
		_toothList = new ();

		PointerPressed         = new AsyncRelayCommand<Button>(RCCA(nameof(PointerPressed)), null, ToothPressedAsync);
		FillButtonElements     = new AsyncRelayCommand<Canvas>(RCCA(nameof(FillButtonElements), false, false, false, true), null, FillElementsAsync);
		AcceptToothCmd         = new AsyncRelayCommand(RCCA(nameof(AcceptToothCmd)), null, AcceptToothAsync);
		SkipToothCmd           = new AsyncRelayCommand(RCCA(nameof(SkipToothCmd)), null, SkipToothAsync);
		SegmentAllCmd          = new AsyncRelayCommand(RCCA(nameof(SegmentAllCmd)), null, SegmentAllAsync);
	}

	/// <summary>
	/// Resets only the cursor. Tooth entries and placed points are kept.
	/// </summary>
	protected override Task InitializeAsync()
	{
		_currentToothIndex = 0;
		return base.InitializeAsync();
	}
	
	/// <summary>
	/// Disposes every placed point and sets each tooth back to NotHandled, so the next session
	/// starts unmarked. The tooth names and buttons are kept.
	/// </summary>
	public override async Task UninitializeAsync(Boolean cleanupVisualization)
	{
		foreach (var tooth in _toothList)
		{
			if (tooth.PointRenderer is not null)
			{
				await RemovePointAsync(tooth.PointRenderer);
			}

			tooth.PointRenderer = null;
			tooth.Handled = EHandled.NotHandled;
		}
		await base.UninitializeAsync(cleanupVisualization);
	}

	/// <summary>
	/// Mesh clicks and renderer visibility changes are handled only while the view is shown. Hiding
	/// the view detaches both handlers, so clicks made then place no points.
	/// </summary>
	public override Task OnVisibilityChanged(Boolean show)
	{
		if (show)
		{
			App.Current.D3DMain.EventDispatcher.HitTestResultChangedAsync.Add(RendererOnGrabbedAsync);
			RendererBase.VisibilityChangedAsync.Add(RendererVisibilityChangedAsync);
		}
		else
		{
			App.Current.D3DMain.EventDispatcher.HitTestResultChangedAsync.Remove(RendererOnGrabbedAsync);
			RendererBase.VisibilityChangedAsync.Remove(RendererVisibilityChangedAsync);
		}

		return base.OnVisibilityChanged(show);
	}

	/// <summary>
	/// Picks the first open tooth of the new jaw first. Then it restyles both jaw meshes, because
	/// GetStyle derives each mesh's visibility from SelectedJaw. A mesh that is not loaded yields a
	/// null task, which WhenAllNonNull skips.
	/// </summary>
	private async Task SetAsync()
	{
		await SelectNextToothAsync();

		await new Task?[]
		{
			App.Current.D3DMain.GetRenderer<RendererBase>(eDentalObject.Upper_Jaw_UMesh)?.RefreshToStyle(null),
			App.Current.D3DMain.GetRenderer<RendererBase>(eDentalObject.Lower_Jaw_UMesh)?.RefreshToStyle(null)
		}.WhenAllNonNull();

		// The camera turns to the front view of the jaws being marked.
		App.Current.D3DMain.SetViewProjection(D3DApp.EViewProjection.FrontView);
	}
	
	/// <summary>
	/// Null when the chosen jaw mesh is not registered. Callers apply ! and assume it exists.
	/// </summary>
	private DentalMeshRenderer? CurrentMeshRenderer =>
		SelectedJaw.Value == EJaw.Upper ?
			App.Current.D3DMain.GetRenderer<DentalMeshRenderer>(eDentalObject.Upper_Jaw_UMesh) :
			App.Current.D3DMain.GetRenderer<DentalMeshRenderer>(eDentalObject.Lower_Jaw_UMesh);

	public IRelayCommand PointerPressed { get; }
	/// <summary>
	/// Finds the entry by button name, makes it current and highlights it. If that tooth already
	/// has a point, its segmentation is previewed on the current jaw mesh.
	/// </summary>
	private async Task ToothPressedAsync(Button? selectedTooth)
	{
		var tooth = ToothFromName(selectedTooth.Name);
		_currentToothIndex = _toothList.IndexOf(tooth);

		await SelectCurrentToothAsync();
		
		if (tooth.PointRenderer is not null)
			await PreviewToothSegmentationAsync(CurrentMeshRenderer!, tooth.PointRenderer.SpherePosition);
	}

	public IRelayCommand FillButtonElements { get; }

	public IRelayCommand AcceptToothCmd { get; }
	/// <summary>
	/// Marks the tooth Handled, which GetToothColor paints blue. If no open tooth remains in the
	/// jaw, the cursor and the highlight stay where they are.
	/// </summary>
	private async Task AcceptToothAsync()
	{
		_toothList[_currentToothIndex].Handled = EHandled.Handled;
		await SelectNextToothAsync();
	}

	public IRelayCommand SkipToothCmd { get; }
	/// <summary>
	/// Same as AcceptToothAsync, but the Skipped state is painted grey.
	/// </summary>
	private async Task SkipToothAsync()
	{
		_toothList[_currentToothIndex].Handled = EHandled.Skipped;
		await SelectNextToothAsync();
	}

	public IRelayCommand SegmentAllCmd { get; }
	/// <summary>
	/// Collects sphere positions, in tooth-list order, of points whose parent is the current mesh.
	/// Teeth without a point, and points on the other jaw, add nothing.
	/// </summary>
	private async Task SegmentAllAsync()
	{
		var currentMeshRenderer = CurrentMeshRenderer!;
		var pointCenters = _toothList
			.Where(o => o.PointRenderer is not null && o.PointRenderer.Parent == currentMeshRenderer).Select(o => o.PointRenderer!.SpherePosition)
			.ToList();
		await SegmentTeethlineAsync(currentMeshRenderer, pointCenters);
	}
	
	/// <summary>
	/// Ignores misses, right clicks and hits on anything but the selected jaw mesh. The hit point
	/// is in object space, so the point is placed or moved in the mesh's own coordinates before the
	/// preview runs.
	/// </summary>
	private async Task RendererOnGrabbedAsync(HitTestResult? h)
	{
		if (h?.Renderer is null) return;
		if (h.Source.IsRightMouseButtonClicked) return;
		if (h.Renderer != CurrentMeshRenderer) return;

		var attachToRenderer = CurrentMeshRenderer!;
		await AddPointAsync(h.PointObjectSpace, attachToRenderer);

		await PreviewToothSegmentationAsync(attachToRenderer, h.PointObjectSpace);
	}

	/// <summary>
	/// Clicking an existing point makes its tooth current and previews from that point's position.
	/// </summary>
	private async Task PointHitAsync(PointRenderer? p)
	{
		if (p is null) return;

		var tooth = ToothFromPoint(p);
		_currentToothIndex = _toothList.IndexOf(tooth);
		
		await SelectCurrentToothAsync();
		
		await PreviewToothSegmentationAsync(CurrentMeshRenderer!, tooth.PointRenderer!.SpherePosition!);
	}
	
	/// <summary>
	/// Fires while a point is dragged. It moves the cursor and previews again from the sphere's
	/// current position, but does not repaint the selection.
	/// </summary>
	private async Task PointMovingAsync(PointRenderer? p)
	{
		if (p is null) return;

		var tooth = ToothFromPoint(p);
		_currentToothIndex = _toothList.IndexOf(tooth);

		var attachToRenderer = CurrentMeshRenderer!;
		await PreviewToothSegmentationAsync(attachToRenderer, tooth.PointRenderer!.SpherePosition);
	}

	/// <summary>
	/// Detaches and disposes the point first, then clears the entry. The tooth is made current and
	/// reset to NotHandled, so the next mesh click places a new point for it.
	/// </summary>
	private async Task PointDeletedAsync(RendererBase? sender)
	{
		if (sender is not PointRenderer point) return;

		await RemovePointAsync(point);

		var tooth = ToothFromPoint(point);
		tooth.PointRenderer = null;
		tooth.Handled = EHandled.NotHandled;
		
		_currentToothIndex = _toothList.IndexOf(tooth);
		await SelectCurrentToothAsync();
	}

	/// <summary>
	/// Restyles the points whose reference object equals the event source. GetStyle(RendererBase)
	/// then copies that object's new visibility onto the points.
	/// </summary>
	private async Task RendererVisibilityChangedAsync(RendererBase.VisibilityChangedEventArgs e)
	{
		var pts = _toothList.Select(r => r.PointRenderer).Where(o => o?.ReferenceDentalObject == e.Src).ToArray();
		foreach (var pt in pts) await pt.RefreshToStyle(null);
	}

	/// <summary>
	/// Button repaints are queued on the UI thread without waiting: yellow for the current tooth,
	/// GetToothColor for the rest. Placed points get ActiveSelection on the current tooth and
	/// Unused on every other tooth.
	/// </summary>
	private async Task SelectCurrentToothAsync()
	{
		var currentTooth = _toothList[_currentToothIndex];
		foreach (var toothPath in _teethPaths)
		{
			AsyncTasks.RunInUINoWait(() =>
			{
				toothPath.Background = new SolidColorBrush(toothPath.Name.Equals(currentTooth.ToothName) ?
					Color.FromArgb(255, 255, 255, 0) :
					GetToothColor(toothPath));
			});

			var tooth = ToothFromName(toothPath.Name);
			if (tooth?.PointRenderer is null) continue;
			await tooth.PointRenderer.ActiveSelection.SetAsync(tooth == currentTooth);
			await tooth.PointRenderer.Unused.SetAsync(tooth != currentTooth);
		}
	}

	/// <summary>
	/// Example with 32 buttons and the lower jaw selected: the range is 16 to 31, and the first
	/// NotHandled entry in it becomes current. Handled and Skipped teeth are passed over.
	/// </summary>
	private async Task SelectNextToothAsync()
	{
		var firstToothIndex = SelectedJaw.Value == EJaw.Upper ? 0 : 16;
		var endToothIndex = SelectedJaw.Value == EJaw.Upper ? 16 : _toothList.Count;
		// _toothList is filled from the canvas buttons in their order, so the upper jaw is taken
		// as indices 0-15 and the lower jaw as 16 onward. The upper search starts at 0 and stops
		// before index 16, so it never selects a lower tooth.
		var nextTooth = _toothList.FirstOrDefault(o => _toothList.IndexOf(o) >= firstToothIndex && _toothList.IndexOf(o) < endToothIndex && o.Handled == EHandled.NotHandled);
		if (nextTooth is not null)
		{
			_currentToothIndex = _toothList.IndexOf(nextTooth);
			await SelectCurrentToothAsync();
		}
	}
	
	/// <summary>
	/// Collects buttons only while fewer than 32 are held, and ignores non-button children. Once
	/// exactly 32 are held, each call sets the jaw to Upper, which runs SetAsync.
	/// </summary>
	private async Task FillElementsAsync(Canvas canvas)
	{
		if (_teethPaths.Count < 32)
		{
			foreach (var control in canvas.Children)
			{
				if (control is Button button)
				{
					_teethPaths.Add(button);

					_toothList.Add(new ToothListElement()
					{
						ToothName = button.Name,
						Handled = EHandled.NotHandled
					});
				}
			}
		}

		if (_teethPaths.Count == 32)
		{
			await SelectedJaw.SetAsync(EJaw.Upper);
		}
	}

	/// <summary>
	/// Looks the tooth up by button name: blue when Handled, grey when Skipped, white otherwise.
	/// </summary>
	private Color GetToothColor(Button tooth)
	{
		var toothNr = tooth.Name;
		if (_toothList.Any(o => o.ToothName == toothNr && o.Handled == EHandled.Handled))
			return Color.FromArgb(255, 0, 128, 255);
		if (_toothList.Any(o => o.ToothName == toothNr && o.Handled == EHandled.Skipped))
			return Color.FromArgb(255, 191, 191, 191);
		return Color.FromArgb(255, 255, 255, 255);
	}
	
	/// <summary>
	/// The first click on a tooth creates its point, and later clicks move that point.
	/// ReferenceDentalObject is set before RefreshToStyle, because GetStyle uses it to find the
	/// mesh whose visibility the point copies.
	/// </summary>
	private async Task AddPointAsync(Vector3 projectedPoint, RendererBase attachedTo)
	{
		if (attachedTo is null) return;

		var tooth = _toothList[_currentToothIndex];
		
		if (tooth.PointRenderer is null)
		{
			var p = new PointRenderer(attachedTo, projectedPoint, App.Current.D3DMain) {CurrentToolObject = eToolObject.TLS_ADD};
			await RendererBase.InitRendererAsync(p);
			p.ReferenceDentalObject = attachedTo.CurrentDentalObject;
			await p.RefreshToStyle(null);
			p.TooltipVisible = false;
			RendererBase.Link(attachedTo, p);
			App.Current.D3DMain.Register(p);
			
			p.PointHitAsync.Add(PointHitAsync);
			p.PointMovingAsync.Add(PointMovingAsync);
			p.DeletedAsync.Add(PointDeletedAsync);

			tooth.PointRenderer = p;
		}
		else
		{
			await tooth.PointRenderer.SetSpherePositionAsync(projectedPoint);
		}
	}

	/// <summary>
	/// Handlers are removed before disposal, so a disposed point no longer calls back into this
	/// view model. Callers clear the tooth entry themselves.
	/// </summary>
	private async Task RemovePointAsync(PointRenderer p)
	{
		p.PointHitAsync.Remove(PointHitAsync);
		p.PointMovingAsync.Remove(PointMovingAsync);
		p.DeletedAsync.Remove(PointDeletedAsync);
		await p.DisposeAsync();
	}

	public class ToothListElement : ViewModelBase
	{
		public string ToothName;
		public PointRenderer? PointRenderer;
		public EHandled Handled;
	}
	/// <summary>
	/// Both lookups use First, so they throw InvalidOperationException when no entry matches.
	/// </summary>
	private ToothListElement ToothFromPoint(PointRenderer point) => _toothList.First(o => o.PointRenderer == point);
	private ToothListElement ToothFromName(string name) => _toothList.First(o => o.ToothName.Equals(name));

	public enum EHandled {NotHandled, Handled, Skipped}
	
	/// <summary>
	/// This tool's points get a style that carries only visibility, copied from their reference
	/// mesh. The value is false when that mesh renderer is missing.
	/// </summary>
	public override VisLibPP.XMLUtils.Style GetStyle(RendererBase r)
	{
		if (_toothList.Select(t => t.PointRenderer).Contains(r))
		{
			var isVisible = App.Current.D3DMain.GetRenderer<RendererBase>(r.ReferenceDentalObject)?.IsVisible ?? false;
			return new VisLibPP.XMLUtils.Style(isVisible);
		}

		return base.GetStyle(r);
	}
	/// <summary>
	/// Each jaw mesh gets a visibility flag that is true only when it is the selected jaw, combined
	/// with the base style and a grabbable, no-undo style. Other objects that have the GRAPH flag
	/// get a grabbable style with a reference instead.
	/// </summary>
	public override VisLibPP.XMLUtils.Style GetStyle(eDentalObject o)
	{
		var xStyleO = new VisLibPP.XMLUtils.Style
		{
			CanGrab = true,
			NoGrabUndo = true
		};
		var xStyleG = new VisLibPP.XMLUtils.Style
		{
			CanGrab = true,
			Reference = GetReference()
		};
		var xStyleO2G = base.GetStyle(o);

		switch (o)
		{
			case eDentalObject.Upper_Jaw_UMesh: return VisLibPP.XMLUtils.Style.Combine(new (SelectedJaw.Value == EJaw.Upper), VisLibPP.XMLUtils.Style.Combine(xStyleO2G, xStyleO));
			case eDentalObject.Lower_Jaw_UMesh: return VisLibPP.XMLUtils.Style.Combine(new (SelectedJaw.Value != EJaw.Upper), VisLibPP.XMLUtils.Style.Combine(xStyleO2G, xStyleO));
			
			default: return VisLibPP.XMLUtils.Style.Combine(xStyleO2G, o.HasFlag(eDentalObject.GRAPH) ? xStyleG : xStyleO);
		}
	}

	/// <summary>
	/// Waits for the preview task. On failure it returns null and leaves the mesh unchanged. On
	/// success the result is written into the mesh's vertex buffer.
	/// </summary>
	private async Task<UInt32[]?> PreviewToothSegmentationAsync(DentalMeshRenderer src, Vector3 pt)
	{
		var task = PreviewToothSegmentation(src.CurrentDentalObject, pt);
		var result = await task.WaitUntilFinishedAndGetResult();
		if (!task.Succeeded) return null;

		src.UpdateVertexBuffer(result);
		
		return result;
	}

	/// <summary>
	/// Same pattern as the preview, but Indices2 from the result is applied as a white mask on the
	/// mesh.
	/// </summary>
	private async Task<SegmentsByTeethline?> SegmentTeethlineAsync(DentalMeshRenderer src, IList<Vector3> pts)
	{
		var task = SegmentTeethline(src.CurrentDentalObject, pts);
		var result = await task.WaitUntilFinishedAndGetResult();
		if (!task.Succeeded) return null;

		src.UpdateVertexBufferMaskWhite(result.Indices2);
		
		return result;
	}
}
