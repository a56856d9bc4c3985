/*
 * Identifies where a project's data came from; Undefined is zero, so a field that was never
 * assigned reads as Undefined.
 */
namespace Dental.Utils.Portal
{
    public enum EProjectSource
    {
        Undefined = 0,
        Exocad_ConstructionInfo = 1,
        Exocad_DentalProjectInfo = 2,
        Draralix_Manager = 3,
        ThreeShape_3ox = 4,
        Draralix_WebManager = 5,
        ITero = 6,
        MeditLink = 7,
        Watcher = 8,
    }
}
