/*
 * Lets a property be attached to a type-safe chain.
 */
namespace Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe
{
    public interface ITypeSafeChain
    {
        void AttachToChain(IProperty p);
    }
}
