/*
 * Code-behind for a segment view in which each segment is drawn as a Border. The border's mouse
 * handlers highlight it on hover, select it and drag it along the time axis. Context actions for
 * the segment and its channel are passed on through the messenger. Selection takes two steps:
 * releasing the mouse over a border records it as selected and broadcasts SegmentSelected, and
 * only a border that is already selected moves on a later press-and-drag. The selected border is
 * held in a static field, so it is shared by every instance and cleared by a ClearSelectedSegment
 * notification.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EVADE.ViewModel;
using EVADE.Messaging;
using EVADE.Model;
using MvvmValidation;

namespace EVADE.Views
{
    /// <summary>
    /// Interaction logic for SegmentViewer.xaml
    /// </summary>
    public partial class SegmentViewer : UserControl
    {
        /// <summary>
        /// Pixels per second on the time axis; the drag code divides pixel distances by it to get
        /// seconds. Unlike the other two properties here, it does not force a re-render when it
        /// changes.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register(
            "Zoom", typeof(double), typeof(SegmentViewer), new PropertyMetadata(1.0));
        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public static readonly DependencyProperty TotalSecondsProperty =
            DependencyProperty.Register("TotalSeconds",
                typeof(double),
                typeof(SegmentViewer),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public double TotalSeconds
        {
            get { return (double)GetValue(TotalSecondsProperty); }
            set { SetValue(TotalSecondsProperty, value); }
        }

        public static readonly DependencyProperty ZeroTimeSecondsProperty =
            DependencyProperty.Register("ZeroTimeSeconds",
                typeof(double),
                typeof(SegmentViewer),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public double ZeroTimeSeconds
        {
            get { return (double)GetValue(ZeroTimeSecondsProperty); }
            set { SetValue(ZeroTimeSecondsProperty, value); }
        }


        /// <summary>
        /// Resolved from the default service provider on every access rather than cached.
        /// </summary>
        public IMessenger Messenger
        {
            get
            {
                return Ioc.Default.GetService<IMessenger>();
            }
        }

        /// <summary>
        /// Static, so one selected border is shared across all SegmentViewer instances; null means
        /// nothing is selected.
        /// </summary>
        private static Border _selectedElement;
        private bool _dragging;
        /// <summary>
        /// Where inside the border the pointer was pressed, so that while dragging the border's
        /// left edge, not its grab point, follows the pointer.
        /// </summary>
        private Point _initMousePositionInBorder;

        public SegmentViewer()
        {
            InitializeComponent();

            Messenger.Register<SegmentViewer, NotificationMessage>(this, (r, m) =>
            {
                r.HandleMessage(m);
            });
        }

        private void HandleMessage(NotificationMessage message)
        {
            // Only ClearSelectedSegment is acted on; every other notification is ignored.
            if(message.Notification == Messages.ClearSelectedSegment)
            {
                _selectedElement = null;
            }
        }

        private void Border_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The segment comes from the element actually under the pointer, which can be a child
            // of the border; when that context is not a VideoSegment the border counts as valid.
            var segment = (e.OriginalSource as FrameworkElement)?.DataContext as VideoSegment;
            bool isValid = true;
            if(segment != null)
            {
                isValid = segment.IsValid;
            }

            // Neither the selected border nor an invalid segment is repainted, so their current
            // background is left as it is.
            if(sender != _selectedElement && isValid)
                (sender as Border).Background = (Brush)FindResource("AccentColorBrush4");
        }
        private void Border_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var segment = (e.OriginalSource as FrameworkElement)?.DataContext as VideoSegment;
            bool isValid = true;
            if(segment != null)
            {
                isValid = segment.IsValid;
            }
            if (sender != _selectedElement && isValid )
                (sender as Border).Background = (Brush)FindResource("SegmentColorBrush");
        }
        private void Border_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                Border border = (Border)sender;
                // Capturing the mouse keeps move and up events coming to this border even when the
                // pointer leaves it during a fast drag.
                border.CaptureMouse();

                _dragging = true;
                _initMousePositionInBorder = e.GetPosition(border);
            }
        }

        private void Border_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            (sender as Border).ReleaseMouseCapture();
            _dragging = false;

            //send message informing the VideoEditor which segment is selected
            var segment = (e.OriginalSource as FrameworkElement)?.DataContext as Segment;
            // The segment is null when the element under the pointer is not bound to a Segment,
            // and the message is sent anyway.
            Messenger.Send(new NotificationMessage<Segment>(segment, Messages.SegmentSelected));

            // Selection is recorded only on release, so the first click on a border selects it and
            // a second press is needed to drag it.
            _selectedElement = sender as Border;
        }

        private void Border_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (sender == _selectedElement)
            {
                this.Cursor = System.Windows.Input.Cursors.ScrollWE;
                if (_dragging)
                {
                    Segment segment = (Segment)((Border)sender).DataContext;

                    Point newMousePosition = e.GetPosition(this);
                    // Example: with the pointer at 250 px in this viewer, a grab point 30 px into
                    // the border and Zoom 2, the Offset becomes (250 − 30) / 2 = 110 seconds.
                    TimeSpan newOffset = TimeSpan.FromSeconds((newMousePosition.X - _initMousePositionInBorder.X) / Zoom);
                    segment.Offset = newOffset;
                }
            }
            else
            {
                this.Cursor = System.Windows.Input.Cursors.Hand;
            }
        }

        /// <summary>
        /// Also runs when capture is taken away by something else, ending the drag so later moves
        /// do not shift the segment.
        /// </summary>
        private void Border_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Border border = (Border)sender;
            border.ReleaseMouseCapture();

            _dragging = false;
        }

        private void editChannel_Click(object sender, RoutedEventArgs e)
        {
            var channel = (((FrameworkElement)sender)?.DataContext as Segment)?.Channel;

            Messenger.Send(new NotificationMessage<Channel>(channel, Messages.OpenChannelEditor));
        }

        private void addFile_Click(object sender, RoutedEventArgs e)
        {
            var channel = (((FrameworkElement)sender).DataContext as Segment)?.Channel;

            var projectEditor = Ioc.Default.GetService<ProjectEditorViewModel>();
            // Unlike the other actions, adding goes straight to the view model instead of through
            // the messenger.
            projectEditor.AddSegment(channel);
        }

        private void removeSegment_Click(object sender, RoutedEventArgs e)
        {
            var message = new DialogParameters()
            {
                Title = "Delete Segment?",
                Message = "Are you sure you want to delete this segment?"
            };

            // Deletion happens only inside the callback, so whatever handles Confirm decides
            // whether and when the segment is removed.
            Messenger.Send(new NotificationMessageWithCallback<DialogParameters>(message, Messages.Confirm, () =>
            {
                var segment = ((FrameworkElement)sender)?.DataContext as Segment;
                segment?.Channel.Segments.Remove(segment);
                // A null segment is sent afterwards so listeners drop the selection of the removed
                // segment.
                Messenger.Send(new NotificationMessage<Segment>(null, Messages.SegmentSelected));
            }));
        }

        private void deleteChannel_Click(object sender, RoutedEventArgs e)
        {
            var channel = (((FrameworkElement)sender)?.DataContext as Segment)?.Channel;

            Messenger.Send(new NotificationMessage<Channel>(channel, Messages.DeleteChannel));
        }
    }
}
