/*
 * Pairs a CamType with a selection flag, both exposed as UI property objects so that each CAM type
 * in a list can be marked selected.
 */
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;

namespace Dental.Utils.WorkTypes.Json
{
    public class SelectableCAMType : PropertyChangedBase
    {
        #region Constructors

        public SelectableCAMType()
        {
            CAMType = new UIPropertyC<CamType>(UID("CamType"), null, false);
            IsSelected = new UIPropertyS<bool>(UID("IsSelected"), null);
        }

        public SelectableCAMType(CamType camType)
            : this()
        {
            // Chaining to this() guarantees CAMType exists before the value is set.
            CAMType.Set(camType);
        }

        #endregion

        #region Properties

        public readonly UIPropertyC<CamType> CAMType;
        public readonly UIPropertyS<bool> IsSelected;

        #endregion
    }
}
