using System.Collections;
using System.Collections.Generic;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// Class for sorting peak object comparator. Peaks will be sorted base on the COMPAREBYMODE enumeratino and isAscending.
    /// </summary>
    public class PeakComparator : IComparer,IComparer<Peak>
    {
        /// <summary>
        /// Set once in the constructor, so one instance always sorts the same way.
        /// </summary>
        private COMPAREBYMODE compareByMode;
        private bool isAscending;

        public enum COMPAREBYMODE
        {
            COMPARE_BY_MASS,
            COMPARE_BY_INTENSITY,
            COMPARE_BY_RETENTION_TIME,
            COMPARE_BY_PEAK_ID,
        };

        /// <summary>
        /// Contructor for the PeakComparator class. Compare will compare by mass and in ascending order as default behavior
        /// </summary>
        public PeakComparator()
            :this(COMPAREBYMODE.COMPARE_BY_MASS,true)
        { 
        
        }

        /// <summary>
        /// Contructor for the PeakComparator class.
        /// </summary>
        /// <param name="compareBy"> base on the mode specified to sort peak</param>
        /// <param name="isAscending">true if sorting by ascecenting otherwise descending order.</param>
        public PeakComparator(COMPAREBYMODE compareBy,bool isAscending)
        {
            // The default constructor passes COMPARE_BY_MASS and true here.
            this.compareByMode = compareBy;
            this.isAscending = isAscending;
        }

        /// <summary>
        /// Compare two Peak object base on the COMPAREBYMODE and isAscending specified in the constructor.
        /// If parameters are not Peak object, -1 will be return.
        /// </summary>
        /// <param name="x">Peak object expected.</param>
        /// <param name="y">Peak object to compare to.</param>
        /// <returns>return the result of compare base on the compareByMode and isAscending.</returns>
        public int Compare(object x, object y)
        {
            if (x is Peak && y is Peak)
            {
                return Compare(x as Peak, y as Peak);
            }
            // Any pair that is not two Peaks returns -1 whatever the order of the arguments, so
            // sorting a mixed list gives inconsistent results and Array.Sort may throw.
            return -1;
        }


        /// <summary>
        /// Compare two Peak object m1 and m2.
        /// </summary>
        /// <param name="m1">Peak to compare</param>
        /// <param name="m2">Peak to compare to</param>
        /// <returns>the result of compare base on the compareByMode and isAscending.</returns>
        public int Compare(Peak m1,Peak m2)
        {
            int result;
            switch (this.compareByMode)
            {
                case COMPAREBYMODE.COMPARE_BY_INTENSITY: result = Peak.IntensityComparator.Compare(m1, m2); break;
                case COMPAREBYMODE.COMPARE_BY_PEAK_ID: result = Peak.IndexComparator.Compare(m1, m2); break;
                case COMPAREBYMODE.COMPARE_BY_RETENTION_TIME: result = Peak.RetentionTimeComparator.Compare(m1, m2); break;
                // Any mode value not listed, including an out-of-range cast, falls back to
                // comparing by mass.
                default:
                    //by defualt otherwise compare by mass
                    result = Peak.MassComparator.Compare(m1, m2);
                    break;
            }
            // Negating flips the order for descending sorts, but if a comparer returns
            // int.MinValue the negation overflows and stays int.MinValue, so only comparers that
            // return -1, 0 or 1 reverse correctly.
            return this.isAscending ? result : -result;
        }
        
    }
}
