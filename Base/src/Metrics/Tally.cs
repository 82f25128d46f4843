/*
 * A value type holding a sum, a success count, an error count and a start timestamp in DateTime
 * ticks. Because it is a struct, every assignment copies it, and the minus operator gives
 * field-wise differences. Counter and CountedInterval use these copies and differences to report
 * totals for an interval.
 */
using System;

namespace Base.Metrics
{
    public struct Tally
    {
        /// <summary>
        /// DateTime ticks per millisecond; dividing a tick difference by it gives milliseconds, for
        /// example 25,000 ticks is 2 ms.
        /// </summary>
        public const int TicksPerMillisecond = 10000;

        //
        // the accumulated value, the count of successes, the count of errors, and the starting time
        //
        public long Sum { get; set; }
        public int Count { get; set; }
        public int ErrorCount { get; set; }
        public long Ticks { get; set; }

        public long Average
        {
            // Integer mean, 0 when there are no successes: a Sum of 7 over 2 gives 3.
            get { return Count >= 1 ? Sum / Count : 0; }
        }

        public void Clear()
        {
            Sum = 0;
            Count = 0;
            ErrorCount = 0;
            // Clear also restarts the timestamp, using UTC ticks.
            Ticks = DateTime.UtcNow.Ticks;
        }

        public static Tally operator -(Tally aMinuend, Tally aSubtrahend)
        {
            Tally difference = new Tally();

            difference.Sum = aMinuend.Sum - aSubtrahend.Sum;
            difference.Count = aMinuend.Count - aSubtrahend.Count;
            difference.ErrorCount = aMinuend.ErrorCount - aSubtrahend.ErrorCount;
            // Ticks are subtracted like the counts, so the result holds the gap between the two
            // timestamps.
            difference.Ticks = aMinuend.Ticks - aSubtrahend.Ticks;

            return difference;
        }

        public override string ToString()
        {
            return string.Format("Sum={0}, Count={1}, ErrorCount={2}, Ticks={3} ", Sum, Count, ErrorCount, Ticks);
        }

    }
}
