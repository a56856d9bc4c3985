
/*
 * Carries one tooth count; TeethMasterModel holds one instance per jaw.
 */
namespace Dental.VisLib.Models;

    public class ToothSetInformation
    {
        public int Teeth { get; set; }

        public ToothSetInformation()
        {
        }
    }
