// Stand-in for the ImageEx package's controls (not served): the code only derives from ImageEx and
// gives the derived control its own template, so these are plain templated controls.
using Microsoft.UI.Xaml.Controls;

namespace ImageEx
{
    public class ImageExBase : Control
    {
    }

    public class ImageEx : ImageExBase
    {
    }
}
