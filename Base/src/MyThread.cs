using System;
using System.Collections.Generic;
using System.Threading;

namespace Base
{
	/// <summary>
	/// A thread with a message queue: ThreadStarted runs first on the thread, then every posted
	/// message goes to OnThreadMessage (or to its target receiver) in order, and ThreadStopping
	/// runs last on the thread. StopThread may also be called from the thread itself.
	/// </summary>
	public abstract class MyThread : IMessageReceiver
	{
		protected volatile bool m_running;
		protected ILogger m_logger;
		private Thread m_thread;
		private Queue<ThreadMessage> m_queue = new Queue<ThreadMessage>();

		public MyThread() : this(null)
		{
		}

		public MyThread(ILogger logger)
		{
			m_logger = logger ?? Logger.GetLogger();
		}

		public void StartThread(string name)
		{
			lock (m_queue)
			{
				if (m_running)
				{
					return;
				}
				m_running = true;
				m_queue.Clear();
				m_thread = new Thread(Run);
				m_thread.Name = name;
				m_thread.IsBackground = true;
				m_thread.Start();
			}
		}

		public void StopThread(int timeoutMs)
		{
			Thread thread;
			lock (m_queue)
			{
				m_running = false;
				Monitor.PulseAll(m_queue);
				thread = m_thread;
			}
			if (thread != null && thread != Thread.CurrentThread)
			{
				thread.Join(timeoutMs);
			}
		}

		public bool isRunning()
		{
			return m_running;
		}

		public virtual void PostThreadMessage(ThreadMessage tmsg)
		{
			lock (m_queue)
			{
				m_queue.Enqueue(tmsg);
				Monitor.Pulse(m_queue);
			}
		}

		public virtual void OnThreadMessage(ThreadMessage tmsg)
		{
		}

		protected virtual void ThreadStarted()
		{
		}

		protected virtual void ThreadStopping()
		{
		}

		private void Run()
		{
			Dispatch(null);
			while (true)
			{
				ThreadMessage tmsg;
				lock (m_queue)
				{
					while (m_running && m_thread == Thread.CurrentThread && m_queue.Count == 0)
					{
						Monitor.Wait(m_queue);
					}
					if (!m_running || m_thread != Thread.CurrentThread)
					{
						break;
					}
					tmsg = m_queue.Dequeue();
				}
				Dispatch(tmsg);
			}
			ThreadStopping();
		}

		// null runs ThreadStarted
		private void Dispatch(ThreadMessage tmsg)
		{
			try
			{
				IMessageReceiver receiver = tmsg == null ? null : tmsg.target as IMessageReceiver;
				if (tmsg == null)
				{
					ThreadStarted();
				}
				else if (receiver != null && receiver != this)
				{
					receiver.OnThreadMessage(tmsg);
				}
				else
				{
					OnThreadMessage(tmsg);
				}
			}
			catch (Exception ex)
			{
				Logger.e(LogCategory.General, ex);
			}
		}
	}
}
