/*
 * Provides a WPF graph control that renders sample series through a GdiContext and shows its front
 * buffer in an Image. On each CompositionTarget.Rendering tick it presents a finished frame when
 * the context is Ready. When the context is Idle, something has changed and the control is
 * visible, Redraw queues a new frame and starts DrawAll. Property, collection, visibility and size
 * changes set the changed flag, and a size change also rebuilds the context at the new pixel size.
 * Horizontal positions follow pixel = (time - Offset) * ActualWidth / ScaleX, and channel values
 * map upward from the bottom edge by ActualHeight / ScaleY.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ObnoTec.Controls.Graphs;
using ObnoTec.Extensions;
using ObnoTec.Models;

namespace ObnoTec.Controls;
public class GdiGraph : GraphBaseControl
{
    /// <summary>
    /// Displays the context's bitmap; its Source is swapped whenever the context is rebuilt.
    /// </summary>
    private readonly Image image;
    private readonly object textureLocker = new();
    private GdiContext context;
    private readonly bool lowQuality;

    public GdiGraph()
        : this(false)
    {
    }

    /// <summary>
    /// The rendering hook is skipped in the designer; visibility changes set changed because Redraw
    /// is skipped while the control is hidden.
    /// </summary>
    public GdiGraph(bool lowQuality)
    {
        this.lowQuality = lowQuality;
        Child = image = new();
        Loaded += GdiGraph_Loaded;

        SnapsToDevicePixels = true;
        image.SnapsToDevicePixels = true;
        if (!DesignerProperties.GetIsInDesignMode(this))
        {
            CompositionTarget.Rendering += OnRendering;
        }

        IsVisibleChanged += (a, b) => changed = true;
    }

    /// <summary>
    /// Builds the context at the size the control has once it is loaded.
    /// </summary>
    private void GdiGraph_Loaded(object sender, RoutedEventArgs e)
    {
        Initialize();
    }

    /// <summary>
    /// Present is checked before the Idle test, so a frame that became Ready is shown and the next
    /// redraw can start in the same tick; while the state is Drawing, neither happens.
    /// </summary>
    private void OnRendering(object sender, EventArgs e)
    {
        if (context != null)
        {
            if (context.State == GdiContextState.Ready)
            {
                context.Present();
            }

            if (context.State == GdiContextState.Idle
                && changed
                && Visibility == Visibility.Visible)
            {
                Redraw();
            }
        }
    }

    /// <summary>
    /// Source is detached before the old context is disposed. The size is truncated to whole
    /// pixels, and a zero size yields a context with no buffers and a null Source.
    /// </summary>
    private void Initialize()
    {
        image.Source = null;
        if (context != null)
        {
            context.Dispose();
            context = null;
        }
        context = new((int)ActualWidth, (int)ActualHeight, lowQuality);
        image.Source = context.Source;
    }

    /// <summary>
    /// Actions are queued in paint order: stimulus bands at the bottom, then templates, channels,
    /// work and rest lines, markers, and thresholds on top. Clear runs at once on the back buffer,
    /// which no worker is drawing into because Redraw is only called while the state is Idle.
    /// </summary>
    private void Redraw()
    {
        context.Clear(0xFFFFFFFF);

        int color1 = TemplateColor1.ToArgb();
        int color2 = TemplateColor2.ToArgb();
        int colorReg = RegaColor.ToArgb();
        bool fill = IsFilled;
        // The marker header height is added only when headers are shown and at least one marker
        // exists.
        float topPad = Convert.ToSingle((ShowMarkers && MarkerHeaders && Markers != null && Markers.Any() ? Constants.GraphsMarkerHeight : 0) + Constants.GraphsTopPadding);
        // Per-sample squares and hover points are drawn only when ScaleX equals 5.
        bool dots = ScaleX == 5;
        double maxX = MaximumX;
        int stimSkip = StimSkip;
        // Converts the template thickness from value units to pixels. Example: TemplateThickness
        // 1, ActualHeight 300 and ScaleY 100 give 3 px.
        float templateThickness = Convert.ToSingle(TemplateThickness * ActualHeight / ScaleY);

        bool drawnToEnd = false;

        // Trailing null stimuli are dropped so the bands share the height only up to the last
        // present one. Example: stimuli 0 and 2 present and 3 null gives a count of 3, each band a
        // third of the height.
        int stimCount = 4;

        while (stimCount > 0 && GetStim(stimCount - 1) == null)
        {
            stimCount--;
        }

        for (var i = 0; i < stimCount; i++)
        {
            // The stimulus color index is shifted by StimSkip while the band index is not.
            var ei = i + stimSkip;
            DrawStim(GetStim(i), i, stimCount, maxX, i, GetStimColor(ei).ToArgb(), ref drawnToEnd);
        }

        // Hover points are rebuilt on every redraw and only collected when dots is true.
        graphPoints.Clear();
        DrawLine(Template1, color1, color1, 0, templateThickness, false, false, false, ref drawnToEnd, graphPoints);
        DrawLine(Template2, color2, color2, 0, templateThickness, false, false, false, ref drawnToEnd, graphPoints);

        DrawLine(Channel1, WorkColor1.ToArgb(), RestColor1.ToArgb(), colorReg, Constants.GraphLineThickness, fill, Channel1 != null, dots, ref drawnToEnd, graphPoints);
        DrawLine(Channel2, WorkColor2.ToArgb(), RestColor2.ToArgb(), colorReg, Constants.GraphLineThickness, fill, Channel1 == null, dots, ref drawnToEnd, graphPoints);
        DrawLine(Channel3, WorkColor3.ToArgb(), RestColor3.ToArgb(), colorReg, Constants.GraphLineThickness, fill, false, dots, ref drawnToEnd, graphPoints);
        DrawLine(Channel4, WorkColor4.ToArgb(), RestColor4.ToArgb(), colorReg, Constants.GraphLineThickness, fill, false, dots, ref drawnToEnd, graphPoints);

        DrawWorkRestLines(WorkRestLines, topPad, ref drawnToEnd);
        DrawMarkers(Markers, markerFg, markerBg, markerStart, markerEnd);
        int thresholdColor1 = WorkColor1.Darken(0.5f).ToArgb();
        int thresholdColor2 = WorkColor2.Darken(0.5f).ToArgb();
        if (IsThreshold1Enabled)
        {
            DrawThreshold(Threshold1, thresholdColor1, ref drawnToEnd);
        }

        if (IsThreshold2Enabled)
        {
            DrawThreshold(Threshold2, thresholdColor2, ref drawnToEnd);
        }

        context.DrawAll();

        changed = false;
    }

    /// <summary>
    /// Draws only the visible range that SampleHelper finds. Each segment from pa to pb takes its
    /// color from pa's type, and consecutive segments of one color build a single EMG run, which is
    /// flushed when the color changes. A segment whose start sample has the EMGContinuous flag is
    /// not drawn and ends the current run, leaving a gap. On the first segment lastColor is 0, but
    /// EmgDraw then finds nothing queued and does nothing.
    /// </summary>
    private void DrawLine(IList<Sample> points,
        int workColor, int restColor, int regaColor, float thickness,
        bool filled, bool addWorkRest, bool dots,
        ref bool drawnToEnd, List<GraphPoint> graphPoints)
    {
        if (points == null)
        {
            return;
        }

        if (points.Count == 0)
        {
            return;
        }

        float width = Convert.ToSingle(ActualWidth);
        float height = Convert.ToSingle(ActualHeight);

        float scaleX = Convert.ToSingle(width / ScaleX);
        float scaleY = Convert.ToSingle(height / ScaleY);
        float offset = Convert.ToSingle(Offset);

        int firstIndex = SampleHelper.FindFirst(scaleX, offset, thickness, points);

        GraphPoint? current = HoverPoint;
        int lastIndex = SampleHelper.FindLast(width, scaleX, offset, thickness, points);
        if (lastIndex != points.Count - 1)
        {
            drawnToEnd = false;
        }

        // The fill baseline is the bottom edge of the control, so filled areas reach down to it.
        context.EmgSetup(filled, height, thickness);
        int lastColor = 0;
        float ax = 0f;
        float bx = 0f;
        float ay = 0f;
        float by = 0f;
        for (var i = firstIndex + 1; i <= lastIndex; i++)
        {
            Sample pa = points[i - 1];
            Sample pb = points[i];

            SampleType type = pa.Type;
            int color = GLDXHelper.GetColor(type, regaColor, workColor, restColor);

            // Example: width 600 and ScaleX 10 give scaleX 60, so time 3.5 with Offset 2 maps to x
            // 90; height 300 and ScaleY 100 give scaleY 3, so value 20 maps to y 240.
            ax = scaleX * (Convert.ToSingle(pa.Time) - offset);
            bx = scaleX * (Convert.ToSingle(pb.Time) - offset);
            ay = height - scaleY * Convert.ToSingle(pa.Value);
            by = height - scaleY * Convert.ToSingle(pb.Value);

            if (type.HasFlag(SampleType.EMGContinuous))
            {
                context.EmgDraw(lastColor);
                continue;
            }

            if (lastColor != color)
            {
                context.EmgDraw(lastColor);
            }

            context.EmgLine(ax, ay, bx, by);

            if (dots)
            {
                var pm = new GraphPoint()
                {
                    X = ax,
                    Y = ay,
                    Value = pa.Value,
                    NonOffsetX = pa.Time * scaleX,
                };

                graphPoints.Add(pm);

                // The hovered point is matched by exact X, Y and Value; a match gets radius 5, a
                // 10 px square, instead of 3, a 6 px square.
                bool bold = false;
                if (current != null)
                {
                    var c = current.Value;
                    if (pm.X == c.X && pm.Y == c.Y && pm.Value == c.Value)
                    {
                        bold = true;
                    }
                }

                int radius = bold ? 5 : 3;
                context.FillRectangle(color, ax - radius, ay - radius, radius * 2, radius * 2);
            }

            lastColor = color;
        }

        // Flushes the run still pending after the last segment.
        context.EmgDraw(lastColor);
    }

    /// <summary>
    /// Draws a vertical black bar at each sample's time, from y down to the bottom edge. The bar
    /// thickness is the smaller of 2 and half the pixels per unit. Example: ActualWidth 600 and
    /// ScaleX 1000 give 0.3 px. The loop stops at the first bar past the right edge, so samples are
    /// expected in ascending time order, and bars left of -thickness are skipped.
    /// </summary>
    private void DrawWorkRestLines(IList<Sample> points, float y, ref bool drawnToEnd)
    {
        if (points == null || points.Count == 0)
        {
            return;
        }

        // scaleX is derived from ActualWidth plus the thickness.
        float thickness = Convert.ToSingle(Math.Min(2, 0.5 * ActualWidth / ScaleX));
        float offset = thickness * 0.5f;
        float width = Convert.ToSingle(ActualWidth) + thickness;
        float height = Convert.ToSingle(ActualHeight);
        float scaleX = Convert.ToSingle(width / ScaleX);
        float xOffset = Convert.ToSingle(Offset);
        int workColor = unchecked((int)0xFF000000);

        foreach (Sample point in points)
        {
            var x = ((float)point.Time - xOffset) * scaleX;

            if (x > width)
            {
                drawnToEnd = false;
                break;
            }

            if (x > -thickness)
            {
                context.FillRectangle(workColor, x - offset, y, thickness, height - y + 1);
            }
        }
    }

    /// <summary>
    /// Draws a step line: a horizontal run at p1's level from x1 to x2, then a vertical run at x2
    /// between p2's and p1's levels. The first loop finds the first sample right of the left edge,
    /// so drawing starts from the one before it and covers the edge.
    /// </summary>
    private void DrawThreshold(IList<Sample> points, int color, ref bool drawnToEnd)
    {
        if (points == null || points.Count == 0)
        {
            return;
        }

        float thickness = 2;
        float matPx = Convert.ToSingle(ActualWidth) + thickness;
        float matPy = Convert.ToSingle(ActualHeight);
        float scaleX = Convert.ToSingle(matPx / ScaleX);
        float scaleY = Convert.ToSingle(matPy / ScaleY);
        var offset = Convert.ToSingle(Offset);
        int i = 1;
        for (; i < points.Count; i++)
        {
            if (scaleX * (Convert.ToSingle(points[i].Time) - offset) > 0)
            {
                break;
            }
        }

        for (; i <= points.Count; i++)
        {
            Sample p1 = points[i - 1];
            // After the last sample, a sample 100 time units past the right edge at the same value
            // extends the final level across the remaining width.
            Sample p2 = i < points.Count ? points[i] : new(matPx / scaleX + offset + 100, p1.Value, SampleType.Unknown);
            float x1 = scaleX * (Convert.ToSingle(p1.Time) - offset);
            float y1 = matPy - scaleY * Convert.ToSingle(p1.Value);
            float x2 = scaleX * (Convert.ToSingle(p2.Time) - offset);
            float y2 = matPy - scaleY * Convert.ToSingle(p2.Value);
            if (x1 > matPx)
            {
                drawnToEnd = false;
                break;
            }

            context.DrawLine(color, thickness, x1, y1, x2, y1);
            context.DrawLine(color, thickness, x2, y2, x2, y1);
        }
    }

    /// <summary>
    /// The fg and bg arguments are replaced for each marker by the marker or artifact colors. Each
    /// range gets an optional header band along the top, a full-height background and a line at
    /// each edge. The pending range from markerStart to markerEnd is drawn only when both are at
    /// least 0, since -1 means none; Min and Max let the range be dragged in either direction.
    /// </summary>
    private void DrawMarkers(IEnumerable<GraphMarker> markers, int fg, int bg, float markerStart, float markerEnd)
    {
        float px = Convert.ToSingle(ActualWidth);
        float py = Convert.ToSingle(ActualHeight);

        float scaleX = Convert.ToSingle(px / ScaleX);
        float offset = Convert.ToSingle(Offset);
        bool headers = MarkerHeaders;
        float lineThickness = 2;
        float headerHeight = Convert.ToSingle(Constants.GraphsMarkerHeight);

        if (ShowMarkers && markers != null)
        {
            foreach (var marker in markers)
            {
                float ax = (Convert.ToSingle(marker.StartTime.TotalSeconds) - offset) * scaleX;
                float bx = (Convert.ToSingle(marker.EndTime.TotalSeconds) - offset) * scaleX;

                fg = marker.Type == GraphMarkerType.Marker ? markerFg : artifactFg;
                bg = marker.Type == GraphMarkerType.Marker ? markerBg : artifactBg;

                if (headers)
                {
                    context.FillRectangle(fg, ax, -1, bx - ax, headerHeight + 1);
                }

                context.FillRectangle(bg, ax, 0, bx - ax, py + 1);
                context.DrawLine(fg, lineThickness, ax, -1, ax, py + 2);
                context.DrawLine(fg, lineThickness, bx, -1, bx, py + 2);
            }
        }

        if (markerStart >= 0 && markerEnd >= 0)
        {
            float start = Math.Min(markerStart, markerEnd);
            float end = Math.Max(markerStart, markerEnd);
            start = (start - offset) * scaleX;
            end = (end - offset) * scaleX;

            fg = AddingMarkerType == GraphMarkerType.Marker ? markerFg : artifactFg;
            bg = AddingMarkerType == GraphMarkerType.Marker ? markerBg : artifactBg;

            if (headers)
            {
                context.FillRectangle(fg, start, -1, end - start, headerHeight + 1);
            }

            context.FillRectangle(bg, start, 0, end - start, py + 1);

            context.DrawLine(fg, lineThickness, start, -1, start, py + 2);
            context.DrawLine(fg, lineThickness, end, -1, end, py + 2);
        }
    }

    /// <summary>
    /// Each stimulus gets a horizontal band of height (ActualHeight - top padding) / count, with
    /// band number n having its baseline at ActualHeight - n * band, so stimulus 0 sits at the
    /// bottom. Values are scaled so GraphsMaxStim fills the band. Example: ActualHeight 320,
    /// padding 20 and count 3 give bands of 100 and a baseline of 220 for stimulus 1.
    /// </summary>
    private void DrawStim(IList<Sample> points, int number, int count, double maxX, int index, int color, ref bool drawnToEnd)
    {
        if (points == null || points.Count == 0)
        {
            return;
        }

        float matPx = Convert.ToSingle(ActualWidth);
        float matPy = Convert.ToSingle(ActualHeight);
        float scaleX = Convert.ToSingle(matPx / ScaleX);
        float offset = Convert.ToSingle(Offset);
        float topPad = Convert.ToSingle(Constants.GraphsTopPadding);
        float height = (matPy - topPad) / count;
        float divisionStim = Convert.ToSingle(Constants.GraphsMaxStim);
        float scaleY = height / divisionStim;
        float baseLine = matPy - number * height;
        // A 1 px margin for the right-edge cutoff below.
        float line = 2f / 2f;
        float previousValue = 0f;
        int fillColor = 0x446B906D;

        int i = 1;
        // The raw sample time is compared with Offset to find the first sample after the left
        // edge; drawing starts from the sample before it.
        for (; i < points.Count; i++)
        {
            if (points[i].Time > offset)
            {
                break;
            }
        }

        context.StimStart(baseLine);
        for (; i <= points.Count; i++)
        {
            Sample p1 = points[i - 1];
            // After the last sample, a zero-valued sample at maxX closes the final step.
            Sample p2 = i < points.Count ? points[i] : new(maxX, 0, SampleType.Unknown);

            // An EMGContinuous sample ends the current filled figure so the next one starts fresh.
            if (p1.Type.HasFlag(SampleType.EMGContinuous))
            {
                context.StimBreak();
                continue;
            }

            float y1 = Convert.ToSingle(p1.Value) * scaleY;
            float y2 = Convert.ToSingle(p2.Value) * scaleY;
            float x1 = scaleX * (Convert.ToSingle(p1.Time) - offset);
            float x2 = scaleX * (Convert.ToSingle(p2.Time) - offset);
            float width = x2 - x1;

            if (x1 - line > matPx)
            {
                drawnToEnd = false;
                break;
            }

            // Only the first stimulus adds a full-height background rectangle over each sample
            // span.
            if (index == 0)
            {
                context.FillRectangle(fillColor, x1, -1f, width, matPy + 2f);
            }

            // A rising edge from the baseline is added only when the previous level was zero;
            // otherwise the step continues from the previous one.
            if (previousValue == 0)
            {
                context.StimLine(x1, baseLine, x1, baseLine - y1);
            }

            context.StimLine(x1, baseLine - y1, x2, baseLine - y1);

            previousValue = y2;
        }

        context.StimDraw(index, color, scaleX, offset);
    }

    /// <summary>
    /// The context's buffers have a fixed size, so a size change rebuilds it and forces a redraw.
    /// </summary>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        Initialize();
        changed = true;
    }

    protected override void OnCollectionChanged()
    {
        changed = true;
    }

    protected override void OnPropertyChanged(string name)
    {
        changed = true;
    }

    /// <summary>
    /// Entering or leaving marker-adding mode drops any pending range.
    /// </summary>
    protected override void OnIsAddingMarkerChanged()
    {
        markerStart = -1;
        markerEnd = -1;
        changed = true;
    }

    /// <summary>
    /// Unhooking the static Rendering event stops the ticks that present and redraw this control.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        CompositionTarget.Rendering -= OnRendering;

        if (context != null)
        {
            context.Dispose();
            context = null;
        }
    }
}
