using Dental.Utils.MVVM.ManagedProperties;
using System;

namespace Dental.Utils.Portal
{
    /// <summary>
    /// Interface used by ManageLPLPackages
    /// </summary>
    public interface ILPLPackage
    {
        /// <summary>
        /// Each section in the package have own display name, this may or may not be used by the module to clarify which 
        /// section is being developed
        /// </summary>
        UIPropertyC<String> DisplayName { get; }
    }
}
