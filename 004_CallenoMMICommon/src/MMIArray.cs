/*
 * Linear searches over arrays with a predicate, forward or backward, optionally limited to a start
 * index and a count. Each returns the first matching index found in its scan direction, or -1 if
 * none matches.
 */
using System;

namespace Calleno.MMICommon
{
    public abstract class MMIArray
    {
        public static int FindIndex<T>(T[] array, Predicate<T> match)
        {
            return FindIndex<T>(array, 0, match);
        }

        public static int FindIndex<T>(T[] array, int startIndex, Predicate<T> match)
        {
            return FindIndex<T>(array, startIndex, array.Length - startIndex, match);
        }

        /// <summary>
        /// Checks indexes startIndex through startIndex+count-1; out-of-range arguments raise
        /// IndexOutOfRangeException from the array access.
        /// </summary>
        public static int FindIndex<T>(T[] array, int startIndex, int count, Predicate<T> match)
        {
            for (int i = startIndex, endIndex = startIndex + count; i < endIndex; i++)
            {
                if (match(array[i]))
                    return i;
            }

            return -1;
        }

        public static int FindLastIndex<T>(T[] array, Predicate<T> match)
        {
            // For an empty array, startIndex is -1 and the count is 0, so the loop never runs and
            // the result is -1.
            return FindLastIndex<T>(array, array.Length - 1, match);
        }

        public static int FindLastIndex<T>(T[] array, int startIndex, Predicate<T> match)
        {
            return FindLastIndex<T>(array, startIndex, startIndex + 1, match);
        }

        public static int FindLastIndex<T>(T[] array, int startIndex, int count, Predicate<T> match)
        {
            // Example: startIndex 5 with count 3 checks 5, 4, then 3.
            for (int i = startIndex, endIndex = startIndex - count; i > endIndex; i--)
            {
                if (match(array[i]))
                    return i;
            }

            return -1;
        }
    }
}
