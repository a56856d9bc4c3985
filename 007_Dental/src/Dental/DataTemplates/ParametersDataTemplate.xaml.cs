/*
 * Declares a partial ResourceDictionary class with an empty parameterless constructor.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;

namespace Dental.DataTemplates
{
    partial class ParametersDataTemplate : ResourceDictionary
    {
        public ParametersDataTemplate()
        {
        }
    }
}
