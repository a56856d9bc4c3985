/*
 * Shows a jaw model in three preview stages and writes the last one back to the input. The stages
 * are a digital spacer offset, undercut detection and removal along an insertion direction, and an
 * optional milling pass. ComputeAsync runs the chain input → _afterDigitalSpacer → _afterUndercuts
 * → _afterMillingDiameter. It keeps the parameter values each stage last ran with, so a stage runs
 * only when its own inputs change or an earlier stage ran. OnVisibilityChanged creates the three
 * stage objects on show, clears the caches, computes and attaches renderers, and destroys them all
 * on hide. The selected phase decides which stage object, arrow and colour legend are shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Numerics;
using System.Threading.Tasks;
using OxyPlot;
using Dental.CAD.Logic.CuTr;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Renderers;
using Dental.CAD.Manager;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;
using Dental.Utils;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.XMLUtils;
using Dental.CAD.History;
using Windows.UI.Core;
using Dental.VisLibPP;
using Dental.CAD.Messages;
using Dental.VisLib;
using Dental.VisLib.Application3D;
using Dental.VisLib.Renderer;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using VisTools = Dental.VisLib.Core.Tools;
using CadTools = Dental.CAD.Tools.Tools;

namespace Dental.CAD.ViewModels.Baltic
{
	public class MegaUndercutVM : FlipControlledVMBase<EMegaUndercutPhase>
	{
		/// <summary>
		/// Jaw side is read from the item in input slot 0 each time, so it follows that item and is
		/// not stored.
		/// </summary>
		protected bool IsUpper => Dental.VisLibPP.Extensions.IsUpper(GetInputSlotItem(0));
		protected bool IsLower => Dental.VisLibPP.Extensions.IsLower(GetInputSlotItem(0));

		private readonly SingleRangeParameter _offsetParameter;
		private readonly SingleRangeParameter _angleParameter;
		private readonly SingleRangeParameter _retentionParameter;
		private readonly SingleRangeParameter _millingDiameterParameter;
		private Vector3 _insertionDirection;
		/// <summary>
		/// Colour-legend textures: _textureID1 for the undercut map, _textureID2 for the distance
		/// map. They are loaded on show and deleted on hide.
		/// </summary>
		private uint _textureID1;
		private uint _textureID2;

		public readonly IValueParameter[] MillingParameters;

		public MegaUndercutVM() : this(CtorArgs.Default) { }
		private readonly ObservableCollection<EMegaUndercutPhase> _possibilities = new();
		public MegaUndercutVM(CtorArgs args) : base(args)
		{
			// Shared by all four parameters. It is skipped while a parameter is held or history is
			// being restored, so restoring does not recompute or record new history. Angle and
			// retention share one history text, which carries both values.
			async Task OnParameterChangeAsync(IValueParameter s)
			{
				if (s.Hold || HistoryManager.Instance.IsRestoring) return;
				await ComputeAsync();

				if (s == _offsetParameter)
				{
					await HistoryManager.AddHistoryItemAsync(this, "HistoryItem_Digital_Spacer".FormatResourceStringWithValues(new List<float> { (float)_offsetParameter.Value }))!;
				}
				if (s == _angleParameter || s == _retentionParameter)
				{
					await HistoryManager.AddHistoryItemAsync(this, "HistoryItem_Identify_Undercuts".FormatResourceStringWithValues(new List<float> { (float)_angleParameter.Value, (float)_retentionParameter.Value }))!;
				}
				if (s == _millingDiameterParameter)
				{
					await HistoryManager.AddHistoryItemAsync(this, "HistoryItem_Milling_Diameter".FormatResourceStringWithValues(new List<float> { (float)_millingDiameterParameter.Value }))!;
				}
			}

			_offsetParameter = new(DefaultPrefix(args) + TagUndercutsOffset, SettingsManager.Instance.GetNumericParameter(ENumericParameterEnum.Undercuts_Offset, this), 0f, 1, 0.03f, 0.01f)
			{
				Unit = Resources.GetString("Unit_MM"),
			};
			_offsetParameter.ValueChangedAsync.Add(OnParameterChangeAsync);
			RegisterParameter(_offsetParameter, true);

			_angleParameter = new(DefaultPrefix(args) + TagUndercutsAngle, SettingsManager.Instance.GetNumericParameter(ENumericParameterEnum.Undercuts_Angle, this), -20, 20, -10, 1)
			{
				Unit = Resources.GetString("Unit_DEG"),
			};
			_angleParameter.ValueChangedAsync.Add(OnParameterChangeAsync);
			RegisterParameter(_angleParameter, true);

			_retentionParameter = new(DefaultPrefix(args) + TagUndercutsAllowUndercutsUpTo, SettingsManager.Instance.GetNumericParameter(ENumericParameterEnum.Undercuts_Undercut, this), 0, 1, 0.1f, 0.1f)
			{
				Unit = Resources.GetString("Unit_MM"),
			};
			_retentionParameter.ValueChangedAsync.Add(OnParameterChangeAsync);
			RegisterParameter(_retentionParameter, true);

			_millingDiameterParameter = new(DefaultPrefix(args) + TagUndercutsMillingDiameter, SettingsManager.Instance.GetNumericParameter(ENumericParameterEnum.MillingDiameter, this), 0, 2, 1.2f, 0.1f)
			{
				Unit = Resources.GetString("Unit_MM"),
			};
			_millingDiameterParameter.ValueChangedAsync.Add(OnParameterChangeAsync);
			RegisterParameter(_millingDiameterParameter, false);

			// Recomputed from the "usesmilling" condition. It decides whether the milling core
			// runs and whether the Milling phase is offered.
			NeedMilling = new(UID(nameof(NeedMilling)), UIAutoCompute.Get(() => DataManager.Instance.GetConditionValue("usesmilling")));
			MillingParameters = new IValueParameter[] { _millingDiameterParameter };
			HasUndercuts = new();

			// Picking the direction from the view is enabled only while the Undercut phase is
			// selected.
			Property<bool> enableCmd = new(AutoCompute.Get(Adapter.SelectedItem, (i) => i == EMegaUndercutPhase.Undercut));
			SetFromViewCmd = new AsyncRelayCommand(RCCA(nameof(SetFromViewCmd)), new AsyncRelayCommand.CA(true, enableCmd), SetFromViewImplAsync);

			// UpdatePossibilitiesAsync always selects Undercut. When preview is on, the following
			// compute then moves the selection on to Final.
			AutoPreview = new(UID(nameof(AutoPreview)), new(async (enforce, code, self) =>
			{
				await UpdatePossibilitiesAsync();
				if (self.Value)
				{
					await ComputeAsync();
					await Adapter.SetSelectedItemAsync(EMegaUndercutPhase.Final);
				}
			}));
			AddCondition(AutoPreview);
		}

		public const string TagUndercutsOffset = "@Undercuts_Offset";
		public const string TagUndercutsAngle = "@Undercuts_Angle";
		public const string TagUndercutsAllowUndercutsUpTo = "@Undercuts_AllowUndercutsUpTo";
		public const string TagUndercutsMillingDiameter = "@Undercuts_MillingDiameter";

		/// <summary>
		/// Z sign follows the jaw: positive for upper, negative for lower. X and Y are the same for
		/// both jaws.
		/// </summary>
		private Vector3 DefaultInsertionDirection =>
			new Vector3(-0.267f, 0, (IsUpper ? 1 : -1) * 0.96369654f);

		protected Vector3 InsertionDirection
		{
			get => _insertionDirection;
			// A zero vector is ignored and the old direction is kept. Otherwise the vector is
			// flipped into the default's Z hemisphere without normalising. Example: upper jaw,
			// (0,0,-2) has dot -2 with +Z, so it is stored as (0,0,2).
			set
			{
				if (value.IsZero()) return;
				if (Vector3.Dot(value, (DefaultInsertionDirection.Z > 0 ? 1 : -1) * Vector3.UnitZ) < 0) value *= -1f;
				_insertionDirection = value;
			}
		}

		/// <summary>
		/// Handler for the arrow renderer's InsertionDirectionChanged event. It is subscribed only
		/// while the tool is visible.
		/// </summary>
		private async Task OnInteractiveChange(Vector3 newDirection)
		{
			InsertionDirection = newDirection;
			await ComputeAsync();
			await HistoryManager.AddHistoryItemAsync(
				this,
				"HistoryItem_SetInsertionDirection");
		}

		/// <summary>
		/// Last values each stage ran with successfully; null forces the stage to run. The undercut
		/// stage keeps five values: direction X, Y and Z, angle, and retention.
		/// </summary>
		private float? _usedDigitalSpacerParam;
		private float? _usedUndercutsParam1, _usedUndercutsParam2, _usedUndercutsParam3, _usedUndercutsParam4, _usedUndercutsParam5;
		private float? _usedMillingDiameterParam;

		/// <summary>
		/// The stages run in order, and each one starts by copying the previous stage's object. A
		/// stage that runs, even one that fails, forces the stages after it to run. `result`
		/// carries failures forward, so a later stage clears its cache if an earlier one failed.
		/// </summary>
		private async Task ComputeAsync()
		{
			eDentalObject input = GetInputSlotItem(0);
			bool result = true;

			float digitalSpacerParam = _offsetParameter.Value;
			float undercutsParam1 = InsertionDirection.X;
			float undercutsParam2 = InsertionDirection.Y;
			float undercutsParam3 = InsertionDirection.Z;
			float undercutsParam4 = _angleParameter.Value;
			float undercutsParam5 = _retentionParameter.Value;
			float millingDiameterParam = _millingDiameterParameter.Value;

			var (usedDigitalSpacer, usedUndercuts) = (false, false);

			// A nullable-to-value comparison is true when the cache is null, so the first call
			// always runs this stage.
			if (_usedDigitalSpacerParam != digitalSpacerParam)
			{
				using (new BusyMessage.RegionByResource("MessageCalcDigitalSpacer"))
				{
					result &= await VisTools.Copy(new[] { input }, new[] { _afterDigitalSpacer }).WaitUntilFinishedAndReportStatusEx();
					result &= await VisTools.ApplyCoreMethod(_afterDigitalSpacer, VisTools.OffsetCore, digitalSpacerParam).WaitUntilFinishedAndReportStatusEx();

					if (result)
					{
						_usedDigitalSpacerParam = digitalSpacerParam;
						// In BDS mode the applied offset is also stored per jaw in CustomTrayCore.
						if (Resources.AppModeProperty.Value == EAppMode.BDS)
						{
							if (IsUpper)
							{
								CustomTrayCore.Instance.UpperDigitalSpacerOffset.Set(digitalSpacerParam);
							}
							if (IsLower)
							{
								CustomTrayCore.Instance.LowerDigitalSpacerOffset.Set(digitalSpacerParam);
							}
						}
					}
					else
					{
						_usedDigitalSpacerParam = null;
					}

					// Set whether or not the stage succeeded, so the undercut stage always
					// rebuilds from the new spacer result.
					usedDigitalSpacer = true;
				}
			}

			if (_usedUndercutsParam1 != undercutsParam1 || _usedUndercutsParam2 != undercutsParam2 || _usedUndercutsParam3 != undercutsParam3 ||
				_usedUndercutsParam4 != undercutsParam4 || _usedUndercutsParam5 != undercutsParam5 || usedDigitalSpacer)
			{
				using (new BusyMessage.RegionByResource("MessageCalcUndercuts"))
				{
					result &= await VisTools.Copy(new[] { _afterDigitalSpacer }, new[] { _afterUndercuts }).WaitUntilFinishedAndReportStatusEx();
					Vector3 undercutsParams123 = new Vector3(undercutsParam1, undercutsParam2, undercutsParam3);
					// The undercut analysis runs on the fresh copy before any removal. A null
					// result counts as a failure.
					_undercutInfo = await CadTools.CalculateUndercutsEx(_afterUndercuts, undercutsParams123, undercutsParam4, undercutsParam5).WaitUntilFinishedAndGetResultEx();
					result &= _undercutInfo != null;

					if (result)
					{
						bool hasUndercuts = _undercutInfo!.HasUndercuts;
						HasUndercuts.Set(hasUndercuts);
						// The colour map is applied here, before removal, so the Undercut phase
						// shows the undercuts that were found.
						SetColormap();

						if (hasUndercuts)
						{
							// Removal runs only when undercuts were found. If there were none,
							// _afterUndercuts stays an exact copy of the spacer result.
							result &= await CadTools.RemoveUndercuts(_afterUndercuts, undercutsParams123, undercutsParam4, undercutsParam5).WaitUntilFinishedAndReportStatus();
						}

						if (result)
						{
							_usedUndercutsParam1 = undercutsParam1;
							_usedUndercutsParam2 = undercutsParam2;
							_usedUndercutsParam3 = undercutsParam3;
							_usedUndercutsParam4 = undercutsParam4;
							_usedUndercutsParam5 = undercutsParam5;
						}
						else
						{
							_usedUndercutsParam1 = null;
							_usedUndercutsParam2 = null;
							_usedUndercutsParam3 = null;
							_usedUndercutsParam4 = null;
							_usedUndercutsParam5 = null;
						}
					}

					if (!result)
					{
						_undercutInfo = null;
					}

					usedUndercuts = true;
				}
			}

			// The milling stage runs only with preview on. With preview off its cache is cleared,
			// so turning preview on later forces a rerun.
			if (_usedMillingDiameterParam != millingDiameterParam || usedUndercuts)
			{
				if (AutoPreview.Value)
				{
					using (new BusyMessage.RegionByResource("MessageCalcMilling"))
					{
						bool needMilling = NeedMilling.Value;

						result &= await VisTools.Copy(new[] { _afterUndercuts }, new[] { _afterMillingDiameter }, needMilling).WaitUntilFinishedAndReportStatusEx();

						if (needMilling)
						{
							result &= await VisTools.ApplyCoreMethod(_afterMillingDiameter, CadTools.MillingCore, millingDiameterParam).WaitUntilFinishedAndReportStatusEx();
						}

						// The distance limit is 1.5 × (spacer + half the diameter). For spacer
						// 0.03 and diameter 1.2 it is 1.5 × (0.03 + 0.6) = 0.945. The distances
						// are computed even after a failed step and are dropped below.
						_distanceInfo = await CadTools.CalculateDistanceEx(input, _afterMillingDiameter, (1.5f * (digitalSpacerParam + 0.5f * millingDiameterParam))).WaitUntilFinishedAndGetResultEx();
						if (result)
						{
							_usedMillingDiameterParam = millingDiameterParam;
						}
						else
						{
							_usedMillingDiameterParam = null;
						}

						if (!result)
						{
							_distanceInfo = null;
						}
					}
				}
				else
				{
					_usedMillingDiameterParam = null;
				}
			}
		}

		/// <summary>
		/// Undercut phase: undercut colours on the spacer object with texture 1. Final phase:
		/// distances on the final object with texture 2. A missing info, or any other phase, clears
		/// the legend by setting it to 0.
		/// </summary>
		private void SetColormap()
		{
			var target = App.Current.D3DMain;
			switch (Adapter.SelectedItem.Value)
			{
				case EMegaUndercutPhase.Undercut:
					if (_undercutInfo is null) target.ColorLegendTextureID = 0;
					else _undercutInfo.ApplyToRenderer(_afterDigitalSpacer, _textureID1);
					break;
				case EMegaUndercutPhase.Final:
					if (_distanceInfo is null) target.ColorLegendTextureID = 0;
					else _distanceInfo.ApplyToRenderer(_afterMillingDiameter, _textureID2);
					break;
				default:
					target.ColorLegendTextureID = 0;
					break;
			}
		}

		/// <summary>
		/// Each value goes under a pair of upper/lower data types, passed as the same first
		/// argument. The direction is written as invariant-culture text with up to four decimals,
		/// separated by spaces. Example: (-0.267, 0, 0.96369654) becomes "-0.267 0 0.9637".
		/// </summary>
		private void WriteParameters()
		{
			DataManager.Instance.AddData(GetReference(),
				EDataManagerDataType.Undercuts_Offset_UpperJaw, EDataManagerDataType.Undercuts_Offset_LowerJaw, (float)_offsetParameter.Value);
			DataManager.Instance.AddData(GetReference(),
				EDataManagerDataType.MillingDiameter_UpperJaw, EDataManagerDataType.MillingDiameter_LowerJaw, (float)_millingDiameterParameter.Value);

			var insertionDir = InsertionDirection;
			string insertionDirString =
				insertionDir.X.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) + " " +
				insertionDir.Y.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) + " " +
				insertionDir.Z.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);

			DataManager.Instance.AddData(GetReference(),
				EDataManagerDataType.Undercuts_Angle_UpperJaw, EDataManagerDataType.Undercuts_Angle_LowerJaw, (float)_angleParameter.Value);
			DataManager.Instance.AddData(GetReference(),
				EDataManagerDataType.Undercuts_Undercut_UpperJaw, EDataManagerDataType.Undercuts_Undercut_LowerJaw, (float)_retentionParameter.Value);
			DataManager.Instance.AddData(GetReference(),
				EDataManagerDataType.InsertionDirection_UpperJaw, EDataManagerDataType.InsertionDirection_LowerJaw, insertionDirString);
		}

		protected override void CollectOptionalParameters(Dictionary<string, object> parameters)
		{
			base.CollectOptionalParameters(parameters);

			// Saved under a case-insensitive key so that RestoreToolStateAsync can read it back.
			parameters.AddOrReplaceNoCase(TagInsertionDirection, InsertionDirection);
		}

		public const string TagInsertionDirection = "insertiondirection";

		protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e)
		{
			// A missing or unparsable entry falls back to the default, and so does a stored zero
			// vector. The arrow is updated before recomputing so it matches the restored
			// direction.
			e.ParseSafely(TagInsertionDirection, out Vector3 insertionDirection, DefaultInsertionDirection, Dental.VisLib.Extensions.ParseVector3WithoutCulture);
			if (insertionDirection.IsZero()) insertionDirection = DefaultInsertionDirection;
			InsertionDirection = insertionDirection;

			var unarr = App.Current.D3DMain.GetRenderer<UndercutsArrowRenderer>(eToolObject.UndercutsArrow);
			unarr?.SetInsertionDirection(InsertionDirection);

			await ComputeAsync();
		}

		protected override async Task InitializeAsync()
		{
			await base.InitializeAsync();

			// Sets the starting direction for the side of the current input.
			InsertionDirection = DefaultInsertionDirection;
			DerivePreferredViewFromReference(false);
		}

		private eDentalObject _afterDigitalSpacer;
		private eDentalObject _afterUndercuts;
		private eDentalObject _afterMillingDiameter;

		/// <summary>
		/// Each stage object's style depends on whether its own phase is selected. Any other dental
		/// object is invisible.
		/// </summary>
		public override Style GetStyle(eDentalObject o)
		{
			if (o == _afterDigitalSpacer)
			{
				return new Style(Adapter.SelectedItem.Value == EMegaUndercutPhase.Undercut);
			}
			else if (o == _afterUndercuts)
			{
				return new Style(Adapter.SelectedItem.Value == EMegaUndercutPhase.Milling);
			}
			else if (o == _afterMillingDiameter)
			{
				return new Style(Adapter.SelectedItem.Value == EMegaUndercutPhase.Final);
			}
			else return Style.Invisible;
		}

		public override Style GetStyle(eToolObject o)
		{
			if (o == eToolObject.UndercutsArrow)
			{
				// The arrow is grabbable only in the Undercut phase and is tied to the spacer
				// object, which is the same object the direction is computed from.
				var s = new Style(Adapter.SelectedItem.Value == EMegaUndercutPhase.Undercut)
				{
					CanGrab = true, Reference = _afterDigitalSpacer
				};
				return s;
			}
			else
			{
				return base.GetStyle(o);
			}
		}

		/// <summary>
		/// On show: subscribe to the arrow, load textures, create the stage objects, compute,
		/// attach renderers. On hide: unsubscribe, clear infos and textures, destroy the objects.
		/// Both paths then reset preview to on and rebuild the phase list.
		/// </summary>
		public override async Task OnVisibilityChanged(bool show)
		{
			await base.OnVisibilityChanged(show);

			NeedMilling.UpdateSelfAndDependent();
			var target = App.Current.D3DMain;

			var unarr = target.GetRenderer<UndercutsArrowRenderer>(eToolObject.UndercutsArrow)!;
			if (unarr != null)
			{
				if (show)
				{
					unarr.InsertionDirectionChanged.Add(OnInteractiveChange);
				}
				else
				{
					unarr.InsertionDirectionChanged.Remove(OnInteractiveChange);
				}
			}

			if (show)
			{
				_textureID1 = (await target.TextureManager.LoadOnceAndGetAsync(
					"AppResources\\icons\\ucutcolors.png".PrependIfNotRooted()))
					.ToSingleId();
				_textureID2 = (await target.TextureManager.LoadOnceAndGetAsync(
					"AppResources\\icons\\ColorScheme.png".PrependIfNotRooted()))
					.ToSingleId();
			}
			else
			{
				_distanceInfo = null;
				_undercutInfo = null;
				target.ColorLegendTextureID = 0;
				target.TextureManager.DeleteAndDispose(ref _textureID1);
				target.TextureManager.DeleteAndDispose(ref _textureID2);
			}

			if (show)
			{
				eDentalObject lu = GetInputSlotItem(0);
				// The stage objects get the DentalProject flag plus the jaw flag of the input.
				eDentalObject kindObj = eDentalObject.DentalProject | (lu.IsLower() ? eDentalObject.BSLOWER : eDentalObject.BSUPPER);
				_afterDigitalSpacer = await VisTools.CreateObjectAsync(kindObj);
				_afterUndercuts = await VisTools.CreateObjectAsync(kindObj);
				_afterMillingDiameter = await VisTools.CreateObjectAsync(kindObj);

				// Every cache is cleared because the new objects are empty, so all stages must
				// rebuild from the input.
				_usedDigitalSpacerParam = null;
				_usedUndercutsParam1 = _usedUndercutsParam2 = _usedUndercutsParam3 =
					_usedUndercutsParam4 = _usedUndercutsParam5 = null;
				_usedMillingDiameterParam = null;
				await ComputeAsync();

				// Renderers are fetched only after computing, so they pick up filled objects.
				var renderer1 = await target.FetchObjectAsync(_afterDigitalSpacer);
				if (renderer1 != null) target.VList.Add(renderer1);
				var renderer2 = await target.FetchObjectAsync(_afterUndercuts);
				if (renderer2 != null) target.VList.Add(renderer2);
				var renderer3 = await target.FetchObjectAsync(_afterMillingDiameter);
				if (renderer3 != null) target.VList.Add(renderer3);

				if (unarr is not null)
				{
					unarr.ReferenceDentalObject = _afterDigitalSpacer;
					// The arrow is set to InsertionDirection, which may hold a restored value. This
					// happens after the computation has run with InsertionDirection.
					unarr.SetInsertionDirection(InsertionDirection);
				}
			}
			else
			{
				// The objects are destroyed first and their renderers disposed after. Each lookup
				// may return null, in which case the dispose is skipped.
				await VisTools.Destroy(new[] { _afterDigitalSpacer, _afterUndercuts, _afterMillingDiameter }).WaitUntilFinishedAndReportStatusEx();

				await (target.GetRenderer<RendererBase>(_afterDigitalSpacer)?.DisposeAsync() ?? Task.CompletedTask);
				await (target.GetRenderer<RendererBase>(_afterUndercuts)?.DisposeAsync() ?? Task.CompletedTask);
				await (target.GetRenderer<RendererBase>(_afterMillingDiameter)?.DisposeAsync() ?? Task.CompletedTask);
			}
			await AutoPreview.SetAsync(true, enforce: true);
			await UpdatePossibilitiesAsync();
		}

		private async Task UpdatePossibilitiesAsync()
		{
			// Undercut is always offered. Milling needs both preview and NeedMilling, and Final
			// needs only preview. The selection is reset to Undercut afterwards.
			List<EMegaUndercutPhase> steps = new List<EMegaUndercutPhase> { EMegaUndercutPhase.Undercut };
			if (AutoPreview.Value)
			{
				if (NeedMilling.Value)
				{
					steps.Add(EMegaUndercutPhase.Milling);
				}
				steps.Add(EMegaUndercutPhase.Final);
			}
			await _possibilities.SyncCollectionAsync(steps);
			await Adapter.SetSelectedItemAsync(EMegaUndercutPhase.Undercut);
		}

		/// <summary>
		/// After the base step succeeds, the final stage result is copied over the input.
		/// Parameters and the DigitalSpaced, Undercut and Milled attributes are written only if
		/// that copy succeeds.
		/// </summary>
		protected override async Task<bool> ExecuteCoreAsync()
		{
			bool result = await base.ExecuteCoreAsync();

			if (result)
			{
				eDentalObject input = GetInputSlotItem(0);

				result &= await VisTools.Copy(new[] { _afterMillingDiameter }, new[] { input }, false).WaitUntilFinishedAndReportStatusEx();
				if (result)
				{
					WriteParameters();
					AddHandleAttribute(input, "DigitalSpaced");
					AddHandleAttribute(input, "Undercut");
					AddHandleAttribute(input, "Milled");
				}
			}

			return result;
		}

		/// <summary>
		/// Does nothing when the object has no state-machine handle.
		/// </summary>
		internal static void AddHandleAttribute(eDentalObject obj, string attribute)
		{
			var handle = Dental.VisLib.Core.StateMachine.Instance.GetHandleExOf(obj);
			handle?.AddAttribute(attribute);
		}

		public IRelayCommand SetFromViewCmd { get; }

		/// <summary>
		/// The screen's Z axis is taken into object space with the spacer renderer's matrix.
		/// TransformNormal ignores the translation part, and the setter then flips the result into
		/// the jaw's hemisphere.
		/// </summary>
		private async Task SetFromViewImplAsync()
		{
			Vector3 v = Vector3.UnitZ;
			var r = App.Current.D3DMain.GetRenderer<RendererBase>(_afterDigitalSpacer)!;
			Matrix4x4 m = r.ExtFromScreenToObject;
			v = Vector3.TransformNormal(v, m);
			InsertionDirection = v;
			var unarr = App.Current.D3DMain.GetRenderer<UndercutsArrowRenderer>(eToolObject.UndercutsArrow);
			unarr?.SetInsertionDirection(InsertionDirection);

			await ComputeAsync();
			await HistoryManager.AddHistoryItemAsync(
				this,
				"HistoryItem_SetFromScreen");
		}

		public override bool AllowReiteration => false;
		public override bool AllowNoSelection => false;

		/// <summary>
		/// Reset to true on every show and hide. Its change callback rebuilds the phase list and,
		/// when on, computes.
		/// </summary>
		public readonly UIPropertyS<bool> NeedMilling;
		/// <summary>
		/// Set after each successful undercut analysis.
		/// </summary>
		private readonly Property<bool> HasUndercuts;

		public readonly AsyncUIPropertyS<bool> AutoPreview;


		private CadTools.UndercutInfo? _undercutInfo;
		private CadTools.DistanceInfo? _distanceInfo;



		/// <summary>
		/// Phase list shown by the adapter. UpdatePossibilitiesAsync keeps it in sync.
		/// </summary>
		protected override ObservableCollection<EMegaUndercutPhase> GetAdapterDataOnce() => _possibilities;

		/// <summary>
		/// On a phase change the styles of all stage objects, the arrow and the milling arc are
		/// refreshed so that visibility follows the phase. The colour legend is then switched.
		/// </summary>
		protected override async Task AdapterCallbackImplAsync(EMegaUndercutPhase selValue, int selIndex)
		{
			D3DApp target = App.Current.D3DMain;

			await target.RefreshStylesOfAsync(new[] { _afterDigitalSpacer, _afterUndercuts, _afterMillingDiameter });
			await target.RefreshStyleOfAsync(eToolObject.UndercutsArrow);
			await target.RefreshStyleOfAsync(eToolObject.MillingArcRenderer);

			SetColormap();
		}

		/// <summary>
		/// Phase labels come from resources; any other value gets an empty label.
		/// </summary>
		protected override string AdapterText(EMegaUndercutPhase selValue, int selIndex, int a) => selValue switch
		{
			EMegaUndercutPhase.Undercut => Resources.GetString("MegaUndercut_Phase_Undercut"),
			EMegaUndercutPhase.Milling => Resources.GetString("MegaUndercut_Phase_Milling"),
			EMegaUndercutPhase.Final => Resources.GetString("MegaUndercut_Phase_Final"),
			_ => string.Empty
		};
	}
}
