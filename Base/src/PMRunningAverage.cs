/*
 * Keeps a window of the latest float samples with a running sum, and logs their average at PERF
 * severity after every reportPeriod additions.
 */
using System.Collections.Generic;

namespace Base
{
  class PMRunningAverage
  {
    public PMRunningAverage(string title, int samples, int reportPeriod)
    {
      m_title = title;
      m_samples = samples;
      m_reportPeriod = reportPeriod;
      m_circularQueue = new Queue<float>(samples);
      m_runningTotal = 0;
      m_collectionPeriod = 0;
    }

    public void AddSample(float sample)
    {
      float average;

      lock (m_circularQueue)
      {
        // When the window is full, the oldest sample is dropped and subtracted so the total
        // matches the queue.
        if (m_circularQueue.Count == m_samples)
        {
          float lastValue = m_circularQueue.Dequeue();
          m_runningTotal -= lastValue;
        }

        m_circularQueue.Enqueue(sample);
        m_runningTotal += sample;
        m_collectionPeriod += 1;

        if (m_collectionPeriod == m_reportPeriod)
        {
          // Divides by the window size rather than the count held, so before the window fills the
          // average reads low: two samples of 10 with samples=4 give 5.
          average = m_runningTotal / m_samples;

          Logger.Log(LogSeverity.PERF, LogCategory.General,
              m_title + ": " + average.ToString());

          m_collectionPeriod = 0;
        }
      }
    }

    private readonly string m_title;
    private readonly int m_samples;
    private readonly int m_reportPeriod;
    private readonly Queue<float> m_circularQueue;
    private float m_runningTotal;
    private int m_collectionPeriod;
  }
}
