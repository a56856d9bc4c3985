/*
 * Merges gum and base data for each jaw into combined objects. ExecuteCoreAsync reads six input
 * slots by index and builds one MergeDesc for each index where the needed entries exist and the
 * jaw is shown. It then runs every merge concurrently and fails if any merge fails. In custom tray
 * mode it also remaps the stored original base indices onto each merged object.
 */
using Dental.VisLibPP;
using System.Linq;

using Dental.CAD.Logic.CuTr;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP.Core;
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils;

using static Dental.CAD.Tools.Tools;

namespace Dental.CAD.ViewModels
{
	public class MergeViewModel : GenericToolViewModel
	{
		public MergeViewModel(CtorArgs args)
			: base(args)
		{

		}

		protected override async Task<bool> ExecuteCoreAsync()
		{
			var slot0 = ConvertInputSlot(0).ToArray();
			var slot1 = ConvertInputSlot(1).ToArray();
			var slot2 = ConvertInputSlot(2).ToArray();
			var slot3 = ConvertInputSlot(3).ToArray();
			var slot4 = ConvertInputSlot(4).ToArray();
			var slot5 = ConvertInputSlot(5).ToArray();


			List<MergeDesc> mds = new();

			var customTray = Resources.AppModeProperty.Value == EAppMode.CUT;
			var ctc = CustomTrayCore.Instance;
			// Index i pairs the entries of all six slots; an index past the end of any slot is
			// skipped, so at most the shortest slot's length is used, e.g. lengths 2,2,1,2,2,2
			// give only index 0.
			for (int i = 0; i < slot0.Length; ++i)
			{
				if (slot1.Length <= i)
					continue;

				if (slot2.Length <= i)
					continue;

				if (slot3.Length <= i)
					continue;

				if (slot4.Length <= i)
					continue;

				if (slot5.Length <= i)
					continue;

				if (slot0[i].IsNull())
					continue;

				if (slot1[i].IsNull())
					continue;

				if (slot2[i].IsNull())
					continue;

				if (slot4[i].IsNull())
					continue;

				if (slot5[i].IsNull())
					continue;

				// Hides jaws per side: with ShowUJ off, upper jaws are dropped; with ShowLJ off,
				// lower jaws are dropped.
				if (!ShowUJ && slot0[i].IsUpper())
					continue;

				if (!ShowLJ && slot0[i].IsLower())
					continue;

				// In custom tray mode the denture border comes from CustomTrayCore for the jaw's
				// side instead of slot 4, yet slot 4 must still be non-null; Ex is set in custom
				// tray and splint modes.
				mds.Add(
					new()
					{
						AlveolarPoly = slot5[i],
						Base = slot2[i],
						DentureBorderPoly = customTray ? (slot0[i].IsUpper() ? ctc.UpperBaseDentureBorderPolyline.Value : ctc.LowerBaseDentureBorderPolyline.Value) : slot4[i],
						Gum = slot1[i],
						GumAndBase = slot0[i].IsUpper() ? ((eDentalObject)0x04000410000A0000L) : ((eDentalObject)0x04000420000A0000L),
						Jaw = slot0[i],
						Ex = customTray || Resources.AppModeProperty.Value == EAppMode.Splint
					});
			}

			// All merges are started before any is awaited, and each yields a success flag.
			var stat1 = await mds.Select((md)=> Merge(md).WaitUntilFinishedAndReportStatus()).WhenAllNonNull();

			// One failed merge fails the whole run, and no remapping happens.
			if (stat1.Any((s)=> !s))
				return false;

			if (customTray)
			{
				foreach (var md in mds)
				{
					CompatibleCollection<int> srcC = null;
					CompatibleCollection<int> dstC = null;
					eDentalObject srcM = 0, dstM = 0;
					if (md.Base.IsUpper())
					{
						srcC = ctc.OriginalUpperIndices;
						dstC = ctc.RemappedUpperIndices;
						srcM = md.Base;
						dstM = md.GumAndBase;
					}
					if (md.Base.IsLower())
					{
						srcC = ctc.OriginalLowerIndices;
						dstC = ctc.RemappedLowerIndices;
						srcM = md.Base;
						dstM = md.GumAndBase;
					}
					var srcVs = srcC?.ToArray();
					
					// A base that is neither upper nor lower leaves srcC null and ends the run
					// with false, after earlier descriptors were already remapped.
					if (srcVs == null)
						return false;
					
					// The base's original indices are remapped from the base object onto the
					// merged object; a null result clears the remapped collection.
					dstC.SyncCollection(await Dental.VisLib.Core.Tools.RemapPointsAsync(srcM, srcVs, dstM, 0.1f) ?? []);
				}
			}

			return true;
		}
	}
}
