/*
 * The kind of change a message reports, with fixed numeric values.
 */
namespace Dental.VisLib.Messages;

public enum EActionTaken {
    Changed    = 0,
    Added      = 1,
    Deleted    = 2,
}
