using System.Diagnostics;
using System.Numerics;
using Windows.Foundation;
using Windows.System;
using Windows.Web.Http.Headers;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Graphics;
using Dental.Utils.Interaction;
using Dental.Utils.MVVM.ManagedProperties;
using static Dental.Utils.Resources;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.HID;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.Widget;
using Dental.VisLibPP.XMLUtils;
using JetBrains.Annotations;
using Nito.AsyncEx;
using SharpGen.Runtime.Win32;
using Rectangle = System.Drawing.Rectangle;


namespace Dental.VisLibPP.Application3D
{
	public partial class D3DApp : D3DAppSwapChainPanelTarget, ID3DApp, IUndoRedoProvider
	{
		public async Task PointerReleasedAsync(InteractionSource source, bool applyChanges)
		{
			// Both points are copied and cleared before any await, so a reentrant release cannot
			// run the box selection a second time with the same rectangle.
			var start = _interactionStart;
			var end = _interactionEnd;
			_interactionStart = null;
			_interactionEnd = null;
			if (Constraints.Value == EConstraints.ObjectSelection)
			{
				RequestSlimUpdate();
				if (start.HasValue && end.HasValue)
					await SelectObjectsInRectAsync(start.Value, end.Value, source);
			}

			_interactionState.Clear();
			await ShowRotationFromToAsync(null, null, null, null);
			if (_radiusWidget != null)
				_radiusWidget.Radius = -100;

			// Simple mode skips all grab, undo and selection handling below; only the hover effect
			// and direct-interaction state are reset.
			var inSimpleMode = _simpleInteractionOnly || Constraints.Value == EConstraints.DirectInteractionTranslation ||
			                   Constraints.Value == EConstraints.DirectInteractionRotation ||
			                   Constraints.Value == EConstraints.DirectInteractionScaling;

			// Interaction state and widgets above are reset even when nothing is being displayed.
			if (!_displayRenderings) return;

			RendererBase releasedRenderer = null;

			if (!inSimpleMode)
			{
				if (_cleanupVertexSelection)
				{
					var r = GetVertexSelectionSource();
					if (NotNullOrDisposed(r))
					{
						if (_lassoNodes.Any())
							await LassoDrawnAsync.InvokeAsync(Tuple.Create(r, r.ExtFromScreenToObject, _lassoNodes.ToArray()));

						if (_brushNodes.Any() && _brushSize > 0)
							await BrushDrawnAsync.InvokeAsync(Tuple.Create(r, r.ExtFromScreenToObject, _brushNodes.ToArray(),
								new Vector2(_brushSize)));
					}

					// The pressed source is used when known, so vertex selection finishes with the
					// source that started it.
					await OnVertexSelectionDoneAsync(_lastPressedInteractionSource ?? source);

					ReleaseSelectionObjects(true);

					_cleanupVertexSelection = false;
				}

				//some things which apply to all selected objects should be performed only once 
				bool grabbedRendererHasNoGrabUndo;
				// The region is synced before grabs are released, so release events see the final
				// selection.
				using (var region = new SelectionManipulationRegion(this))
				{
					var lastClicked = _lastClickedRenderer;

					//if a single object was clicked, and was already selected with a bunch of other objects, then it will be alone selected after a release
					if (!_moved && !source.IsShiftPressed && NotNullOrDisposed(lastClicked) && lastClicked.IsInteractive.Value && lastClicked.IsVisibleCompletely)
					{
						ShrinkSelection(region, new[] { lastClicked });

						//also select all attachments - as it is the content of a JawRenderer
						if (ExpandSelection())
							foreach (var p in await GetAttachedRenderersAsync(lastClicked))
								AddToSelection(region, p);
					}

					if (Constraints.Value == EConstraints.PrintItemClickAlign)
					{
						//if _grabbedRenderer is null, then nothing will be released
						releasedRenderer = _grabbedRenderer;
						ClearSelection(region);
					}

					await region.SyncAsync();
				}

				if (Constraints.Value == EConstraints.PrintItemClickAlign)
					await SetGrabbedRendererAsync(null);

				// This is evaluated before the grab is released, while _grabbedRenderer still
				// holds its state.
				grabbedRendererHasNoGrabUndo = NotNullOrDisposed(_grabbedRenderer) && _grabbedRenderer.NoGrabUndo;
				// Selected objects take priority. Otherwise a grabbed renderer is undone when
				// changes are not applied and it allows grab undo, and released in every other
				// case.
				if (_selectedObjects.Any())
					await MouseGrabReleasedAsync(source, _selectedObjects.ToArray());
				else if (!grabbedRendererHasNoGrabUndo && !applyChanges)
				{
					if (NotNullOrDisposed(_grabbedRenderer))
						await _grabbedRenderer.MouseGrabReleaseUndoChangesAsync(source);
				}
				else if (NotNullOrDisposed(_grabbedRenderer))
					await MouseGrabReleasedAsync(source, new[] { _grabbedRenderer });

				if (NotNullOrDisposed(releasedRenderer)) //release the one renderer, which was moved on a single routine
					await MouseGrabReleasedAsync(source, new[] { releasedRenderer });

				await OnAfterManipulatedAsync();

				// The grab is cleared only after all release and after-manipulation events,
				// because those handlers may still read it.
				await SetGrabbedRendererAsync(null);

				//open the marker popup when clicking onto the screen
				switch (AppModeProperty.Value)
				{
					case EAppMode.S5U:
					case EAppMode.EditS5U:
					case EAppMode.LowerJawModelS5GEB:
						if (_wasRightButtonPressed && !source.IsRightMouseButtonClicked)
						{
							_wasRightButtonPressed = false;
							if ((EditingModeKind.Value == OnToothObject.EKind.Region ||
							     EditingModeKind.Value == OnToothObject.EKind.Readonly ||
							     EditingModeKind.Value == OnToothObject.EKind.Nothing) && !source.IsCtrlPressed && !source.IsShiftPressed)
							{
								var dx = source.ClickPointInterface.X - _lastClickedPoint.X;
								var dy = source.ClickPointInterface.Y - _lastClickedPoint.Y;
								// This compares squared distances, so a tap means the pointer
								// moved at most 3 units from the press point. For example, dx = 2
								// and dy = 2 gives 8, which counts as a tap; dx = 3 and dy = 1
								// gives 10, which does not.
								if (dx*dx + dy*dy <= 9)
									await TapProcAsync(source);
							}
						}

						break;
				}
			}
			else
			{
				await UpdateHoverEffectAsync();

				if (Constraints.Value == EConstraints.DirectInteractionRotation ||
				    Constraints.Value == EConstraints.DirectInteractionScaling ||
				    Constraints.Value == EConstraints.DirectInteractionTranslation)
				{
					_directInteractionCase = null;
					RequestUpdate();

					// This flag is reset only when something is selected and the left button is no
					// longer down.
					if (_selectedObjects.ToArray().Any() && _wasLeftButtonPressed && !source.IsLeftMouseButtonClicked)
						_wasLeftButtonPressed = false;
				}
			}

			// The axes follow the grab if there is one, otherwise the most recently selected
			// object, or none.
			await ShowAxesOfAsync(_grabbedRenderer ?? _selectedObjects.LastOrDefault());
		}

		/// <summary>
        /// Prepares and casts events about interaction - only for released objects.
        /// The renderers array must be not empty - it can be large, yes, but must be present.
        /// </summary>
        /// <param name="source"> non-null</param>
        /// <param name="rs">not null</param> 
        private async Task MouseGrabReleasedAsync(InteractionSource source, RendererBase[] rs)
		{
			var start = _interactionStart;
			var end = _interactionEnd;
			_interactionStart = null;
			_interactionEnd = null;
			if (Constraints.Value == EConstraints.ObjectSelection)
			{
				RequestSlimUpdate();
				if (start.HasValue && end.HasValue)
					await SelectObjectsInRectAsync(start.Value, end.Value, source);
			}

			_interactionState.Clear();

			var triggered = false;
			var reacted = false;

			foreach (var r in rs)
			{
				var movedBefore = r.Moved;

				await r.MouseGrabReleasedAsync(source);

				var movedAfter = r.Moved;
				// Only a renderer whose Moved flag switched from false to true during its own
				// release counts. A renderer that was already moved before the release does not
				// trigger on its own.
				triggered |= movedAfter && !movedBefore;
				reacted |= r.Reacted;
			}

			// Manipulation events fire when anything moved or reacted. The global transformation
			// is recorded for undo only when no renderer reported Reacted.
			if (triggered || reacted)
				await CastManipulationEventsAsync(source, rs);
			if (!reacted)
				D3DAppUndoRedoProvider.Instance.AddGlobalTransformation(rs);

			await CastInteractionEventsAsync(source, rs);
		}

		private async Task SelectObjectsInRectAsync(Point start, Point end, InteractionSource source)
		{
			// only handle selection by the last one of source
			if (!source.LastOne)
				return;

			var sx0 = (float)Math.Min(start.X, end.X);
			var sy0 = (float)Math.Min(start.Y, end.Y);
			var sx1 = (float)Math.Max(start.X, end.X);
			var sy1 = (float)Math.Max(start.Y, end.Y);

			// Floor on the origin and Ceiling on the size make the integer rectangle cover the
			// whole float box. For example, start (10.4, 5.6) and end (3.2, 8.1) give x = 3, y =
			// 5, width = ceil(7.2) = 8, height = ceil(2.5) = 3.
			var rectangle = new Rectangle(
				(int)Math.Floor(sx0),
				(int)Math.Floor(sy0),
				(int)Math.Ceiling(sx1 - sx0),
				(int)Math.Ceiling(sy1 - sy0));
			var rs = HitTestOnGPU(rectangle, null, false);

			var multipleSelection = source.IsShiftPressed;
			var toggleSelection = source.IsCtrlPressed;

			using (var rg = new SelectionManipulationRegion(this))
			{
				ClearSelection(rg);

				//multiple selection, including the previously selected 
				if (multipleSelection || toggleSelection)
					foreach (var r in _interactionState)
						AddToSelection(rg, r);

				foreach (var r in rs)
				{
					//remove those, which were previously selected, add those, which were previously not - particularly for Ctrl-Key to toggle
					if (_selectedObjects.Contains(r) == toggleSelection)
					{
						if (toggleSelection)
							RemoveFromSelection(rg, r);
						else
							AddToSelection(rg, r);
					}
				}

				await rg.SyncAsync();
			}
		}

		private bool ExpandSelection()
		{
			//if in "Layout" mode, and an Object is selected in "Layout-Print-Item-Height-Translation" mode, then all attachments are to be fetched - and selected as well
			return Constraints.Value == EConstraints.PrintItemHeightTranslation;
		}

		/// <summary>
		/// Prepares and casts events about post manipulation.
		/// </summary>
		public Task OnAfterManipulatedAsync()
		{
			return AfterManipulatedAsync.InvokeAsync();
		}

		#region IDC - Interaction with Desktop Companion

		private void ReceiveHIDMessage(HIDMessage action)
		{
			if (!_displayRenderings)
				return;

			ZoomMouse(
				action.Translation.Y / (1000f / TranslationSpeed),
				null);

			// The device axes are remapped: device X rotates about X, device Z about Y, and device
			// Y about Z. Dividing by 15 / RotationSpeed means a speed of 0 divides by infinity and
			// yields no rotation.
			GlobalView.View *=
				Matrix4x4.CreateRotationX(
					(action.Rotation.X).Deg2Rad() / (15 / RotationSpeed)) *
				Matrix4x4.CreateRotationY(
					action.Rotation.Z.Deg2Rad() / (15 / RotationSpeed)) *
				Matrix4x4.CreateRotationZ(
					action.Rotation.Y.Deg2Rad() / (15 / RotationSpeed));

			GlobalView.SetCameraPosition(new Vector3(
				GlobalView.Position.X +
				 action.Translation.X / (1000f / TranslationSpeed),
				GlobalView.Position.Y +
				 action.Translation.Z / (1000f / TranslationSpeed),
				GlobalView.Position.Z));
		}

		private void ReceiveHIDMessageSpeed(HIDMessageSpeed action)
		{
			// The speeds arrive on a scale of 100 and are divided to give factors, where 100
			// becomes 1.
			TranslationSpeed = action.TranslationSpeed / 100f;
			RotationSpeed = action.RotationSpeed / 100f;
		}

		public float TranslationSpeed { get; set; }
		public float RotationSpeed { get; set; }

		#endregion

		public float SliceDistance
		{
			get => _sliceDistance;
			set
			{
				if (_sliceDistance == value)
					return;
				_sliceDistance = value;
				RequestUpdate();
			}
		}

		public bool HideObjectsOnOrientationActual =>
			HideObjectsOnOrientation.Value &&
			(_bothJaws ||
			 AppModeProperty.Value == EAppMode.ManualRegistration ||
			 AppModeProperty.Value == EAppMode.TubeRegistration ||
			 AppModeProperty.Value == EAppMode.BiteRegistration);

		public static Task WaitUntilInteractionIsPossibleAsync()
		{
			return SimpleInteractionWait.WaitAsync();
		}

		public static bool SimpleInteractionOnly
		{
			get => _simpleInteractionOnly;
			set
			{
				if (_simpleInteractionOnly == value)
					return;
				// The wait handle is reset while simple-only mode is on, so
				// WaitUntilInteractionIsPossibleAsync stays blocked until the mode is switched off
				// again.
				if (value)
					SimpleInteractionWait.Reset();
				else
					SimpleInteractionWait.Set();

				_simpleInteractionOnly = value;
				if (value)
					MainInstance?.UpdateHoverEffectAsync().FireAndForget();
			}
		}

		/// <summary>
		/// Raised when assigning the pivot point on mouse press is switched on or off.
		/// </summary>
		public event EventHandler AssignPivotPointChanged;

		/// <summary>
		/// Allows assigning the pivot point on mouse press.
		/// </summary>
		public bool AssignPivotPoint
		{
			get => _assignPivotPoint;
			set
			{
				if (_assignPivotPoint == value)
					return;

				_assignPivotPoint = value;

				RemovePopup(ref _pivotPopupID);
				if (_assignPivotPoint)
					_pivotPopupID = AddPopup(GetString("Message_PivotPointAssignment"));

				AssignPivotPointChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Sets the pivot point from a hit object.
		/// </summary>
		/// <param name="hit">A particular case for setting and resetting the pivot point.</param>
		public async Task SetPivotPointAsync(HitTestResult hit)
		{
			// A pivot may only be picked in the Left view. A hit in any other view shows a message
			// and is treated like a null hit, which clears the pivot.
			if (hit?.Renderer != null && hit.Renderer.Position != ERendererPosition.Global)
			{
				AddPopup(GetString("Message_PivotWrongView"), 10000);
				hit = null;
			}

			var pointInVisibleWorldSpace = hit?.PointInVisibleWorldSpace;
			var pointInRotationSpace = hit?.PointInRotationSpace;
			var pointScreenSpace = hit?.PointScreenSpace;
			var pointInObjSpace = hit?.PointObjectSpace;

			// Without a renderer, all four pivot coordinates are cleared together, so they never
			// disagree.
			if (hit?.Renderer == null)
				pointInVisibleWorldSpace = pointInRotationSpace = pointScreenSpace = pointInObjSpace = null;
			_pivotPointW = pointInVisibleWorldSpace;
			_pivotPointR = pointInRotationSpace;
			_pivotPointSS = pointScreenSpace;
			_pivotPointO = pointInObjSpace;

			// When there is no pivot the sphere goes to the origin, and the style is given false
			// so it reflects that no pivot exists.
			await _pivotPointRenderer.SetSpherePositionAsync(pointInVisibleWorldSpace ?? Vector3.Zero);
			await _pivotPointRenderer.RefreshToStyle(
				new Style(pointInVisibleWorldSpace != null), false);
		}

		public async Task SetPivotPointAsync(Vector3 w)
		{
			var r = GetRotationSpace(ERendererPosition.Global);
			var v = GetViewOf(ERendererPosition.Global).View; //for demonstration purposes only take this one
			var vp = GetViewProjection(ERendererPosition.Global); //and this one too

			var pointInVisibleWorldSpace = w;
			var pointInRotationSpace = Vector3.Transform(w, r);
			var pointScreenSpace = Vector3.Transform(w, r * v * vp);
			var pointInObjSpace = (Vector3?)null;

			_pivotPointW = pointInVisibleWorldSpace;
			_pivotPointR = pointInRotationSpace;
			_pivotPointSS = pointScreenSpace;
			_pivotPointO = pointInObjSpace;

			await _pivotPointRenderer.SetSpherePositionAsync(pointInVisibleWorldSpace);
			await _pivotPointRenderer.RefreshToStyle(new Style(true), false);
		}

		public Vector3? PivotPointO => _pivotPointO;

		#region Keyboard Support

		public bool ProcessKeyDown(VirtualKey key, bool ctrl, bool shift, bool alt)
		{
			// no keyboard support right now
			return false;
		}

		#endregion

		#region IUndoProvider

		public Property<bool> CanUndo { get; }
		public Property<string> UndoCaption { get; }

		public async Task UndoAsync()
		{
			if (!CanUndo.Value)
				return;
			var dList = await D3DAppUndoRedoProvider.Instance.UndoImplAsync();
			// After undo the selection is narrowed to the restored renderers, and events are then
			// cast for whatever remains selected.
			if (dList.Any())
				using (var region = new SelectionManipulationRegion(this))
				{
					ShrinkSelection(region, dList);
					await region.SyncAsync(); //done by CastManipulationEvents itself
				}

			var rs = _selectedObjects.ToArray();
			await CastManipulationEventsAsync(null, rs);
			await CastInteractionEventsAsync(null, rs);
			await AfterManipulatedAsync.InvokeAsync();
			await AfterUndoRedoAsync.InvokeAsync(rs);
		}

		public Property<bool> CanRedo { get; }
		public Property<string> RedoCaption { get; }

		public async Task RedoAsync()
		{
			if (!CanRedo.Value)
				return;
			var dList = await D3DAppUndoRedoProvider.Instance.RedoImplAsync();
			// Same as undo: the selection is narrowed to the restored renderers before the events
			// are cast.
			if (dList.Any())
				using (var region = new SelectionManipulationRegion(this))
				{
					ShrinkSelection(region, dList);
					await region.SyncAsync(); //done by CastManipulationEvents itself
				}

			var rs = _selectedObjects.ToArray();
			await CastManipulationEventsAsync(null, rs);
			await CastInteractionEventsAsync(null, rs);
			await AfterManipulatedAsync.InvokeAsync();
			await AfterUndoRedoAsync.InvokeAsync(rs);
		}

		public void CleanHistory()
		{
			D3DAppUndoRedoProvider.Instance.CleanHistory();
		}

		public void BalanceByTimeUTC(DateTime start, DateTime end)
		{
			D3DAppUndoRedoProvider.Instance.BalanceByTimeUTC(start, end);
		}

		public bool IsHistoryAware => D3DAppUndoRedoProvider.Instance.IsHistoryAware;

		/// <summary>
		/// Indicates if the changes made to the managed objects should be transmitted to Undo-Redo provider.
		/// </summary>
		public Property<bool> NoHistoryEvents => D3DAppUndoRedoProvider.Instance.NoHistoryEvents;

		/// <summary>
		/// Gets the time of last change taken to Undo stack, UTC. Used for checkups only.
		/// </summary>
		public DateTime UndoTimestampUTC() => D3DAppUndoRedoProvider.Instance.UndoTimestampUTC();

		/// <summary>
		/// Gets the time of last change taken to Redo stack, UTC. Used for checkups only.
		/// </summary>
		public DateTime RedoTimestampUTC() => D3DAppUndoRedoProvider.Instance.RedoTimestampUTC();

		public void CleanRedo() => D3DAppUndoRedoProvider.Instance.CleanRedo();

		public bool HasUnsavedHistory(DateTime stampUtc) => D3DAppUndoRedoProvider.Instance.HasUnsavedHistory(stampUtc);

		#endregion

		#region Access to Object

		/// <summary>
		/// Searches for the element from all active element lists.
		/// </summary>
		public RendererBase GetByUniqueID(string id)
		{
			// Lists are searched in the order DList, TList, VList, and the first match wins. Keys
			// are compared without regard to case, so duplicate keys that differ only in case
			// resolve to the earliest one.
			foreach (var r in DList.GetValues())
				if (string.Equals(r.UniqueKey, id, StringComparison.OrdinalIgnoreCase))
					return r;
			foreach (var r in TList.GetValues())
				if (string.Equals(r.UniqueKey, id, StringComparison.OrdinalIgnoreCase))
					return r;
			foreach (var v in VList.ToArray())
				if (string.Equals(v.UniqueKey, id, StringComparison.OrdinalIgnoreCase))
					return v;
			return null;
		}

		/// <summary>
		/// Searches for the element from all active element lists.
		/// </summary>
		public T GetByUniqueID<T>(string id) where T : RendererBase
		{
			// Same order as the untyped lookup, but entries that are not T are skipped, so a key
			// held by another type in an earlier list does not hide a T found later.
			foreach (var r in DList.GetValues().OfType<T>())
				if (string.Equals(r.UniqueKey, id, StringComparison.OrdinalIgnoreCase))
					return r;
			foreach (var r in TList.GetValues().OfType<T>())
				if (string.Equals(r.UniqueKey, id, StringComparison.OrdinalIgnoreCase))
					return r;
			foreach (var v in VList.ToArray().OfType<T>())
				if (string.Equals(v.UniqueKey, id, StringComparison.OrdinalIgnoreCase))
					return v;
			return null;
		}

		#endregion

		#region Debug

		public static void ShowDebugMessage(string m)
		{
			RemovePopup(ref _debugId);
			_debugId = AddPopup(m, 5000);
		}

		/// <summary>
		/// Normalizes a given vector into [-1, 1] range, so all vectors, which are parallel, are returned as the same vector.
		/// </summary>
		/// <param name="defaultForZero"> What to return if all coordinates are zero. If null, returns zero vector. </param>
		public static Vector3 StableNormalize(Vector3 v, Vector3? defaultForZero = null)
		{
			// scale down to avoid overflow
			var max = Math.Max((double)Math.Abs(v.X), Math.Max(Math.Abs(v.Y), Math.Abs(v.Z)));
			var x = v.X / max;
			var y = v.Y / max;
			var z = v.Z / max;

			var len = x * x + y * y + z * z;
			if (len > 0)
			{
				len = Math.Sqrt(len);
				x /= len;
				y /= len;
				z /= len;
			}
			else
			{
				return defaultForZero ?? Vector3.Zero;
			}

			return new Vector3((float)x, (float)y, (float)z);
		}

		#endregion
	}
}
