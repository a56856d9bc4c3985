/*
 * Lists where a portal order comes from; None is -1, so it is not the default zero value.
 */
namespace Dental.Utils.Portal
{
    public enum EOrderSource
    {
        None = -1,
        Manager = 0,
        WebManager = 1,
        ITero = 2,
        ThreeShape = 3,
        MeditLink = 4,
        Watcher = 5,
    }
}
