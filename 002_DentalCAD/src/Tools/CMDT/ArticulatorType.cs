/*
 * Lists six articulator variants, with SAM2 as the zero default.
 */
using Dental.CAD.Models;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.CAD.Tools.CMDT;

public enum ArticulatorType
{
	SAM2,
	SAM2P,
	SAM3,
	ArtCadOriginal,
	ArtCadNew,
	ArtCadBig
}
