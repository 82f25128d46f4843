namespace Base.Metrics {
	/// <summary>
	/// Accumulates time, size, success and error totals in one RateTally field; the Counters getter
	/// hands back that struct by value, so callers get a snapshot copy.
	/// </summary>
	public class RateCounter {

		private RateTally _counters;

		public int StartingFromMillisecondTicks {
			get { return Counters.MillisecondTicks; }
		}
		public long TotalTimes {
			get { return _counters.TimeSum; }
		}
		public long TotalSpaces {
			get { return _counters.SpaceSum; }
		}
		public int Successes {
			get { return _counters.Count; }
		}
		public int Errors {
			get { return _counters.ErrorCount; }
		}
		public bool IsEmpty {
			// Counts errors too, so a counter holding only failures is not empty.
			get { return (_counters.Count+_counters.ErrorCount)<1; }
		}
		public RateTally Counters {
			get { return _counters; }
		}
		public RateCounter() {
			_counters.Clear();
		}
		public void Clear() {
			_counters.Clear();
		}
		public void Add(long aSampleTime, long aSampleSpace) {
			// No lock needed if counters are only incremented
			// because race conditions do not really bother us.
			// We assume that the reading thread does not change these.
			_counters.TimeSum += aSampleTime;
			_counters.SpaceSum += aSampleSpace;
			// Each call records one success; errors are counted apart by AddError.
			_counters.Count ++;
		}
		public void AddError() {
			_counters.ErrorCount++;
		}
	}
}
