/*
 * Event arguments for a plane. The sender and plane handle are fixed at construction, while the
 * center value, its bounds, the action and a write-to-core flag stay settable.
 */
using Dental.VisLibPP.Core;

namespace Dental.VisLib.Messages
{
    public class RapheMedianPlaneMessage
      : System.EventArgs
    {
        public RapheMedianPlaneMessage(object Sender, eDentalObject planeHandle)
        {
            SenderObject = Sender;
            PlaneHandle = planeHandle;
            // WriteToCore starts false, so a sender has to set it explicitly to ask for a write.
            WriteToCore = false;
        }

        public object SenderObject { get; private set; }
        public eDentalObject PlaneHandle { get; private set; }

        public float ActualCenterPlane { get; set; }
        public float MaxCenterPlane { get; set; }
        public float MinCenterPlane { get; set; }
        public bool WriteToCore { get; set; }

        public enum EAction
        {
            Other,
            Moving,
            EndMovement
        }

        public EAction Action { get; set; }
    }
}
