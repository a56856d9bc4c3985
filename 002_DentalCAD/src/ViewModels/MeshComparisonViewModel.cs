/*
 * Tool that replaces the edited mesh with a copy of another loaded object, picked by CompareIndex.
 * Changing the index starts a preview, and showing the tool selects the last entry of Objects.
 * Process copies the picked object's handle into the destination renderer's current object. Mesh
 * info before and after reports the source mesh's vertex count and file size.
 */
using System;
using System.Threading.Tasks;

using Dental.CAD.Models;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;

using static Dental.Utils.Extensions;
using static Dental.VisLibPP.Extensions;

using Core3D_WinRT;
using Dental.VisLib.Core;

namespace Dental.CAD.ViewModels
{
	public class MeshComparisonViewModel : ModifyMeshViewModeBase
	{
		public readonly AsyncUIPropertyS<int> CompareIndex;

		private readonly IndexCollectionHelperC<FileListElement> _compareIndexHelper;

		public MeshComparisonViewModel()
			: this(CtorArgs.Default)
		{
		}

		public MeshComparisonViewModel(CtorArgs args)
			: base(args)
		{
			// Every index change restarts the preview; the helper pairs the index with Objects so
			// Process can read the selected entry.
			CompareIndex =
				new AsyncUIPropertyS<int>(UID("CompareIndex"),
						Objects.GetCA(OnChangedAsync: (enforce, self) => StartPreviewAsync()));
			_compareIndexHelper =
				Objects.BindIndexAndCollectionC(CompareIndex);
		}

		public override string HelpID 
		{ 
			get => "VM_MeshComparison";
		}

		public override async Task OnVisibilityChanged(bool show)
		{
			await base.OnVisibilityChanged(show);
			// Selects the newest entry, the last in Objects; with no objects this sets -1.
			if (show)
				await CompareIndex.SetAsync(Objects.Count - 1, false, true, true);
		}

		public override void AfterInitialization()
		{
			base.AfterInitialization();
			GetNameAndIcon("SymbolImage_MeshComparison");
		}

		protected override void UpdateMeshInfoBefore(RendererBase src)
		{
			int numVertices = src.NumVertices;
			EditingInfo.Set(Resources.GetString("MeshEditor_Mesh", numVertices, src.GetFileSizeInMB()), false, true, true);
		}

		protected override bool Process(DispatchedParallelTask t, RendererBase src, RendererBase dst)
		{
			// No selection falls back to handle 0, which fails the task with
			// ArgumentNullException.
			var srcCompareHo = _compareIndexHelper.GetValue()?.ObjectHandle ?? 0;
			if (srcCompareHo.IsNull())
			{
				t.FailTask(new ArgumentNullException());
				return true;
			}
			var dstHo = dst.CurrentDentalObject;
			// The copy's status decides failure, with the call name and source handle passed
			// along.
			return t.FailTaskIf(API.copy((ulong)srcCompareHo, (ulong)dstHo), nameof(API.copy), srcCompareHo);
		}

		/// <summary>
		/// Both renderers must exist or the info is cleared; the shown figures come from src, not
		/// dst.
		/// </summary>
		protected override void UpdateMeshInfoAfter(RendererBase dst, RendererBase src)
		{
			if (src == null || dst == null)
				EditingInfo.Set(string.Empty, false, true, true);
			else
				EditingInfo.Set(Resources.GetString("MeshEditor_Mesh", src.NumVertices, src.GetFileSizeInMB()), false, true, true);

		}
	}
}
