/*
 * Holds one process-wide static delegate field for a parameterless callback that cleans redo
 * history.
 */
namespace Dental.Utils.Core.UndoRedo
{
    public static class AllUndoRedoProviders
    {
        public delegate void CleanRedoStub();

        public static CleanRedoStub CleanRedo;
    }
}
