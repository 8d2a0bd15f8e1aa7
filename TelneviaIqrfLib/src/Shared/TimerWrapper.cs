using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Telnevia.Iqrf.Lib.Shared
{
	/// <summary>
	/// Arguments of one tick; Pause turns true when the timer is suspended while the tick runs.
	/// </summary>
	internal class TimerWrapperEventArgs : EventArgs
	{
		public bool Pause { get; set; }
	}

	/// <summary>
	/// Ticks once an interval, never two at a time, and keeps the time of the last tick in a file,
	/// so that the interval counts from it across restarts.
	/// </summary>
	internal class TimerWrapper
	{
		public event TimerWrapperElapsedDelegate TimerElapsedEvent;

		private readonly TimeSpan m_Interval;
		private readonly string m_TimeStampFilePath;
		private readonly Timer m_Timer;
		private readonly object m_TickLock = new object();
		private volatile bool m_Running;
		private TimerWrapperEventArgs m_CurrentArgs;
		private DateTime m_LastSaveTime;

		public TimerWrapper(TimeSpan interval, string timeStampFilePath)
		{
			m_Interval = interval;
			m_TimeStampFilePath = timeStampFilePath;
			m_LastSaveTime = File.Exists(timeStampFilePath)
				? DateTime.Parse(File.ReadAllText(timeStampFilePath), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
				: DateTime.MinValue;
			m_Timer = new Timer(Tick);
		}

		public DateTime GetLastSaveTime()
		{
			return m_LastSaveTime;
		}

		/// <summary>
		/// The first tick comes one interval after the last saved one, at once if that is past.
		/// </summary>
		public void Start()
		{
			m_Running = true;
			var dueTime = m_LastSaveTime + m_Interval - DateTime.Now;
			m_Timer.Change(dueTime < TimeSpan.Zero ? TimeSpan.Zero : dueTime, m_Interval);
		}

		public void Suspend()
		{
			m_Running = false;
			m_Timer.Change(Timeout.Infinite, Timeout.Infinite);
			var args = m_CurrentArgs;
			if (args != null)
				args.Pause = true;
		}

		private void Tick(object state)
		{
			if (!m_Running || !Monitor.TryEnter(m_TickLock))
				return;
			try {
				m_LastSaveTime = DateTime.Now;
				File.WriteAllText(m_TimeStampFilePath, m_LastSaveTime.ToString("o", CultureInfo.InvariantCulture));
				m_CurrentArgs = new TimerWrapperEventArgs();
				TimerElapsedEvent?.Invoke(m_CurrentArgs);
			}
			finally {
				m_CurrentArgs = null;
				Monitor.Exit(m_TickLock);
			}
		}
	}
}
