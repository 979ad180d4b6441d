/*
 * Draws a scrolling x/y line graph as a bare WPF element, with the samples pulled by reflection
 * from a bound collection. RebuildGraphData runs when GraphData, XProp or YProp change. It
 * flattens the items into parallel x and y arrays and records their extremes. OnRender then fixes
 * a visible window of XZoom width centred on CurPosition, picks the y range, and draws in order:
 * grid, thresholds, curve, bookmarks, centre indicator and hover highlight. Every screen/value
 * conversion reads the window fields set earlier in that same render pass. Mouse drags, clicks and
 * Ctrl+wheel change CurPosition or XZoom, and messenger bookmark notifications trigger redraws
 * while the element is loaded.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Globalization;
using System.Collections.ObjectModel;
using EVADE.Messaging;
using System.Collections.Specialized;
using System.Windows.Threading;

using EVADE.Model;
using CommunityToolkit.Mvvm.Messaging;

namespace EVADE.Views
{
	/// <summary>
	/// Has no children; all output comes from OnRender, and most properties below are registered
	/// with AffectsRender so that changing them schedules a new render.
	/// </summary>
	public class ScrollGraph : FrameworkElement
	{
		#region Generic Dependency Properties

		#region FontSize

		/// <summary>
		/// Stored as an int, default 10, and used for every label; it also changes the left margin,
		/// because CalculateLeftMargin measures text at this size.
		/// </summary>
		public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register
			("FontSize", typeof(int), typeof(ScrollGraph), new FrameworkPropertyMetadata(10, FrameworkPropertyMetadataOptions.AffectsRender));

		public int FontSize
		{
			get { return (int)GetValue(FontSizeProperty); }
			set { SetValue(FontSizeProperty, value); }
		}

		#endregion

		#region GraphData

		/// <summary>
		/// Accepts an Array directly, or any object whose runtime type has a public parameterless
		/// ToArray returning an Array. Only assigning a new value rebuilds the cached samples;
		/// changes made inside the same collection are not picked up, since nothing subscribes to
		/// it.
		/// </summary>
		public static readonly DependencyProperty GraphDataProperty = DependencyProperty.Register
			("GraphData", typeof(object), typeof(ScrollGraph),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnGraphDataChanged));

		public object GraphData
		{
			get { return GetValue(GraphDataProperty); }
			set { SetValue(GraphDataProperty, value); }
		}

		private static void OnGraphDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
		{
			ScrollGraph graph = (ScrollGraph)d;
			graph.RebuildGraphData();
		}

		#endregion

		#region ConversionFactor

		/// <summary>
		/// Scales y values only when they are shown (FormatYLabel and NearestYReading); the stored
		/// samples, the auto-scaling and the thresholds stay in raw units. The change callback is
		/// empty, so the effect comes from the redraw that AffectsRender schedules.
		/// </summary>
		public static readonly DependencyProperty ConversionFactorProperty = DependencyProperty.Register
				("ConversionFactor", typeof(double), typeof(ScrollGraph),
					 new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender, OnConversionFactorChanged));

		public double ConversionFactor
		{
			get { return (double)GetValue(ConversionFactorProperty); }
			set { SetValue(ConversionFactorProperty, value); }
		}

		private static void OnConversionFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
		{
		}

		#endregion

		#region XProp

		/// <summary>
		/// Name of the item property read as the x value of each sample; YProp plays the same role
		/// for y. Changing either name triggers a rebuild.
		/// </summary>
		public static readonly DependencyProperty XPropProperty = DependencyProperty.Register
				("XProp", typeof(string), typeof(ScrollGraph), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender,
					OnXPropChanged));

		public string XProp
		{
			get { return (string)GetValue(XPropProperty); }
			set { SetValue(XPropProperty, value); }
		}

		private static void OnXPropChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
		{
			ScrollGraph graph = (ScrollGraph)d;
			graph.RebuildGraphData();
		}

		#endregion

		#region YProp

		public static readonly DependencyProperty YPropProperty = DependencyProperty.Register
				("YProp", typeof(string), typeof(ScrollGraph), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender,
				OnYPropChanged));

		public string YProp
		{
			get { return (string)GetValue(YPropProperty); }
			set { SetValue(YPropProperty, value); }
		}

		private static void OnYPropChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
		{
			ScrollGraph graph = (ScrollGraph)d;
			graph.RebuildGraphData();
		}

		#endregion

		#region Thresholds

		public static readonly DependencyProperty ThresholdsProperty = DependencyProperty.Register
			("Thresholds", typeof(ObservableCollection<Threshold>), typeof(ScrollGraph),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnThresholdsChanged));

		/// <summary>
		/// Thresholds are drawn as horizontal lines at their Value in raw y units.
		/// </summary>
		public ObservableCollection<Threshold> Thresholds
		{
			get { return (ObservableCollection<Threshold>)GetValue(ThresholdsProperty); }
			set { SetValue(ThresholdsProperty, value); }
		}

		/// <summary>
		/// Moves the CollectionChanged subscription from the old collection to the new one, so
		/// adding or removing a threshold redraws the graph without a new collection being
		/// assigned.
		/// </summary>
		private static void OnThresholdsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ScrollGraph graph = (ScrollGraph)d;
			ObservableCollection<Threshold> oldItems = e.OldValue as ObservableCollection<Threshold>;
			ObservableCollection<Threshold> newItems = e.NewValue as ObservableCollection<Threshold>;

			if (oldItems != null)
			{
				oldItems.CollectionChanged -= new NotifyCollectionChangedEventHandler(graph.thresholds_CollectionChanged);
			}

			if (newItems != null)
			{
				newItems.CollectionChanged += new NotifyCollectionChangedEventHandler(graph.thresholds_CollectionChanged);
			}
		}

		private void thresholds_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			InvalidateVisual();
		}

		#endregion

		#region Bookmarks

		public bool _blnShowBookMarks = true;

		public static readonly DependencyProperty BookmarksProperty = DependencyProperty.Register
			("Bookmarks", typeof(ObservableCollection<Bookmark>), typeof(ScrollGraph),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnBookmarksChanged));

		public ObservableCollection<Bookmark> Bookmarks
		{
			get { return (ObservableCollection<Bookmark>)GetValue(BookmarksProperty); }
			set { SetValue(BookmarksProperty, value); }
		}

		/// <summary>
		/// Same subscription swap as for thresholds, so bookmark additions and removals redraw the
		/// graph.
		/// </summary>
		private static void OnBookmarksChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ScrollGraph graph = (ScrollGraph)d;
			ObservableCollection<Bookmark> oldItems = e.OldValue as ObservableCollection<Bookmark>;
			ObservableCollection<Bookmark> newItems = e.NewValue as ObservableCollection<Bookmark>;

			if (oldItems != null)
			{
				oldItems.CollectionChanged -= new NotifyCollectionChangedEventHandler(graph.bookmarks_CollectionChanged);
			}

			if (newItems != null)
			{
				newItems.CollectionChanged += new NotifyCollectionChangedEventHandler(graph.bookmarks_CollectionChanged);
			}
		}

		private void bookmarks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			InvalidateVisual();
		}

		#endregion

		#region StartOffset

		/// <summary>
		/// Added to each bookmark's Time before it is compared with the x window, so bookmark times
		/// are measured from the data start while x values are treated as seconds.
		/// </summary>
		public static readonly DependencyProperty StartOffsetProperty = DependencyProperty.Register
				("StartOffset", typeof(TimeSpan), typeof(ScrollGraph), new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.AffectsRender));

		public TimeSpan StartOffset
		{
			get { return (TimeSpan)GetValue(StartOffsetProperty); }
			set { SetValue(StartOffsetProperty, value); }
		}

		#endregion

		#region Background

		/// <summary>
		/// Fills only the plot rectangle; the margins around it stay undrawn.
		/// </summary>
		public static new readonly DependencyProperty BackgroundProperty = DependencyProperty.Register
				("Background", typeof(Brush), typeof(ScrollGraph), new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.AffectsRender));

		public new Brush Background
		{
			get { return (Brush)GetValue(BackgroundProperty); }
			set { SetValue(BackgroundProperty, value); }
		}

		#endregion

		#region CurrentTimeBrush

		/// <summary>
		/// Read only once, in the constructor, into the two frozen indicator pens. The indicator
		/// labels use a hard-coded green instead.
		/// </summary>
		public static readonly DependencyProperty CurrentTimeBrushProperty = DependencyProperty.Register
		("CurrentTimeBrush", typeof(Brush), typeof(ScrollGraph),
				new FrameworkPropertyMetadata(Brushes.Green, FrameworkPropertyMetadataOptions.AffectsRender));

		public Brush CurrentTimeBrush
		{
			get { return (Brush)GetValue(CurrentTimeBrushProperty); }
			set { SetValue(CurrentTimeBrushProperty, value); }
		}

		#endregion

		#region ManualVerticalScale

		public static readonly DependencyProperty ManualVerticalScaleProperty = DependencyProperty.Register
			("ManualVerticalScale", typeof(double), typeof(ScrollGraph),
			new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.AffectsRender));

		public double ManualVerticalScale
		{
			get { return (double)GetValue(ManualVerticalScaleProperty); }
			set { SetValue(ManualVerticalScaleProperty, value); }
		}

		#endregion

		#region ShowBookmarks

		public static readonly DependencyProperty ShowBookmarksProperty = DependencyProperty.Register
			("ShowBookmarks", typeof(bool), typeof(ScrollGraph),
			new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

		public bool ShowBookmarks
		{
			get { return (bool)GetValue(ShowBookmarksProperty); }
			set { SetValue(ShowBookmarksProperty, value); }
		}

		#endregion

		#region ShowThresholds

		public static readonly DependencyProperty ShowThresholdsProperty = DependencyProperty.Register
			("ShowThresholds", typeof(bool), typeof(ScrollGraph),
			new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

		public bool ShowThresholds
		{
			get { return (bool)GetValue(ShowThresholdsProperty); }
			set { SetValue(ShowThresholdsProperty, value); }
		}

		#endregion

		#region ShowGrid

		public static readonly DependencyProperty ShowGridProperty = DependencyProperty.Register
			("ShowGrid", typeof(bool), typeof(ScrollGraph),
			new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

		public bool ShowGrid
		{
			get { return (bool)GetValue(ShowGridProperty); }
			set { SetValue(ShowGridProperty, value); }
		}

		#endregion

		#endregion

		#region Properties specific to ScrollGraph

		#region CurPosition

		/// <summary>
		/// The x value shown at the horizontal centre of the plot; the visible window is
		/// CurPosition ± XZoom/2.
		/// </summary>
		public static readonly DependencyProperty CurPositionProperty = DependencyProperty.Register
			("CurPosition", typeof(double), typeof(ScrollGraph),
			new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

		public double CurPosition
		{
			get { return (double)GetValue(CurPositionProperty); }
			set { SetValue(CurPositionProperty, value); }
		}

		#endregion

		#region XZoom

		/// <summary>
		/// Width of the visible x range in data units. The NaN default means not yet chosen, and
		/// RebuildGraphData then replaces it with the full data span.
		/// </summary>
		public static readonly DependencyProperty XZoomProperty = DependencyProperty.Register
			("XZoom", typeof(double), typeof(ScrollGraph),
			new FrameworkPropertyMetadata(Double.NaN, FrameworkPropertyMetadataOptions.AffectsRender));

		public double XZoom
		{
			get { return (double)GetValue(XZoomProperty); }
			set { SetValue(XZoomProperty, value); }
		}

		#endregion

		#region YAxisMax

		/// <summary>
		/// Either one of the ChartScale sentinels (AutoScaleAll: 110% of the largest sample;
		/// AutoScaleVisible: 110% of the largest visible sample) or a literal top value; the
		/// sentinels are matched by exact equality.
		/// </summary>
		public static readonly DependencyProperty YAxisMaxProperty = DependencyProperty.Register
			("YAxisMax", typeof(double), typeof(ScrollGraph),
			new FrameworkPropertyMetadata(ChartScale.AutoScaleAll, FrameworkPropertyMetadataOptions.AffectsRender));

		public double YAxisMax
		{
			get { return (double)GetValue(YAxisMaxProperty); }
			set { SetValue(YAxisMaxProperty, value); }
		}

		#endregion

		#region YAxisMin

		/// <summary>
		/// Picks the bottom of the y range with the same three-way choice as YAxisMax, but the auto
		/// modes pad away from zero instead of always by 10%.
		/// </summary>
		public static readonly DependencyProperty YAxisMinProperty = DependencyProperty.Register
			("YAxisMin", typeof(double), typeof(ScrollGraph),
			new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

		public double YAxisMin
		{
			get { return (double)GetValue(YAxisMinProperty); }
			set { SetValue(YAxisMinProperty, value); }
		}

		#endregion

		#region X Axis Min

		/// <summary>
		/// Used only when set locally on this element; a style or default value is ignored by the
		/// ReadLocalValue test in RebuildGraphData.
		/// </summary>
		public static readonly DependencyProperty XAxisMinProperty = DependencyProperty.Register
			("XAxisMin", typeof(double), typeof(ScrollGraph),
			new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

		public double XAxisMin
		{
			get { return (double)GetValue(XAxisMinProperty); }
			set { SetValue(XAxisMinProperty, value); }
		}

		#endregion

		#region YWindowMax

		/// <summary>
		/// Output only: set on each rebuild to 110% of the largest y value; rendering never reads
		/// it back.
		/// </summary>
		public static readonly DependencyProperty YWindowMaxProperty = DependencyProperty.Register
			("YWindowMax", typeof(double), typeof(ScrollGraph),
			new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

		public double YWindowMax
		{
			get { return (double)GetValue(YWindowMaxProperty); }
			set { SetValue(YWindowMaxProperty, value); }
		}

		#endregion

		#region NearestValue

		/// <summary>
		/// Output: the y value of the sample nearest CurPosition, multiplied by ConversionFactor.
		/// It is refreshed during each render, has no AffectsRender flag, and is written only when
		/// it changes.
		/// </summary>
		public static readonly DependencyProperty NearestYReadingProperty = DependencyProperty.Register
			("NearestYReading", typeof(double), typeof(ScrollGraph), new UIPropertyMetadata(0.0));

		public double NearestYReading
		{
			get { return (double)GetValue(NearestYReadingProperty); }
			set { SetValue(NearestYReadingProperty, value); }
		}

		#endregion

		#region HighlightNearestValue

		public static readonly DependencyProperty HighlightNearestValueProperty = DependencyProperty.Register
			("HighlightNearestValue", typeof(bool), typeof(ScrollGraph),
			new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

		public bool HighlightNearestValue
		{
			get { return (bool)GetValue(HighlightNearestValueProperty); }
			set { SetValue(HighlightNearestValueProperty, value); }
		}

		#endregion

		#region GridXInterval

		public static readonly DependencyProperty GridXIntervalProperty = DependencyProperty.Register
			("GridXInterval", typeof(double), typeof(ScrollGraph),
			new FrameworkPropertyMetadata(0.1, FrameworkPropertyMetadataOptions.AffectsRender));

		public double GridXInterval
		{
			get { return (double)GetValue(GridXIntervalProperty); }
			set { SetValue(GridXIntervalProperty, value); }
		}

		#endregion

		#region GridYInterval

		public static readonly DependencyProperty GridYIntervalProperty = DependencyProperty.Register
			("GridYInterval", typeof(double), typeof(ScrollGraph),
			new FrameworkPropertyMetadata(0.1, FrameworkPropertyMetadataOptions.AffectsRender));

		public double GridYInterval
		{
			get { return (double)GetValue(GridYIntervalProperty); }
			set { SetValue(GridYIntervalProperty, value); }
		}

		#endregion

		#region XAxisOffset

		/// <summary>
		/// Added to x values only when they are formatted as times; the plotting itself is
		/// unaffected.
		/// </summary>
		public static readonly DependencyProperty XAxisOffsetProperty = DependencyProperty.Register
			("XAxisOffset", typeof(double), typeof(ScrollGraph),
			new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

		public double XAxisOffset
		{
			get { return (double)GetValue(XAxisOffsetProperty); }
			set { SetValue(XAxisOffsetProperty, value); }
		}

		#endregion

		#region XZoomMin

		/// <summary>
		/// Output set on rebuild to 0.1% of the x span; XZoomMax is 200% of it. ZoomInX and
		/// ZoomOutX apply the same factors directly instead of reading these properties.
		/// </summary>
		public double XZoomMin
		{
			get { return (double)GetValue(XZoomMinProperty); }
			set { SetValue(XZoomMinProperty, value); }

		}

		public static readonly DependencyProperty XZoomMinProperty = DependencyProperty.Register(
			"XZoomMin", typeof(double), typeof(ScrollGraph), new UIPropertyMetadata(0.0));

		#endregion

		#region XZoomMax

		public double XZoomMax
		{
			get { return (double)GetValue(XZoomMaxProperty); }
			set { SetValue(XZoomMaxProperty, value); }

		}

		public static readonly DependencyProperty XZoomMaxProperty = DependencyProperty.Register(
			"XZoomMax", typeof(double), typeof(ScrollGraph), new UIPropertyMetadata(0.0));

		#endregion

		#region XZoomStep

		public double XZoomStep
		{
			get { return (double)GetValue(XZoomStepProperty); }
			set { SetValue(XZoomStepProperty, value); }

		}

		/// <summary>
		/// The instance handler reached through this callback is empty, so a change only stores the
		/// value.
		/// </summary>
		public static readonly DependencyProperty XZoomStepProperty = DependencyProperty.Register(
			"XZoomStep", typeof(double), typeof(ScrollGraph), new UIPropertyMetadata(0.0, OnXZoomStepChanged));

		public static void OnXZoomStepChanged(DependencyObject d,
					 DependencyPropertyChangedEventArgs args)
		{
			ScrollGraph graph = (ScrollGraph)d;
			graph.OnXZoomStepChanged(args);
		}

		private void OnXZoomStepChanged(DependencyPropertyChangedEventArgs args)
		{
		}
		#endregion

		#endregion

		#region Custom Events

		#region PositionChangedEvent

		/// <summary>
		/// Bubbles up the tree. It is raised only after a mouse click or drag moves CurPosition,
		/// never when CurPosition is set from code or a binding.
		/// </summary>
		public static readonly RoutedEvent PositionChangedEvent = EventManager.RegisterRoutedEvent
			("PositionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ScrollGraph));

		public event RoutedEventHandler PositionChanged
		{
			add { AddHandler(PositionChangedEvent, value); }
			remove { RemoveHandler(PositionChangedEvent, value); }
		}

		private void RaisePositionChanged()
		{
			RoutedEventArgs newEventArgs = new RoutedEventArgs(ScrollGraph.PositionChangedEvent);
			RaiseEvent(newEventArgs);
		}

		#endregion

		#endregion

		#region Private data

		/// <summary>
		/// Extremes start inverted so that the first sample overwrites both sides. With no data
		/// they stay at these limits, and the spans derived from them become infinite; DrawGrid
		/// guards against that.
		/// </summary>
		double m_xMax = Double.MinValue;
		double m_xMin = Double.MaxValue;
		double m_yMax = Double.MinValue;
		double m_yMin = Double.MaxValue;
		/// <summary>
		/// Parallel arrays of equal length in source order. The binary search in FindNearest and
		/// the early breaks in the auto-scale scans rely on x ascending.
		/// </summary>
		double[] m_xData;
		double[] m_yData;

		/// <summary>
		/// Pens are frozen in the constructor so they can be reused across renders without change
		/// tracking.
		/// </summary>
		Pen m_penGraph = new Pen(Brushes.Blue, 1);
		Pen m_penGrid = new Pen(Brushes.Gray, 1);
		Pen m_penNearest = new Pen(Brushes.Fuchsia, 1);
		Pen m_penBookmark = new Pen(Brushes.Crimson, 2);
		Pen m_penEnvelope = new Pen(new SolidColorBrush(Color.FromRgb(90, 150, 255)), 2.25);
		Pen m_penIndicator;
		Pen m_penIndBox;

		/// <summary>
		/// Visible data window, recomputed at the start of each OnRender. Every
		/// ValToScreen/ScreenToVal call reads it, so it must be set before anything is drawn.
		/// </summary>
		double m_wxMax;
		double m_wxMin;
		double m_wyMax;
		double m_wyMin;

		/// <summary>
		/// A fixed culture and typeface keep label measurement and drawing consistent whatever the
		/// UI culture is.
		/// </summary>
		CultureInfo m_cultureInfo = CultureInfo.GetCultureInfo("en-us");
		Typeface m_typeface = new Typeface("Verdana");

		/// <summary>
		/// The plot rectangle from the latest render; mouse handlers convert pixels using this last
		/// layout.
		/// </summary>
		Rect m_rGraph;
		/// <summary>
		/// Hover state that OnMouseMove records and OnRender reads to place the highlight.
		/// </summary>
		bool m_bCursorPresent;
		Point m_ptCursor;
		/// <summary>
		/// m_bScrolling is set by a left press; dragging becomes true on the first move while it is
		/// set, which lets OnMouseUp tell a click from a drag.
		/// </summary>
		bool m_bScrolling;
		bool dragging;
		Point m_prevPoint;

		#endregion

		#region Public methods

		/// <summary>
		/// Pens that take CurrentTimeBrush are built here, so they use the brush value in effect at
		/// construction.
		/// </summary>
		public ScrollGraph()
		{
			m_penGraph.LineJoin = PenLineJoin.Round;
			m_penGraph.EndLineCap = PenLineCap.Triangle;
			m_penIndBox = new Pen(CurrentTimeBrush, 1);
			m_penIndicator = new Pen(CurrentTimeBrush, 1);

			m_penGraph.Freeze();
			m_penGrid.Freeze();
			m_penIndicator.Freeze();
			m_penIndBox.Freeze();
			m_penNearest.Freeze();
			m_penEnvelope.Freeze();
			Cursor = Cursors.Hand;

			// Registered on every Loaded, since Unloaded removes it.
			Loaded += (sender, args) => Messenger.Register<ScrollGraph, EVADE.Messaging.NotificationMessage>(this, (r, message) =>
			{
				// Only bookmark-change notifications matter here; any InvalidOperationException
				// from the redraw request is swallowed, so such a notification is dropped instead
				// of propagating.
				if (message.Notification == Messaging.Messages.BookmarkChanged)
				{
					try
					{
						r.InvalidateVisual();
					}
					catch (System.InvalidOperationException)
					{
						// Argh :(
					}
				}
			});

			Unloaded += (sender, args) =>
			{
				// Pairs with the Loaded registration, so an unloaded graph stops receiving
				// notifications and can be registered again on the next load.
				Messenger.UnregisterAll(this);
			};
			
		}

		/// <summary>
		/// Resolved from Ioc.Default on every access; Register and UnregisterAll only pair up
		/// because both resolve to the same registered messenger.
		/// </summary>
		public CommunityToolkit.Mvvm.Messaging.IMessenger Messenger
		{
			get { return CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetService<CommunityToolkit.Mvvm.Messaging.IMessenger>(); }
		}

		/// <summary>
		/// Example: items with x 0,1,2,3 and y 5,8,2,4 give x 0..3 and y 2..8. XZoom becomes 3 if
		/// it was NaN, YWindowMax 8.8, XZoomMin 0.003, XZoomMax 6 and XZoomStep (6-0.003)*0.03 ≈
		/// 0.18.
		/// </summary>
		private void RebuildGraphData()
		{
			m_xMax = Double.MinValue;
			m_xMin = Double.MaxValue;
			m_yMax = Double.MinValue;
			m_yMin = Double.MaxValue;
			// Cleared data leaves no samples behind, as before the first data.
			m_xData = null;
			m_yData = null;

			Array dataArray = GraphData as Array;

			if (GraphData != null && dataArray == null)
			{
				try
				{
					// Any failure here, such as a missing ToArray or a non-array result, is
					// swallowed and leaves the graph with no samples.
					dataArray = (Array)GraphData.GetType().InvokeMember("ToArray", BindingFlags.InvokeMethod, null, GraphData, null);
				}
				catch (Exception)
				{
				}
			}

			// Property lookups use the first item's runtime type and are applied to every item, so
			// all items are expected to share that type's x and y properties.
			if (dataArray != null && YProp != null && XProp != null && dataArray.Length > 0)
			{
				Type itemType = dataArray.GetValue(0).GetType();
				int count = dataArray.Length;

				m_xData = new double[count];
				m_yData = new double[count];

				PropertyInfo xInfo = itemType.GetProperty(XProp);
				PropertyInfo yInfo = itemType.GetProperty(YProp);

				int index = 0;
				foreach (object item in dataArray)
				{
					double xVal = Convert.ToDouble(xInfo.GetValue(item, null));
					double yVal = Convert.ToDouble(yInfo.GetValue(item, null));

					if (xVal < m_xMin)
					{
						m_xMin = xVal;
					}

					if (xVal > m_xMax)
					{
						m_xMax = xVal;
					}

					if (yVal < m_yMin)
					{
						m_yMin = yVal;
					}

					if (yVal > m_yMax)
					{
						m_yMax = yVal;
					}

					m_xData[index] = xVal;
					m_yData[index] = yVal;
					index++;
				}

				// XZoom is only filled in when still NaN, so a zoom chosen by the user survives
				// later data rebuilds.
				if (Double.IsNaN(XZoom))
				{
					XZoom = m_xMax - m_xMin;
				}

				YWindowMax = m_yMax * 1.1;

				// This runs after the XZoom default and the min/max scan, so a local XAxisMin
				// affects only the zoom limits below and the ZoomInX/ZoomOutX bounds, not the
				// initial zoom.
				if (ReadLocalValue(XAxisMinProperty) != DependencyProperty.UnsetValue)
				{
					m_xMin = XAxisMin;
				}

				XZoomMin = (m_xMax - m_xMin) * 0.001;
				XZoomMax = (m_xMax - m_xMin) * 2;
				XZoomStep = (XZoomMax - XZoomMin) * 0.03;
			}
		}

		/// <summary>
		/// Measures the label of the top y value with a 5 px buffer, using the same top-value
		/// choice as OnRender. Because it runs before OnRender updates the window, AutoScaleVisible
		/// here scans the window from the previous render.
		/// </summary>
		protected double CalculateLeftMargin()
		{
			double marginBuffer = 5;
			double testVal;

			if (YAxisMax == ChartScale.AutoScaleAll)
			{
				testVal = m_yMax * 1.1;
			}
			else if (YAxisMax == ChartScale.AutoScaleVisible)
			{
				testVal = FindAutoScaleMaxY() * 1.1;
			}
			else
			{
				testVal = YAxisMax;
			}

			FormattedText textTest = new FormattedText(FormatYLabel(testVal),
						   m_cultureInfo, FlowDirection.LeftToRight,
						   m_typeface, FontSize, Brushes.Black);

			return textTest.Width + marginBuffer;
		}

		protected override void OnRender(DrawingContext dc)
		{
			double leftMargin = CalculateLeftMargin();

			// The margin is measured first, but below 21 px in either dimension nothing is drawn
			// at all.
			if (ActualWidth <= 20 || ActualHeight <= 20)
				return;

			double graphWidth = ActualWidth - leftMargin;
			// 20 px are reserved above the plot for bookmark names and the indicator triangle, and
			// 20 px below it for x labels.
			double graphHeight = ActualHeight - 40;

			if (graphWidth < 0) graphWidth = 0;
			if (graphHeight < 0) graphHeight = 0;
			m_rGraph = new Rect(leftMargin, 20, graphWidth, graphHeight);

			double xPos = CurPosition;
			// Example: CurPosition 100 and XZoom 20 give a window of 90..110.
			m_wxMin = xPos - XZoom / 2;
			m_wxMax = xPos + XZoom / 2;

			m_wyMin = m_yMin;

			if (YAxisMax == ChartScale.AutoScaleAll)
			{
				m_wyMax = m_yMax * 1.1;
			}
			else if (YAxisMax == ChartScale.AutoScaleVisible)
			{
				// The x window was updated just above, so this scan uses the current visible
				// range.
				m_wyMax = FindAutoScaleMaxY() * 1.1;
			}
			else
			{
				m_wyMax = YAxisMax;
			}

			// Auto modes widen the range away from zero: a minimum of -5 becomes -5.5 and a
			// minimum of 10 becomes 9.
			if (YAxisMin == ChartScale.AutoScaleAll)
			{
				if (m_yMin < 0)
				{
					m_wyMin = m_yMin * 1.1;
				}
				else
				{
					m_wyMin = m_yMin * 0.9;
				}
			}
			else if (YAxisMin == ChartScale.AutoScaleVisible)
			{
				double visibleMin = FindAutoScaleMinY();
				if (visibleMin < 0)
				{
					m_wyMin = visibleMin * 1.1;
				}
				else
				{
					m_wyMin = visibleMin * 0.9;
				}
			}
			else
			{
				m_wyMin = YAxisMin;
			}

			// The first DrawGrid call lays horizontal lines for y values about 20 px apart; the
			// second lays vertical lines for x values about 80 px apart. Each later step paints
			// over the earlier ones.
			dc.DrawRectangle(Background, m_penGrid, m_rGraph);
			DrawGrid(dc, 20, false);
			DrawGrid(dc, 80, true);

			if (ShowThresholds)
			{
				DrawThresholds(dc);
			}

			DrawGraph(dc, m_rGraph, m_wxMin, m_wxMax, m_wyMin, m_wyMax);

			if (ShowBookmarks)
			{
				DrawBookmarks(dc);
			}

			double xVal, yVal;

			// Uses the sample nearest the centre; the comparison avoids rewriting the dependency
			// property on every frame when the value has not changed.
			FindNearest(CurPosition, out xVal, out yVal);
			if (NearestYReading != yVal * ConversionFactor)
			{
				NearestYReading = yVal * ConversionFactor;
			}

			DrawIndicator(dc);

			if (HighlightNearestValue && m_bCursorPresent)
			{
				DrawNearestHighlight(dc, m_ptCursor.X);
			}

			base.OnRender(dc);
		}

		/// <summary>
		/// Lines for all visible bookmarks are gathered into one geometry and stroked once, while
		/// names are drawn one by one, centred above the plot top. A bookmark exactly on a window
		/// edge is skipped because the bounds are strict.
		/// </summary>
		private void DrawBookmarks(DrawingContext dc)
		{
			if (Bookmarks == null || Bookmarks.Count == 0)
			{
				return;
			}

			PathGeometry pathGeo = new PathGeometry();

			foreach (Bookmark bookmark in Bookmarks)
			{
				if (bookmark.ShowOnCharts)
				{
					double seconds = bookmark.Time.TotalSeconds + StartOffset.TotalSeconds;
					if (seconds > m_wxMin && seconds < m_wxMax)
					{
						double xDrawPos = ValToScreenX(seconds);

						pathGeo.AddGeometry(new LineGeometry(new Point(xDrawPos, m_rGraph.Bottom), new Point(xDrawPos, m_rGraph.Top)));

						string strText = "";
						if (!string.IsNullOrEmpty(bookmark.Name))
						{
							strText = bookmark.Name;
						}

						FormattedText ftLabel = new FormattedText(strText,
						   m_cultureInfo, FlowDirection.LeftToRight,
						   m_typeface, FontSize, m_penBookmark.Brush);

						dc.DrawText(ftLabel, new Point(xDrawPos - ftLabel.Width / 2, m_rGraph.Top - ftLabel.Height));
					}
				}
			}

			dc.DrawGeometry(m_penBookmark.Brush, m_penBookmark, pathGeo);
		}

		/// <summary>
		/// Thresholds outside the y window are skipped (the bounds are inclusive); each drawn one
		/// gets a new frozen 2 px pen in its own colour and dash style.
		/// </summary>
		private void DrawThresholds(DrawingContext dc)
		{
			if (Thresholds != null && Thresholds.Count > 0)
			{
				foreach (var threshold in Thresholds)
				{
					double value = threshold.Value;

					if (value > m_wyMax || value < m_wyMin)
						continue;

					double yPos = ValToScreenY(value);

					Pen penThreshold = new Pen(new SolidColorBrush(threshold.Color), 2);
					penThreshold.DashStyle = threshold.DashStyle;
					penThreshold.Freeze();

					dc.DrawLine(penThreshold, new Point(m_rGraph.Left, yPos), new Point(m_rGraph.Right, yPos));
				}
			}
		}

		/// <summary>
		/// Starts from the global maximum so that any visible sample lower than it replaces it.
		/// Samples before the window are skipped, and the scan stops at the first sample past it.
		/// With nothing visible it returns the global maximum.
		/// </summary>
		private double FindAutoScaleMinY()
		{
			double min = m_yMax;

			if (m_xData != null && m_yData != null)
			{
				for (int i = 0; i < m_xData.Length; i++)
				{
					if (m_xData[i] < m_wxMin)
					{
						continue;
					}

					if (m_xData[i] > m_wxMax)
					{
						break;
					}

					double dTestVal = m_yData[i];
					if (dTestVal < min)
					{
						min = dTestVal;
					}
				}
			}

			return min;
		}

		/// <summary>
		/// Starts from the global minimum. If the result still equals it, because nothing is
		/// visible or every visible sample sits at that minimum, the global maximum is returned
		/// instead.
		/// </summary>
		private double FindAutoScaleMaxY()
		{
			double max = m_yMin;

			if (m_xData != null && m_yData != null)
			{
				for (int i = 0; i < m_xData.Length; i++)
				{
					if (m_xData[i] < m_wxMin)
					{
						continue;
					}

					if (m_xData[i] > m_wxMax)
					{
						break;
					}

					double dTestVal = m_yData[i];
					if (dTestVal > max)
					{
						max = dTestVal;
					}
				}
			}

			if (max == m_yMin)
				return m_yMax;

			return max;
		}

		/// <summary>
		/// The marker is always at the plot's horizontal centre, since the window is centred on
		/// CurPosition. The x label sits in a white box below the plot and the y reading in a box
		/// just inside the top.
		/// </summary>
		private void DrawIndicator(DrawingContext dc)
		{
			double xDrawPos = m_rGraph.Left + m_rGraph.Width / 2;
			dc.DrawLine(m_penIndicator, new Point(xDrawPos, m_rGraph.Bottom),	new Point(xDrawPos, m_rGraph.Top));

			LineSegment ls1 = new LineSegment(new Point(xDrawPos - 6, m_rGraph.Top - 6), true);
			LineSegment ls2 = new LineSegment(new Point(xDrawPos + 6, m_rGraph.Top - 6), true);
			PathFigure pf = new PathFigure(new Point(xDrawPos, m_rGraph.Top), new PathSegment[] { ls1, ls2 }, true);
			PathGeometry pg = new PathGeometry(new PathFigure[] { pf });

			dc.DrawGeometry(m_penIndicator.Brush, null, pg);

			FormattedText xVal = new FormattedText(FormatXLabel(CurPosition),
				m_cultureInfo, FlowDirection.LeftToRight,
				m_typeface, FontSize, Brushes.Green);

			dc.DrawRectangle(Brushes.White, m_penIndBox, new Rect(xDrawPos - xVal.Width / 2 - 2,
				m_rGraph.Bottom + 2, xVal.Width + 4, xVal.Height + 2));

			dc.DrawText(xVal, new Point(xDrawPos - xVal.Width / 2, m_rGraph.Bottom + 2));

			string strYVal = "---";
			double xNearestVal, yNearestVal;

			FindNearest(CurPosition, out xNearestVal, out yNearestVal);
			// The y reading is shown only if the nearest sample lies within 1 x unit of
			// CurPosition. For example, at 10.4 a sample at 11 is shown, while one at 12 gives
			// "---".
			if (Math.Abs(CurPosition - xNearestVal) < 1)
				strYVal = FormatYLabel(yNearestVal);

			FormattedText yVal = new FormattedText(strYVal,
				m_cultureInfo, FlowDirection.LeftToRight,
				m_typeface, FontSize, Brushes.Green);

			dc.DrawRectangle(Brushes.White, m_penIndBox,
				new Rect(xDrawPos - yVal.Width / 2 - 2, m_rGraph.Top + 2, yVal.Width + 4, yVal.Height + 2));

			dc.DrawText(yVal, new Point(xDrawPos - yVal.Width / 2, m_rGraph.Top + 2));
		}

		/// <summary>
		/// Maps the cursor pixel back to data x, snaps it to the nearest sample and gives up if
		/// that sample is outside either window range. It then draws a horizontal leg from the left
		/// edge and a vertical leg to the farther plot edge: the bottom when the point is in the
		/// upper half.
		/// </summary>
		private void DrawNearestHighlight(DrawingContext dc, double xPos)
		{
			double curX = ScreenToValX(xPos);
			double nearestX, nearestY;
			FindNearest(curX, out nearestX, out nearestY);

			if (nearestX > m_wxMax || nearestX < m_wxMin || nearestY > m_wyMax || nearestY < m_wyMin)
				return;

			double drawX = ValToScreenX(nearestX);
			double drawY = ValToScreenY(nearestY);

			Point horizLeft = new Point(m_rGraph.Left, drawY);
			Point vertEnd;
			Point drawPoint = new Point(drawX, drawY);

			if ((nearestY - m_wyMin) > (m_wyMax - m_wyMin) / 2)
			{
				vertEnd = new Point(drawX, m_rGraph.Bottom);
			}
			else
			{
				vertEnd = new Point(drawX, m_rGraph.Top);
			}

			dc.DrawLine(m_penNearest, horizLeft, drawPoint);
			dc.DrawLine(m_penNearest, vertEnd, drawPoint);

			// Midpoints of the two legs; each value label is centred on the leg it describes.
			Point txtY = new Point((horizLeft.X - drawPoint.X) / 2 + drawPoint.X, (horizLeft.Y - drawPoint.Y) / 2 + drawPoint.Y);
			Point txtX = new Point((vertEnd.X - drawPoint.X) / 2 + drawPoint.X, (vertEnd.Y - drawPoint.Y) / 2 + drawPoint.Y);

			dc.DrawEllipse(m_penNearest.Brush, m_penNearest, drawPoint, 3, 3);

			FormattedText readingY = new FormattedText(FormatYLabel(nearestY),
				m_cultureInfo, FlowDirection.LeftToRight,
				m_typeface, FontSize, Brushes.Black);

			dc.DrawRectangle(Brushes.White, m_penNearest,
				new Rect(txtY.X - readingY.Width / 2 - 1, txtY.Y - readingY.Height / 2 - 1, readingY.Width + 2, readingY.Height + 2));

			dc.DrawText(readingY, new Point(txtY.X - readingY.Width / 2, txtY.Y - readingY.Height / 2));

			FormattedText readingX = new FormattedText(FormatXLabel(nearestX),
				m_cultureInfo, FlowDirection.LeftToRight,
				m_typeface, FontSize, Brushes.Black);

			dc.DrawRectangle(Brushes.White, m_penNearest,
				new Rect(txtX.X - readingX.Width / 2 - 1, txtX.Y - readingX.Height / 2 - 1, readingX.Width + 2, readingX.Height + 2));

			dc.DrawText(readingX, new Point(txtX.X - readingX.Width / 2, txtX.Y - readingX.Height / 2));
		}

		/// <summary>
		/// Point density comes from the spacing of the first two samples, which assumes evenly
		/// spaced x. Example: 0.1 apart in a 20-wide window over 400 px gives 2 px per sample, so
		/// there are no dots (under 3 px) but a full line (at least 0.8 px).
		/// </summary>
		private void DrawGraph(DrawingContext dc, Rect rTarget, double xMin, double xMax, double yMin, double yMax)
		{
			if (m_xData == null || m_yData == null || m_xData.Length < 2)
				return;

			bool drawPoints = true;

			const double PointDistancePx = 3;
			double sampleToPxSize = (m_xData[1] - m_xData[0]) / (m_wxMax - m_wxMin) * m_rGraph.Width;

			if (sampleToPxSize < PointDistancePx)
			{
				drawPoints = false;
			}

			const double sizeLimitToDrawProper = 0.8;

			if (sampleToPxSize < sizeLimitToDrawProper)
			{
				DrawSimplifiedGraph(dc, rTarget, xMin, xMax, yMin, yMax);
				return;
			}

			Point pt = new Point();
			dc.PushClip(new RectangleGeometry(m_rGraph));

			StreamGeometry streamGeo = new StreamGeometry();
			PathGeometry ptgeo = new PathGeometry();
			StreamGeometryContext ctx = null;

			for (int i = 0; i < m_xData.Length; i++)
			{
				// A sample left of the window is kept if the next one is inside, so the line
				// enters from the clipped edge instead of starting inside the plot; the right-hand
				// test mirrors this.
				if (m_xData[i] < xMin && (i + 1 < m_xData.Length && m_xData[i + 1] < xMin))
				{
					continue;
				}

				if (m_xData[i] > xMax && i > 0 && m_xData[i - 1] > xMax)
				{
					continue;
				}

				pt.X = ValToScreenX(m_xData[i]);
				pt.Y = ValToScreenY(m_yData[i]);

				// The first kept sample opens an unfilled, open figure, and each later one extends
				// it.
				if (ctx == null)
				{
					ctx = streamGeo.Open();
					ctx.BeginFigure(pt, false, false);
				}
				else
				{
					ctx.LineTo(pt, true, true);
				}

				if (drawPoints)
				{
					EllipseGeometry eg = new EllipseGeometry(pt, 2, 2);
					eg.Freeze();
					ptgeo.AddGeometry(eg);
				}
			}

			ptgeo.Freeze();

			if (ctx != null)
				ctx.Close();

			streamGeo.Freeze();
			// Transparent fill keeps the open polyline from being filled; the dot geometry is
			// filled with the line's own brush.
			dc.DrawGeometry(Brushes.Transparent, m_penGraph, streamGeo);
			dc.DrawGeometry(m_penGraph.Brush, m_penGraph, ptgeo);

			// Removes the clip pushed above.
			dc.Pop();
		}

		/// <summary>
		/// Merges consecutive samples that round to the same pixel column, keeping their mean and
		/// their screen-y extremes. Below 0.25 px per sample it draws the light-blue envelope plus
		/// the mean line; otherwise only the envelope, stroked with the graph pen.
		/// </summary>
		private void DrawSimplifiedGraph(DrawingContext dc, Rect rTarget, double xMin, double xMax, double yMin, double yMax)
		{
			if (m_xData == null || m_yData == null || m_xData.Length < 2)
				return;

			bool drawEnvelope = false;
			double sampleToPxSize = (m_xData[1] - m_xData[0]) / (m_wxMax - m_wxMin) * m_rGraph.Width;

			const double MinimumDistancePx = 0.25;

			if (sampleToPxSize < MinimumDistancePx)
			{
				drawEnvelope = true;
			}

			Point pt = new Point();
			Point ptMin = new Point();
			Point ptMax = new Point();

			dc.PushClip(new RectangleGeometry(m_rGraph));

			StreamGeometry streamGeo = new StreamGeometry();
			StreamGeometryContext ctx = null;

			StreamGeometry envelopeGeo = new StreamGeometry();
			StreamGeometryContext ctxEnv = null;

			int i = 0;
			while (i < m_xData.Length)
			{
				if (m_xData[i] < xMin && (i + 1 < m_xData.Length && m_xData[i + 1] < xMin))
				{
					i++;
					continue;
				}

				if (m_xData[i] > xMax && i > 0 && m_xData[i - 1] > xMax)
				{
					i++;
					continue;
				}

				double xVal = ValToScreenX(m_xData[i]);

				double yValAccum = ValToScreenY(m_yData[i]);

				double yMaxVal = yValAccum;
				double yMinVal = yValAccum;

				// Screen y grows downward, so yMaxVal below holds the lowest data value in the
				// column and yMinVal the highest.
				int iColumn = (int)Math.Round(xVal);
				int iInnerCount = 1;

				i++;
				while (i < m_xData.Length && iColumn == (int)Math.Round(ValToScreenX(m_xData[i])))
				{
					double yNextVal = ValToScreenY(m_yData[i]);

					yValAccum += yNextVal;

					if (yNextVal > yMaxVal)
					{
						yMaxVal = yNextVal;
					}
					else if (yNextVal < yMinVal)
					{
						yMinVal = yNextVal;
					}

					iInnerCount++;
					i++;
				}

				// Example: three samples at screen y 100, 104 and 108 in one column give a mean of
				// 104, and an envelope stroke from 108 to 100.
				yValAccum /= iInnerCount;

				pt.X = ptMax.X = ptMin.X = iColumn;
				pt.Y = yValAccum;
				ptMax.Y = yMaxVal;
				ptMin.Y = yMinVal;

				if (ctx == null)
				{
					ctx = streamGeo.Open();
					ctxEnv = envelopeGeo.Open();

					ctx.BeginFigure(pt, false, false);
					// The envelope opens with a vertical stroke in the first column; each later
					// column adds a stroke to its max and then to its min. The zigzag covers every
					// column's range.
					ctxEnv.BeginFigure(ptMax, false, false);
					ctxEnv.LineTo(ptMin, true, true);
				}
				else
				{
					ctx.LineTo(pt, true, true);
					if (ctxEnv != null)
						ctxEnv.LineTo(ptMax, true, true);

					if (ctxEnv != null)
						ctxEnv.LineTo(ptMin, true, true);
				}
			}

			if (ctx != null)
				ctx.Close();

			streamGeo.Freeze();

			if (ctxEnv != null)
				ctxEnv.Close();

			envelopeGeo.Freeze();

			SolidColorBrush brEnvelope = Brushes.Transparent;
			brEnvelope.Freeze();

			if (drawEnvelope)
			{
				dc.DrawGeometry(brEnvelope, m_penEnvelope, envelopeGeo);
				dc.DrawGeometry(brEnvelope, m_penGraph, streamGeo);
			}
			else
			{
				dc.DrawGeometry(brEnvelope, m_penGraph, envelopeGeo);
			}

			dc.Pop();
		}

		/// <summary>
		/// Shared by both axes. With bVertical it places vertical lines at x values with labels
		/// below the plot; otherwise it places horizontal lines at y values with labels left of it.
		/// The spacing argument is the wanted pixel gap, which CalcStepSize rounds to a 1-2-5 step.
		/// </summary>
		private void DrawGrid(DrawingContext dc, double spacing, bool bVertical)
		{
			Point ptStart = new Point();
			Point ptEnd = new Point();

			double startPos, endPos, startPosOffset, endPosOffset, min, max;

			if (bVertical)
			{
				startPos = m_rGraph.Top;
				endPos = m_rGraph.Bottom;
				startPosOffset = m_rGraph.Left;
				endPosOffset = m_rGraph.Right;

				min = m_wxMin;
				max = m_wxMax;
			}
			else
			{
				startPos = m_rGraph.Left;
				endPos = m_rGraph.Right;
				startPosOffset = m_rGraph.Top;
				endPosOffset = m_rGraph.Bottom;

				min = m_wyMin;
				max = m_wyMax;
			}

			double gridRange = max - min;

			// Also stops when no data is loaded, since the unset extremes make the range infinite.
			if (double.IsInfinity(gridRange) || double.IsNaN(gridRange) || gridRange == 0)
				return;

			double targetSteps = (endPosOffset - startPosOffset) / spacing;

			double stepSize = CalcStepSize(gridRange, targetSteps);
			if (double.IsInfinity(stepSize) || double.IsNaN(stepSize) || stepSize == 0)
				return;

			// Truncates toward zero to a multiple of the step. Example: min 93 with step 5 starts
			// at 90, below the window, so that line is neither drawn nor labelled, and the loop
			// moves on to 95.
			double graphVal = (int)(min / stepSize) * stepSize;

			double graphDrawPos = 0;
			if (bVertical)
			{
				graphDrawPos = ValToScreenX(graphVal) - startPosOffset;
			}
			else
			{
				graphDrawPos = endPosOffset - ValToScreenY(graphVal);
			}

			double stepDrawSpace = 0;
			if (bVertical)
			{
				// Pixel length of one step, taken as the difference of two conversions so that the
				// plot offset cancels.
				stepDrawSpace = Math.Abs(this.ValToScreenX(stepSize) - this.ValToScreenX(0));
			}
			else
			{
				stepDrawSpace = Math.Abs(this.ValToScreenY(stepSize) - this.ValToScreenY(0));
			}

			if (bVertical)
			{
				ptStart.Y = startPos;
				ptEnd.Y = endPos;
			}
			else
			{
				ptStart.X = startPos;
				ptEnd.X = endPos;
			}

			double curDrawFloatPos;

			if (bVertical)
			{
				curDrawFloatPos = startPosOffset + graphDrawPos;
			}
			else
			{
				// graphDrawPos was measured up from the bottom, so this gives back the screen y of
				// the first value; the y loop then climbs by decreasing screen y until it passes
				// the top.
				curDrawFloatPos = endPosOffset - graphDrawPos;
			}

			while (true)
			{
				if (bVertical)
				{
					ptStart.X = ptEnd.X = curDrawFloatPos;
				}
				else
				{
					ptStart.Y = ptEnd.Y = curDrawFloatPos;
				}

				// Lines depend on ShowGrid, but labels below are still drawn for every in-plot
				// position.
				if (ShowGrid && curDrawFloatPos <= endPosOffset && curDrawFloatPos >= startPosOffset)
					dc.DrawLine(m_penGrid, ptStart, ptEnd);

				double gridLabelNum;
				if (bVertical)
				{
					// The label value is read back from the pixel position, not accumulated from
					// the start value.
					gridLabelNum = ScreenToValX(curDrawFloatPos);
				}
				else
				{
					gridLabelNum = ScreenToValY(curDrawFloatPos);
				}

				string strGridLabel;
				if (bVertical)
				{
					strGridLabel = this.FormatXLabel(gridLabelNum);
				}
				else
				{
					strGridLabel = this.FormatYLabel(gridLabelNum);
				}

				FormattedText ftLabel = new FormattedText(strGridLabel,
					m_cultureInfo, FlowDirection.LeftToRight,
					m_typeface, FontSize, Brushes.Black);

				if (curDrawFloatPos <= endPosOffset && curDrawFloatPos >= startPosOffset)
				{
					if (bVertical)
					{
						dc.DrawText(ftLabel, new Point(curDrawFloatPos - ftLabel.Width / 2, ptEnd.Y));
					}
					else
					{
						// Right-aligned 3 px left of the plot and raised by two thirds of the text
						// height so it sits beside its line.
						dc.DrawText(ftLabel, new Point(ptStart.X - ftLabel.Width - 3, curDrawFloatPos - ftLabel.Height / 1.5));
					}
				}

				if (bVertical)
				{
					curDrawFloatPos += stepDrawSpace;

					if (curDrawFloatPos > endPosOffset)
					{
						break;
					}
				}
				else
				{
					curDrawFloatPos -= stepDrawSpace;

					if (curDrawFloatPos < startPosOffset)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Example: range 20 over 5 steps gives 4, magnitude 1, and a rounded digit of 4 promoted
		/// to 5, so the step is 5. A range of 0.37 gives 0.074, magnitude 0.01, a digit of 7
		/// promoted to 10, so the step is 0.1. Both magnitude values pass through float.
		/// </summary>
		private double CalcStepSize(double range, double targetSteps)
		{
			// calculate an initial guess at step size
			double dTempStep = range / targetSteps;

			// get the magnitude of the step size
			double dMag = (float)Math.Floor(Math.Log10(dTempStep));
			double dMagPow = (float)Math.Pow(10, dMag);

			// calculate most significant digit of the new step size
			double dMSD = (int)(dTempStep / dMagPow + 0.5);

			// promote the MSD to either 1, 2, or 5
			if (dMSD > 5)
				dMSD = 10;
			else if (dMSD > 2)
				dMSD = 5;
			else if (dMSD > 1)
				dMSD = 2;
			else if (dMSD > 0)
				dMSD = 1;

			return dMSD * dMagPow;
		}

		private double ScreenToValX(double scrX)
		{
			// Linear map of the plot width onto the x window. Example: window 90..110 with plot
			// left 50 and width 400 puts pixel 250 at 100.
			return ((scrX - m_rGraph.Left) / m_rGraph.Width) * (m_wxMax - m_wxMin) + m_wxMin;
		}

		private double ScreenToValY(double scrY)
		{
			// Inverted because screen y grows downward: the top edge maps to m_wyMax.
			return (1 - ((scrY - m_rGraph.Top) / m_rGraph.Height)) * (m_wyMax - m_wyMin) + m_wyMin;
		}

		private double ValToScreenX(double xVal)
		{
			return ((xVal - m_wxMin) / (m_wxMax - m_wxMin)) * (m_rGraph.Width) + m_rGraph.Left;
		}

		private double ValToScreenY(double yVal)
		{
			// Inverse of ScreenToValY: m_wyMin lands on the bottom edge and m_wyMax on the top.
			return (1 - (yVal - m_wyMin) / (m_wyMax - m_wyMin)) * m_rGraph.Height + m_rGraph.Top;
		}

		/// <summary>
		/// Returns 0,0 when there is no data. Otherwise a binary search narrows to two adjacent
		/// indices, which needs x ascending. Example: x = 0..4 with xPos 2.6 narrows to indices 2
		/// and 3; the distances are 0.6 and 0.4, so index 3 wins. Ties go to the upper index, and
		/// positions beyond either end snap to the end sample.
		/// </summary>
		public void FindNearest(double xPos, out double xVal, out double yVal)
		{
			if (m_xData == null || m_yData == null)
			{
				xVal = 0;
				yVal = 0;
				return;
			}

			// binary search
			int indexMin = 0;
			int indexMax = m_xData.Length - 1;

			int resultIndex = 0;
			bool exactFound = false;

			while (indexMax - indexMin >= 2)
			{
				resultIndex = (indexMax - indexMin) / 2 + indexMin;

				if (xPos > m_xData[resultIndex])
				{
					indexMin = resultIndex;
				}
				else if (xPos < m_xData[resultIndex])
				{
					indexMax = resultIndex;
				}
				else
				{
					exactFound = true;
					break;
				}
			}

			if (!exactFound && (indexMax - indexMin >= 1))
			{
				double MinDist = xPos - m_xData[indexMin];
				double MaxDist = m_xData[indexMax] - xPos;
				if (MinDist < MaxDist)
				{
					resultIndex = indexMin;
				}
				else
				{
					resultIndex = indexMax;
				}
			}

			xVal = m_xData[resultIndex];
			yVal = m_yData[resultIndex];
		}

		/// <summary>
		/// Treats the value plus XAxisOffset as seconds; hours come from TotalHours, so they can
		/// pass 24. Example: 3725 gives 01:02:05.
		/// </summary>
		public virtual string FormatXLabel(double val)
		{
			if (Double.IsInfinity(val) || Double.IsNaN(val))
				return "";

			TimeSpan ts = TimeSpan.FromSeconds(val + XAxisOffset);

			return String.Format("{0:00}:{1:00}:{2:00}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
		}

		/// <summary>
		/// The scaled value gets three decimals below 9 and one decimal otherwise, so 0.5 with
		/// factor 2 gives "1.000" and 12.34 gives "12.3". Every negative value falls in the
		/// three-decimal branch.
		/// </summary>
		protected virtual string FormatYLabel(double val)
		{
			if (Double.IsInfinity(val) || Double.IsNaN(val))
				return "";

			val *= ConversionFactor;
			if (val < 9)
			{
				return val.ToString("0.000");
			}

			return val.ToString("0.0");
		}

		#region Input events

		/// <summary>
		/// Capture keeps move and up events coming even outside the element. Any button records the
		/// start point, but only the left button starts scrolling.
		/// </summary>
		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			Mouse.Capture(this);

			m_prevPoint = Mouse.GetPosition(this);

			if (e.ChangedButton == MouseButton.Left)
			{
				m_bScrolling = true;
			}

			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			ReleaseMouseCapture();

			// A left click without a drag recentres on the clicked point. Example: in a 400 px
			// plot showing 20 units, a click at 300 px moves CurPosition by (300-200)/400*20 = +5.
			if (!dragging && e.ChangedButton == MouseButton.Left)
			{
				Point currentPosition = Mouse.GetPosition(this);
				double newScreenX = currentPosition.X - m_rGraph.Left;

				double ScreenXCenter = m_rGraph.Width / 2.0;

				double XMoveDistance = newScreenX - ScreenXCenter;

				CurPosition += XMoveDistance / m_rGraph.Width * (m_wxMax - m_wxMin);

				RaisePositionChanged();
			}

			if (e.ChangedButton == MouseButton.Right)
			{
				// Opens the element's ContextMenu, so a menu must be assigned for a right click to
				// work.
				ContextMenu.IsOpen = true;
			}

			// Reset for every button so the next press starts from a clean state.
			dragging = false;
			m_bScrolling = false;
			base.OnMouseUp(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			Point ptNow = Mouse.GetPosition(this);
			m_ptCursor = ptNow;
			// Recorded on every move so the hover highlight follows the pointer; the
			// InvalidateVisual below redraws it.
			m_bCursorPresent = true;

			if (m_bScrolling)
			{
				dragging = true;

				Vector delta = ptNow - m_prevPoint;
				m_prevPoint = ptNow;

				// The window moves opposite to the pointer so the curve follows the hand. Dragging
				// 40 px right in a 400 px plot showing 20 units lowers CurPosition by 2.
				CurPosition -= (delta.X) / m_rGraph.Width * (m_wxMax - m_wxMin);
				RaisePositionChanged();
			}
			InvalidateVisual();
			base.OnMouseMove(e);
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			m_bCursorPresent = false;
			InvalidateVisual();
			base.OnMouseLeave(e);
		}

		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			// Zooms only while a Ctrl key is held; otherwise the wheel event just passes to the
			// base class.
			if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
			{
				if (e.Delta > 0)
				{
					ZoomInX();
				}
				else
				{
					ZoomOutX();
				}
			}

			base.OnMouseWheel(e);
		}

		/// <summary>
		/// Each step shrinks the window by 7% while it is wider than 0.1% of the data span, so the
		/// last step can land slightly below that limit.
		/// </summary>
		public void ZoomInX()
		{
			if (XZoom > (m_xMax - m_xMin) * .001)
			{
				XZoom -= XZoom * 0.07;
			}
		}

		/// <summary>
		/// Grows the window by 7% while it is under twice the data span, so it can also overshoot
		/// that limit by one step.
		/// </summary>
		public void ZoomOutX()
		{
			if (XZoom < (m_xMax - m_xMin) * 2)
			{
				XZoom += XZoom * 0.07;
			}
		}

		/// <summary>
		/// Sets the window to exactly twice the data span, the ZoomOutX limit.
		/// </summary>
		public void ZoomMaxX()
		{
			XZoom = (m_xMax - m_xMin) * 2;
		}

		#endregion

		#endregion
	}
}
