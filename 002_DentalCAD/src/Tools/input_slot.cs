namespace Dental.CAD.Model.Tools
{
    /// <summary>
    /// Input slots of the tool that cuts teeth by their jaw: the jaws come in the first slot and
    /// the teeth in the second.
    /// </summary>
    public enum input_slot
    {
        SLOT_JAW,
        SLOT_TEETH
    }
}
