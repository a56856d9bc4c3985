/*
 * Lets the user place up to five named points on each input jaw mesh, turns each point set into a
 * matrix supplied by a subclass, and applies it to the jaw and to the objects that must follow it.
 * OnShowAsync builds one editable renderer per loaded mesh. SwitchToRendererAsync moves points
 * between the active renderer and _pointSets, which are keyed by the mesh's position in the input
 * array. ExecuteCoreAsync takes a snapshot of those sets and applies one solution per jaw. The
 * three renderer/point dictionaries are shared with background work and are only touched under
 * _dataLock. _cumulative holds a manually built transformation that, together with CanRotate, can
 * stand in for picked points.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Windows.UI;

using Dental.CAD.History;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Interaction;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Parameters;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;

namespace Dental.CAD.ViewModels.CuTr
{
	public abstract class BaseRegistrationVM : FlipControlledVMBase<EditableMeshRenderer>
	{
		/// <summary>
		/// Undefined has no case in the Mode switch, so setting it leaves the editing mode as it
		/// was.
		/// </summary>
		public enum EMode
		{
			Undefined = -1,
			Standard,
			Point1, Point2, Point3, Point4, Point5,
		}

		/// <summary>
		/// Swapped atomically in SwitchToRendererAsync; only this renderer's points are editable
		/// and live outside _pointSets.
		/// </summary>
		protected EditableMeshRenderer _activeRenderer;

		public readonly AsyncUIPropertyS<EMode> Mode;

		/// <summary>
		/// Null means no manual transformation. AddTransformationAsync seeds it on first use and
		/// then multiplies onto it, and ResetImplAsync and RestoreToolStateAsync clear it.
		/// </summary>
		protected Matrix4x4? _cumulative;

		/// <summary>
		/// These names are how PrepareStorageData maps renderer points back to array slots, so a
		/// point's position in _points is also its index in every Vector3?[] set.
		/// </summary>
		private readonly OnToothObject _point0 = new("CustomRegistrationPoint1")
		{
			Kind = OnToothObject.EKind.Point, 
		};

		private readonly OnToothObject _point1 = new("CustomRegistrationPoint2")
		{
			Kind = OnToothObject.EKind.Point,
		};

		private readonly OnToothObject _point2 = new("CustomRegistrationPoint3")
		{
			Kind = OnToothObject.EKind.Point,
		};

		private readonly OnToothObject _point3 = new("CustomRegistrationPoint4")
		{
			Kind = OnToothObject.EKind.Point,
		};

		private readonly OnToothObject _point4 = new("CustomRegistrationPoint5")
		{
			Kind = OnToothObject.EKind.Point,
		};

		protected readonly OnToothObject[] _points;

		/// <summary>
		/// Drives visibility of the upper, lower and plane registration renderers in
		/// GetStyle(RendererBase).
		/// </summary>
		protected readonly Property<bool> _preview = new();

		protected PlaneRenderer _plane;

		protected CorelessMeshRenderer _meshPreview;

		/// <summary>
		/// Refreshed after every change to _pointSets so that anything depending on it
		/// re-evaluates.
		/// </summary>
		protected Property<bool> _canGoNext;

		private readonly string _unitMM = Resources.GetString("Unit_MM");

		/// <summary>
		/// Distances in millimetres, range 0 to 25 in steps of 0.1, with defaults of 5, 20 and 18.
		/// Every change calls CallbackAsync, passing the parameter's Hold flag as induced.
		/// </summary>
		protected readonly SingleRangeParameter _upperDistance1Property;
		protected readonly SingleRangeParameter _upperDistance2Property;
		protected readonly SingleRangeParameter _lowerDistanceProperty;

		public readonly IValueParameter[] UpperParameters;
		public readonly IValueParameter[] LowerParameters;

		/// <summary>
		/// Set only in OnShowAsync when one upper and one lower jaw are registered together. From
		/// is the single jaw the user edits, and To is moved by the same matrix.
		/// </summary>
		protected eDentalObject? _autoApplyFrom;
		protected eDentalObject? _autoApplyTo;

		public readonly UIPropertyS<bool> CanRotate;

		private readonly ObservableCollection<EditableMeshRenderer> _renderers = new();

		protected readonly Dictionary<EditableMeshRenderer, eDentalObject> _mapping = new();

		/// <summary>
		/// Maps each renderer to its jaw's position in OnShowAsync's objects array, which is also
		/// its key in _pointSets. When a mesh fails to load, no renderer gets its position, so keys
		/// can have gaps.
		/// </summary>
		protected readonly Dictionary<EditableMeshRenderer, int> _index = new();

		protected readonly Dictionary<int, Vector3?[]> _pointSets = new();

		protected readonly object _dataLock = new();

		public BaseRegistrationVM()
			: this(CtorArgs.Default)
		{
		}

		public BaseRegistrationVM(CtorArgs args)
			: base(args)
		{
			// Object of kind None used for Standard mode, so no point is placed while in that
			// mode.
			OnToothObject standard = new("customregistrationvoidrequirement")
			{
				Kind = OnToothObject.EKind.None,
			};

			_points = [_point0, _point1, _point2, _point3, _point4];

			// Whenever Mode changes, the main 3D view's editing mode switches to the matching
			// point object, so the next click places that named point.
			Mode = new(UID("Mode"), new AsyncUIPropertyCA<EMode>(
				async (enforce, self) =>
				{
					var target = App.Current.D3DMain;

					switch (self.Value)
					{
						case EMode.Standard:
							await target.EditingMode.SetAsync(standard, false, true, true);
							break;
						case EMode.Point1:
							await target.EditingMode.SetAsync(_point0, false, true, true);
							break;
						case EMode.Point2:
							await target.EditingMode.SetAsync(_point1, false, true, true);
							break;
						case EMode.Point3:
							await target.EditingMode.SetAsync(_point2, false, true, true);
							break;
						case EMode.Point4:
							await target.EditingMode.SetAsync(_point3, false, true, true);
							break;
						case EMode.Point5:
							await target.EditingMode.SetAsync(_point4, false, true, true);
							break;
					}
				}, null, EMode.Standard));

			var prefix = DefaultPrefix(args);

			_upperDistance1Property = new SingleRangeParameter(prefix + "@CustomTray_UpperDistance1_ParamName", 0, 25, 5, 0.1f) { Unit = _unitMM };
			RegisterParameter(_upperDistance1Property);
			_upperDistance1Property.ValueChangedAsync.Add(OnParameterValueChangedAsync);

			_upperDistance2Property = new SingleRangeParameter(prefix + "@CustomTray_UpperDistance2_ParamName", 0, 25, 20, 0.1f) { Unit = _unitMM };
			RegisterParameter(_upperDistance2Property);
			_upperDistance2Property.ValueChangedAsync.Add(OnParameterValueChangedAsync);

			UpperParameters = [_upperDistance1Property, _upperDistance2Property];

			_lowerDistanceProperty = new SingleRangeParameter(prefix + "@CustomTray_LowerDistance_ParamName", 0, 25, 18, 0.1f) { Unit = _unitMM };
			RegisterParameter(_lowerDistanceProperty);
			_lowerDistanceProperty.ValueChangedAsync.Add(OnParameterValueChangedAsync);

			LowerParameters = [_lowerDistanceProperty];

			AddCondition(VerifiedEverything);

			// True when the meshes are registered together or the adapter holds at most one item.
			// For example, two separate jaws not registered together give false, and _cumulative
			// is then ignored by ExecuteCoreAsync.
			CanRotate = new(UID("CanRotate"), UIAutoCompute.Get(StateMachine.Instance.AttributesState, Adapter.ItemsCW.ContainsMultipleItems, (_, a) => StateMachine.Instance.TestAttribute("meshesregisteredtogether") || !a));
		}

		/// <summary>
		/// data always has _points.Length entries when it comes from ExecuteCoreAsync's
		/// global-solution path, and then every entry is null. Returning null makes execution fail.
		/// </summary>
		protected abstract Matrix4x4? GenFinalSolution(eDentalObject o, Vector3?[] data);

		/// <summary>
		/// Receives the points in the object's frame from before the move, with unpicked points
		/// replaced by Vector3.Zero.
		/// </summary>
		protected abstract void SavePoints(eDentalObject o, List<Vector3> points);

		protected abstract Task AutoSelectModeAsync();

		protected abstract Task CallbackAsync(bool induced);

		private async Task OnParameterValueChangedAsync(IValueParameter s)
		{
			await CallbackAsync(s.Hold);
		}

		protected override async Task<bool> ExecuteCoreAsync()
		{
			// Fixed rotation of -90 degrees about Z, multiplied after every solution before it is
			// applied.
			var all = Matrix4x4.CreateRotationZ(-(float)Math.PI / 2);
			bool success = true;

			var objects = ConvertInputSlot(0, ETernary.Yes).ToArray();

			// Mirrors OnShowAsync's collapse to a single jaw, so index 0 here matches the _index
			// key of the only renderer.
			if (_autoApplyFrom is not null)
			{
				objects = [_autoApplyFrom.Value];
			}

			var copy = GetPointSetsCopy();

			// Slot-1 objects are moved once, with the first jaw that gets a solution.
			var slot1 = ConvertInputSlot(1, ETernary.Yes).ToList();

			// With this set, jaws that have no stored points still get a solution, built from an
			// all-null set.
			bool hasGlobalSolution = _cumulative is not null && CanRotate.Value;

			for (int i = 0; i < objects.Length; i++)
			{
				var o = objects[i];
				// When TryGetValue fails, data is null and only the global solution lets the jaw
				// through.
				if (copy.TryGetValue(i, out var data) || hasGlobalSolution)
				{
					// A jaw whose points were all removed is skipped rather than failing
					// execution.
					if (data is not null && data.All((pt) => pt is null))
						continue;

					if (hasGlobalSolution && data is null)
						data = new Vector3?[_points.Length];

					var solution = GenFinalSolution(o, data);

					if (solution is not null)
					{
						var m = solution.Value;
						var applyTo = new List<eDentalObject>() { o };
						if (_autoApplyTo is not null)
							applyTo.Add(_autoApplyTo.Value);
						applyTo.AddRange(slot1);
						// Cleared so slot-1 objects move only with the first jaw that gets a
						// solution and are never moved twice.
						slot1.Clear();

						// Taken before the transform, so it maps the stored points into the
						// object's frame as it stood before this move. Identity is used when no
						// transform exists.
						var resolve = (await VisLib.Core.Tools.GetTotalTransformAsync(o) ?? Matrix4x4.Identity).InvertM();

						var res = m * all;

						// The antagonist (`_autoApplyTo`) and every slot-1 object not yet moved move
						// by the same matrix, so they stay aligned with the jaw.
						success &= await VisLib.Core.Tools.Transform(res, applyTo).WaitUntilFinishedAndReportStatusEx();


						if (success)
						{
							var points = data.Select((p) => Vector3.Transform(p ?? Vector3.Zero, resolve)).ToList();
							SavePoints(o, points);
						}
					}
					else
					{
						success = false;
					}

					// Stops at the first failure. Jaws handled earlier keep their transform.
					if (!success)
						break;
				}
			}

			return success;
		}

		protected override ObservableCollection<EditableMeshRenderer> GetAdapterDataOnce() => _renderers;

		protected override Task AdapterCallbackImplAsync(EditableMeshRenderer selValue, int selIndex) => SwitchToRendererAsync(selValue);

		protected override string AdapterText(EditableMeshRenderer selValue, int selIndex, int a)
		{
			// No selection (-1) gives an empty label. A renderer missing from _mapping uses the
			// enum's default value.
			if (-1 == selIndex)
				return string.Empty;

			var s1 = _dataLock.Use(() => _mapping.GetValueOrDefault(selValue).DisplayName());
			return Resources.GetString("CuTr_CustomRegistrationOf", s1);
		}

		public override bool AllowReiteration => false;

		public override bool AllowNoSelection => false;

		public override Style GetStyle(int slot, eDentalObject o)
		{
			switch (slot)
			{
				// Input objects are hidden while the tool shows its own renderers of the same
				// meshes.
				case 0:
				case 1:
					return Style.Invisible;
			}

			return base.GetStyle(slot, o);
		}

		public override Style GetStyle(RendererBase r)
		{
			if (r.CurrentToolObject == eToolObject.CustomRegistrationUpper ||
				r.CurrentToolObject == eToolObject.CustomRegistrationLower ||
				r.CurrentToolObject == eToolObject.CustomRegistrationPlane)
			{
				return new(_preview.Value);
			}
			else if (r.CurrentToolObject == eToolObject.JawUpper || r.CurrentToolObject == eToolObject.JawLower)
			{
				// Only the selected jaw renderer is visible, and no jaw can be dragged.
				return new(r == Adapter.SelectedItem.Value) { CanGrab = false, CanGrabAsWhole = false };
			}

			return base.GetStyle(r);
		}

		public override async Task OnShowAsync()
		{
			await base.OnShowAsync();

			var target = App.Current.D3DMain;

			var plane = new PlaneRenderer(target);
			plane.Initialize();
			plane.FillBuffers();
			plane.CurrentToolObject = eToolObject.CustomRegistrationPlane;
			plane.Position = ERendererPosition.Preview;
			target.VList.Add(plane);

			// Replaces any plane left from an earlier show.
			await Dental.Utils.Extensions.SafeReplaceAsync(ref _plane, plane);

			var objects = ConvertInputSlot(0, ETernary.Yes).ToArray();

			// _mapping is cleared in OnHideAsync instead, and _index is refilled below with
			// positions into the possibly collapsed objects array.
			_dataLock.Use(() =>
			{
				_index.Clear();
				_pointSets.Clear();
			});

			_cumulative = null;

			_autoApplyFrom = null;
			_autoApplyTo = null;

			// Example: upper and lower jaw registered together. If "antagonistlowerjaw" is true,
			// the lower jaw is edited and the upper follows it. Otherwise the reverse happens.
			if (objects.Length == 2 && StateMachine.Instance.TestAttribute("meshesregisteredtogether"))
			{
				var data1 = objects[0];
				var data2 = objects[1];

				if (data1.IsLower() == data2.IsUpper() && data2.IsLower() == data1.IsUpper())
				{
					if (DataManager.Instance.GetConditionValue("antagonistlowerjaw"))
					{
						_autoApplyFrom = data1.IsLower() ? data1 : data2;
						objects = [_autoApplyFrom.Value];
						_autoApplyTo = data1.IsLower() ? data2 : data1;
					}
					else
					{
						_autoApplyFrom = data1.IsUpper() ? data1 : data2;
						objects = [_autoApplyFrom.Value];
						_autoApplyTo = data1.IsUpper() ? data2 : data1;
					}
				}
			}

			for (int i = 0; i < objects.Length; i++)
			{
				var o = objects[i];
				var m = await VisLib.Core.Tools.GetMesh(o).WaitUntilFinishedAndGetResultEx();

				if (m is not null)
				{
					var vist = m.ConvertFromCore();

					var r = new EditableMeshRenderer(target)
					{
						CurrentToolObject = o == eDentalObject.Lower_Jaw_UMesh ? eToolObject.JawLower : eToolObject.JawUpper,
						SuppressMessages = true,
						ExtVertices = vist.Item1.ToArray(),
						ExtIndices = vist.Item2.ToArray(),
					};

					r.FillBuffers();
					target.VList.Add(r);

					_dataLock.Use(() => { _mapping.Add(r, o); _index.Add(r, i); });
					await _renderers.UIAddAsync(r);
				}
			}

			_canGoNext.UpdateSelfAndDependent();

			target.HideArrows.Set(true, false, true, true);

			await Mode.SetAsync(EMode.Standard, true);

			// Selects the first renderer, or none when no mesh loaded.
			await Adapter.SetSelectedItemAsync(_renderers.FirstOrDefault(), true, false);
		}

		public override async Task OnHideAsync()
		{
			await Dental.Utils.Extensions.SafeDisposeAsync(ref _plane);
			await Dental.Utils.Extensions.SafeDisposeAsync(ref _meshPreview);

			// Must run before the renderers are disposed, so the active renderer's points are
			// first saved into _pointSets.
			await SwitchToRendererAsync(null);

			await Mode.SetAsync(EMode.Standard, true);

			_dataLock.Use(() => _mapping.Clear());

			foreach (var r in _renderers)
				await r.DisposeAsync();

			await _renderers.UIClearAsync();

			var target = App.Current.D3DMain;

			await target.EditingMode.SetAsync(null, false, true, true);

			target.HideArrows.Set(false, false, true, true);
			target.ToCenterOverride = null;

			await base.OnHideAsync();
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2012:Use 'ValueTasks' correctly", Justification = "<Pending>")]
		private async Task SwitchToRendererAsync(EditableMeshRenderer set)
		{
			// When the requested renderer is already active, nothing beyond the exchange happens.
			var prev = System.Threading.Interlocked.Exchange(ref _activeRenderer, set);

			if (prev != set)
			{
				var target = App.Current.D3DMain;

				if (prev is not null)
				{
					prev.MeshContentManipulationEndedAsync.Remove(CallbackAsync);

					await prev.Pinned.SetAsync(false, false, true, true);

					await prev.RefreshToStyle();

					// Points are read before ClearDataAsync. Reversing these two steps would store
					// an all-null set.
					UpdateStorageData(prev);

					await prev.ClearDataAsync();

					await Dental.Utils.Extensions.SafeDisposeAsync(ref _meshPreview);
				}

				if (set is not null)
				{
					set.SelectByClick.Set(false, false, true, true);

					await set.IsInteractive.SetAsync(true);
					await set.DisplayContent.SetAsync(true);

					await set.Pinned.SetAsync(true, false, true, true);
					await set.RefreshToStyle();

					bool haveData = false;
					Vector3?[] data = null;
					eDentalObject type = 0;

					_dataLock.Use(() =>
					{
						// _index[set] throws for a renderer that OnShowAsync did not register.
						haveData = _pointSets.TryGetValue(_index[set], out data);
						type = _mapping.ContainsKey(set) ? _mapping[set] : 0;
					});

					string suffix = RendererSuffix(type);

					if (haveData)
					{
						await set.ClearDataAsync();

						// The lower bound guards against stored or restored arrays whose length
						// differs from _points.
						for (int i = 0; i < Math.Min(_points.Length, data.Length); i++)
						{
							if (data[i] is not null)
							{
								var p = await set.AddPointAsync(data[i].Value, _points[i].Name);
								p.StyleOverrideSuffix = suffix;
								await p.RefreshToStyle();
							}
						}
					}

					set.ChildrenStyleOverrideSuffix = suffix;

					// Preview copy of the selected mesh that shares its vertex and index arrays.
					var meshPreview = new CorelessMeshRenderer(target)
					{
						CurrentToolObject = type == eDentalObject.Lower_Jaw_UMesh ? eToolObject.CustomRegistrationLower : eToolObject.CustomRegistrationUpper,
						ExtIndices = set.ExtIndices,
						ExtVertices = set.ExtVertices,
						Position = ERendererPosition.Preview
					};

					meshPreview!.FillBuffers();
					target.VList.Add(meshPreview);

					await Dental.Utils.Extensions.SafeReplaceAsync(ref _meshPreview, meshPreview);

					set.MeshContentManipulationEndedAsync.Add(CallbackAsync);
					// Fired once right after subscribing, so the subclass recomputes for the newly
					// active renderer.
					await set.TriggerMeshContentManipulationEndedAsync(true);

					await AutoSelectModeAsync();

					if (UseAutoSuggestedView)
					{
						var view = target.GlobalView;
						var mes = await VisLib.Core.Tools.SuggestJawMeshViewEx([type], false, false, true);
						view.View = Resources.AppModeProperty.Value == EAppMode.GoCube ? Matrix4x4.Identity : mes;
						view.CenterCamera();
					}

					target.ToCenterOverride = -set.CentroidW;
				}

				// Runs even when set is null, clearing vertex selection.
				target.VertexSelectionRenderer.Set(set);
			}
		}


		/// <summary>
		/// Returns one entry per named point, with null where the renderer has no point of that
		/// name. Names compare case-insensitively and the first match wins, so
		/// "CUSTOMREGISTRATIONPOINT2" fills index 1.
		/// </summary>
		protected Vector3?[] PrepareStorageData(EditableMeshRenderer r)
		{
			var data = r.GetPointsWithNames();

			Vector3?[] data2 = new Vector3?[_points.Length];

			for (int i = 0; i < _points.Length; i++)
			{
				data2[i] = data.FirstOrDefault(pt => string.Equals(pt.Item1, _points[i].Name, StringComparison.OrdinalIgnoreCase))?.Item2;
			}

			return data2;
		}

		protected void UpdateStorageData(EditableMeshRenderer r)
		{
			var data = PrepareStorageData(r);

			_dataLock.Use(() =>
			{
				_pointSets.AddOrReplace(_index[r], data);
			});

			_canGoNext.UpdateSelfAndDependent();
		}

		/// <summary>
		/// Copies the dictionary but not the arrays inside it, so callers must not modify the
		/// arrays.
		/// </summary>
		protected Dictionary<int, Vector3?[]> GetPointSetsCopy()
		{
			return _dataLock.Use(() => _pointSets.ToDictionary(e => e.Key, e => e.Value))!;
		}

		public const string TagPointSets = "json_PointSets";

		protected async Task SaveHistoryAsync(string id)
		{
			// Skipped during restore so that a restore does not push new history items.
			if (HistoryManager.Instance.IsRestoring) return;

			var dict = new Dictionary<string, object?> { { TagPointSets, GetPointSetsCopy() } };
			await HistoryManager.AddHistoryItemAsync(this, id, dict, false);
		}

		protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e)
		{
			e.ParseSafely<Dictionary<int, Vector3?[]>>(TagPointSets, out var pointSets);

			if (pointSets is null)
				return;

			var r = _activeRenderer;
			// Switching away first stores the current points, which the restored sets then
			// overwrite. Switching back reloads the points from the restored data.
			await this.SwitchToRendererAsync(null);

			_dataLock.Use(() =>
			{
				_pointSets.Clear();
				foreach (var p in pointSets)
					_pointSets.Add(p.Key, p.Value);
			});

			_cumulative = null;
			_canGoNext.UpdateSelfAndDependent();

			await SwitchToRendererAsync(r);
		}

		protected virtual Matrix4x4 SymmetryEnforcement(Matrix4x4 m) => m;

		/// <summary>
		/// On first use the stored value becomes RotX(pi)·RotZ(pi/2)·m. Under System.Numerics
		/// row-vector order, a point is rotated about X, then Z, then moved by m. Each later call
		/// appends its m after the earlier ones.
		/// </summary>
		protected Task AddTransformationAsync(Matrix4x4 m)
		{
			if (_cumulative is null)
			{
				_cumulative = Matrix4x4.CreateRotationX((float)Math.PI) * Matrix4x4.CreateRotationZ((float)Math.PI / 2) * m;
			}
			else
			{
				_cumulative = _cumulative.Value * m;
			}

			return CallbackAsync(true);
		}

		protected Task ResetImplAsync()
		{
			_cumulative = null;
			return CallbackAsync(true);
		}

		protected virtual bool UseAutoSuggestedView => true;

		protected virtual string RendererSuffix(eDentalObject o) => string.Empty;
	}
}
