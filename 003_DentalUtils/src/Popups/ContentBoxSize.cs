/*
 * Size values for a box: Width defaults to 650 and Height to 0.
 */
namespace Dental.Utils.Popups
{
    public class ContentBoxSize
    {
        public double Height { get; set; }

        public double Width { get; set; } = 650;
    }
}
