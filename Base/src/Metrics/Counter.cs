/*
 * Accumulates running totals in one Tally. Add adds a value to the sum and counts one success,
 * AddError counts one failure, and Clear zeroes everything and stamps the current UTC time. Sample
 * hands out a copy of the Tally, which CountedInterval subtracts from a later copy to get
 * per-interval figures.
 */
using System;

namespace Base.Metrics
{
    public class Counter
    {
        /// <summary>
        /// captured values
        /// </summary>
        private Tally _counters;

        public DateTime StartingFromTime
        {
            // Ticks is stamped only by Clear and the constructor, so this is the time of the last
            // reset, taken from UtcNow but built with Kind Unspecified.
            get { return new DateTime(Sample.Ticks); }
        }

        public long Sum
        {
            get { return _counters.Sum; }
        }

        public int Successes
        {
            get { return _counters.Count; }
        }

        public int Errors
        {
            get { return _counters.ErrorCount; }
        }

        public bool IsEmpty
        {
            get { return _counters.Count + _counters.ErrorCount < 1; }
        }

        public Tally Sample
        {
            get { return _counters; }
        }

        public long Average
        {
            get { return _counters.Average; }
        }

        public Counter()
        {
            // Stamps the start time; without it Ticks would stay zero.
            _counters.Clear();
        }

        public void Add(long aValue)
        {
            // Add changes only Sum and Count; the start time stays as set by the last Clear.
            _counters.Sum += aValue;
            _counters.Count++;
        }

        public void Clear()
        {
            _counters.Clear();
        }

        public void AddError()
        {
            _counters.ErrorCount++;
        }

        public override string ToString()
        {
            return string.Format("Sum={0}, Successes={1}, Errors={2} ", Sum, Successes, Errors);
        }

    }
}
