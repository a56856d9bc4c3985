/*
 * Subclasses ImageEx.ImageEx with no added behavior, declaring it in this namespace.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using ImageEx;

namespace Dental.Utils.Controls
{
    public partial class XImageEx : ImageEx.ImageEx
    {
        public XImageEx()
        {
        }
    }
}
