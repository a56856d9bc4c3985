using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;


namespace AppResources.AppResources_XamlTypeInfo
{
    /// <summary>
    /// Class providing XAML metadata.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", "3.0.0.2503")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public sealed class XamlMetaDataProvider : Microsoft.UI.Xaml.Markup.IXamlMetadataProvider
    {
        // must be lazy so WinRT type info isn't generated before initializing XAML
        // normally, this should be done by generated code in XamlMetadataProvider.g.cs
        // but this file is missing when building from WinUI project template.
        private XamlTypeInfoProvider _provider;

        /// <summary>
        /// Created on first use so that WinRT type info is built only after XAML is initialized.
        /// </summary>
        private XamlTypeInfoProvider Provider
        {
            get
            {
                // No locking, so this getter relies on being called from a single thread.
                if (_provider == null)
                {
                    _provider = new XamlTypeInfoProvider();
                }

                return _provider;
            }
        }

        [global::Windows.Foundation.Metadata.DefaultOverload]
        public Microsoft.UI.Xaml.Markup.IXamlType GetXamlType(global::System.Type type)
        {
            return Provider.GetXamlTypeByType(type);
        }

        public Microsoft.UI.Xaml.Markup.IXamlType GetXamlType(string fullName)
        {
            return Provider.GetXamlTypeByName(fullName);
        }

        public Microsoft.UI.Xaml.Markup.XmlnsDefinition[] GetXmlnsDefinitions()
        {
            // Returns an empty array, so this provider supplies no xmlns definitions.
            return new Microsoft.UI.Xaml.Markup.XmlnsDefinition[0];
        }
    }
}
