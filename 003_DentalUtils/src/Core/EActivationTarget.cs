/*
 * Byte-backed targets: User is 0 and the default, Machine is 1, Organization is 2.
 */
namespace Dental.Utils.Core
{
    public enum EActivationTarget : byte
    {
        User,
        Machine,
        Organization,
    }
}
