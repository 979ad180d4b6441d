/*
 * Adorner that draws a vertical playback line over its element. The line's x position comes from
 * three dependency properties. Each is marked AffectsRender, so any change to one triggers a
 * redraw. The element is also redrawn when the messenger reports a deleted channel. The line spans
 * the adorned element's desired height.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;

using EVADE.Messaging;
using EVADE.Model;

using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace EVADE.Views
{
    public class PlaybackLineAdorner : Adorner
    {
        /// <summary>
        /// Taken from the Ioc container in the constructor, where this instance registers for
        /// channel notifications.
        /// </summary>
        private IMessenger messenger;

        public PlaybackLineAdorner(UIElement adornedElement) :
        base(adornedElement)
        {
            messenger = Ioc.Default.GetService<IMessenger>();

            messenger.Register<PlaybackLineAdorner, NotificationMessage<Channel>>(this, (r, m) => r.HandleMessage(m));
        }

        private void HandleMessage(NotificationMessage<Channel> message)
        {
            // All other channel notifications are ignored.
            if (message.Notification == Messages.ChannelDeleted)
            {
                InvalidateVisual();
            }
        }

        public double TotalSeconds
        {
            get => (double)GetValue(TotalSecondsProperty);
            set => SetValue(TotalSecondsProperty, value);
        }

        public static readonly DependencyProperty TotalSecondsProperty =
            DependencyProperty.Register("TotalSeconds", typeof(double), typeof(PlaybackLineAdorner),
              new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Horizontal units per second. The default is 1, so with no binding one second maps to one
        /// unit.
        /// </summary>
        public double Zoom
        {
            get => (double)GetValue(ZoomProperty);
            set => SetValue(ZoomProperty, value);
        }

        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(double), typeof(PlaybackLineAdorner),
              new FrameworkPropertyMetadata((double)1, FrameworkPropertyMetadataOptions.AffectsRender));

        public double ZeroSeconds
        {
            get => (double)GetValue(ZeroSecondsProperty);
            set => SetValue(ZeroSecondsProperty, value);
        }

        public static readonly DependencyProperty ZeroSecondsProperty =
            DependencyProperty.Register("ZeroSeconds", typeof(double), typeof(PlaybackLineAdorner),
              new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsRender));

        protected override void OnRender(DrawingContext drawingContext)
        {
            SolidColorBrush brush;
            try
            {
                // FindResource throws when the key cannot be found, so the catch supplies a green
                // brush instead.
                brush = (SolidColorBrush)FindResource("PlaybackLineBrush");

            }
            catch (Exception)
            {
                brush = new SolidColorBrush(Colors.Green);
            }
            Pen pen= new Pen(brush, 1);
            // Freezing the pen makes it unmodifiable, which lets WPF skip change tracking for it.
            pen.Freeze();
            // Seconds are turned into an x offset from the zero point. For example, TotalSeconds
            // 12, ZeroSeconds 2 and Zoom 50 give x = 500. A TotalSeconds below ZeroSeconds gives a
            // negative x, left of the element's origin.
            var position = (TotalSeconds - ZeroSeconds) * Zoom;
            var start = new Point(position,0);
            var end = new Point(position,AdornedElement.DesiredSize.Height);
            drawingContext.DrawLine(pen, start, end);
        }
    }
}
