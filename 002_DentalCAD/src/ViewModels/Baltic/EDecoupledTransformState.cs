/*
 * Names Both, Lower or Upper; because Undefined is -1, the zero default is Both.
 */
using Dental.CAD.Messages;
using Dental.CAD.Manager;
using Newtonsoft.Json.Linq;

namespace Dental.CAD.ViewModels.Baltic;

public enum EDecoupledTransformState
{
    Undefined = -1,
    Both,
    Lower,
    Upper
}
