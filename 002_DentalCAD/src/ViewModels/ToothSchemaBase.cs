/*
 * Shared view-model base for tools that show the 32 permanent teeth as a clickable schema.
 * ToothList is indexed 0–31: indices 0–15 run along the upper jaw from 18 to 28, and 16–31 run
 * along the lower jaw from 38 to 48. Each element derives its FDI number, jaw flag and
 * wisdom-tooth flag from its index. _currentToothIndex marks the active tooth; the select and
 * clear methods push that state into every element and its renderers, and GetStyle lets only the
 * active tooth's polyline be grabbed. Brush overrides for single teeth are linked from outside and
 * released on dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dental.CAD.XMLUtils;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using Microsoft.UI.Xaml.Media;
using Newtonsoft.Json;
using Windows.UI;

namespace Dental.CAD.ViewModels
{
	public abstract class ToothSchemaBase : ToothToolViewModelBase
	{
		/// <summary>
		/// Position of the active tooth in ToothList, not its FDI number; the starting value 0 is
		/// tooth 18.
		/// </summary>
		protected int _currentToothIndex = 0;
		public readonly ObservableCollectionSafe<ToothListElement> ToothList = new ObservableCollectionSafe<ToothListElement>();

		/// <summary>
		/// Keyed by ToothList index; each entry links an external brush source to that tooth's
		/// OverriddenBrush.
		/// </summary>
		private readonly Dictionary<int, PropertyOneWaySetter<Brush>> _brushOverrides = new Dictionary<int, PropertyOneWaySetter<Brush>>();

		protected ToothSchemaBase(CtorArgs args) : base(args)
		{
			// Derived classes supply the click handling, and the command hands them the index as a
			// string.
			PointerPressed = new AsyncRelayCommand<string>(RCCA("PointerPressed"), null, PointerPressedImplAsync);
			IsUpperJaw = new UIPropertyS<bool>(UID("IsUpperJaw"));
			IsLowerJaw = new UIPropertyS<bool>(UID("IsLowerJaw"));
		}

		protected abstract Task PointerPressedImplAsync(string index);

		/// <summary>
		/// Marks only the tooth at _currentToothIndex as selected and active and flags all others
		/// unused. It refreshes each polyline's style so the CanGrab value from GetStyle is
		/// reapplied, then requests a single redraw after the loop.
		/// </summary>
		protected async Task SelectCurrentToothAsync()
		{
			var app = App.Current.D3DMain;

			for (int i = 0; i < 32; i++)
			{
				var tooth = ToothList.At(i);
				// Empty slots are skipped, so the loop tolerates a list that is only partly
				// filled.
				if (tooth == null) continue;

				tooth.Selected.Set(i == _currentToothIndex, false);

				if (tooth.PointRenderer != null)
				{
					await tooth.PointRenderer.ActiveSelection.SetAsync(i == _currentToothIndex, false);
					await tooth.PointRenderer.Unused.SetAsync(i != _currentToothIndex, false);
				}

				await Dental.Utils.Extensions.AwaitIfNonNull(app.GetRenderer<RendererBase>(tooth.PolylineHandle)?.RefreshToStyle());
			}

			app.RequestUpdate();
		}

		/// <summary>
		/// Unlike SelectCurrentToothAsync, this flags every tooth unused and none selected, and it
		/// leaves _currentToothIndex unchanged.
		/// </summary>
		protected async Task ClearToothSelectionAsync()
		{
			var app = App.Current.D3DMain;

			for (int i = 0; i < 32; i++)
			{
				var tooth = ToothList.At(i);
				if (tooth == null) continue;

				tooth.Selected.Set(false, false);

				if (tooth.PointRenderer != null)
				{
					await tooth.PointRenderer.ActiveSelection.SetAsync(false, false);
					await tooth.PointRenderer.Unused.SetAsync(true, false);
				}

				await Dental.Utils.Extensions.AwaitIfNonNull(app.GetRenderer<RendererBase>(tooth.PolylineHandle)?.RefreshToStyle());
			}

			app.RequestUpdate();
		}

		/// <summary>
		/// Maps a list index to its FDI number; for example, index 8 gives 21 and index 24 gives
		/// 41. Any index above 31 returns 0.
		/// </summary>
		protected static uint Index2ToothNumber(uint index)
		{
			uint number = 0;
			switch (index) //FDI Notation
			{
				case 0: number = 18; break;
				case 1: number = 17; break;
				case 2: number = 16; break;
				case 3: number = 15; break;
				case 4: number = 14; break;
				case 5: number = 13; break;
				case 6: number = 12; break;
				case 7: number = 11; break;
				case 8: number = 21; break;
				case 9: number = 22; break;
				case 10: number = 23; break;
				case 11: number = 24; break;
				case 12: number = 25; break;
				case 13: number = 26; break;
				case 14: number = 27; break;
				case 15: number = 28; break;
				case 16: number = 38; break;
				case 17: number = 37; break;
				case 18: number = 36; break;
				case 19: number = 35; break;
				case 20: number = 34; break;
				case 21: number = 33; break;
				case 22: number = 32; break;
				case 23: number = 31; break;
				case 24: number = 41; break;
				case 25: number = 42; break;
				case 26: number = 43; break;
				case 27: number = 44; break;
				case 28: number = 45; break;
				case 29: number = 46; break;
				case 30: number = 47; break;
				case 31: number = 48; break;
			}
			return number;
		}

		public override Style GetStyle(eDentalObject o)
		{
			// Only a tooth polyline gets this style: opacity is left null, and only the current
			// tooth can be grabbed. For example, with _currentToothIndex 3, only T15's polyline is
			// grabbable; every other object falls through to the base style.
			for (int i = 0; i < 32; i++)
			{
				if (o == ToothList.At(i)?.PolylineHandle)
					return new Style() { Opacity = null, CanGrab = i == _currentToothIndex };
			}

			return base.GetStyle(o);
		}

		public class ToothListElement : ViewModelBase
		{
			/// <summary>
			/// Brushes for teeth that are not eighths: white for default, yellow for selected, blue
			/// for handled and grey for skipped.
			/// </summary>
			public static Brush DefaultBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 255, 255));
			public static Brush SelectedBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 255, 0));
			public static Brush HandledBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 128, 255));
			public static Brush SkippedBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 191, 191, 191));

			/// <summary>
			/// Darker counterparts of the brushes above, used when Eighth is true.
			/// </summary>
			public static Brush Default8Brush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 127, 127, 127));
			public static Brush Selected8Brush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 127, 127, 0));
			public static Brush Handled8Brush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 64, 127));
			public static Brush Skipped8Brush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 95, 95, 95));

			public readonly UIPropertyS<uint> Index;
			public readonly UIPropertyS<uint> Number;

			public readonly UIPropertyS<bool> IsUpperJawTooth;
			public readonly UIPropertyS<bool> Eighth;

			[JsonIgnore]
			public PointRenderer PointRenderer;
			public eDentalObject PolylineHandle;

			public readonly UIPropertyS<EHandled> Handled;
			[JsonIgnore]
			public readonly UIPropertyC<Brush> UIBrush;
			[JsonIgnore]
			public readonly Property<Brush> OverriddenBrush = new Property<Brush>();
			[JsonIgnore]
			public uint Color;
			[JsonIgnore]
			public readonly Property<bool> Selected;

			public ToothListElement()
			{
				Index = new UIPropertyS<uint>(UID("Index"));
				// True only for indices 0, 15, 16 and 31, which map to teeth 18, 28, 38 and 48.
				Eighth = new UIPropertyS<bool>(UID("Eighth"), UIAutoCompute.Get(Index, idx => idx == 0 || idx == 15 || idx == 16 || idx == 31));

				Handled = new UIPropertyS<EHandled>(UID("Handled"));
				Selected = new Property<bool>();


				// Brush priority is the override first, then selection, then handled state, with
				// eighths drawn from the darker set. For example, a selected eighth with no
				// override gets Selected8Brush whatever Handled holds.
				UIBrush = new UIPropertyC<Brush>(UID("UIBrush"),
					UIAutoCompute.Get(Eighth, Handled, Selected, OverriddenBrush, (eighth, handled, selected, @override) =>
					{
						if (@override != null) return @override;
						return eighth ?
							selected ? Selected8Brush :
								handled switch
								{
									EHandled.Handled => Handled8Brush,
									EHandled.Skipped => Skipped8Brush,
									_ => Default8Brush,
								} :
							selected ? SelectedBrush :
								handled switch
								{
									EHandled.Handled => HandledBrush,
									EHandled.Skipped => SkippedBrush,
									_ => DefaultBrush,
								};
					}));


				Number = new UIPropertyS<uint>(UID("Number"), UIAutoCompute.Get(Index, Index2ToothNumber));
				// Indices 0–15 make up the upper jaw and 16–31 the lower.
				IsUpperJawTooth = new UIPropertyS<bool>(UID("IsUpperJawTooth"), UIAutoCompute.Get(Index, a => a < 16));

				AttachProperties(OverriddenBrush);
			}
		}

		/// <summary>
		/// Accessors named by FDI number, following the same index order as Index2ToothNumber.
		/// </summary>
		public ToothListElement T18 => ToothList.At(00);
		public ToothListElement T17 => ToothList.At(01);
		public ToothListElement T16 => ToothList.At(02);
		public ToothListElement T15 => ToothList.At(03);
		public ToothListElement T14 => ToothList.At(04);
		public ToothListElement T13 => ToothList.At(05);
		public ToothListElement T12 => ToothList.At(06);
		public ToothListElement T11 => ToothList.At(07);
		public ToothListElement T21 => ToothList.At(08);
		public ToothListElement T22 => ToothList.At(09);
		public ToothListElement T23 => ToothList.At(10);
		public ToothListElement T24 => ToothList.At(11);
		public ToothListElement T25 => ToothList.At(12);
		public ToothListElement T26 => ToothList.At(13);
		public ToothListElement T27 => ToothList.At(14);
		public ToothListElement T28 => ToothList.At(15);
		public ToothListElement T38 => ToothList.At(16);
		public ToothListElement T37 => ToothList.At(17);
		public ToothListElement T36 => ToothList.At(18);
		public ToothListElement T35 => ToothList.At(19);
		public ToothListElement T34 => ToothList.At(20);
		public ToothListElement T33 => ToothList.At(21);
		public ToothListElement T32 => ToothList.At(22);
		public ToothListElement T31 => ToothList.At(23);
		public ToothListElement T41 => ToothList.At(24);
		public ToothListElement T42 => ToothList.At(25);
		public ToothListElement T43 => ToothList.At(26);
		public ToothListElement T44 => ToothList.At(27);
		public ToothListElement T45 => ToothList.At(28);
		public ToothListElement T46 => ToothList.At(29);
		public ToothListElement T47 => ToothList.At(30);
		public ToothListElement T48 => ToothList.At(31);

		public IRelayCommand PointerPressed { get; }


		public UIPropertyS<bool> IsUpperJaw { get; }
		public UIPropertyS<bool> IsLowerJaw { get; }

		public enum EHandled
		{
			NotHandled,
			Handled,
			Skipped
		}

		/// <summary>
		/// Disposes and removes any earlier link for this index before adding a new one, so each
		/// index has at most one link; a null override only removes the link.
		/// </summary>
		protected void LinkOverriddenBrush(int index, ISyncPropertyByType<Brush> @override)
		{
			if (_brushOverrides.ContainsKey(index))
			{
				_brushOverrides[index]?.Dispose();
				_brushOverrides.Remove(index);
			}

			if (@override == null) return;

			// Requires a tooth at this index. The new setter feeds the source brush into
			// OverriddenBrush, which takes priority over every other brush in UIBrush.
			var property = ToothList.At(index).OverriddenBrush;
			var linker = new PropertyOneWaySetter<Brush>(@override, property);
			_brushOverrides.Add(index, linker);
		}

		/// <inheritdoc />
		protected override void DisposeManaged()
		{
			// Disposes each link and empties the map before the base teardown runs.
			foreach (var linker in _brushOverrides.Values)
			{
				linker.Dispose();
			}

			_brushOverrides.Clear();
			base.DisposeManaged();
		}
	}
}
