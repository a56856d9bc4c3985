using System.Collections.Generic;
using System.Linq;

namespace Dental.Utils.Portal
{
    /// <summary>
    /// Tooth numbers per jaw and quadrant. The public lists return the shared static arrays, so
    /// callers must treat them as read-only.
    /// </summary>
    public class Teeth
    {
        // All tooth numbers of left upper jaw from left to right
        private static readonly int[] _TOOTH_NUMBERS_UPPER_LEFT = { 11, 12, 13, 14, 15, 16, 17, 18 };

        // All tooth numbers of right upper jaw from left to right
        private static readonly int[] _TOOTH_NUMBERS_UPPER_RIGHT = { 21, 22, 23, 24, 25, 26, 27, 28 };

        // All tooth numbers of left lower jaw from left to right
        private static readonly int[] _TOOTH_NUMBERS_LOWER_LEFT = { 41, 42, 43, 44, 45, 46, 47, 48 };

        // All tooth numbers of right lower jaw from left to right
        private static readonly int[] _TOOTH_NUMBERS_LOWER_RIGHT = { 31, 32, 33, 34, 35, 36, 37, 38 };

        // All tooth numbers of left upper jaw from left to right
        public static IList<int> TOOTH_NUMBERS_UPPER_LEFT
        {
            // This is the array itself, so Add or Remove throws NotSupportedException, and an
            // index set would change the table for every caller.
            get { return _TOOTH_NUMBERS_UPPER_LEFT; }
        }

        // All tooth numbers of right upper jaw from left to right
        public static IList<int> TOOTH_NUMBERS_UPPER_RIGHT
        {
            get { return _TOOTH_NUMBERS_UPPER_RIGHT; }
        }

        // All tooth numbers of left lower jaw from left to right
        public static IList<int> TOOTH_NUMBERS_LOWER_LEFT
        {
            get { return _TOOTH_NUMBERS_LOWER_LEFT; }
        }

        // All tooth numbers of right lower jaw from left to right
        public static IList<int> TOOTH_NUMBERS_LOWER_RIGHT
        {
            get { return _TOOTH_NUMBERS_LOWER_RIGHT; }
        }

        // All tooth numbers of upper jaw from left to right
        public static IList<int> TOOTH_NUMBERS_UPPER
        {
            get
            {
                // The combined lists are built fresh on each access, so changing the result leaves
                // the tables untouched.
                var ret = new List<int>();
                ret.AddRange(TOOTH_NUMBERS_UPPER_LEFT);
                ret.AddRange(TOOTH_NUMBERS_UPPER_RIGHT);
                return ret;
            }
        }
        /// <summary>
        /// Gets the tooth numbers for a specific jaw and a specific amount of teeth per left/right side.
        /// Note: numofTeethPerSide has to be between 1 and 8.
        /// </summary>
        /// <param name="upper"></param>
        /// <param name="numofTeethPerSide"></param>
        /// <returns></returns>
        public static IList<int> ToothNumbersPerJaw(bool upper, int numofTeethPerSide)
        {
            var ret = new List<int>();
            // A count outside 1..8 returns an empty list rather than throwing.
            if (numofTeethPerSide > 8 || numofTeethPerSide < 1)
            {
                //This should never happen, but just in case...
                return ret;
            }
            // Takes the first N numbers of each side. For example, upper with 2 gives 11, 12, 21,
            // 22.
            ret.AddRange( upper ? TOOTH_NUMBERS_UPPER_LEFT.Take(numofTeethPerSide) : TOOTH_NUMBERS_LOWER_LEFT.Take(numofTeethPerSide));
            ret.AddRange(upper ? TOOTH_NUMBERS_UPPER_RIGHT.Take(numofTeethPerSide) : TOOTH_NUMBERS_LOWER_RIGHT.Take(numofTeethPerSide));
            return ret;
        }

        // All tooth numbers of lower jaw from left to right
        public static IList<int> TOOTH_NUMBERS_LOWER
        {
            get
            {
                var ret = new List<int>();
                ret.AddRange(TOOTH_NUMBERS_LOWER_LEFT);
                ret.AddRange(TOOTH_NUMBERS_LOWER_RIGHT);
                return ret;
            }
        }

        // All tooth numbers of all jaws from left to right
        public static IList<int> TOOTH_NUMBERS_ALL
        {
            get
            {
                var ret = new List<int>();
                // Order is upper left, upper right, lower left, lower right, which is 32 numbers
                // in all.
                ret.AddRange(TOOTH_NUMBERS_UPPER);
                ret.AddRange(TOOTH_NUMBERS_LOWER);
                return ret;
            }
        }
    }
}
