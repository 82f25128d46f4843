/*
 * Measures how much a RateCounter changed between two Update calls, in the same way as
 * CountedInterval: it keeps the source, the last sample, and their difference. The sums of times
 * and of spaces, the success and error counts, and the elapsed milliseconds all come from that
 * difference. Averages, rates and percentages are derived from it with integer arithmetic, and
 * each returns 0 when its divisor is zero.
 */
namespace Base.Metrics
{
    public class RateCountedInterval
    {
        private readonly RateCounter _current;
        private RateTally _previous;
        private RateTally _interval;

        public RateCountedInterval(RateCounter aSource)
        {
            _current = aSource;
            // Counters is copied into the struct field, so this baseline does not move when the
            // counter changes later.
            _previous = aSource.Counters;
            _interval.Clear();
        }

        public void Clear()
        {
            _previous = _current.Counters;
            _interval.Clear();
        }

        public void Update()
        {
            RateTally sample = _current.Counters;

            // Subtracting the last sample leaves only the activity since the previous Update or
            // Clear.
            _interval = sample - _previous;

            _previous = sample;
        }

        public override string ToString()
        {
            return string.Format(
                "ElapsedMillisecs={0}, TotalTimes={1}, TotalSpaces={2}, Successes={3}, Errors={4} ",
                this.ElapsedMillisecs,
                this.TotalTimes,
                this.TotalSpaces,
                this.Successes,
                this.Errors);
        }

        public int ElapsedMillisecs
        {
            get { return _interval.MillisecondTicks; }
        }

        public long TotalTimes
        {
            get { return _interval.TimeSum; }
        }

        public long TotalSpaces
        {
            get { return _interval.SpaceSum; }
        }

        public int Successes
        {
            get { return _interval.Count; }
        }

        public int Errors
        {
            get { return _interval.ErrorCount; }
        }

        public int ErrorPercentage
        {
            get
            {
                var sum = (this.Successes + this.Errors);

                // Integer percentage: 3 successes and 1 error give 100 / 4 = 25; 2 errors in 3
                // give 66, not 67.
                return sum > 0 ? (this.Errors * 100) / sum : 0;
            }
        }

        public bool IsEmpty
        {
            get { return _interval.Count + _interval.ErrorCount < 1; }
        }

        public int AvgTime
        {
            // Mean time per success, truncated: a TotalTimes of 1000 over 3 successes gives 333.
            get { return (int) (Successes > 0 ? TotalTimes/Successes : 0); }
        }

        public int AvgSpace
        {
            get { return (int) (Successes > 0 ? TotalSpaces/Successes : 0); }
        }

        public int AvgRate
        {
            // Spaces per time unit: 5000 over 200 gives 25, and any fraction is dropped.
            get { return (int) (TotalTimes > 0 ? TotalSpaces/TotalTimes : 0); }
        }

        public int SpacePerSecond
        {
            // The 1000L keeps the product in long; 5000 spaces over 2500 ms gives 5000 * 1000 /
            // 2500 = 2000 per second.
            get { return (int) (this.ElapsedMillisecs > 0 ? (this.TotalSpaces * 1000L) / this.ElapsedMillisecs : 0); }
        }
    }
}
