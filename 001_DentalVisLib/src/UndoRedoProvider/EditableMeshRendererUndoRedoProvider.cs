/*
 * Saves and restores the points and curves of an EditableMeshRenderer for undo and redo.
 * Conversion and Actualize take a snapshot through the GetInfo delegate and stamp it with the
 * renderer's UniqueKey. BackConversion uses that key to find the live renderer again in the main
 * application instance. SyncDataAsync clears the renderer and rebuilds it from the snapshot
 * through AddPointAsync and AddCurveAsync. The three delegates are assigned from outside: without
 * GetInfo no snapshot is produced, and without an add delegate that part of the renderer is left
 * alone.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.UndoRedo;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Application3D;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dental.VisLib.UndoRedoProvider
{
    public class EditableMeshRendererContent
    {
        /// <summary>
        /// Set to the renderer's UniqueKey by Conversion and Actualize, and read back by
        /// BackConversion to find the renderer.
        /// </summary>
        public string RendererID;

        public readonly List<PointInfo> Points = new();

        public readonly List<CurveInfo> Curves = new();
    }

    [Singleton]
    public partial class EditableMeshRendererURP : UndoRedoProviderBase<EditableMeshRendererContent, EditableMeshRenderer>
    {
        /// <summary>
        /// False by default, so AddUndo records nothing until tracking is switched on.
        /// </summary>
        public readonly Property<bool> Track = new(new PropertyCA<bool>(defaultValue: false));

        #region Methods

        public delegate Task AddPointDelegateAsync(EditableMeshRenderer r, PointInfo pi);
        /// <summary>
        /// Invoked once per saved point during restore; when null, SyncDataAsync neither removes
        /// nor re-adds points.
        /// </summary>
        public AddPointDelegateAsync AddPointAsync;

        public delegate Task AddCurveDelegateAsync(EditableMeshRenderer r, CurveInfo ci);
        public AddCurveDelegateAsync AddCurveAsync;

        public delegate EditableMeshRendererContent GetInfoDelegate(EditableMeshRenderer r);
        /// <summary>
        /// Builds the snapshot; when null, both Conversion and Actualize return null.
        /// </summary>
        public GetInfoDelegate GetInfo;

        public EditableMeshRendererURP()
        {
        }

        public override bool IsHistoryAware => true;

        /// <summary>
        /// This method is used to find the actual instance of the <see cref="EditableMeshRenderer"/> from
        /// the <see cref="EditableMeshRendererContent"/> stored in the <see cref="HistoryGraph"/>that we
        /// need to track the history
        /// </summary>
        /// <param name="src"> Object containing the <see cref="EditableMeshRendererContent"/> instance from
        /// the history graph</param>
        /// <returns>The corresponding <see cref="EditableMeshRenderer"/> to which the
        /// <see cref="EditableMeshRendererContent"/> belongs</returns>
        protected override EditableMeshRenderer BackConversion(EditableMeshRendererContent src)
        {
            return D3DApp.MainInstance.GetByUniqueID<EditableMeshRenderer>(src.RendererID);
        }

        protected override EditableMeshRendererContent Conversion(EditableMeshRenderer src)
        {
            // This code will generate "EditableMeshRendererContent" object 
            var res = GetInfo?.Invoke(src);
            if (res is not null)
            {
                res.RendererID = src.UniqueKey;
            }

            return res;
        }

        public void AddUndo(EditableMeshRenderer r, string @event)
        {
            if (!Track.Value) return;

            // Wraps the single renderer in a one-element collection for the base backup call.
            BackupData([r], @event);
        }

        protected override EditableMeshRendererContent Actualize(
            EditableMeshRenderer src1,
            EditableMeshRendererContent src2
        )
        {
            // The stored content src2 is ignored; a fresh snapshot of the current renderer
            // replaces it.
            var res = GetInfo?.Invoke(src1);

            if (res is not null)
            {
                res.RendererID = src1.UniqueKey;
            }

            return res;
        }

        protected override async Task SyncDataAsync(EditableMeshRenderer dst, EditableMeshRendererContent src, bool undo)
        {
            if (AddPointAsync is not null)
            {
                // Removal is awaited before any add, so the saved points are rebuilt on a cleared
                // renderer rather than added to the current ones.
                await dst.RemovePointsAsync(null);
                foreach (var c in src.Points)
                {
                    // Each add is awaited before the next starts, so points are restored one at a
                    // time in their saved order.
                    await AddPointAsync.Invoke(dst, c);
                }
            }

            if (AddCurveAsync is not null)
            {
                // Curves follow the same clear-then-rebuild pattern, after all points are done.
                await dst.RemoveCurvesAsync(null);
                foreach (var c in src.Curves)
                {
                    await AddCurveAsync.Invoke(dst, c);
                }
            }
        }
        #endregion Methods
    }
}
