/*
 * Choices for sending a report: ask first, send, or do not send.
 */
namespace Dental.Utils.ViewModels
{
    public enum EReportSendingOptions
    {
        ERSOpt_Ask,
        ERSOpt_Send,
        ERSOpt_DoNotSend
    }
}
