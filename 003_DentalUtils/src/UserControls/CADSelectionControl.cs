/*
 * Partial user control that stores a list of work types and exposes its entity as the content-box
 * view model; compiler warning CS1591 (missing XML docs) is off for the file.
 */
#pragma warning disable 1591

namespace Dental.Utils.UserControls
{
    /// <summary>
    /// CADSelectionControl
    /// </summary>
    [global::System.Obsolete("MVVM concept breakage")]
    public sealed partial class CADSelectionControl : CADSelectionControlT, global::Dental.Utils.Popups.IContentBoxControl
    {
        /// <summary>
        /// Has no initial value, so WorkTypes returns null until a list is assigned.
        /// </summary>
        private global::System.Collections.Generic.List<global::Dental.Utils.WorkTypes.Json.WorkType> _workTypes;

        /// <summary>
        /// Gets or sets the WorkTypes.
        /// </summary>
        public global::System.Collections.Generic.List<global::Dental.Utils.WorkTypes.Json.WorkType> WorkTypes
        {
            get
            {
                return _workTypes;
            }
            set
            {
                _workTypes = value;
            }
        }

        /// <summary>
        /// Reads Data.Entity on every access, so it always reflects the current entity.
        /// </summary>
        public global::Dental.Utils.Popups.ContentBoxViewModelBase Model => Data.Entity;

        protected override void InitComponents()
        {
            this.InitializeComponent();
        }
    };
    
}

#pragma warning restore 1591
