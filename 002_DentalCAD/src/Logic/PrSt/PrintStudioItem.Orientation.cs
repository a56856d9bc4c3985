/*
 * Declares PrintStudioItem's nested orientation enum, giving each member a fixed integer value.
 */
using Dental.Utils.MVVM.SearchHost;

namespace Dental.CAD.Logic.PrSt
{
    public partial class PrintStudioItem : TileItem, IDirectSearchable, IPrintStudioChecked
    {
        public enum EOrientation
        {
            /// <summary>
            /// Only Undefined is negative; the other members run from 0 to 3.
            /// </summary>
            Undefined = -1,
            Mixed = 0,
            Automatic = 1,
            FromFile = 2,
            FromMetadata = 3
        }
    }
}
