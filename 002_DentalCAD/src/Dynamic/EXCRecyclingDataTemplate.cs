using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.CAD.Controls
{
    /// <summary>
    /// Item template of a multi-line choice: every field of Content takes the Default template.
    /// </summary>
    public partial class EXCRecyclingDataTemplate : DataTemplateSelector
    {
        public object Content { get; set; }

        public DataTemplate Default { get; set; }

        protected override DataTemplate SelectTemplateCore(object item) => Default;

        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container) => Default;
    }
}
