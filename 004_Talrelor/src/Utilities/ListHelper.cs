using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Talrelor.Utilities
{
    internal static class ListHelper
    {
        public class KeyEqualityComparer<T> : IEqualityComparer<T>
        {
            private readonly Func<T, T, bool> _comparer;
            private readonly Func<T, int> _hasher;

            public KeyEqualityComparer(Func<T, T, bool> comparer, Func<T, int> hasher)
            {
                _comparer = comparer;
                _hasher = hasher;
            }

            /// <summary>
            /// Returns true if the given objects are equal.
            /// </summary>
            public bool Equals(T x, T y)
            {
                return _comparer(x, y);
            }

            public int GetHashCode(T obj)
            {
                return _hasher(obj);
            }
        }

        public class EqualityComparerFromFunc<T> : IEqualityComparer<T>
        {
            private Func<T, T, bool> _equalCompareFunc;
            private Func<T, int> _hashFunc;

            public EqualityComparerFromFunc(Func<T, T, bool> equalCompareFunc, Func<T, int> hashFunc)
            {
                _equalCompareFunc = equalCompareFunc;
                _hashFunc = hashFunc;
            }

            /// <summary>
            /// Returns true if the given objects are equal.
            /// </summary>
            public bool Equals(T x, T y)
            {
                return _equalCompareFunc(x, y);
            }

            public int GetHashCode(T obj)
            {
                return _hashFunc(obj);
            }
        }

        public class Comparison2Comparer<T> : IComparer<T>
        {
            private readonly Comparison<T> _comparison;

            public Comparison2Comparer(Comparison<T> comparison)
            {
                _comparison = comparison;
            }

            /// <summary>
            /// Returns a value less than zero if x is less than y, zero if x is equal to y, 
            /// and a value greater than zero if x is greater than y.
            /// Taken from compare from Comparer class.
            /// But because Comparer is a templated class, we cannot assign another Handler 
            /// at runtime that would be used for the Compare method. 
            /// Thus, we need to write an own Class to assign it.
            /// </summary>
            public int Compare(T x, T y)
            {
                return _comparison(x, y);
            }
        }


        public class Statistics
        {
            #region Properties

            public double Mean { get { return _mean; } }

            /// <summary>
            /// _min and _max start at the extreme doubles so the first value replaces them. Until
            /// then 0 is reported instead of those sentinels.
            /// </summary>
            public double Min { get { return _count > 0 ? _min : 0; } }

            public double Max { get { return _count > 0 ? _max : 0; } }

            /// <summary>
            /// Divides by the count, not count - 1, so this is the population deviation. It stays 0
            /// until at least two values have been accumulated.
            /// </summary>
            public double StdDev
            {
                get
                {
                    return _count > 1
                                   ? Math.Sqrt(_nVar / _count)
                                   : 0;
                }
            }

            #endregion

            #region Constructor

            public Statistics()
            {
            }

            #endregion

            #region Methods

            /// <summary>
            /// This is a running single-pass update of mean and variance. tMean uses the old mean
            /// and the second factor uses the new one, so the two lines must stay in this order.
            /// Example: accumulating 2 then 4 gives mean 3 and _nVar 0 + 2*1 = 2, so StdDev =
            /// sqrt(2/2) = 1.
            /// </summary>
            public Statistics Accumulate(float value)
            {
                if (value < _min) _min = value;
                if (value > _max) _max = value;

                _count++;

                double tMean = value - _mean;
                _mean += (tMean / _count);

                _nVar += tMean * (value - _mean);
                return this;
            }

            public Statistics Accumulate(double value)
            {
                if (value < _min) _min = value;
                if (value > _max) _max = value;

                _count++;

                double tMean = value - _mean;
                _mean += (tMean / _count);

                _nVar += tMean * (value - _mean);
                return this;
            }

            #endregion

            #region Fields

            private double _mean = 0;
            private double _nVar = 0;
            private int _count = 0;
            private double _min = double.MaxValue;
            private double _max = double.MinValue;

            #endregion
        }

        public static IEnumerable<T> StartFromIndex<T>(this IList<T> list, int startIndex)
        {
            for (int index = startIndex; index < list.Count; index++)
                yield return list[index];
        }

        /// <summary>
        /// endPlus1Index is exclusive and is clamped to Count. A startIndex at or past Count yields
        /// nothing.
        /// </summary>
        public static IEnumerable<T> Range<T>(this IList<T> list, int startIndex, int endPlus1Index)
        {
            int sourceLength = list.Count;
            if (startIndex >= sourceLength)
                yield break;
            if (endPlus1Index > sourceLength)
                endPlus1Index = sourceLength;
            for (int index = startIndex; index < endPlus1Index; index++)
                yield return list[index];

        }

        /// <summary>
        /// Searches the half-open range [index, index + length) of a list sorted by mapper under
        /// comparer. It returns the position of some match, not necessarily the first. On a miss it
        /// returns the bitwise complement of the insertion point, for example ~2 = -3 when 4 is
        /// sought in keys 1, 3, 5.
        /// </summary>
        public static int BinarySearch<T, M>(this IList<T> array, int index, int length, M value, Func<T, M> mapper, IComparer<M> comparer)
        {
            int low = index;
            int high = index + length - 1;
            while (low <= high)
            {
                // Subtraction binds tighter than the shift, so this is low + (high - low) / 2.
                // Working from the difference keeps the sum of both bounds from overflowing int.
                int middle = low + (high - low >> 1);
                int order = comparer.Compare(mapper(array[middle]), value);
                if (order == 0)
                {
                    return middle;
                }
                if (order < 0)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle - 1;
                }
            }
            return ~low;
        }
        /// <summary>
        /// Lower bound means the first position in [index, index + length) whose key is not less
        /// than searchElement. A hit from the binary search may land anywhere inside a run of equal
        /// keys, so the loop steps back to the start of that run without passing index. A miss is
        /// complemented back to its insertion point, which can equal index + length.
        /// </summary>
        public static int LowerBound<T, M>(this IList<T> array, int index, int length, M searchElement, Func<T, M> mapper, IComparer<M> comparer)
        {
            int result = array.BinarySearch(index, length, searchElement, mapper, comparer);
            if (result < 0)
                result = ~result;
            else
                while (result > index && (comparer.Compare(searchElement, mapper(array[result - 1])) == 0)) result--;
            return result;
        }

        // returns the first item greater than or equal to searchElement
        public static int LowerBound<T, M>(this IList<T> array, M searchElement, Func<T, M> mapper, Comparison<M> comparison)
        {
            IComparer<M> comparer = new Comparison2Comparer<M>(comparison);
            return array.LowerBound(searchElement, mapper, comparer);
        }


        // works on sorted list, hence LowerBound in the name
        // returns the first item greater than or equal to searchElement
        public static int LowerBound<T>(this List<T> list, T searchElement, Comparison<T> comparison)
        {
            IComparer<T> comparer = new Comparison2Comparer<T>(comparison);
            return LowerBound(list, searchElement, comparer);
        }

        // returns the first item greater than or equal to searchElement
        public static int LowerBound<T, M>(this IList<T> array, M searchElement, Func<T, M> mapper, IComparer<M> comparer)
        {
            return array.LowerBound(0, array.Count, searchElement, mapper, comparer);
        }
        /// <summary>
        /// Uses Comparer&lt;M&gt;.Default, so M must have a default ordering.
        /// </summary>
        public static int LowerBound<T, M>(this IList<T> array, M searchElement, Func<T, M> mapper)
        {
            IComparer<M> comparer = Comparer<M>.Default;
            return array.LowerBound(0, array.Count, searchElement, mapper, comparer);
        }

        // works on sorted list, hence LowerBound in the name
        // returns the first item greater than or equal to searchElement
        public static int LowerBound<T>(this List<T> list, T searchElement, IComparer<T> comparer)
        {
            // List<T>.BinarySearch compares under comparer with the same complemented-miss
            // convention, so the same walk back over equal elements is needed here.
            int result = list.BinarySearch(searchElement, comparer);
            if (result < 0)
                result = ~result;
            else
                while (result > 0 && (comparer.Compare(searchElement, list[result - 1]) == 0)) result--;
            return result;
        }

        // works on sorted list, hence LowerBound in the name
        // returns the first item greater than or equal to searchElement
        public static int LowerBound<T>(this List<T> list, int offset, int count, T searchElement, Comparison<T> comparison)
        {
            IComparer<T> comparer = new Comparison2Comparer<T>(comparison);
            return LowerBound(list, offset, count, searchElement, comparer);
        }
        /// <summary>
        /// Same rule as above, limited to [offset, offset + count). The walk back stops at offset,
        /// so equal elements before the range are not reached.
        /// </summary>
        public static int LowerBound<T>(this List<T> list, int offset, int count, T searchElement, IComparer<T> comparer)
        {
            int result = list.BinarySearch(offset, count, searchElement, comparer);
            if (result < 0)
                result = ~result;
            else
                while (result > offset && (comparer.Compare(searchElement, list[result - 1]) == 0)) result--;
            return result;
        }



        /// <summary>
        /// Both bounds are inclusive. If lastIndex is int.MaxValue the index wraps around and the
        /// loop never ends.
        /// </summary>
        public static IEnumerable<int> Range(int startIndex, int lastIndex)
        {
            for (int index = startIndex; index <= lastIndex; index++)
                yield return index;
        }

        /// <summary>
        /// stepSize must be positive for the loop to end. Both bounds are inclusive, so Range(0,
        /// 10, 5) yields 0, 5, 10.
        /// </summary>
        public static IEnumerable<int> Range(int startIndex, int lastIndex, int stepSize)
        {
            for (int index = startIndex; index <= lastIndex; index += stepSize)
                yield return index;
        }

        /// <summary>
        /// Shrinking removes items from the end. Growing appends default(T) values taken from a new
        /// array of the missing length. A null list is ignored.
        /// </summary>
        public static void Resize<T>(this List<T> list, int newSize)
        {
            if (list != null)
            {
                if (newSize < list.Count)
                    list.RemoveRange(newSize, list.Count - newSize);
                else
                {
                    if (newSize > list.Capacity)//this bit is purely an optimisation, to avoid multiple automatic capacity changes.
                        list.Capacity = newSize;
                    var deltaSize = newSize - list.Count;
                    var tmp = (T[])Array.CreateInstance(typeof(T), deltaSize);
                    list.AddRange(tmp);
                }
            }
        }

        public static IEnumerable<T> SubSet<T>(this List<T> list, int startIndex)
        {
            for (int i = startIndex; i < list.Count; i++)
                yield return list[i];
        }

        /// <summary>
        /// The end is clamped to Count, so a count running past the end yields only the items that
        /// exist.
        /// </summary>
        public static IEnumerable<T> SubSet<T>(this List<T> list, int startIndex, int count)
        {
            int maxIndex = startIndex + count;
            if (maxIndex > list.Count) maxIndex = list.Count;
            for (int i = startIndex; i < maxIndex; i++)
                yield return list[i];
        }

        public delegate bool BinaryPredicate<T>(T first, T second);

        /// <summary>
        /// This method removes duplicates from an ordered Enumerable.
        /// </summary>
        public static IEnumerable<T> RemoveDuplicates<T>(this IEnumerable<T> collection, BinaryPredicate<T> isEqual)
        {

            if (collection == null) throw new ArgumentNullException("collection");
            if (isEqual == null) throw new ArgumentNullException("isEqual");
            T previousItem = default(T); bool isFirst = true;
            foreach (T currentItem in collection)
            {
                if (isFirst || !isEqual(previousItem, currentItem))
                {
                    previousItem = currentItem;
                    yield return currentItem;
                }
                isFirst = false;
            }
        }

        public static Comparison<T> Comparer2Comparison<T>(IComparer<T> comparer)
        {
            return comparer.Compare;
        }

        /// <summary>
        /// Given an item, returns a list of one item.
        /// </summary>
        public static IEnumerable<T> ToEnumerable<T>(this T record)
        {
            yield return record;
        }

        /// <summary>
        /// increment must be positive for the loop to end, and end is included when it is reached.
        /// </summary>
        public static IEnumerable<int> Sequence(int start, int end, int increment)
        {
            for (int val = start; val <= end; val += increment)
            { yield return val; }
        }

        /// <summary>
        /// Sorts and then compacts the list in place. For each run that compares equal, only the
        /// first element after sorting is kept, and the tail is removed. An empty list is left
        /// empty.
        /// </summary>
        public static void InPlaceUnique<T>(this List<T> list, IComparer<T> orderer)
        {
            list.Sort(orderer);
            int uniqueCount = list.Count;
            int writePos = 1;
            if (uniqueCount > 0)
            {
                T prevItem = list[0];
                for (int readPos = 1; readPos < uniqueCount; ++readPos)
                {
                    if (orderer.Compare(list[readPos], prevItem) != 0)
                    {
                        list[writePos++] = list[readPos];
                        prevItem = list[readPos];
                    }
                }
                list.RemoveRange(writePos, uniqueCount - writePos);
            }
        }

        /// <summary>
        /// This method yields unique representatives from an unordered enumerable. The representative is the first instance in the collection.
        /// </summary>
        /// <param name="orderer">Note: Comparison<T> is a delegate, hence is <T>.CompareTo</T> suitable.</param>
        public static IEnumerable<T> Unique<T>(this IEnumerable<T> collection, Comparison<T> orderer)
        {
            foreach (T item in collection.OrderBy(x => x, new Comparison2Comparer<T>(orderer)).RemoveDuplicates(
                (x, y) => orderer(x, y) == 0))
                yield return item;
        }

        /// <summary>
        /// This method yields unique representatives from an unordered enumerable. The representative is the first instance in the collection.
        /// </summary>
        /// <param name="orderer">Note: IComparer<T> is an interface, hence requires the creation of an IComparer instance.</param>
        public static IEnumerable<T> Unique<T>(this IEnumerable<T> collection, IComparer<T> orderer)
        {
            foreach (T item in collection.OrderBy(x => x, orderer).RemoveDuplicates(
                (x, y) => orderer.Compare(x, y) == 0))
                yield return item;
        }

        /// <summary>
        /// This method works on an enumerable interface, hence works with Collection as well as List
        /// </summary>
        public static bool HasElements<T>(this IEnumerable<T> collection)
        {
            using (var iCollection = collection.GetEnumerator())
                return iCollection.MoveNext();
        }

        /// <summary>
        /// This method works on an enumerable interface, hence works with Collection as well as List
        /// </summary>
        public static bool HasMoreThanOneElement<T>(this IEnumerable<T> collection)
        {
            using (var iCollection = collection.GetEnumerator())
                return iCollection.MoveNext() && iCollection.MoveNext();
        }

        /// <summary>
        /// Sorts [first, last) in place with predicate as strict less-than. Each element is shifted
        /// left past larger predecessors until it reaches first.
        /// </summary>
        public static void Insertion_sort<T>(List<T> list, int first, int last, BinaryPredicate<T> predicate)
        {
            int index = first;//This goes through the first loop from 1 to the length of elements -1 .
            /**Set current at first, and standing at current go through all items prior to current.**/
            while (++index < last)
            {
                var current = list[index];
                int swapPosition = index;
                var swap = list[swapPosition - 1];
                while (predicate(current, swap))
                {
                    list[swapPosition] = swap;
                    --swapPosition;

                    // Once the element at first has been moved up one slot, current lands on
                    // first and nothing lies before it to compare.
                    if (first == swapPosition)
                    {
                        break;
                    }

                    swap = list[swapPosition - 1];
                }

                list[swapPosition] = current;
            }

        }

        /// <summary>
        /// Picks the median of the first, middle and last elements as pivot z, then partitions
        /// [first, last) by scanning inward from both ends and swapping out-of-place pairs. The
        /// returned index separates elements ordered no later than z from those ordered no earlier
        /// than z.
        /// </summary>
        private static int QuickPartition<T>(List<T> list, int first, int last, BinaryPredicate<T> predicate)
        {
            T x = list[first];
            T y = list[last - 1];
            T z = list[first + (last - first) / 2];

            if (predicate(z, x))
            {
                if (predicate(x, y)) z = x;
                else if (predicate(z, y)) z = y;

            }
            else if (predicate(y, x)) z = x;
            else if (predicate(y, z)) z = y;
            // The scans pre-increment and pre-decrement, so first starts one before the range and
            // last one past it.
            --first;
            while (true)
            {
                while (predicate(list[++first], z)) { }
                while (predicate(z, list[--last])) { }

                if (first >= last) return first;

                var old = list[first];
                list[first] = list[last];
                list[last] = old;
            }
        }

        public static void nth_element<T>(
            this List<T> list, int first, int nth, int last, IComparer<T> comparer)
        {
            nth_element(list, first, nth, last, (x, y) => comparer.Compare(x, y) < 0);
        }

        public static void nth_element<T>(
            this List<T> list, int first, int nth, int last, Comparison<T> comparer)
        {
            nth_element(list, first, nth, last, (x, y) => comparer(x, y) < 0);
        }

        /// <summary>
        /// Works on the half-open range [first, last). Each partition keeps only the side that
        /// contains nth. Once three or fewer elements remain, insertion sort finishes that small
        /// range. The list is reordered in place.
        /// </summary>
        public static void nth_element<T>(
            this List<T> list, int first, int nth, int last, BinaryPredicate<T> predicate)
        {
            while (last - first > 3)
            {
                int cut = QuickPartition(list, first, last, predicate);
                if (cut <= nth) first = cut;
                else last = cut;
            }
            Insertion_sort(list, first, last, predicate);
        }

        public static Statistics CalcStats(this IEnumerable<float> values)
        {
            return values.Aggregate(new Statistics(), (stats, val) => stats.Accumulate(val));
        }

        public static Statistics CalcStats(this IEnumerable<double> values)
        {
            return values.Aggregate(new Statistics(), (stats, val) => stats.Accumulate(val));
        }

        public static Statistics CalcStats<T>(this IEnumerable<T> values, Func<T, float> func)
        {
            return values.Aggregate(new Statistics(), (stats, val) => stats.Accumulate(func(val)));
        }

        public static Statistics CalcStats<T>(this IEnumerable<T> values, Func<T, double> func)
        {
            return values.Aggregate(new Statistics(), (stats, val) => stats.Accumulate(func(val)));
        }
    }
}
