
/*
 * Lets an object report whether it is marked as deleted.
 */
namespace Dental.Utils.Portal
{
    public interface IDifferential
    {
        bool IsDeleted();
    }
}
