/*
 * Indications, starting with Undefined at -1 and Default at 0. The three size members are placed
 * at the end of the same enum, after Bar.
 */
namespace Dental.CAD.Logic.PrSt
{
    public enum EIndication
    {
        Undefined = -1,
        Default,
        Crown,
        Inlay,
        Veneer,
        Bridge,
        DentureBase,
        DentureTeeth,
        DentureMonoblock,
        CustomTray,
        GothicArch,
        Model,
        HollowModel,
        Die,
        Gingiva,
        Splint,
        SurgicalGuide,
        Bar,
        // Item sizes that PrintStudioItem.Units counts in
        Small,
        Regular,
        Large
    }
}
