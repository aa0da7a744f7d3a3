/*
 * Provides the shared base for graph controls. It holds sample lists, scaling, scroll offset,
 * markers and colors as dependency properties, and it turns mouse input into scrolling, marker
 * hits, new marker spans and hover tracking. Sample lists are bound by path to the DataContext
 * through BindChannel and SetupStim. Color options bind to a static options object, which
 * InitializeOptions must supply before graphs are constructed or loaded. Property changes,
 * collection changes and option color changes are all passed to the virtual hooks
 * OnPropertyChanged and OnCollectionChanged. Pointer handling sets the protected changed flag
 * whenever hover or marker state moves.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Specialized;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Data;
using ObnoTec.Controls.Graphs;
using ObnoTec.Models;

namespace ObnoTec.Controls
{
    public class GraphBaseControl : Border, IDisposable
    {
        #region Static Elements

        /// <summary>
        /// All routed events bubble. Draw, DrawStarted and DrawEnded carry the pointer position
        /// already converted to data coordinates by InvokeDraw. MarkerClicked and MarkerAdded carry
        /// a GraphMarker.
        /// </summary>
        public static readonly RoutedEvent DrawEvent = EventManager.RegisterRoutedEvent("Draw", RoutingStrategy.Bubble, typeof(DrawEventHandler), typeof(GraphBaseControl));
        public static readonly RoutedEvent DrawStartedEvent = EventManager.RegisterRoutedEvent("DrawStarted", RoutingStrategy.Bubble, typeof(DrawEventHandler), typeof(GraphBaseControl));
        public static readonly RoutedEvent DrawEndedEvent = EventManager.RegisterRoutedEvent("DrawEnded", RoutingStrategy.Bubble, typeof(DrawEventHandler), typeof(GraphBaseControl));
        public static readonly RoutedEvent MarkerClickedEvent = EventManager.RegisterRoutedEvent("MarkerClicked", RoutingStrategy.Bubble, typeof(MarkerEventHandler), typeof(GraphBaseControl));
        public static readonly RoutedEvent MarkerAddedEvent = EventManager.RegisterRoutedEvent("MarkerAdded", RoutingStrategy.Bubble, typeof(MarkerEventHandler), typeof(GraphBaseControl));
        public static readonly RoutedEvent RedrawBufferEvent = EventManager.RegisterRoutedEvent("RedrawBuffer", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GraphBaseControl));
        public static readonly RoutedEvent RenderBufferEvent = EventManager.RegisterRoutedEvent("RenderBuffer", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GraphBaseControl));

        /// <summary>
        /// Offset is the data x value shown at the left edge. It binds two-way by default, so a
        /// bound source sees the new value as the user drags the graph.
        /// </summary>
        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register("Offset", typeof(double), typeof(GraphBaseControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PropertyChangedCallback));
        /// <summary>
        /// -1 means no upper limit. InvokeMouseMove clamps Offset to this value only when it is
        /// zero or more.
        /// </summary>
        public static readonly DependencyProperty MaximumOffsetProperty = DependencyProperty.Register("MaximumOffset", typeof(int), typeof(GraphBaseControl), new UIPropertyMetadata(-1));
        /// <summary>
        /// The bottom edge maps to 0 and the top edge maps to ScaleY, as computed in InvokeDraw.
        /// </summary>
        public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register("ScaleY", typeof(double), typeof(GraphBaseControl), new UIPropertyMetadata(1.0, PropertyChangedCallback));
        /// <summary>
        /// ScaleX is the span of data x that fills ActualWidth. ActualWidth / ScaleX gives pixels
        /// per data unit. For example, a width of 500 and ScaleX 10 give 50 pixels per unit.
        /// </summary>
        public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register("ScaleX", typeof(double), typeof(GraphBaseControl), new UIPropertyMetadata(1.0, PropertyChangedCallback));
        /// <summary>
        /// Every IList&lt;Sample&gt; property uses DataChangedCallback. That callback moves the
        /// collection-changed subscription from the old list to the new one, so edits to an
        /// observable list reach OnCollectionChanged without the property being set again.
        /// </summary>
        public static readonly DependencyProperty WorkRestLinesProperty = DependencyProperty.Register("WorkRestLines", typeof(IList<Sample>), typeof(GraphBaseControl), new UIPropertyMetadata(null, DataChangedCallback));
        public static readonly DependencyProperty Channel1Property = DependencyProperty.Register("Channel1", typeof(IList<Sample>), typeof(GraphBaseControl), new UIPropertyMetadata(null, DataChangedCallback));
        public static readonly DependencyProperty Channel2Property = DependencyProperty.Register("Channel2", typeof(IList<Sample>), typeof(GraphBaseControl), new UIPropertyMetadata(null, DataChangedCallback));
        public static readonly DependencyProperty Channel3Property = DependencyProperty.Register("Channel3", typeof(IList<Sample>), typeof(GraphBaseControl), new UIPropertyMetadata(null, DataChangedCallback));
        public static readonly DependencyProperty Channel4Property = DependencyProperty.Register("Channel4", typeof(IList<Sample>), typeof(GraphBaseControl), new UIPropertyMetadata(null, DataChangedCallback));
        public static readonly DependencyProperty Template1Property = DependencyProperty.Register("Template1", typeof(IList<Sample>), typeof(GraphBaseControl), new UIPropertyMetadata(null, DataChangedCallback));
        public static readonly DependencyProperty Template2Property = DependencyProperty.Register("Template2", typeof(IList<Sample>), typeof(GraphBaseControl), new UIPropertyMetadata(null, DataChangedCallback));
        public static readonly DependencyProperty Stim1Property = DependencyProperty.Register("Stim1", typeof(IList<Sample>), typeof(GraphBaseControl), new UIPropertyMetadata(null, DataChangedCallback));
        public static readonly DependencyProperty Stim2Property = DependencyProperty.Register("Stim2", typeof(IList<Sample>), typeof(GraphBaseControl), new UIPropertyMetadata(null, DataChangedCallback));
        public static readonly DependencyProperty Stim3Property = DependencyProperty.Register("Stim3", typeof(IList<Sample>), typeof(GraphBaseControl), new UIPropertyMetadata(null, DataChangedCallback));
        public static readonly DependencyProperty Stim4Property = DependencyProperty.Register("Stim4", typeof(IList<Sample>), typeof(GraphBaseControl), new UIPropertyMetadata(null, DataChangedCallback));
        public static readonly DependencyProperty Threshold1Property = DependencyProperty.Register("Threshold1", typeof(IList<Sample>), typeof(GraphBaseControl), new UIPropertyMetadata(null, DataChangedCallback));
        public static readonly DependencyProperty Threshold2Property = DependencyProperty.Register("Threshold2", typeof(IList<Sample>), typeof(GraphBaseControl), new UIPropertyMetadata(null, DataChangedCallback));
        public static readonly DependencyProperty IsThreshold1EnabledProperty = DependencyProperty.Register("IsThreshold1Enabled", typeof(bool), typeof(GraphBaseControl), new UIPropertyMetadata(true, PropertyChangedCallback));
        public static readonly DependencyProperty IsThreshold2EnabledProperty = DependencyProperty.Register("IsThreshold2Enabled", typeof(bool), typeof(GraphBaseControl), new UIPropertyMetadata(true, PropertyChangedCallback));
        public static readonly DependencyProperty IsFilledProperty = DependencyProperty.Register("IsFilled", typeof(bool), typeof(GraphBaseControl), new UIPropertyMetadata(false, PropertyChangedCallback));
        public static readonly DependencyProperty TemplateThicknessProperty = DependencyProperty.Register("TemplateThickness", typeof(double), typeof(GraphBaseControl), new UIPropertyMetadata(30.0, PropertyChangedCallback));
        public static readonly DependencyProperty IsScrollingEnabledProperty = DependencyProperty.Register("IsScrollingEnabled", typeof(bool), typeof(GraphBaseControl), new UIPropertyMetadata(true));
        /// <summary>
        /// InvokeMouseDown sets this true and InvokeMouseUp sets it false, even when
        /// IsScrollingEnabled is false. It binds two-way so a bound source can follow a drag.
        /// </summary>
        public static readonly DependencyProperty IsScrollingProperty = DependencyProperty.Register("IsScrolling", typeof(bool), typeof(GraphBaseControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty MaximumXProperty = DependencyProperty.Register("MaximumX", typeof(double), typeof(GraphBaseControl), new UIPropertyMetadata(0.0, PropertyChangedCallback));
        /// <summary>
        /// If the assigned list raises collection changes, DataChangedCallback subscribes to them
        /// the same way as for sample lists.
        /// </summary>
        public static readonly DependencyProperty MarkersProperty = DependencyProperty.Register("Markers", typeof(IList<GraphMarker>), typeof(GraphBaseControl), new UIPropertyMetadata(null, DataChangedCallback));
        public static readonly DependencyProperty MarkerHeadersProperty = DependencyProperty.Register("MarkerHeaders", typeof(bool), typeof(GraphBaseControl), new UIPropertyMetadata(true, PropertyChangedCallback));
        public static readonly DependencyProperty ShowMarkersProperty = DependencyProperty.Register("ShowMarkers", typeof(bool), typeof(GraphBaseControl), new UIPropertyMetadata(true, PropertyChangedCallback));
        /// <summary>
        /// StimSkip is reset to 0 by ClearStim and by SetupStim. The static SetupStim sets it to 1
        /// or 2 on the second graph.
        /// </summary>
        public static readonly DependencyProperty StimSkipProperty = DependencyProperty.Register("StimSkip", typeof(int), typeof(GraphBaseControl), new UIPropertyMetadata(0, PropertyChangedCallback));
        /// <summary>
        /// HoverPoint is null when no point is near the pointer. Each change goes through
        /// PropertyChangedCallback, so subclasses see "HoverPoint" in OnPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty HoverPointProperty = DependencyProperty.Register("HoverPoint", typeof(GraphPoint?), typeof(GraphBaseControl), new UIPropertyMetadata(null, PropertyChangedCallback));
        /// <summary>
        /// IsAddingMarker uses its own callback, so OnIsAddingMarkerChanged runs for both true and
        /// false. That includes the automatic reset in InvokeMouseUp.
        /// </summary>
        public static readonly DependencyProperty IsAddingMarkerProperty = DependencyProperty.Register("IsAddingMarker", typeof(bool), typeof(GraphBaseControl), new PropertyMetadata(false, IsAddingMarkerChanged));
        public static readonly DependencyProperty AddingMarkerTypeProperty = DependencyProperty.Register("AddingMarkerType", typeof(GraphMarkerType), typeof(GraphBaseControl), new PropertyMetadata(default(GraphMarkerType)));
        public static readonly DependencyProperty WorkColor1Property = DependencyProperty.Register("WorkColor1", typeof(Color), typeof(GraphBaseControl), new UIPropertyMetadata(Colors.Red, PropertyChangedCallback));
        public static readonly DependencyProperty WorkColor2Property = DependencyProperty.Register("WorkColor2", typeof(Color), typeof(GraphBaseControl), new UIPropertyMetadata(Colors.Green, PropertyChangedCallback));
        public static readonly DependencyProperty WorkColor3Property = DependencyProperty.Register("WorkColor3", typeof(Color), typeof(GraphBaseControl), new UIPropertyMetadata(Colors.Gold, PropertyChangedCallback));
        public static readonly DependencyProperty WorkColor4Property = DependencyProperty.Register("WorkColor4", typeof(Color), typeof(GraphBaseControl), new UIPropertyMetadata(Colors.Blue, PropertyChangedCallback));
        public static readonly DependencyProperty RestColor1Property = DependencyProperty.Register("RestColor1", typeof(Color), typeof(GraphBaseControl), new UIPropertyMetadata(Colors.Salmon, PropertyChangedCallback));
        public static readonly DependencyProperty RestColor2Property = DependencyProperty.Register("RestColor2", typeof(Color), typeof(GraphBaseControl), new UIPropertyMetadata(Colors.LimeGreen, PropertyChangedCallback));
        public static readonly DependencyProperty RestColor3Property = DependencyProperty.Register("RestColor3", typeof(Color), typeof(GraphBaseControl), new UIPropertyMetadata(Colors.Yellow, PropertyChangedCallback));
        public static readonly DependencyProperty RestColor4Property = DependencyProperty.Register("RestColor4", typeof(Color), typeof(GraphBaseControl), new UIPropertyMetadata(Colors.CornflowerBlue, PropertyChangedCallback));
        public static readonly DependencyProperty RegaColorProperty = DependencyProperty.Register("RegaColor", typeof(Color), typeof(GraphBaseControl), new UIPropertyMetadata(Colors.Gray, PropertyChangedCallback));
        public static readonly DependencyProperty StimColor1Property = DependencyProperty.Register("StimColor1", typeof(Color), typeof(GraphBaseControl), new UIPropertyMetadata(Colors.Green, PropertyChangedCallback));
        public static readonly DependencyProperty StimColor2Property = DependencyProperty.Register("StimColor2", typeof(Color), typeof(GraphBaseControl), new UIPropertyMetadata(Colors.Green, PropertyChangedCallback));
        public static readonly DependencyProperty StimColor3Property = DependencyProperty.Register("StimColor3", typeof(Color), typeof(GraphBaseControl), new UIPropertyMetadata(Colors.Green, PropertyChangedCallback));
        public static readonly DependencyProperty StimColor4Property = DependencyProperty.Register("StimColor4", typeof(Color), typeof(GraphBaseControl), new UIPropertyMetadata(Colors.Green, PropertyChangedCallback));
        public static readonly DependencyProperty TemplateColor1Property = DependencyProperty.Register("TemplateColor1", typeof(Color), typeof(GraphBaseControl), new UIPropertyMetadata(Colors.Yellow, PropertyChangedCallback));
        public static readonly DependencyProperty TemplateColor2Property = DependencyProperty.Register("TemplateColor2", typeof(Color), typeof(GraphBaseControl), new UIPropertyMetadata(Colors.Yellow, PropertyChangedCallback));

        /// <summary>
        /// Index i holds channel i + 1. BindChannel relies on this order when it indexes with
        /// channel - 1.
        /// </summary>
        public static readonly DependencyProperty[] EmgProperties = new DependencyProperty[]
        {
            Channel1Property, Channel2Property, Channel3Property, Channel4Property
        };

        public static readonly DependencyProperty[] TemplateProperties = new DependencyProperty[]
        {
            Template1Property, Template2Property
        };

        public static readonly DependencyProperty[] ThresholdProperties = new DependencyProperty[]
        {
            Threshold1Property, Threshold2Property
        };

        /// <summary>
        /// ClearBindings walks these three groups. Stim, marker and work/rest properties are not in
        /// them, so ClearBindings leaves those bindings in place.
        /// </summary>
        public static readonly DependencyProperty[][] AllProperties = new DependencyProperty[][]
        {
            EmgProperties, TemplateProperties, ThresholdProperties
        };

        public static readonly DependencyProperty[] StimProperties = new DependencyProperty[]
        {
            Stim1Property, Stim2Property, Stim3Property, Stim4Property
        };

        /// <summary>
        /// StimColorProperties is parallel to StimProperties, so GetStim(i) and GetStimColor(i)
        /// refer to the same stimulus slot.
        /// </summary>
        public static readonly DependencyProperty[] StimColorProperties = new DependencyProperty[]
        {
            StimColor1Property, StimColor2Property, StimColor3Property, StimColor4Property
        };

        /// <summary>
        /// Each entry is bound to the property of the same name on the options object, so that
        /// object needs properties with these exact names. WorkColor3/4 and RestColor3/4 are not
        /// listed and keep their own values.
        /// </summary>
        public static readonly DependencyProperty[] OptionProperties = new DependencyProperty[]
        {
            IsFilledProperty,
            RegaColorProperty,
            WorkColor1Property, WorkColor2Property,
            RestColor1Property, RestColor2Property,
            StimColor1Property, StimColor2Property, StimColor3Property, StimColor4Property,
            TemplateColor1Property, TemplateColor2Property
        };

        public event DrawEventHandler Draw
        {
            add { AddHandler(DrawEvent, value); }
            remove { RemoveHandler(DrawEvent, value); }
        }

        public event DrawEventHandler DrawStarted
        {
            add { AddHandler(DrawStartedEvent, value); }
            remove { RemoveHandler(DrawStartedEvent, value); }
        }

        public event DrawEventHandler DrawEnded
        {
            add { AddHandler(DrawEndedEvent, value); }
            remove { RemoveHandler(DrawEndedEvent, value); }
        }

        public event MarkerEventHandler MarkerClicked
        {
            add { AddHandler(MarkerClickedEvent, value); }
            remove { RemoveHandler(MarkerClickedEvent, value); }
        }

        public event MarkerEventHandler MarkerAdded
        {
            add { AddHandler(MarkerAddedEvent, value); }
            remove { RemoveHandler(MarkerAddedEvent, value); }
        }

        public event RoutedEventHandler RedrawBuffer
        {
            add { AddHandler(RedrawBufferEvent, value); }
            remove { RemoveHandler(RedrawBufferEvent, value); }
        }

        public event RoutedEventHandler RenderBuffer
        {
            add { AddHandler(RenderBufferEvent, value); }
            remove { RemoveHandler(RenderBufferEvent, value); }
        }

        public double Offset
        {
            get { return (double)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        public int MaximumOffset
        {
            get { return (int)GetValue(MaximumOffsetProperty); }
            set { SetValue(MaximumOffsetProperty, value); }
        }

        public double ScaleY
        {
            get { return (double)GetValue(ScaleYProperty); }
            set { SetValue(ScaleYProperty, value); }
        }

        public double ScaleX
        {
            get { return (double)GetValue(ScaleXProperty); }
            set { SetValue(ScaleXProperty, value); }
        }

        public IList<Sample> WorkRestLines
        {
            get { return (IList<Sample>)GetValue(WorkRestLinesProperty); }
            set { SetValue(WorkRestLinesProperty, value); }
        }

        public IList<Sample> Channel1
        {
            get { return (IList<Sample>)GetValue(Channel1Property); }
            set { SetValue(Channel1Property, value); }
        }

        public IList<Sample> Channel2
        {
            get { return (IList<Sample>)GetValue(Channel2Property); }
            set { SetValue(Channel2Property, value); }
        }

        public IList<Sample> Channel3
        {
            get { return (IList<Sample>)GetValue(Channel3Property); }
            set { SetValue(Channel3Property, value); }
        }

        public IList<Sample> Channel4
        {
            get { return (IList<Sample>)GetValue(Channel4Property); }
            set { SetValue(Channel4Property, value); }
        }

        public IList<Sample> Template1
        {
            get { return (IList<Sample>)GetValue(Template1Property); }
            set { SetValue(Template1Property, value); }
        }

        public IList<Sample> Template2
        {
            get { return (IList<Sample>)GetValue(Template2Property); }
            set { SetValue(Template2Property, value); }
        }

        public IList<Sample> Stim1
        {
            get { return (IList<Sample>)GetValue(Stim1Property); }
            set { SetValue(Stim1Property, value); }
        }

        public IList<Sample> Stim2
        {
            get { return (IList<Sample>)GetValue(Stim2Property); }
            set { SetValue(Stim2Property, value); }
        }

        public IList<Sample> Stim3
        {
            get { return (IList<Sample>)GetValue(Stim3Property); }
            set { SetValue(Stim3Property, value); }
        }

        public IList<Sample> Stim4
        {
            get { return (IList<Sample>)GetValue(Stim4Property); }
            set { SetValue(Stim4Property, value); }
        }

        public IList<Sample> Threshold1
        {
            get { return (IList<Sample>)GetValue(Threshold1Property); }
            set { SetValue(Threshold1Property, value); }
        }

        public IList<Sample> Threshold2
        {
            get { return (IList<Sample>)GetValue(Threshold2Property); }
            set { SetValue(Threshold2Property, value); }
        }

        public IList<GraphMarker> Markers
        {
            get { return (IList<GraphMarker>)GetValue(MarkersProperty); }
            set { SetValue(MarkersProperty, value); }
        }

        public bool IsThreshold1Enabled
        {
            get { return (bool)GetValue(IsThreshold1EnabledProperty); }
            set { SetValue(IsThreshold1EnabledProperty, value); }
        }

        public bool IsThreshold2Enabled
        {
            get { return (bool)GetValue(IsThreshold2EnabledProperty); }
            set { SetValue(IsThreshold2EnabledProperty, value); }
        }

        public bool IsFilled
        {
            get { return (bool)GetValue(IsFilledProperty); }
            set { SetValue(IsFilledProperty, value); }
        }

        public double TemplateThickness
        {
            get { return (double)GetValue(TemplateThicknessProperty); }
            set { SetValue(TemplateThicknessProperty, value); }
        }

        public bool IsScrollingEnabled
        {
            get { return (bool)GetValue(IsScrollingEnabledProperty); }
            set { SetValue(IsScrollingEnabledProperty, value); }
        }
        
        public bool IsScrolling
        {
            get { return (bool)GetValue(IsScrollingProperty); }
            set { SetValue(IsScrollingProperty, value); }
        }

        public double MaximumX
        {
            get { return (double)GetValue(MaximumXProperty); }
            set { SetValue(MaximumXProperty, value); }
        }

        public bool MarkerHeaders
        {
            get { return (bool)GetValue(MarkerHeadersProperty); }
            set { SetValue(MarkerHeadersProperty, value); }
        }

        public bool ShowMarkers
        {
            get { return (bool)GetValue(ShowMarkersProperty); }
            set { SetValue(ShowMarkersProperty, value); }
        }

        public int StimSkip
        {
            get { return (int)GetValue(StimSkipProperty); }
            set { SetValue(StimSkipProperty, value); }
        }

        public GraphPoint? HoverPoint
        {
            get { return (GraphPoint?)GetValue(HoverPointProperty); }
            set { SetValue(HoverPointProperty, value); }
        }

        public bool IsAddingMarker
        {
            get { return (bool)GetValue(IsAddingMarkerProperty); }
            set { SetValue(IsAddingMarkerProperty, value); }
        }

        public GraphMarkerType AddingMarkerType
        {
            get { return (GraphMarkerType)GetValue(AddingMarkerTypeProperty); }
            set { SetValue(AddingMarkerTypeProperty, value); }
        }

        public Color WorkColor1
        {
            get { return (Color)GetValue(WorkColor1Property); }
            set { SetValue(WorkColor1Property, value); }
        }

        public Color WorkColor2
        {
            get { return (Color)GetValue(WorkColor2Property); }
            set { SetValue(WorkColor2Property, value); }
        }

        public Color WorkColor3
        {
            get { return (Color)GetValue(WorkColor3Property); }
            set { SetValue(WorkColor3Property, value); }
        }

        public Color WorkColor4
        {
            get { return (Color)GetValue(WorkColor4Property); }
            set { SetValue(WorkColor4Property, value); }
        }

        public Color RestColor1
        {
            get { return (Color)GetValue(RestColor1Property); }
            set { SetValue(RestColor1Property, value); }
        }

        public Color RestColor2
        {
            get { return (Color)GetValue(RestColor2Property); }
            set { SetValue(RestColor2Property, value); }
        }

        public Color RestColor3
        {
            get { return (Color)GetValue(RestColor3Property); }
            set { SetValue(RestColor3Property, value); }
        }

        public Color RestColor4
        {
            get { return (Color)GetValue(RestColor4Property); }
            set { SetValue(RestColor4Property, value); }
        }

        public Color RegaColor
        {
            get { return (Color)GetValue(RegaColorProperty); }
            set { SetValue(RegaColorProperty, value); }
        }

        public Color StimColor1
        {
            get { return (Color)GetValue(StimColor1Property); }
            set { SetValue(StimColor1Property, value); }
        }

        public Color StimColor2
        {
            get { return (Color)GetValue(StimColor2Property); }
            set { SetValue(StimColor2Property, value); }
        }

        public Color StimColor3
        {
            get { return (Color)GetValue(StimColor3Property); }
            set { SetValue(StimColor3Property, value); }
        }

        public Color StimColor4
        {
            get { return (Color)GetValue(StimColor4Property); }
            set { SetValue(StimColor4Property, value); }
        }

        public Color TemplateColor1
        {
            get { return (Color)GetValue(TemplateColor1Property); }
            set { SetValue(TemplateColor1Property, value); }
        }

        public Color TemplateColor2
        {
            get { return (Color)GetValue(TemplateColor2Property); }
            set { SetValue(TemplateColor2Property, value); }
        }

        /// <summary>
        /// unchecked is needed because these hex literals are above int.MaxValue and would
        /// otherwise not fit in int.
        /// </summary>
        public const int markerFg = unchecked((int)0xFFFFA500);
        public const int markerBg = unchecked((int)0x55FFA500);
        public const int artifactFg = unchecked((int)0xFFA5A5A5);
        public const int artifactBg = unchecked((int)0x55A5A5A5);
        /// <summary>
        /// options is static, so every graph instance shares one options object.
        /// </summary>
        static INotifyPropertyChanged options;

        /// <summary>
        /// Constructors bind to options only if it is already set. Loaded binds again and
        /// subscribes to PropertyChanged, so this call must come before graphs are loaded for their
        /// colors to follow the options.
        /// </summary>
        public static void InitializeOptions(INotifyPropertyChanged _options)
        {
            options = _options;
        }

        /// <summary>
        /// Each engine is tried in turn from DirectX to GdiHigh to GdiLow. Any exception from a
        /// constructor drops to the next engine. For example, if SlimDxGraph throws and
        /// GdiGraph(false) works, the caller gets a GdiGraph built with false. A failure in GdiLow
        /// is not caught and reaches the caller.
        /// </summary>
        public static GraphBaseControl CreateGraph(GraphEngine engine)
        {
            switch (engine)
            {
                case GraphEngine.DirectX:
                    try
                    {
                        return new SlimDxGraph();
                    }
                    catch
                    {
                        return CreateGraph(GraphEngine.GdiHigh);
                    }
                case GraphEngine.GdiHigh:
                    try
                    {
                        return new GdiGraph(false);
                    }
                    catch
                    {
                        return CreateGraph(GraphEngine.GdiLow);
                    }
                case GraphEngine.GdiLow:
                    return new GdiGraph(true);
                default:
                    // Only values outside the three handled enum members reach this line.
                    throw new InvalidOperationException("Invalid graph engine: " + engine);
            }
        }
        #endregion

        /// <summary>
        /// graphPoints holds the screen positions searched for hover hits in InvokeMouseMove. This
        /// class only reads it.
        /// </summary>
        protected List<GraphPoint> graphPoints = new List<GraphPoint>();
        /// <summary>
        /// changed starts true, and this class only ever sets it. It goes true on every hover
        /// change and every marker-span update.
        /// </summary>
        protected bool changed = true;
        /// <summary>
        /// markerStart and markerEnd hold a marker span being dragged, in data x units. A value of
        /// -1 means no span is in progress, and InvokeMouseUp only reports a span when both are
        /// zero or more.
        /// </summary>
        protected float markerStart = -1, markerEnd = -1;
        /// <summary>
        /// start holds the last pointer position during a drag. InvokeMouseMove replaces it each
        /// time, so each scroll step uses only the movement since the previous event.
        /// </summary>
        Point start;

        public GraphBaseControl()
        {
            // Mouse handlers only pass the position to the protected Invoke methods, which
            // subclasses can also call with their own coordinates.
            Loaded += GraphBaseControl_Loaded;
            Unloaded += GraphBaseControl_Unloaded;
            MouseLeftButtonDown += GraphBaseControl_MouseLeftButtonDown;
            MouseLeftButtonUp += GraphBaseControl_MouseLeftButtonUp;
            MouseMove += GraphBaseControl_MouseMove;
            MouseLeave += GraphBaseControl_MouseLeave;

            BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#444"));
            // Thickness order is left, top, right, bottom, so only the left and bottom edges get
            // the border.
            BorderThickness = new Thickness(1, 0, 0, 1);

            // This binds immediately so option colors apply before the control is loaded.
            // GraphBaseControl_Loaded repeats the binding because Unloaded clears it.
            if (options != null)
            {
                foreach (DependencyProperty prop in OptionProperties)
                {
                    SetBinding(prop, new Binding(prop.Name) { Source = options });
                }
            }
        }

        /// <summary>
        /// Clears the channel, template and threshold bindings. Clearing a binding also removes the
        /// local value, so each property falls back to its default of null and triggers
        /// DataChangedCallback.
        /// </summary>
        public void ClearBindings()
        {
            foreach (DependencyProperty[] array in AllProperties)
            {
                foreach (DependencyProperty prop in array)
                {
                    BindingOperations.ClearBinding(this, prop);
                }
            }
        }

        /// <summary>
        /// channel is 1-based, and values outside 1 to 4 fail on the array index. Paths resolve
        /// against the DataContext. For example, channel 2 with suffix "X" binds Channel2 to
        /// "Channel2.SamplesX", Template2 to "Template2.Samples" and Threshold2 to "Threshold2".
        /// </summary>
        public void BindChannel(int channel, string suffix)
        {
            SetBinding(EmgProperties[channel - 1], new Binding("Channel" + channel + ".Samples" + suffix));

            // Only channels 1 and 2 have template and threshold properties, so channels 3 and 4
            // bind their samples only.
            if (channel <= 2)
            {
                SetBinding(TemplateProperties[channel - 1], new Binding("Template" + channel + ".Samples"));
                SetBinding(ThresholdProperties[channel - 1], new Binding("Threshold" + channel));
            }
        }

        /// <summary>
        /// Clears all four stimulus bindings, which returns each Stim property to null. It also
        /// resets StimSkip.
        /// </summary>
        public void ClearStim()
        {
            StimSkip = 0;

            foreach (DependencyProperty prop in StimProperties)
            {
                BindingOperations.ClearBinding(this, prop);
            }
        }

        /// <summary>
        /// Binds the first stimCount slots and clears the rest. For example, stimCount 2 binds
        /// Stim1 to "Stim1" and Stim2 to "Stim2", then clears Stim3 and Stim4. A count of 0 or less
        /// clears all four, and a count above 4 binds all four.
        /// </summary>
        public void SetupStim(int stimCount)
        {
            DependencyProperty[] props = StimProperties;

            StimSkip = 0;

            for (int i = 0; i < 4; i++)
            {
                if (i < stimCount)
                {
                    SetBinding(props[i], new Binding("Stim" + (i + 1)));
                }
                else
                {
                    BindingOperations.ClearBinding(this, props[i]);
                }
            }
        }

        /// <summary>
        /// This follows the standard dispose pattern. The real cleanup is left to subclasses that
        /// override Dispose(bool).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Splits up to four stimuli across two graphs, each using its own Stim1 and Stim2 slots.
        /// Example with stimCount 3: graph1 gets "Stim1" and "Stim3", graph2 gets "Stim2", and
        /// graph2.StimSkip becomes 2. Slots above the count are not cleared here, so any earlier
        /// binding on them stays.
        /// </summary>
        public static void SetupStim(GraphBaseControl graph1, GraphBaseControl graph2, int stimCount)
        {
            if (stimCount > 0)
                graph1.SetBinding(Stim1Property, new Binding("Stim1"));

            if (stimCount > 1)
                graph2.SetBinding(Stim1Property, new Binding("Stim2"));

            if (stimCount > 2)
                graph1.SetBinding(Stim2Property, new Binding("Stim3"));

            if (stimCount > 3)
                graph2.SetBinding(Stim2Property, new Binding("Stim4"));

            graph1.StimSkip = 0;
            graph2.StimSkip = stimCount > 2 ? 2 : 1;
        }

        /// <summary>
        /// Unsubscribes and clears the option bindings, so the colors return to their defaults
        /// while the control is detached.
        /// </summary>
        void GraphBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (options != null)
                options.PropertyChanged -= Options_PropertyChanged;

            foreach (DependencyProperty prop in OptionProperties)
            {
                BindingOperations.ClearBinding(this, prop);
            }
        }

        /// <summary>
        /// Loaded can run again after Unloaded, and each run pairs one subscription with the one
        /// removed in Unloaded.
        /// </summary>
        void GraphBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (options != null)
            {
                options.PropertyChanged += Options_PropertyChanged;

                foreach (DependencyProperty prop in OptionProperties)
                {
                    SetBinding(prop, new Binding(prop.Name) { Source = options });
                }
            }
        }

        void GraphBaseControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            InvokeMouseDown(e.GetPosition(this));
        }

        void GraphBaseControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            InvokeMouseUp(e.GetPosition(this));
        }

        void GraphBaseControl_MouseMove(object sender, MouseEventArgs e)
        {
            InvokeMouseMove(e.GetPosition(this));
        }

        void GraphBaseControl_MouseLeave(object sender, MouseEventArgs e)
        {
            InvokeMouseLeave();
        }

        /// <summary>
        /// Forwards only names ending in "Color". A bound option color can reach OnPropertyChanged
        /// both here and through its own property callback, so overrides may see the same name
        /// twice.
        /// </summary>
        void Options_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.EndsWith("Color"))
                OnPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// A single hook serves every subscribed collection, so the override is not told which list
        /// changed.
        /// </summary>
        void CollectionChangedCallback(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnCollectionChanged();
        }

        /// <summary>
        /// Converts pixels to data units. The x value is scaled by ScaleX / ActualWidth and shifted
        /// by Offset. The y value is flipped, because screen y grows downward, and then scaled by
        /// ScaleY. For example, width 500, ScaleX 10, Offset 3 and X 250 give x = 8. Height 200,
        /// ScaleY 2 and Y 50 give y = 1.5.
        /// </summary>
        void InvokeDraw(Point point, RoutedEvent routedEvent)
        {
            double x = (point.X * ScaleX) / ActualWidth + Offset;
            double y = (1.0 - (point.Y / ActualHeight)) * ScaleY;

            RaiseEvent(new DrawEventArgs(new Point(x, y), routedEvent));
        }

        /// <summary>
        /// multiplier is pixels per data unit and is the inverse of the scale used in InvokeDraw.
        /// Offset is read once so the marker span start and the hit test use the same value.
        /// </summary>
        protected void InvokeMouseDown(Point point)
        {
            double multiplier = ActualWidth / ScaleX;
            double offset = Offset;

            start = point;
            // DrawStarted is raised before the first Draw at the same position, so handlers can
            // set up state before drawing.
            InvokeDraw(point, DrawStartedEvent);
            InvokeDraw(start, DrawEvent);
            // Capturing the mouse keeps move and release events coming even when the pointer
            // leaves the control, and InvokeMouseMove treats capture as "dragging".
            CaptureMouse();

            IsScrolling = true;

            if (IsAddingMarker)
            {
                // Both ends start at the pressed position, so a click without movement gives a
                // zero-width span that InvokeMouseUp drops.
                markerStart = markerEnd = (float)(point.X / multiplier + offset);
                changed = true;
            }

            // Hit testing only happens in the strip at the top that is
            // Constants.GraphsMarkerHeight pixels tall. It runs even while adding a marker, so one
            // press can both start a span and raise MarkerClicked.
            if (point.Y < Constants.GraphsMarkerHeight && Markers != null)
            {
                IList<GraphMarker> markers = Markers;

                // The loop runs from the end so a marker later in the list wins where spans
                // overlap. The break raises at most one MarkerClicked per press.
                for (int i = markers.Count - 1; i >= 0; i--)
                {
                    GraphMarker marker = markers[i];
                    double startX = (marker.StartTime.TotalSeconds - offset) * multiplier;
                    double endX = (marker.EndTime.TotalSeconds - offset) * multiplier;

                    // A 5-pixel margin on each side makes narrow markers clickable. For example, a
                    // multiplier of 50, offset 3 and a marker from 4 s to 5 s give startX 50 and
                    // endX 100, so clicks with X between 45 and 105 hit.
                    if (point.X > startX - 5 && point.X < endX + 5)
                    {
                        RaiseEvent(new MarkerEventArgs(marker, MarkerClickedEvent));
                        break;
                    }
                }
            }
        }

        protected void InvokeMouseUp(Point point)
        {
            // Capture is released first so later moves go to the hover branch of InvokeMouseMove.
            ReleaseMouseCapture();

            InvokeDraw(point, DrawEndedEvent);
            IsScrolling = false;

            // Both ends are zero or more only after a press made while IsAddingMarker was true, so
            // ordinary scroll drags skip this block.
            if (markerStart >= 0 && markerEnd >= 0)
            {
                if (Math.Abs(markerEnd - markerStart) > 0)
                {
                    // Min and Max order the span, so dragging leftward also works. For example, a
                    // start of 8.0 and an end of 6.5 give a marker from 6.5 s to 8.0 s.
                    RaiseEvent(new MarkerEventArgs(new GraphMarker
                    {
                        StartTime = TimeSpan.FromSeconds(Math.Min(markerStart, markerEnd)),
                        EndTime = TimeSpan.FromSeconds(Math.Max(markerStart, markerEnd)),
                        Type = AddingMarkerType
                    }, MarkerAddedEvent));
                }

                // Adding mode ends after one press and release whether or not a marker was
                // reported, and the span is cleared so a later release doesn't report it again.
                markerStart = markerEnd = -1;
                IsAddingMarker = false;
            }
        }

        protected void InvokeMouseMove(Point point)
        {
            // Capture means a press is active. Without it, the pointer only updates the hover
            // point.
            if (IsMouseCaptured)
            {
                double multiplier = ActualWidth / ScaleX;
                Vector diff = start - point;
                double newOffset = Offset;

                // While adding a marker, dragging moves the span end instead of scrolling. The end
                // uses the Offset from before this step.
                if (IsAddingMarker)
                {
                    markerEnd = (float)(point.X / multiplier + Offset);
                    changed = true;
                }
                else if (IsScrollingEnabled)
                {
                    // diff is the previous position minus the current one, so dragging left raises
                    // Offset. For example, ScaleX 10, width 500 and a 50-pixel leftward drag add
                    // 1.0. Offset never goes below 0.
                    newOffset = Math.Max(0, Offset + (diff.X * ScaleX) / ActualWidth);
                }

                // The clamp applies even when no scroll happened, so Offset is pulled back
                // whenever it is above a non-negative MaximumOffset.
                if (MaximumOffset >= 0)
                    newOffset = Math.Min(MaximumOffset, newOffset);

                Offset = newOffset;
                // Updating start makes the next diff measure only the movement since this event.
                start = point;
                InvokeDraw(start, DrawEvent);

                // Hover is cleared while dragging so no stale tooltip point stays after content
                // scrolls.
                if (HoverPoint.HasValue)
                {
                    HoverPoint = null;
                    changed = true;
                }
            }
            else
            {
                int foundIndex = -1;
                double shortestDistance = 0.0;
                // acceptableDistance is compared with squared distances, so 49 means a radius of 7
                // pixels. This avoids a square root per point.
                int acceptableDistance = 49;

                for (int i = 0; i < graphPoints.Count; i++)
                {
                    GraphPoint graphPoint = graphPoints[i];
                    double distanceX = graphPoint.X - point.X;
                    double distanceY = graphPoint.Y - point.Y;
                    double distance = distanceX * distanceX + distanceY * distanceY;

                    if (distance < acceptableDistance)
                    {
                        // The strict comparison keeps the earlier index on ties, so the
                        // lowest-indexed point at the shortest distance wins.
                        if (foundIndex == -1 || shortestDistance > distance)
                        {
                            foundIndex = i;
                            shortestDistance = distance;
                        }
                    }
                }

                if (foundIndex != -1)
                {
                    GraphPoint newPoint = graphPoints[foundIndex];
                    if (!HoverPoint.HasValue)
                    {
                        HoverPoint = newPoint;
                        changed = true;
                    }
                    else
                    {
                        GraphPoint oldPoint = HoverPoint.Value;

                        // The hover point is only replaced when X, Y or Value differs. This keeps
                        // changed from being raised on every move over the same point.
                        if (oldPoint.X != newPoint.X || oldPoint.Y != newPoint.Y || oldPoint.Value != newPoint.Value)
                        {
                            HoverPoint = newPoint;
                            changed = true;
                        }
                    }
                }
                else if (HoverPoint.HasValue)
                {
                    HoverPoint = null;
                    changed = true;
                }
            }
        }

        /// <summary>
        /// Clearing on leave stops a hover point from staying visible once the pointer has left the
        /// control.
        /// </summary>
        protected void InvokeMouseLeave()
        {
            if (HoverPoint.HasValue)
            {
                HoverPoint = null;
                changed = true;
            }
        }

        /// <summary>
        /// index is 0-based, so slots 0 to 3 map to Stim1 to Stim4.
        /// </summary>
        protected IList<Sample> GetStim(int index)
        {
            return (IList<Sample>)GetValue(StimProperties[index]);
        }

        protected Color GetStimColor(int index)
        {
            return (Color)GetValue(StimColorProperties[index]);
        }

        /// <summary>
        /// Called for every collection change in any subscribed sample or marker list.
        /// </summary>
        protected virtual void OnCollectionChanged()
        {
        }

        /// <summary>
        /// Receives dependency property names from the callbacks, and option color names from
        /// Options_PropertyChanged.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
        }

        protected virtual void OnIsAddingMarkerChanged()
        {
        }

        /// <summary>
        /// The old list is unsubscribed before the new one is subscribed, so swapping lists leaves
        /// no handler on the old collection. Non-observable lists and null are only passed on to
        /// OnPropertyChanged.
        /// </summary>
        protected static void DataChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphBaseControl control = d as GraphBaseControl;
            INotifyCollectionChanged oldCollection = e.OldValue as INotifyCollectionChanged;
            INotifyCollectionChanged newCollection = e.NewValue as INotifyCollectionChanged;

            if (oldCollection != null)
                oldCollection.CollectionChanged -= control.CollectionChangedCallback;

            if (newCollection != null)
                newCollection.CollectionChanged += control.CollectionChangedCallback;

            control.OnPropertyChanged(e.Property.Name);
        }

        protected static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GraphBaseControl).OnPropertyChanged(e.Property.Name);
        }

        protected static void IsAddingMarkerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GraphBaseControl).OnIsAddingMarkerChanged();
        }

        /// <summary>
        /// The base does nothing. Subclasses release their own resources here when disposing is
        /// true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
