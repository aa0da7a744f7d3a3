using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using ObnoTec.Controls.Graphs;
using ObnoTec.Extensions;
using ObnoTec.Models;
using SlimDX.Direct3D9;

namespace ObnoTec.Controls;

/// <summary>
/// Graph control that renders through Direct3D 9 into a render-target surface of its own size and
/// shows it through a D3DImage in an Image. It draws the layers of GdiGraph by the same rules, each
/// as one batch of coloured triangles.
/// </summary>
public class SlimDxGraph : GraphBaseControl
{
    private readonly Image image;
    private readonly D3DImage d3dImage = new();
    private Direct3D direct3D;
    private Device device;
    private Surface surface;
    private VertexDeclaration declaration;
    private SlimDxVertexBuffer<ColoredVertex> vertices;

    /// <summary>
    /// Throws where Direct3D 9 can't be had, so that CreateGraph falls back to GDI.
    /// </summary>
    public SlimDxGraph()
    {
        direct3D = new();
        device = new(direct3D, 0, DeviceType.Hardware, GetDesktopWindow(),
            CreateFlags.HardwareVertexProcessing | CreateFlags.Multithreaded | CreateFlags.FpuPreserve,
            new PresentParameters
            {
                Windowed = true,
                SwapEffect = SwapEffect.Discard,
                DeviceWindowHandle = GetDesktopWindow()
            });

        // Later layers blend over earlier ones; no culling, so triangles of either winding show.
        device.SetRenderState(RenderState.AlphaBlendEnable, true);
        device.SetRenderState(RenderState.SourceBlend, Blend.SourceAlpha);
        device.SetRenderState(RenderState.DestinationBlend, Blend.InverseSourceAlpha);
        device.SetRenderState(RenderState.CullMode, Cull.None);
        device.VertexDeclaration = declaration = new(device, default(ColoredVertex).VertexDeclaration);
        vertices = new(device);

        Child = image = new() { Source = d3dImage };
        SnapsToDevicePixels = true;
        image.SnapsToDevicePixels = true;
        if (!DesignerProperties.GetIsInDesignMode(this))
        {
            // Drives rendering once per WPF frame. Not hooked up in the designer.
            CompositionTarget.Rendering += OnRendering;
        }

        // Rendering is skipped while not visible, so becoming visible again forces a frame.
        IsVisibleChanged += (a, b) => changed = true;
    }

    private void OnRendering(object sender, EventArgs e)
    {
        if (surface != null
            && changed
            && Visibility == Visibility.Visible)
        {
            Redraw();
        }
    }

    /// <summary>
    /// Replaces the render target with one of the current size, truncated to whole pixels. A zero
    /// size leaves none, and nothing is rendered.
    /// </summary>
    private void CreateSurface()
    {
        ReleaseSurface();

        int width = (int)ActualWidth;
        int height = (int)ActualHeight;
        if (device != null && width > 0 && height > 0)
        {
            // Lockable, so that WPF can copy it where the device is not a Direct3D 9Ex one.
            surface = Surface.CreateRenderTarget(device, width, height, Format.X8R8G8B8, MultisampleType.None, 0, true);
            d3dImage.Lock();
            d3dImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, surface.ComPointer);
            d3dImage.Unlock();
        }
    }

    /// <summary>
    /// The D3DImage lets go of the surface before it is released.
    /// </summary>
    private void ReleaseSurface()
    {
        if (surface != null)
        {
            d3dImage.Lock();
            d3dImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);
            d3dImage.Unlock();
            surface.Dispose();
            surface = null;
        }
    }

    /// <summary>
    /// Draws the layers in GdiGraph's order, so later layers cover earlier ones: stim bands,
    /// templates, channels, work/rest lines, markers, thresholds.
    /// </summary>
    private void Redraw()
    {
        d3dImage.Lock();
        device.SetRenderTarget(0, surface);
        device.Clear(ClearFlags.Target, unchecked((int)0xFFFFFFFF), 1f, 0);
        device.BeginScene();

        int color1 = TemplateColor1.ToArgb();
        int color2 = TemplateColor2.ToArgb();
        int colorReg = RegaColor.ToArgb();
        bool fill = IsFilled;
        // Work/rest lines start below the marker header strip when headers are shown.
        float topPad = Convert.ToSingle((ShowMarkers && MarkerHeaders && Markers != null && Markers.Any() ? Constants.GraphsMarkerHeight : 0) + Constants.GraphsTopPadding);
        // Sample dots are drawn only when ScaleX is exactly 5.
        bool dots = ScaleX == 5;
        float templateThickness = Convert.ToSingle(TemplateThickness * ActualHeight / ScaleY);

        // Trailing empty stim slots are dropped, so the bands share the height only up to the last
        // present slot.
        int stimCount = 4;
        while (stimCount > 0 && GetStim(stimCount - 1) == null)
        {
            stimCount--;
        }

        for (var i = 0; i < stimCount; i++)
        {
            // StimSkip shifts which stim color each slot uses.
            DrawStim(GetStim(i), i, stimCount, MaximumX, GetStimColor(i + StimSkip).ToArgb());
        }

        // Cleared once per frame. Only channel lines with dots add hover targets.
        graphPoints.Clear();
        DrawLine(Template1, color1, color1, 0, templateThickness, false, false);
        DrawLine(Template2, color2, color2, 0, templateThickness, false, false);

        DrawLine(Channel1, WorkColor1.ToArgb(), RestColor1.ToArgb(), colorReg, Constants.GraphLineThickness, fill, dots);
        DrawLine(Channel2, WorkColor2.ToArgb(), RestColor2.ToArgb(), colorReg, Constants.GraphLineThickness, fill, dots);
        DrawLine(Channel3, WorkColor3.ToArgb(), RestColor3.ToArgb(), colorReg, Constants.GraphLineThickness, fill, dots);
        DrawLine(Channel4, WorkColor4.ToArgb(), RestColor4.ToArgb(), colorReg, Constants.GraphLineThickness, fill, dots);

        DrawWorkRestLines(WorkRestLines, topPad);
        DrawMarkers(Markers);
        if (IsThreshold1Enabled)
        {
            DrawThreshold(Threshold1, WorkColor1.Darken(0.5f).ToArgb());
        }

        if (IsThreshold2Enabled)
        {
            DrawThreshold(Threshold2, WorkColor2.Darken(0.5f).ToArgb());
        }

        device.EndScene();
        d3dImage.AddDirtyRect(new Int32Rect(0, 0, d3dImage.PixelWidth, d3dImage.PixelHeight));
        d3dImage.Unlock();

        // A property change arriving after this sets the flag again and causes another frame.
        changed = false;
    }

    /// <summary>
    /// Draws the batch that was just written as one triangle list, then empties the buffer for
    /// the next layer.
    /// </summary>
    private void Flush()
    {
        if (vertices.Count > 0)
        {
            device.SetStreamSource(0, vertices.Buffer, 0, vertices.Stride);
            device.DrawPrimitives(PrimitiveType.TriangleList, 0, vertices.Count / 3);
        }

        vertices.Clear();
    }

    /// <summary>
    /// Two triangles over the corners a, b, c and d, taken in order around the quad.
    /// </summary>
    private void AddQuad(int color, float ax, float ay, float bx, float by, float cx, float cy, float dx, float dy)
    {
        vertices.Add(new(ax, ay, color));
        vertices.Add(new(bx, by, color));
        vertices.Add(new(cx, cy, color));
        vertices.Add(new(ax, ay, color));
        vertices.Add(new(cx, cy, color));
        vertices.Add(new(dx, dy, color));
    }

    private void FillRectangle(int color, float x, float y, float width, float height)
    {
        AddQuad(color, x, y, x + width, y, x + width, y + height, x, y + height);
    }

    /// <summary>
    /// A quad of the given width centred on the line. A line of no length draws nothing, as with
    /// a GDI+ pen.
    /// </summary>
    private void DrawLine(int color, float width, float x1, float y1, float x2, float y2)
    {
        float length = Convert.ToSingle(Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1)));
        if (length == 0)
        {
            return;
        }

        // Half the width along the line's normal.
        float nx = (y1 - y2) / length * width / 2;
        float ny = (x2 - x1) / length * width / 2;
        AddQuad(color, x1 + nx, y1 + ny, x2 + nx, y2 + ny, x2 - nx, y2 - ny, x1 - nx, y1 - ny);
    }

    /// <summary>
    /// Each segment takes the color of its starting sample; a start sample marked continuous
    /// leaves a gap. Filled lines close down to the bottom edge at alpha 0x64.
    /// </summary>
    private void DrawLine(IList<Sample> points,
        int workColor, int restColor, int regaColor, float thickness,
        bool filled, bool dots)
    {
        if (points == null || points.Count == 0)
        {
            return;
        }

        float width = Convert.ToSingle(ActualWidth);
        float height = Convert.ToSingle(ActualHeight);
        float scaleX = Convert.ToSingle(width / ScaleX);
        float scaleY = Convert.ToSingle(height / ScaleY);
        float offset = Convert.ToSingle(Offset);

        int firstIndex = SampleHelper.FindFirst(scaleX, offset, thickness, points);
        int lastIndex = SampleHelper.FindLast(width, scaleX, offset, thickness, points);
        GraphPoint? current = HoverPoint;

        using (vertices.Open())
        {
            for (var i = firstIndex + 1; i <= lastIndex; i++)
            {
                Sample pa = points[i - 1];
                Sample pb = points[i];
                if (pa.Type.HasFlag(SampleType.EMGContinuous))
                {
                    continue;
                }

                int color = GLDXHelper.GetColor(pa.Type, regaColor, workColor, restColor);
                float ax = scaleX * (Convert.ToSingle(pa.Time) - offset);
                float bx = scaleX * (Convert.ToSingle(pb.Time) - offset);
                float ay = height - scaleY * Convert.ToSingle(pa.Value);
                float by = height - scaleY * Convert.ToSingle(pb.Value);

                if (filled)
                {
                    AddQuad(0x64000000 | (color & 0xFFFFFF), ax, height, ax, ay, bx, by, bx, height);
                }

                DrawLine(color, thickness, ax, ay, bx, by);

                if (dots)
                {
                    // NonOffsetX is the pixel x without the scroll offset.
                    var pm = new GraphPoint()
                    {
                        X = ax,
                        Y = ay,
                        Value = pa.Value,
                        NonOffsetX = pa.Time * scaleX,
                    };

                    graphPoints.Add(pm);

                    // The dot that exactly matches the hover point is drawn larger.
                    bool bold = current != null && pm.X == current.Value.X && pm.Y == current.Value.Y && pm.Value == current.Value.Value;
                    int radius = bold ? 5 : 3;
                    FillRectangle(color, ax - radius, ay - radius, radius * 2, radius * 2);
                }
            }
        }

        Flush();
    }

    private void DrawWorkRestLines(IList<Sample> points, float y)
    {
        if (points == null || points.Count == 0)
        {
            return;
        }

        // Lines are at most 2 px wide and never wider than half a time unit in pixels.
        float thickness = Convert.ToSingle(Math.Min(2, 0.5 * ActualWidth / ScaleX));
        float width = Convert.ToSingle(ActualWidth) + thickness;
        float height = Convert.ToSingle(ActualHeight);
        float scaleX = Convert.ToSingle(width / ScaleX);
        float offset = Convert.ToSingle(Offset);

        using (vertices.Open())
        {
            foreach (Sample point in points)
            {
                var x = ((float)point.Time - offset) * scaleX;

                // Points are taken in time order, and the first one past the right edge ends the
                // loop.
                if (x > width)
                {
                    break;
                }

                // Each line is centered on its x and runs from y to the bottom.
                if (x > -thickness)
                {
                    FillRectangle(unchecked((int)0xFF000000), x - thickness * 0.5f, y, thickness, height - y + 1);
                }
            }
        }

        Flush();
    }

    /// <summary>
    /// Drawn as steps: the level at y1 from x1 to x2, then the vertical change at x2. The last
    /// level is carried past the right edge.
    /// </summary>
    private void DrawThreshold(IList<Sample> points, int color)
    {
        if (points == null || points.Count == 0)
        {
            return;
        }

        float thickness = 2;
        float width = Convert.ToSingle(ActualWidth) + thickness;
        float height = Convert.ToSingle(ActualHeight);
        float scaleX = Convert.ToSingle(width / ScaleX);
        float scaleY = Convert.ToSingle(height / ScaleY);
        var offset = Convert.ToSingle(Offset);

        // Starting at 1 keeps points[i-1] as the last sample at or left of the view.
        int i = 1;
        for (; i < points.Count; i++)
        {
            if (scaleX * (Convert.ToSingle(points[i].Time) - offset) > 0)
            {
                break;
            }
        }

        using (vertices.Open())
        {
            for (; i <= points.Count; i++)
            {
                Sample p1 = points[i - 1];
                Sample p2 = i < points.Count ? points[i] : new(width / scaleX + offset + 100, p1.Value, SampleType.Unknown);
                float x1 = scaleX * (Convert.ToSingle(p1.Time) - offset);
                float y1 = height - scaleY * Convert.ToSingle(p1.Value);
                float x2 = scaleX * (Convert.ToSingle(p2.Time) - offset);
                float y2 = height - scaleY * Convert.ToSingle(p2.Value);
                if (x1 > width)
                {
                    break;
                }

                DrawLine(color, thickness, x1, y1, x2, y1);
                DrawLine(color, thickness, x2, y2, x2, y1);
            }
        }

        Flush();
    }

    /// <summary>
    /// The bound markers, then the one being added, each with its header when headers are on.
    /// </summary>
    private void DrawMarkers(IEnumerable<GraphMarker> markers)
    {
        float scaleX = Convert.ToSingle(ActualWidth / ScaleX);
        float offset = Convert.ToSingle(Offset);

        using (vertices.Open())
        {
            if (ShowMarkers && markers != null)
            {
                foreach (var marker in markers)
                {
                    DrawMarker(marker.Type,
                        (Convert.ToSingle(marker.StartTime.TotalSeconds) - offset) * scaleX,
                        (Convert.ToSingle(marker.EndTime.TotalSeconds) - offset) * scaleX);
                }
            }

            // Negative values mean no marker is being added; the span may be dragged either way.
            if (markerStart >= 0 && markerEnd >= 0)
            {
                DrawMarker(AddingMarkerType,
                    (Math.Min(markerStart, markerEnd) - offset) * scaleX,
                    (Math.Max(markerStart, markerEnd) - offset) * scaleX);
            }
        }

        Flush();
    }

    private void DrawMarker(GraphMarkerType type, float ax, float bx)
    {
        float height = Convert.ToSingle(ActualHeight);
        int fg = type == GraphMarkerType.Marker ? markerFg : artifactFg;
        int bg = type == GraphMarkerType.Marker ? markerBg : artifactBg;

        if (MarkerHeaders)
        {
            FillRectangle(fg, ax, -1, bx - ax, Constants.GraphsMarkerHeight + 1);
        }

        FillRectangle(bg, ax, 0, bx - ax, height + 1);
        DrawLine(fg, 2, ax, -1, ax, height + 2);
        DrawLine(fg, 2, bx, -1, bx, height + 2);
    }

    /// <summary>
    /// Each stim slot gets an equal band below the top padding, with slot 0 at the bottom, and
    /// GraphsMaxStim fills the band. Each level is a translucent fill of the slot's colour, outlined
    /// as one figure from the baseline up, along the levels and back down; a start sample marked
    /// continuous leaves a gap. Slot 0 also paints the translucent background over each span.
    /// </summary>
    private void DrawStim(IList<Sample> points, int number, int count, double maxX, int color)
    {
        if (points == null || points.Count == 0)
        {
            return;
        }

        float width = Convert.ToSingle(ActualWidth);
        float height = Convert.ToSingle(ActualHeight);
        float scaleX = Convert.ToSingle(width / ScaleX);
        float offset = Convert.ToSingle(Offset);
        float bandHeight = (height - Constants.GraphsTopPadding) / count;
        float scaleY = bandHeight / Constants.GraphsMaxStim;
        float baseLine = height - number * bandHeight;
        int fillColor = 0x446B906D;
        int levelColor = 0x64000000 | (color & 0xFFFFFF);

        // Stops at the first sample after the offset, so the sample before it, which spans the
        // left edge, starts the drawing.
        int i = 1;
        for (; i < points.Count; i++)
        {
            if (points[i].Time > offset)
            {
                break;
            }
        }

        // The top of the figure drawn so far, or null where no figure is open.
        float? lastTop = null;
        float lastX = 0f;
        using (vertices.Open())
        {
            for (; i <= points.Count; i++)
            {
                Sample p1 = points[i - 1];
                // The last level runs to maxX and falls back to zero.
                Sample p2 = i < points.Count ? points[i] : new(maxX, 0, SampleType.Unknown);

                if (p1.Type.HasFlag(SampleType.EMGContinuous))
                {
                    CloseStim(color, lastTop, lastX, baseLine);
                    lastTop = null;
                    continue;
                }

                float x1 = scaleX * (Convert.ToSingle(p1.Time) - offset);
                float x2 = scaleX * (Convert.ToSingle(p2.Time) - offset);
                float top = baseLine - Convert.ToSingle(p1.Value) * scaleY;

                // Stops once a sample starts more than a pixel past the right edge.
                if (x1 - 1 > width)
                {
                    break;
                }

                if (number == 0)
                {
                    FillRectangle(fillColor, x1, -1f, x2 - x1, height + 2f);
                }

                FillRectangle(levelColor, x1, top, x2 - x1, baseLine - top);
                DrawLine(color, 2, x1, lastTop ?? baseLine, x1, top);
                DrawLine(color, 2, x1, top, x2, top);
                DrawLine(color, 2, x1, baseLine, x2, baseLine);
                lastTop = top;
                lastX = x2;
            }

            CloseStim(color, lastTop, lastX, baseLine);
        }

        Flush();
    }

    /// <summary>
    /// Closes an open figure down to the baseline at its last x.
    /// </summary>
    private void CloseStim(int color, float? lastTop, float lastX, float baseLine)
    {
        if (lastTop != null)
        {
            DrawLine(color, 2, lastX, lastTop.Value, lastX, baseLine);
        }
    }

    /// <summary>
    /// A new size needs a surface of that size.
    /// </summary>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        CreateSurface();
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

    protected override void OnIsAddingMarkerChanged()
    {
        // -1 clears any marker range in progress.
        markerStart = -1;
        markerEnd = -1;
        changed = true;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        CompositionTarget.Rendering -= OnRendering;

        ReleaseSurface();

        if (vertices != null)
        {
            vertices.Dispose();
            vertices = null;
        }

        if (declaration != null)
        {
            declaration.Dispose();
            declaration = null;
        }

        if (device != null)
        {
            device.Dispose();
            device = null;
        }

        if (direct3D != null)
        {
            direct3D.Dispose();
            direct3D = null;
        }
    }

    [DllImport("user32.dll")]
    private static extern IntPtr GetDesktopWindow();
}
