using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Dental.Utils.Core;

/// <summary>
/// A parallel version of merge sort.
/// </summary>
/// <typeparam name="T">The type of element being sorted.</typeparam>
public class MergeSortHelper<T>
{
    private readonly IComparer<T> _comparer;
    /// <summary>
    /// Ranges at or below this size are sorted and merged sequentially.
    /// </summary>
    private const int SEQUENTIAL_THRESHOLD = 2048;

    /// <summary>
    /// Initializes a new instance of the MergeSortHelper class.
    /// </summary>
    public MergeSortHelper() : this(Comparer<T>.Default)
    {
    }

    public MergeSortHelper(IComparer<T> comparer)
    {
        this._comparer = comparer;
    }

    public void MergeSort(T[] array, int low = 0, int high = -1, bool parallel = true)
    {
        // high is inclusive; -1 means up to the last element.
        if (-1 == high) high = array.Length - 1;

        // The scratch copy must start equal to the input, since recursion alternates which array
        // is source and which is target.
        var tmp = (T[])array.Clone();

        if (parallel) ParallelMergeSort(array, tmp, low, high, GetMaxDepth());
        else SequentialMergeSort(array, tmp, low, high);
    }

    /// <summary>
    /// An sequential merge sort method used whenever the number of elements being 
    /// considered has fallen below the threshold, or in the rare case that the system 
    /// is unable to go parallel..
    /// </summary>
    /// <param name="to">The array receiving the sorted elements.</param>
    /// <param name="temp">An array used as scratch space.</param>
    /// <param name="low">The lower index of the subarray being sorted.</param>
    /// <param name="high">The higher index of the sub array being sorted.</param>
    private void SequentialMergeSort(T[] to, T[] temp, int low, int high)
    {
        if (low >= high) return;

        // find the mid-point
        var mid = (low + high) / 2;
        // Halves are sorted into temp (roles swapped) so the merge can read both halves from temp
        // and write into to.
        SequentialMergeSort(temp, to, low, mid);
        SequentialMergeSort(temp, to, mid + 1, high);
        SequentialMerge(to, temp, low, mid, mid + 1, high, low);
      
    }

    /// <summary>
    /// A sequential Merge step, which merges two previously sorted arrays.
    /// </summary>
    /// <param name="to">An array to merge sorted sequences into.</param>
    /// <param name="temp">An array containing two sorted sequences.</param>
    /// <param name="lowX">The low index of the first sequence.</param>
    /// <param name="highX">The high index of the first sequence.</param>
    /// <param name="lowY">The low index of the second sequence.</param>
    /// <param name="highY">The high index of the second sequence.</param>
    /// <param name="lowTo">The low index of the target array.</param>
    private void SequentialMerge(T[] to, T[] temp, int lowX, int highX, int lowY, int highY, int lowTo)
    {
        // Last target index, inclusive: for halves of 3 and 2 starting at 0, highTo = 0+2+1+1 = 4.
        var highTo = lowTo + (highX - lowX) + (highY - lowY) + 1;

        for (; lowTo <= highTo; lowTo++)
        {
            if (lowX > highX)
                to[lowTo] = temp[lowY++];
            else
                if (lowY > highY)
                to[lowTo] = temp[lowX++];
            else
                to[lowTo] = Less(temp[lowX], temp[lowY]) ? temp[lowX++] : temp[lowY++];
        }
    }

    /// <summary>
    /// Helper routine to compare two elements.
    /// </summary>
    /// <param name="x">The first element to compare.</param>
    /// <param name="y">The second element to compare.</param>
    /// <returns>True if the first element is smaller than the second element.</returns>
    private bool Less(T x, T y) => _comparer.Compare(x, y) < 0;

    #region Parallel methods

    /// <summary>
    /// Merge sort based on Parallel.Invoke.
    /// </summary>
    /// <param name="to">An array receiving the sorted elements.</param>
    /// <param name="temp">An array to use as scratch space.</param>
    /// <param name="low">The lower-bound of values to be sorted.</param>
    /// <param name="high">The upper-bound of values to be sorted.</param>
    /// <param name="depth">The maximum allowable depth of recursion.</param>
    private void ParallelMergeSort(T[] to, T[] temp, int low, int high, int depth)
    {
        // Check for situations where a parallel sort would hurt
        // more than help.
        if (high - low + 1 <= SEQUENTIAL_THRESHOLD || depth <= 0)
        {
            SequentialMergeSort(to, temp, low, high);
            return;
        }

        // OK, we're going parallel.
        var mid = (low + high) / 2;

        // Each level uses up one depth, so at most about 2^depth tasks are created.
        depth--;
        Parallel.Invoke(
            () => ParallelMergeSort(temp, to, low, mid, depth),
            () => ParallelMergeSort(temp, to, mid + 1, high, depth)
        );

        // The parallel halves have finished before the merge reads temp.
        ParallelMerge(to, temp, low, mid, mid + 1, high, low, depth);
    }

    /// <summary>
    /// Parallel version of the merge step.
    /// </summary>
    /// <param name="to">An array to copy data into.</param>
    /// <param name="temp">An array containing the sorted data.</param>
    /// <param name="lowX">The low index of the first data sequence.</param>
    /// <param name="highX">The high index of the first data sequence.</param>
    /// <param name="lowY">The low index of the second data sequence.</param>
    /// <param name="highY">The high index of the second data sequence.</param>
    /// <param name="lowTo">The low index of the target sequence.</param>
    /// <param name="depth">The maximum allowable depth of recursion.</param>
    /// <remarks>
    /// If the sequences are not too small and there is still recursion depth left
    /// the merge runs in parallel with Parallel.Invoke.  SequentialMerge
    /// is used in cases where the recursion has reached its limit or elements has
    /// dwindled.
    /// </remarks>
    private void ParallelMerge(T[] to, T[] temp, int lowX, int highX, int lowY, int highY, int lowTo, int depth)
    {
        var elementsInX = highX - lowX + 1;
        var elementsInY = highY - lowY + 1;

        if (elementsInX + elementsInY <= SEQUENTIAL_THRESHOLD || depth <= 0)
        {
            SequentialMerge(to, temp, lowX, highX, lowY, highY, lowTo);
            return;
        }
       
        // Splitting the larger run keeps both halves balanced and guarantees midX lies within a
        // non-empty range.
        if (elementsInX < elementsInY)
        {
            // Make sure x is bigger than y.
            ParallelMerge(to, temp, lowY, highY, lowX, highX, lowTo, depth); // switch x and y
            return;
        }

        var midX = (lowX + highX) / 2;

        // midY is the first Y element not less than the X midpoint; everything before it goes to
        // the left part.
        var midY = BinarySearch(temp, lowY, highY, temp[midX]);
        var midTo = lowTo + (midX - lowX) + (midY - lowY);

        // The midpoint's final slot follows from the counts before it, so the two halves write to
        // disjoint target ranges.
        to[midTo] = temp[midX];

        depth--;
        Parallel.Invoke(
            () => ParallelMerge(to, temp, lowX, midX - 1, lowY, midY - 1, lowTo, depth),
            () => ParallelMerge(to, temp, midX + 1, highX, midY, highY, midTo + 1, depth)
        );
    }

    /// <summary>
    /// An order log n binary search to find an insertion place.
    /// </summary>
    /// <param name="from">The array being searched.</param>
    /// <param name="low">The lower bound of the search area in inclusive.</param>
    /// <param name="high">The upper bound of the search area inclusive.</param>
    /// <param name="lessThanOrEqualTo">We return the position where this would went in the array..</param>
    /// <returns>The position in the array where lessThanOrEqualTo should be placed.</returns>
    private int BinarySearch(T[] from, int low, int high, T lessThanOrEqualTo)
    {
        // Makes high exclusive; an empty range (high = low - 1) returns low.
        high = Math.Max(low, high + 1);

        while (low < high)
        {
            var mid = (low + high) / 2;

            if (Less(from[mid], lessThanOrEqualTo))
                low = mid + 1;
            else
                high = mid;
        }

        return low;
    } 
    #endregion

    /// <summary>
    /// Example: 8 processors give log2 8 + 4 = 7 levels.
    /// </summary>
    private static int GetMaxDepth() => (int)Math.Log(Environment.ProcessorCount, 2) + 4;
}
