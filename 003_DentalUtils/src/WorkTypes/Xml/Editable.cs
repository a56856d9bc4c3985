/*
 * Subclasses call CoreRaisePropertyChanged, which only routes to the protected SetDirty hook.
 */
using Dental.Utils.MVVM;

namespace Dental.Utils.WorkTypes.Xml
{
    public class Editable : PropertyChangedBase
    {
        protected void SetDirty()
        {

        }

        protected void CoreRaisePropertyChanged(string propertyName)
        {
            SetDirty();
        }
    }
}
