/*
 * A ribbon button that keeps running its command while the left mouse button is held down. A press
 * runs the command at once, and then a dispatcher timer waits Delay milliseconds before repeating
 * every Interval milliseconds. Releasing the button or leaving it stops the timer. Delay and
 * Interval default from the system keyboard repeat settings.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Input;
using System.Windows;
using System.Windows.Threading;

namespace EVADE.Views
{
    public class RibbonRepeatButton : RibbonButton
    {
        public static readonly DependencyProperty DelayProperty = DependencyProperty.Register(nameof(Delay), typeof(int), typeof(RibbonRepeatButton));
        public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register(nameof(Interval), typeof(int), typeof(RibbonRepeatButton));
        private MouseButtonEventArgs mouseEventArgs;
        private DispatcherTimer timer;

        public RibbonRepeatButton()
        {
            // KeyboardDelay runs from 0 to 3, so this gives 250 ms up to 1000 ms before the first
            // repeat.
            Delay = (SystemParameters.KeyboardDelay + 1) * 250;
            // SystemParameters.KeyboardSpeed runs from 0, about 2.5 repeats a second, to 31, about
            // 30, so 0 gives 400 ms and 31 gives 33 ms.
            Interval = 400 - SystemParameters.KeyboardSpeed * 367 / 31;
            timer = new DispatcherTimer();
            timer.Tick += timer_Tick;
        }

        [Bindable(true), Category("Behavior")]
        public int Delay
        {
            get { return (int)GetValue(DelayProperty); }
            set { SetValue(DelayProperty, value); }
        }

        [Bindable(true), Category("Behavior")]
        public int Interval
        {
            get { return (int)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }

        protected override void OnMouseLeave(MouseEventArgs e)

        {
            timer.Stop();
            base.OnMouseLeave(e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            mouseEventArgs = e;
            // Stopping first leaves the timer disabled, so the tick below schedules the initial
            // Delay rather than the Interval.
            timer.Stop();
            timer_Tick(null, EventArgs.Empty);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            timer.Stop();
            base.OnMouseLeftButtonUp(e);
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }

            // A disabled timer marks the direct call from a press, so the first wait uses Delay
            // and every later tick uses Interval. With defaults of 0 and 31, the command runs at 0
            // ms, 250 ms, 283 ms and so on.
            if (timer.IsEnabled)
            {
                timer.Interval = TimeSpan.FromMilliseconds(Interval);
            }
            else
            {
                timer.Interval = TimeSpan.FromMilliseconds(Delay);
            }

            timer.Start();
        }
    }
}
