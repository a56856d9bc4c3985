namespace Dental.Utils.Controls
{
    /// <summary>
    /// Defines a simple interface for the single items used in the Controls.VariableContentGrid control. It is used instead
    /// of the DataTemplates to make simple and unified layout of C# defined items.
    /// </summary>
    public interface IVariableGridModel
    {
        /// <summary>
        /// Number of grid columns the item occupies.
        /// </summary>
        int ColumnSpan { get; }
        
        int RowSpan { get; }
    }
}
