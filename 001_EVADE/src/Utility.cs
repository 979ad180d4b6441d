/*
 * Runs an action on the WPF UI thread: it is queued asynchronously through the dispatcher when
 * called from another thread, and otherwise runs inline, including when there is no current
 * Application.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace EVADE
{
    public static class Utility
    {
        public static void DispatchIfNecessary(Action action)
        {
            bool needsInvoke = Application.Current != null && !Application.Current.Dispatcher.CheckAccess();
            if (needsInvoke)
            {
                Application.Current.Dispatcher.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

    }
}
