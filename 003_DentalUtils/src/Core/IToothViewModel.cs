using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dental.Utils.Core
{
    public interface IToothViewModel
    {
        List<Tooth> GetAll();
        /// <summary>
        /// Looks up a tooth by its number.
        /// </summary>
        Tooth GetToothByNumber(int toothNumber);

        /// <summary>
        /// Changes the tooth's material
        /// </summary>
        /// <param name="treatment">Can be null if the tooth does not belong to a treatment</param>
        void ApplyTreatment(Treatment treatment, Tooth tooth);
    }
}
