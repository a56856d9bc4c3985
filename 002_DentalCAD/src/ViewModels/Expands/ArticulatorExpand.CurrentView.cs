namespace Dental.CAD.ViewModels.Expands
{
    public partial class ArticulatorExpand
    {
        /// <summary>
        /// Keeps the view that shows this panel now: every ArticulatorExpandView sets itself here
        /// each time it loads.
        /// </summary>
        public CurrentViewHolder CurrentViewManager { get; } = new();

        public sealed class CurrentViewHolder
        {
            public object? CurrentView { get; set; }
        }
    }
}
