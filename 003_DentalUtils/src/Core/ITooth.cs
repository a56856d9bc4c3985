/*
 * Tooth data: tooth number, reconstruction type, material, parameter list, extra elements, and
 * dynamics, which has only a getter.
 */
using System.Xml.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dental.Utils.Core
{
    public interface ITooth
    {
        #region Data Members
        List<Parameter> Parameters { get; set; }
        string ReconstructionType { get; set; }
        int ToothNumber { get; set; }
        List<FakeXElement> Others { get; set; }
        List<Dynamic> Dynamics { get; }
        string Material { get; set; }
        #endregion
    }
}
