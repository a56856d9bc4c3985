/*
 * Print export formats. Undefined is the zero value, so an unset field of this type reads as
 * Undefined.
 */
namespace Dental.CAD.Logic.PrSt
{
    public enum EPrintExportFormat
    {
        Undefined,
        Dpf,
        Zip,
        Pws,
        Pw0,
        Photon,
        PhotonS,
        Ctb,
        CtbEncrypted,
        Cbddlp,
        W2p,
        PhotonUltra,
        Rayshape,
        Stl,
        Obj,
        Welvirel
    }
}
