/*
 * Runs an action on the WPF UI thread after a delay. Each call to Defer restarts the wait, so a
 * burst of calls ends in a single run.
 */
using System;
using System.Threading;
using System.Windows;

namespace WindowsFirewallControl.Utils
{
    public class DeferredAction : IDisposable
    {
        private Timer m_Timer;

        public static DeferredAction Create(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            return new DeferredAction(action);
        }

        private DeferredAction(Action action)
        {
            // A timer built without a due time stays idle until Defer is called. Its callback runs
            // on the thread pool and blocks on Dispatcher.Invoke until the action finishes on the
            // UI thread.
            m_Timer = new Timer(c => Application.Current.Dispatcher.Invoke(action));
        }

        /// <summary>
        /// Calling this after Dispose fails, because the timer field is then null.
        /// </summary>
        public void Defer(TimeSpan delay)
        {
            // An infinite period means the action fires once, not repeatedly.
            m_Timer.Change(delay, Timeout.InfiniteTimeSpan);
        }

        public void Dispose()
        {
			if (m_Timer != null)
			{
				m_Timer.Dispose();
				m_Timer = null;
			}
		}
    }
}
