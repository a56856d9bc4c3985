/*
 * Names how a project order step is handled, with user interaction as the zero value.
 */
namespace Dental.Utils.Portal
{
    public enum EProjectOrderStepInteraction
    {
        UserInteraction = 0,
        Watcher = 1,
        NoUI = 2,
        Cancel = 3, 
        Revision = 4
    }
}
