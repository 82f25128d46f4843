/*
 * Holds running totals of time, space, count and errors together with a tick stamp. Subtracting an
 * earlier snapshot from a later one gives the change between them.
 */
using System;
using System.Linq;

namespace Base.Metrics
{
    public struct RateTally
    {
        public long TimeSum { get; set; }
        public long SpaceSum { get; set; }
        public int Count { get; set; }
        public int ErrorCount { get; set; }
        public int MillisecondTicks { get; set; }

        /// <summary>
        /// Zeroes the totals but stamps MillisecondTicks with Environment.TickCount, so later ticks
        /// minus this stamp give elapsed milliseconds.
        /// </summary>
        public void Clear()
        {
            TimeSum = 0L;
            SpaceSum = 0L;
            Count = 0;
            ErrorCount = 0;
            MillisecondTicks = Environment.TickCount;
        }

        /// <summary>
        /// Subtracts field by field. For example, Count 15 minus 10 gives 5, and ticks 8000 minus
        /// 3000 give 5000 ms between the two snapshots.
        /// </summary>
        public static RateTally operator - (RateTally aMinuend, RateTally aSubtrahend)
        {
            RateTally  temp = 
                new RateTally() 
                { 
                  TimeSum = aMinuend. TimeSum - aSubtrahend. TimeSum,
                  SpaceSum = aMinuend. SpaceSum - aSubtrahend. SpaceSum,
                  Count = aMinuend. Count - aSubtrahend. Count,
                  ErrorCount = aMinuend. ErrorCount - aSubtrahend. ErrorCount,
                  MillisecondTicks = aMinuend. MillisecondTicks - aSubtrahend. MillisecondTicks,
                };

            return(temp);
            

        }
        public override string ToString()
        {
            return string.Format( "TimeSum={0}, SpaceSum={1}, Count={2}, ErrorCount={3}, MillisecondTicks={4} ", TimeSum, SpaceSum, Count, ErrorCount, MillisecondTicks );
        }
    }
}
