namespace Dental.VisLib.UndoRedoProvider
{
    public partial class EditableMeshRendererURP
    {
        /// <summary>The one provider the editors record their undo steps in.</summary>
        public static EditableMeshRendererURP Instance { get; } = new();
    }
}
