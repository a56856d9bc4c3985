namespace Dental.CAD.ViewModels
{
    public partial class ExportTargetInVM
    {
        /// <summary>
        /// True while an enabled slot of the export has this target selected.
        /// </summary>
        public bool IsSelected =>
            (Context.EnabledU1.Value && Context.SelectedExportTargetU1.Value == Data) ||
            (Context.EnabledL1.Value && Context.SelectedExportTargetL1.Value == Data) ||
            (Context.EnabledU2.Value && Context.SelectedExportTargetU2.Value == Data) ||
            (Context.EnabledL2.Value && Context.SelectedExportTargetL2.Value == Data) ||
            (Context.EnabledU3.Value && Context.SelectedExportTargetU3.Value == Data) ||
            (Context.EnabledL3.Value && Context.SelectedExportTargetL3.Value == Data);

        public bool IsCAMSetterBtnChecked { get; set; }
        public bool CanEnterUnitSerialCAM { get; set; }
        public bool HaveSerialCAM { get; set; }
    }
}
