/*
 * Measures how much a Counter changed between two Update calls. It keeps the source counter, the
 * sample taken at the last Update or Clear, and the difference between the two. Every read
 * property reports that difference, not the counter's running totals. Until the first Update the
 * interval is cleared, so the counts read zero.
 */
namespace Base.Metrics
{
    public class CountedInterval
    {
        private Counter _current;
        private Tally _previous;
        private Tally _interval;

        public int ElapsedMillisecs
        {
            // Ticks are 100-ns units.
            get { return (int) (_interval.Ticks / Tally.TicksPerMillisecond); }
        }

        public long Sum
        {
            get { return _interval.Sum; }
        }

        public int Successes
        {
            get { return _interval.Count; }
        }

        public int Errors
        {
            get { return _interval.ErrorCount; }
        }

        public bool IsEmpty
        {
            get { return _interval.Count + _interval.ErrorCount < 1; }
        }

        public int Avg
        {
            // Integer division truncates: a Sum of 250 over 3 successes gives 83.
            get { return (int) (Successes > 0 ? Sum/Successes : 0); }
        }

        public CountedInterval(Counter aSource)
        { 
            _current = aSource;
            // Sample returns the Tally struct by value, so this baseline is a snapshot that later
            // Add calls on the counter do not change.
            _previous = aSource.Sample;
            _interval.Clear();
        }

        public void Clear()
        {
            // Restarts measurement from the counter's present totals, so the next Update covers
            // only what is added after this call.
            _previous = _current.Sample;
            _interval.Clear();
        }

        public void Update()
        {
            Tally sample = _current.Sample;

            // Tally subtraction works field by field, so a counter holding Count 10 against a
            // baseline of 7 gives 3 successes for the interval.
            _interval = sample - _previous;

            // The new sample becomes the baseline, so consecutive Updates cover intervals that do
            // not overlap.
            _previous = sample;
        }

        public override string ToString()
        {
            return string.Format(
                    "ElapsedMillisecs={0}, Sum={1}, Successes={2}, Errors={3} ",
                    this.ElapsedMillisecs,
                    this.Sum,
                    this.Successes,
                    this.Errors);
        }

    }
}
