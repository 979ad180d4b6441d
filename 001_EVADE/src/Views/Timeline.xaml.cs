/*
 * Draws a time ruler with a playback cursor, and lets the user scrub playback by pressing and
 * dragging on it. Seconds map to pixels as (time − ZeroSeconds) × Zoom. OnRender picks a tick
 * interval from Zoom and then draws minor, medium and major ticks, time labels at every tenth tick
 * and a triangle at CurrentTime. Mouse input runs the inverse mapping, writes the result to the
 * playback view model and pauses playback. Changes to the playback's ElapsedTime make the control
 * broadcast the cursor's pixel position, and LeftMarginZoomConverter places segments on the same
 * pixel scale.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;
using EVADE.ViewModel;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace EVADE.Views
{
    /// <summary>
    /// Interaction logic for Timeline.xaml
    /// </summary>
    public partial class Timeline : UserControl
    {
        //Reference: https://stackoverflow.com/questions/28001440/how-to-create-timeline-in-wpf
        public IMessenger Messenger
        {
            get
            {
                return Ioc.Default.GetService<IMessenger>();
            }
        }

        /// <summary>
        /// Pixels per second: every position on the ruler and the cursor is seconds multiplied by
        /// this. AffectsRender on this and the other time properties makes any change redraw the
        /// ruler.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom",
                typeof(double),
                typeof(Timeline),
                new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public static readonly DependencyProperty TotalSecondsProperty =
            DependencyProperty.Register("TotalSeconds", 
                typeof(double), 
                typeof(Timeline),
                new FrameworkPropertyMetadata(
                    0.0,
                    FrameworkPropertyMetadataOptions.AffectsRender));
        public double TotalSeconds
        {
            get { return (double)GetValue(TotalSecondsProperty); }
            set { SetValue(TotalSecondsProperty, value); }
        }

        /// <summary>
        /// The time shown at the ruler's left edge (x = 0); labels add it back and cursor positions
        /// subtract it.
        /// </summary>
        public static readonly DependencyProperty ZeroSecondsProperty =
            DependencyProperty.Register("ZeroSeconds",
                typeof(double),
                typeof(Timeline),
                new FrameworkPropertyMetadata(
                    0.0,
                    FrameworkPropertyMetadataOptions.AffectsRender));
        public double ZeroSeconds
        {
            get { return (double)GetValue(ZeroSecondsProperty); }
            set { SetValue(ZeroSecondsProperty, value); }
        }

        public static readonly DependencyProperty CurrentTimeProperty =
            DependencyProperty.Register("CurrentTime",
                typeof(double),
                typeof(Timeline),
                new FrameworkPropertyMetadata(
                    0.0,
                    FrameworkPropertyMetadataOptions.AffectsRender));
        public double CurrentTime
        {
            get { return (double)GetValue(CurrentTimeProperty); }
            set { SetValue(CurrentTimeProperty, value); }
        }

        /// <summary>
        /// Pixel distance between neighbouring ticks, recomputed from the interval and Zoom at the
        /// start of every render.
        /// </summary>
        private double _tickmarkIntervalInPixels;
        private double _tickmarkIntervalInSeconds = 10.0;
        /// <summary>
        /// Every tenth tick is a major, labelled tick, and every fifth is a medium one.
        /// </summary>
        private const int LABEL_TICK_INTERVAL = 10;
        private bool dragging;

        /// <summary>
        /// Looked up from the service provider on each access; SetTime writes each seek through it.
        /// </summary>
        public PlaybackViewModel PlaybackViewModel
        {
            get 
            { 
                return Ioc.Default.GetService<PlaybackViewModel>(); 
            }
        }
        
        #region Constructor and message handler
        public Timeline()
        {
            InitializeComponent();
            this.Cursor = Cursors.Hand;
            this.Background = new SolidColorBrush(Colors.Transparent);

            var locator = new ViewModelLocator();
            // The subscription uses the playback view model exposed by a new ViewModelLocator, not
            // the lookup in the PlaybackViewModel property.
            locator.Playback.PropertyChanged += Playback_PropertyChanged;
        }

        private void Playback_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PlaybackViewModel.ElapsedTime))
                scrollIntoView();
        }
        #endregion

        private void CalculateTickMarkInterval()
        {
            // Must run before any drawing, because every tick position below is the tick index
            // times _tickmarkIntervalInPixels.
            _tickmarkIntervalInSeconds = getNiceInterval();
            _tickmarkIntervalInPixels = _tickmarkIntervalInSeconds * this.Zoom;
        }
        private double getNiceInterval()
        {
            //taken from OxyPlot's LinearAxis Class
            double range = TotalSeconds;
            double actualMaximumMajorStep = range * this.Zoom / 10;

            // Range cancels out, so the raw spacing is 10 / Zoom seconds, which aims at about ten
            // pixels between ticks before rounding.
            double desiredTickSpacingInSeconds = range / actualMaximumMajorStep;

            // exp is the power of ten at or below the raw spacing, and f is its leading factor,
            // from 1 up to just under 10.
            double exp = Math.Pow(10, Math.Floor(Math.Log10(desiredTickSpacingInSeconds) / Math.Log10(10)));
            double f = desiredTickSpacingInSeconds / exp;

            // The spacing is rounded up to 1, 2, 5 or 10 times exp. Example: Zoom 2 gives raw
            // spacing 5, exp 1 and f 5, so the interval is 5 s and ticks are 10 px apart; Zoom 0.3
            // gives 33.3, exp 10 and f 3.33, so 50 s and 15 px.
            if (f > 5)
                return 10 * exp;
            else if (f > 2)
                return 5 * exp;
            else if (f > 1)
                return 2 * exp;
            else
                return exp;
        }

        #region OnRender

        protected override void OnRender(DrawingContext drawingContext)
        {
            CalculateTickMarkInterval();

            Brush foreground = (Brush)FindResource("TimelineBrush");
            foreground.Freeze();
            Pen pen = new(foreground, 1);
            pen.Freeze();

            //tick marks, color is decided in xaml resources
            for (int i = 0; i <= (TotalSeconds - ZeroSeconds)/_tickmarkIntervalInSeconds; i++)
            {
                // Minor ticks: every index that is not a multiple of five, drawn over the bottom
                // fifth of the height.
                if (i % 5 != 0)
                {
                    Point start = new(i * _tickmarkIntervalInPixels, ActualHeight / 1.25);
                    Point end = new(i * _tickmarkIntervalInPixels, ActualHeight);

                    // A tick is drawn only when its x lies between the scrolled-away distance,
                    // |VisualOffset.X|, and ActualWidth; the same check guards every loop below.
                    if (ActualWidth >= start.X)
                    {
                        if (Math.Abs(VisualOffset.X) <= start.X)
                        {
                            drawingContext.DrawLine(pen, start, end);
                        }
                    }
                }
            }
            // Medium ticks on multiples of five that are not multiples of ten, drawn over the
            // bottom third.
            for (int i = 0; i <= (TotalSeconds - ZeroSeconds) / _tickmarkIntervalInSeconds; i+=5)
            {
                if(i % LABEL_TICK_INTERVAL != 0)
                {
                    Point start = new(i * _tickmarkIntervalInPixels, ActualHeight / 1.5);
                    Point end = new(i * _tickmarkIntervalInPixels, ActualHeight);

                    if (ActualWidth >= start.X)
                    {
                        if (Math.Abs(VisualOffset.X) <= start.X)
                        {
                            drawingContext.DrawLine(pen, start, end);
                        }
                    }
                }
            }
            // Major ticks on multiples of ten, drawn over the bottom half.
            for (int i = 0; i <= (TotalSeconds - ZeroSeconds) / _tickmarkIntervalInSeconds; i += LABEL_TICK_INTERVAL)
            {
                Point start = new(i * _tickmarkIntervalInPixels, ActualHeight / 2);
                Point end = new(i * _tickmarkIntervalInPixels, ActualHeight);

                if (ActualWidth >= start.X)
                {
                    if (Math.Abs(VisualOffset.X) <= start.X)
                    {
                        drawingContext.DrawLine(pen, start, end);
                    }
                }
            }
            // Labels sit at the major ticks and show absolute time. Example: i = 20 with a 5 s
            // interval and ZeroSeconds 30 gives 20 × 5 + 30 = 130 s, printed as 0:02:10.
            for (int i = 0; i <= (TotalSeconds - ZeroSeconds) / _tickmarkIntervalInSeconds; i += LABEL_TICK_INTERVAL)
            {
                FormattedText formattedText = new FormattedText(
                    TimeSpan.FromSeconds(i * _tickmarkIntervalInSeconds + ZeroSeconds).ToString(@"h\:mm\:ss"),
                    CultureInfo.CurrentUICulture,
                    FlowDirection.LeftToRight,
                    new Typeface("Verdana"),
                    10.0,
                    foreground);

                double middleText = 0;
                // Later labels are centred on their tick; the first stays left-aligned at x = 0 so
                // it is not pushed to negative x.
                if (i != 0)
                {
                    middleText = formattedText.Width / 2;
                }

                Point start = new(i * _tickmarkIntervalInPixels - middleText, 0);

                // The visibility check here tests the label's left edge, not its tick.
                if (ActualWidth >= start.X)
                {
                    if (Math.Abs(VisualOffset.X) <= start.X)
                    {
                        drawingContext.DrawText(formattedText, start);
                    }
                }
            }

            //playback cursor, uses a triangle
            int halfWidthOfTriangle = 7;
            // Example: CurrentTime 65, ZeroSeconds 5 and Zoom 2 put the cursor at x = 120. The
            // triangle's flat top then spans 113 to 127 at two thirds of the height, and its tip
            // touches the bottom at 120.
            double playbackLinePosition = (CurrentTime - ZeroSeconds) * Zoom;
            Point startTriangle = new(playbackLinePosition - halfWidthOfTriangle, ActualHeight / 1.5);

            Brush playbackCursorBrush = (Brush)FindResource("PlaybackLineBrush");

            LineSegment[] segments =
            {
                new LineSegment(
                    new Point(playbackLinePosition + halfWidthOfTriangle, ActualHeight / 1.5),
                    true),
                new LineSegment(
                    new Point(playbackLinePosition, ActualHeight),
                    true)
            };
            // Closing the figure adds the third edge back to the start, and DrawGeometry fills it
            // with the cursor brush and no outline.
            PathFigure triangle = new PathFigure(startTriangle, segments, true);
            PathGeometry triangleGeometry = new PathGeometry(new PathFigure[] { triangle });

            drawingContext.DrawGeometry(playbackCursorBrush, null, triangleGeometry);

            base.OnRender(drawingContext);
        }
        #endregion

        private void scrollIntoView()
        {
            // Same x as the cursor in OnRender, taken from the CurrentTime property rather than
            // from the view model.
            double playbackLinePosition = (CurrentTime - ZeroSeconds) * Zoom;

            // Sent for every ElapsedTime change, so listeners receive each new cursor position in
            // pixels.
            Messenger.Send(new NotificationMessage<double>(playbackLinePosition, Messages.ProjectEditorCurrentPositionChanged));
        }

        #region Mouse Event handlers
        /// <summary>
        /// Any mouse button starts scrubbing, and the press itself already seeks. Capture keeps
        /// move events coming while the pointer is dragged past the control's edges.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            CaptureMouse();
            this.Cursor = Cursors.ScrollWE;
            dragging = true;

            Point mousePosition = e.GetPosition(this);
            SetTime(mousePosition.X);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
            this.Cursor = Cursors.Hand;
            dragging = false;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (dragging)
            {
                Point newMousePosition = e.GetPosition(this);
                SetTime(newMousePosition.X);
            }
        }

        private void SetTime(double mousePosition)
        {
            // Inverse of the render mapping: x = 120 with Zoom 2 and ZeroSeconds 5 gives 120 / 2 +
            // 5 = 65 s. Playback is paused after every seek, including each drag step.
            PlaybackViewModel.CurrentTimeInSeconds = mousePosition / Zoom + ZeroSeconds;

            PlaybackViewModel.Pause();
        }
        #endregion
    }

    /// <summary>
    /// Calculates the the left margin of the individual segments.
    /// </summary>
    public class LeftMarginZoomConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects values in order: segment offset, project start and zoom, all doubles. Each slot
        /// that is unset, absent, null or not a boxed double falls back to 0, so an unusable zoom
        /// collapses the margin to 0.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double segmentOffset = 0;
            double projectStart = 0;
            double zoom = 0;

            try
            {
                if (values[0] != DependencyProperty.UnsetValue)
                {
                    segmentOffset = (double)values[0];
                }
            }
            catch (Exception)
            {
                segmentOffset = 0;
            }

            try
            {
                if (values[1] != DependencyProperty.UnsetValue)
                {
                    projectStart = (double)values[1];
                }
            }
            catch (Exception)
            {
                projectStart = 0;
            }

            try
            {
                if (values[2] != DependencyProperty.UnsetValue)
                {
                    zoom = (double)values[2];
                }
            }
            catch (Exception)
            {
                zoom = 0;
            }

            // Example: offset 12, project start 3 and zoom 2 give a left margin of (12 + 3) × 2 =
            // 30 px.
            return new Thickness((segmentOffset + projectStart) * zoom, 0, 0, 0);
        }

        /// <summary>
        /// Only one-way bindings are supported; converting back always throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
