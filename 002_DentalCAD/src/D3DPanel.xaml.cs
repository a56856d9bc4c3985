/*
 * Hosts the 3D renderer in a swap-chain panel and ties pointer input, cursor shape, tooltips and
 * the context menu to it. Pointer events arrive on a dedicated dispatcher thread and are passed to
 * D3DViewerPanel helpers and the app's event dispatcher. The dispatcher calls back into
 * ProcessMouseCursor, OpenMenu and the hit-test and no-interaction handlers, and those choose a
 * cursor through SetCursorType. Frames are rendered on each composition tick while the panel is
 * visible. Wheel input goes through KeyboardController on the UI thread. _ignoreMouseMove is
 * shared by the pointer handlers: exiting sets it, and pressing, entering or releasing clears it.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Keyboard;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel;
using Windows.Foundation;

namespace Dental.CAD {
	public sealed partial class D3DPanel : SwapChainPanel {
		public Wrapper<D3DPanelVM> Data { get; }

		/// <summary>
		/// Static, so subscribers receive the dental object without holding this panel; raised only
		/// through ShowSliderPictureToDentalObject.
		/// </summary>
		public static event EventHandler<eDentalObject> ShowSliderImage;

		/// <summary>
		/// Filled by the app's event dispatcher, which receives this property as its ToolTipText.
		/// </summary>
		private readonly Property<string> _toolTip4MouseMovement;
		/// <summary>
		/// Set only by ProcessMouseCursor and cleared on drags; when non-empty it overrides the
		/// movement text.
		/// </summary>
		private readonly Property<string> _toolTip4MouseHover;
		private readonly Property<string> _toolTipText;
		/// <summary>
		/// Set when the pointer leaves the panel; while set, moves are not forwarded to the
		/// renderer.
		/// </summary>
		private bool _ignoreMouseMove;
		private readonly D3DApp _d3DApp;
		/// <summary>
		/// Kept in rendering pixels, scaled by DPIScale in PointerMovedProc or taken from
		/// ClickPointRendering. It is written from the input thread.
		/// </summary>
		private Point _toolTipPosition;
		/// <summary>
		/// Resolved lazily from the attached flyout and reused by every branch of OpenMenu.
		/// </summary>
		private MenuFlyout _attachedFlyout;
		/// <summary>
		/// Owns the dedicated thread on which the input source is created and its pointer events
		/// are raised.
		/// </summary>
		private DispatcherQueueController _queue;
		private InputPointerSource _input;

		public D3DPanel() {
			Data = new(this);
			_toolTip4MouseMovement = new();
			_toolTip4MouseHover = new();
			// Hover text wins over movement text, and empty becomes null. For example, hover ""
			// with movement "A" gives "A". The result is also pushed to the renderer with the
			// current position; the null check covers a run before _d3DApp is assigned below.
			_toolTipText = new(
				AutoCompute.Get(_toolTip4MouseMovement, _toolTip4MouseHover,
				               (toolTip4MouseMovement, toolTip4MouseHover) => {
					               var resultText = !string.IsNullOrEmpty(toolTip4MouseHover) ? toolTip4MouseHover : toolTip4MouseMovement;
					               if (string.IsNullOrEmpty(resultText)) resultText = null;
					               if (_d3DApp != null) {
						               _d3DApp.TooltipText = resultText;
						               _d3DApp.TooltipPosition = _toolTipPosition;
					               }
					               return resultText;
				               }));
			InitializeComponent();
			// In the designer only InitializeComponent and the wheel registration run, so _d3DApp
			// and _input stay null there.
			if (!DesignMode.DesignModeEnabled) {
				RenderTransformOrigin	= new(0.5, 0.5);
				_queue = DispatcherQueueController.CreateOnDedicatedThread();
				// The handlers below run on the dedicated thread, so they may only touch the UI
				// through the NoWait helpers.
				_queue.DispatcherQueue.TryEnqueue(() => {
					_input = CreateCoreIndependentInputSource(InputPointerSourceDeviceKinds.Mouse | InputPointerSourceDeviceKinds.Touch |
					                                          InputPointerSourceDeviceKinds.Pen);
					_input.PointerPressed  += PointerPressedProc;
					_input.PointerMoved    += PointerMovedProc;
					_input.PointerReleased += PointerReleasedProc;
					_input.PointerEntered  += PointerEnteredProc;
					_input.PointerExited   += PointerExitedProc;
					_input.PointerWheelChanged += PointerWheelProc;
					AsyncTasks.RegisterCustomInput(_input);
				});
				var       app       = App.Current;
				// The same instance is published as the main, app-level and base instance and in
				// the view model; other code reads it from those slots.
				var       d3DApp    = _d3DApp = new(this);
				D3DApp.MainInstance             = d3DApp;
				app.D3DMain                    = d3DApp;
				D3DApplicationBase.BaseInstance = d3DApp;
				Data.Entity.D3DApp.Set(_d3DApp);
				_d3DApp.EventDispatcher.MouseCursor = ProcessMouseCursor;
				_d3DApp.EventDispatcher.TapHandler = OpenMenu;
				_d3DApp.EventDispatcher.ToolTipText = _toolTip4MouseMovement;
				_d3DApp.DeviceFailed += _d3DApp.OnD3DAppFailureNoWait;
				// Named "Lazy" on the dispatcher; EventDispatcher_HitTestResultChanged updates the
				// selected renderer from it.
				_d3DApp.EventDispatcher.HitTestResultChangedLazy.Event += EventDispatcher_HitTestResultChanged;
				_d3DApp.EventDispatcher.NoInteractionChanged += EventDispatcher_NoInteractionChanged;
				// Fires once per composition frame; hidden panels skip rendering but stay
				// subscribed.
				CompositionTarget.Rendering += (sender, e) => {
					if (Visibility == Visibility.Visible) {
						_d3DApp?.Render();
					}
				};
				// Converts the composition scale to an effective DPI, e.g. a scale of 1.5 gives
				// 144.
				_d3DApp.Initialize(96f * CompositionScaleX);
			}
			// Registered even in design mode; KeyboardController receives wheel deltas from
			// PointerWheelProc.
			KeyboardController.Instance.RegisterMouseWheelProcess(this, ProcessMouseWheel);
		}


		/// <summary>
		/// Values below 100 map to system cursors. Values from 101 are custom cursors whose numeric
		/// value is passed on as the subtype. Default (10) has no arm of its own and ends up as
		/// Arrow.
		/// </summary>
		public enum ECursorType {
			Wait		= 1,
			Cross		= 2,
			SizeAll		= 3,
			MoveLeftRight = 5,
			MoveUpDown	= 6,
			MoveAll		= 7,
			Pointer		= 8,
			Hand		= 9,
			Default		= 10,

			Grab		= 101,
			Grabbing	= 102,
			Rotate		= 103,
			AddPoint	= 104,
			RotateX		= 105,
			RotateY		= 106,
			RotateZ		= 107,
			MoveFrontBack = 108,
			GumPush		= 109,
			GumPull		= 110,
			RotateScene	= 111,
			RemovePoint	= 112,
		}

		private void SetCursorType(ECursorType value) {
			// A chain of guards on a constant; the first matching arm wins and unmatched values
			// fall back to Arrow.
			var type = false switch {
				_ when value == ECursorType.Wait       => ECursor.Wait,
				_ when value == ECursorType.Cross      => ECursor.Cross,
				_ when value == ECursorType.SizeAll         ||
				       value == ECursorType.MoveAll   => ECursor.SizeAll,
				_ when value == ECursorType.MoveLeftRight => ECursor.SizeWestEast,
				_ when value == ECursorType.MoveUpDown  => ECursor.SizeNorthSouth,
				_ when value == ECursorType.Pointer    => ECursor.Arrow,
				_ when value == ECursorType.Hand       => ECursor.Hand,
				
				_ when value == ECursorType.Grab            ||
				       value == ECursorType.Grabbing        ||
				       value == ECursorType.AddPoint        ||
				       value == ECursorType.RotateX         ||
				       value == ECursorType.RotateY         ||
				       value == ECursorType.RotateZ         ||
				       value == ECursorType.MoveFrontBack   ||
				       value == ECursorType.GumPush         ||
				       value == ECursorType.GumPull		||
				       value == ECursorType.RotateScene	||
				       value == ECursorType.RemovePoint 
				                                    => ECursor.Custom,
				
				_ => ECursor.Arrow,
			};

			// Custom cursors carry their enum value, e.g. Grab becomes subtype 101; system cursors
			// get 0.
			var subType = type switch {
				ECursor.Custom => (uint)value,
				_ => 0u
			};
			
			// Does not wait, so it can be called from the input thread as well as the UI thread.
			AsyncTasks.SetCursorNoWait(type, subType);
		}

		private void EventDispatcher_HitTestResultChanged(object sender, HitTestResult e) {
			var renderer = e.Renderer;
			// Falls back to 0 when no renderer was hit.
			var dentalObject = renderer?.CurrentDentalObject ?? 0;
			switch (e.HitMedium) {
				case EHitMedium.TaskBar:
				case EHitMedium.ColorScale:
				case EHitMedium.BoundsCube: {
					if (e.CanGrab) {
						SetCursorType(ECursorType.Hand);
					}

					ShowSliderPictureToDentalObject(dentalObject);
					break;
				}
				case EHitMedium.ColorScaleValues: {
					ShowSliderPictureToDentalObject(dentalObject);
					break;
				}
				case EHitMedium.FaceMesh:
					SetCursorType(ECursorType.Grabbing);
					break;
			}

			// Resetting to null first makes the property change even when the same renderer is hit
			// again.
			Data.Entity.SelectedObjectRenderer.Set(null);
			Data.Entity.SelectedObjectRenderer.Set(e.Renderer);
		}

		private void EventDispatcher_NoInteractionChanged(object sender, System.EventArgs e) {
			SetCursorType(_d3DApp.EventDispatcher.NoInteraction ? ECursorType.Wait : ECursorType.Pointer);
		}

		/// <summary>
		/// Picks one of three menu setups and returns true only when the flyout was shown. The
		/// region menu is used in DoubleEntity mode, the renderer menu for SumMesh-flagged or
		/// coreless mesh renderers other than spheres and points, and the global menu when nothing
		/// is selected and global actions are available.
		/// </summary>
		private bool OpenMenu(InteractionSource e) {
			var expertMenu = Data.Entity;
			if (_d3DApp.EditingModeKind.Value == OnToothObject.EKind.DoubleEntity) {
				expertMenu.RendererMenu.Set(false);
				expertMenu.ExtendedMeshCmds.Set(false);
				expertMenu.RegionMenu.Set(true);

				_attachedFlyout ??= (MenuFlyout)FlyoutBase.GetAttachedFlyout(this);
				_attachedFlyout.ShowAt(this, e.ClickPointInterface);
				return true;
			}

			var renderer = expertMenu.SelectedObjectRenderer.Value;
			if (renderer != null && !(renderer is SphereRenderer) && !(renderer is PointRenderer)) {
				// Only SumMesh-flagged objects get the extended mesh commands; a coreless mesh
				// without the flag gets the plain renderer menu.
				var expertObject = renderer.CurrentDentalObject.HasFlag(eDentalObject.SumMesh);

				if (expertObject || renderer is CorelessMeshRenderer) {
					expertMenu.RegionMenu.Set(false);
					expertMenu.ExtendedMeshCmds.Set(expertObject);
					expertMenu.RendererMenu.Set(true);
					_attachedFlyout ??= (MenuFlyout)FlyoutBase.GetAttachedFlyout(this);
					_attachedFlyout.ShowAt(this, e.ClickPointInterface);
					return true;
				}
			}

			// A selected renderer that did not qualify above gives false here, even when global
			// actions are available.
			if (renderer == null && expertMenu.GlobalActionAvailable.Value) {
				expertMenu.RegionMenu.Set(false);
				expertMenu.ExtendedMeshCmds.Set(false);
				expertMenu.RendererMenu.Set(false);

				_attachedFlyout ??= (MenuFlyout)FlyoutBase.GetAttachedFlyout(this);
				_attachedFlyout.ShowAt(this, e.ClickPointInterface);
				return true;
			}
			return false;
		}

		private void PointerPressedProc(InputPointerSource sender, PointerEventArgs e) {
			// A press inside the panel re-enables move forwarding after an exit.
			_ignoreMouseMove = false;
			PointerPoint point = e.CurrentPoint;
			D3DViewerPanel.AddPointerClick(sender, point, e.KeyModifiers, _d3DApp.EventDispatcher);
		}

		private void PointerMovedProc(InputPointerSource sender, PointerEventArgs e) {
			if (_ignoreMouseMove) return;
			PointerPoint point = e.CurrentPoint;
			D3DViewerPanel.AddPointerMovement(this, point, e.KeyModifiers, _d3DApp.EventDispatcher);
			var props = point.Properties;
			// E.g. X = 100 with DPIScale 1.5 gives 150 rendering pixels.
			_toolTipPosition = new(point.Position.X * _d3DApp.DPIScale, point.Position.Y * _d3DApp.DPIScale);
			// Dragging with any button hides the hover tooltip; the movement tooltip still
			// applies.
			if (props.IsLeftButtonPressed || props.IsRightButtonPressed || props.IsMiddleButtonPressed) {
				_toolTip4MouseHover.Set(null);
			}
		}

		private void PointerReleasedProc(InputPointerSource sender, PointerEventArgs e) {
			PointerPoint point = e.CurrentPoint;
			D3DViewerPanel.AddPointerRelease(this, point, e.KeyModifiers, _d3DApp.EventDispatcher);
			// The release is still forwarded; if the pointer had left, only the flag and cursor
			// are reset.
			if (_ignoreMouseMove) {
				_ignoreMouseMove = false;
				SetCursorType(ECursorType.Default);
				return;
			}
		}

		private bool ProcessMouseWheel(bool ctrl, bool shift, bool alt, int delta, Point pt) {
			// Shift with a brush selection method steps the brush size by exactly one per event,
			// whatever the delta's size.
			if (shift && _d3DApp.VertexSelectionMethod.Value is D3DApp.EVertexSelectionMethod.BrushStraightThrough or D3DApp.EVertexSelectionMethod.BrushVisible) {
				_d3DApp.BrushSize.Set(_d3DApp.BrushSize.Value + (delta > 0 ? 1 : -1));
				return true;
			}

			// Other modifier combinations are reported as not handled, so the controller can use
			// them elsewhere.
			if (ctrl | shift | alt) return false;
			// A standard notch of 120 zooms by 0.12.
			_d3DApp.ZoomMouse(delta / 1000f, pt);
			return true;
		}

		private void PointerEnteredProc(InputPointerSource sender, PointerEventArgs e) {
			PointerPoint point = e.CurrentPoint;
			var properties = point.Properties;
			// Re-entering with a button held, or while the exit flag is set, only clears the flag
			// and leaves the cursor unchanged.
			if (properties.IsMiddleButtonPressed ||
			    properties.IsLeftButtonPressed   ||
			    properties.IsRightButtonPressed  ||
			    _ignoreMouseMove) {
				_ignoreMouseMove = false;
			} else {
				SetCursorType(ECursorType.Default);
			}
		}

		private void PointerExitedProc(InputPointerSource sender, PointerEventArgs e) {
			SetCursorType(ECursorType.Pointer);
			// Blocks move forwarding until the pointer re-enters, is pressed or is released.
			_ignoreMouseMove = true;
		}

		private void ProcessMouseCursor(InteractionSource source, HitTestResult hit) {
			// Cursor and hover tooltip are reset first, so each early return below leaves the
			// Default cursor and no hover text.
			SetCursorType(ECursorType.Default);
			_toolTipPosition = source.ClickPointRendering;
			_toolTip4MouseHover.Set(null);

			// In these three modes hover gives neither tooltips nor special cursors.
			switch (Dental.Utils.Resources.AppModeProperty.Value) {
				case EAppMode.STLAdjustmentMode:
				case EAppMode.ImplantMode:
				case EAppMode.DentalMode:
					return;
			}

			var renderer = hit?.Renderer;
			var text = renderer?.CurrentDentalObject.DisplayName();
			eDentalObject? dentalObject = renderer?.CurrentDentalObject;
			if (dentalObject.IsNull()) {
				text = null;
			}

			// Hover renderers without a display name show their own ReactToHover text and keep the
			// Default cursor.
			if (string.IsNullOrEmpty(text) && renderer is IHoverRenderer ir) {
				var issue = ir.ReactToHover();
				if (!string.IsNullOrWhiteSpace(issue) && renderer.TooltipVisible) {
					_toolTip4MouseHover.Set(issue);
				}
				return;
			}
			
			// Each hit medium chooses its cursor, and some of them also show the object name as
			// the hover tooltip when the renderer allows it.
			switch (hit?.HitMedium) {
				case EHitMedium.TaskBar:
				case EHitMedium.ColorScale: {
					if (!string.IsNullOrWhiteSpace(text) && renderer.TooltipVisible) {
						_toolTip4MouseHover.Set(text);
					}

					SetCursorType(hit is { CanGrab: true } ? ECursorType.Hand : ECursorType.Rotate);
					break;
				}

				case EHitMedium.Transparent: {
					SetCursorType(ECursorType.Default);
					break;
				}

				case EHitMedium.SubtractionPoints: {
					if (!string.IsNullOrWhiteSpace(text) && renderer.TooltipVisible) {
						_toolTip4MouseHover.Set(text);
					}

					SetCursorType(ECursorType.AddPoint);
					break;
				}
				
				case EHitMedium.RemovePoint: {
					if (!string.IsNullOrWhiteSpace(text) && renderer.TooltipVisible) {
						_toolTip4MouseHover.Set(text);
					}

					SetCursorType(ECursorType.RemovePoint);
					break;
				}
				

				case EHitMedium.FaceMesh:
				case EHitMedium.Scene: {
					SetCursorType(source.IsLeftMouseButtonClicked ? ECursorType.Grabbing : ECursorType.Grab);
					break;
				}
				case EHitMedium.Sphere:
				case EHitMedium.Line: {
					SetCursorType(ECursorType.Rotate);
					break;
				}
				case EHitMedium.AxisX: {
					SetCursorType(ECursorType.RotateX);
					break;
				}
				case EHitMedium.AxisY: {
					SetCursorType(ECursorType.RotateY);
					break;
				}
				case EHitMedium.AxisZ: {
					SetCursorType(ECursorType.RotateZ);
					break;
				}
				case EHitMedium.MoveBack: {
					SetCursorType(ECursorType.MoveFrontBack);
					break;
				}
				case EHitMedium.MoveFront: {
					SetCursorType(ECursorType.MoveLeftRight);
					break;
				}
				case EHitMedium.AxisZ2: {
					SetCursorType(ECursorType.Default);
					break;
				}

				case EHitMedium.ColorScaleValues: {
					if (!string.IsNullOrWhiteSpace(text) && renderer.TooltipVisible) {
						_toolTip4MouseHover.Set(text);
					}

					SetCursorType(hit is { CanGrab: true } ? ECursorType.MoveAll : ECursorType.Rotate);
					break;
				}

				case EHitMedium.Overviewport: {
					SetCursorType(ECursorType.Hand);
					break;
				}

				case EHitMedium.Summary3D: {
					SetCursorType(ECursorType.RotateScene);
					break;
				}

				case EHitMedium.Helper: {
					SetCursorType(ECursorType.MoveAll);
					break;
				}

				default:
					SetCursorType(ECursorType.Default);
					break;
			}
		}

		private void ShowSliderPictureToDentalObject(eDentalObject dentalObject) {
			// Raised on whatever thread the hit-test callback runs on.
			ShowSliderImage?.Invoke(this, dentalObject);
		}

		private void PointerWheelProc(InputPointerSource sender, PointerEventArgs e) {
			// Position and delta are read on the input thread before the hop, so ForwardWheel only
			// uses the captured values.
			var position = e.CurrentPoint.Position;
			var delta = e.CurrentPoint.Properties.MouseWheelDelta;
			AsyncTasks.RunInUINoWait(ForwardWheel);
			return;

			void ForwardWheel() => KeyboardController.Instance.ExternalMouseWheel(position, delta);
		}
	}
}
