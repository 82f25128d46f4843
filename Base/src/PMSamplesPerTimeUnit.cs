/*
 * Counts events from any thread and, on each timer tick, logs the count as a per-second rate and
 * resets it.
 */
using System;
using System.Threading;

namespace Base
{
	public class PMSamplesPerTimeUnit : IDisposable
	{	
		private readonly string m_title;
		private int m_samples;
		private readonly int m_intervalinMSec;
		private Timer m_timer;

		public PMSamplesPerTimeUnit(string title, int intervalInMSec)
		{
			m_title = title;
			m_samples = 0;
			m_intervalinMSec = intervalInMSec;
			m_timer = new Timer(state => { onTimer(); }, null, intervalInMSec, intervalInMSec);
		}

		private void close()
		{
			if (m_timer != null)
			{
				m_timer.Dispose();
				m_timer = null;
			}
		}

		public void increment()
		{
			Interlocked.Increment(ref m_samples);
		}

		private void onTimer()
		{
			// Exchange reads and zeroes the count atomically, so increments between ticks aren't
			// lost; 50 samples over 500 ms logs 100.
			double num = (double)Interlocked.Exchange(ref m_samples, 0) * 1000.0 / (double)m_intervalinMSec;
			Logger.Log(LogSeverity.PERF, LogCategory.General, m_title + ": " + num);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		~PMSamplesPerTimeUnit()
		{
			DisposeUtils.LogUndisposed(this);
			Dispose(false);
		}
		
		/// <summary>
		/// Only an explicit Dispose stops the timer; the finalizer path just logs that disposal was
		/// skipped.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
				close();
		}
	}
}
