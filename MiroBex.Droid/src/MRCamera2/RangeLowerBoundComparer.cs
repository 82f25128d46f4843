using System;
using System.Collections.Generic;
using Android.Util;
using Range = Android.Util.Range;

namespace MiroBex.Droid.MRCamera2
{
    /**
     * Equality comparer based on the lower bound of the range.
     */
    public class RangeLowerBoundComparer : IEqualityComparer<Range>
    {
        /// <summary>
        /// Two ranges with the same lower bound count as equal whatever their upper bounds, so
        /// removing duplicates keeps one range per lower bound.
        /// </summary>
        public bool Equals(Range x, Range y)
        {
            return (int)x.Lower == (int)y.Lower;
        }

        public int GetHashCode(Range obj)
        {
            // Hash consistent with Equals, using only the lower bound.
            return (int)obj.Lower;
        }
    }
}
