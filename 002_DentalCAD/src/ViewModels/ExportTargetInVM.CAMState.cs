/*
 * Three plain settable flags that hold an export target's CAM state.
 */
namespace Dental.CAD.ViewModels
{
    public partial class ExportTargetInVM
    {
        public bool IsCAMSetterBtnChecked { get; set; }
        public bool CanEnterUnitSerialCAM { get; set; }
        public bool HaveSerialCAM { get; set; }
    }
}
