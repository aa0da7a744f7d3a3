/*
 * Provides an off-screen, double-buffered GDI+ surface whose front buffer is shown through a WPF
 * InteropBitmap. Callers queue drawing closures into a list through FillRectangle, DrawLine and
 * the Emg and Stim path builders. DrawAll then runs the queue on a worker thread against a
 * Graphics bound to the back buffer and sets the state to Ready. Present copies the back buffer's
 * pixels into the front buffer, invalidates Source and sets the state back to Idle. Pens and
 * brushes are cached until Dispose. The EMG and stimulus builders keep partial path state between
 * calls, so their setup, line and draw calls must come in that order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Interop;
using ObnoTec.Extensions;

namespace ObnoTec.Controls;

class GdiContext : IDisposable
{
    /// <summary>
    /// Drawing operations in the order they were queued; the DrawAll worker runs them under locker
    /// and then empties the list.
    /// </summary>
    private readonly List<Action<Graphics>> actions = new();

    /// <summary>
    /// Graphics draws into backBuffer, and Present copies it to frontBuffer, which backs Source;
    /// both stay null when the size is not positive.
    /// </summary>
    private InteropSurface backBuffer;
    private InteropSurface frontBuffer;
    private bool disposed;

    /// <summary>
    /// Held by the DrawAll worker while it runs the queue, so Dispose waits for a running draw
    /// before freeing graphics, pens and brushes.
    /// </summary>
    private readonly object locker = new();
    /// <summary>
    /// emgStroke collects the segments of the current EMG outline; emgFill collects the same run
    /// closed down to emgHeight when filling is on; emgClean is true while no segment has been
    /// added since the last EmgDraw.
    /// </summary>
    private GraphicsPath emgStroke = new();
    private GraphicsPath emgFill = new();
    private bool emgFilled;
    private bool emgClean = true;
    private float emgLastX;
    private float emgLastY;
    private float emgThickness = 2f;
    private float emgHeight = 1f;

    /// <summary>
    /// Stimulus path; each figure is a run of steps closed back along stimBaseLine, and stimStart
    /// marks that the next StimLine begins a new figure.
    /// </summary>
    private GraphicsPath stimPath = new();
    private bool stimStart = true;
    private float stimStartX;
    private float stimStartY;
    private float stimLastX;
    private float stimLastY;
    private float stimBaseLine;

    /// <summary>
    /// One texture brush per stimulus index 0 to 3, together with the color it was built from, so
    /// it is rebuilt only when that color changes.
    /// </summary>
    private readonly TextureBrush[] stimBrushes = new TextureBrush[4];
    private readonly int[] stimColors = new int[4];
    private Graphics graphics;

    /// <summary>
    /// Caches filled lazily from inside the queued actions and emptied only by Dispose.
    /// </summary>
    private readonly Dictionary<PenInfo, Pen> pens = new();
    private readonly Dictionary<int, Brush> brushes = new();

    public int Width { get; private set; }

    public int Height { get; private set; }

    public bool Drawing { get; private set; }

    public GdiContextState State { get; private set; }

    public InteropBitmap Source => frontBuffer?.Source;

    /// <summary>
    /// Buffers and graphics are made only for a positive size; otherwise queued actions are dropped
    /// by DrawAll, and Clear and Present only reset state.
    /// </summary>
    public GdiContext(int width, int height, bool lowQuality)
    {
        Width = width;
        Height = height;
        if (width > 0 && height > 0)
        {
            frontBuffer = new InteropSurface(width, height);
            backBuffer = new InteropSurface(width, height);
            graphics = Graphics.FromImage(backBuffer.Bitmap);

            if (!lowQuality)
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
            }
        }

        State = GdiContextState.Idle;
    }

    ~GdiContext()
    {
        Dispose();
    }

    /// <summary>
    /// Writes the value straight into every pixel through the back buffer pointer, without going
    /// through the queue, so it takes effect at once, before any queued action runs; the loop
    /// treats the buffer as Width * Height contiguous 32-bit pixels.
    /// </summary>
    public unsafe void Clear(uint color)
    {
        if (backBuffer != null)
        {
            uint* ptr = backBuffer.Pointer;
            var limit = Width * Height;
            for (var i = 0; i < limit; i++)
            {
                ptr[i] = color;
            }
        }
    }

    /// <summary>
    /// Source.Invalidate makes WPF re-read the front buffer; State returns to Idle even without
    /// buffers so the render loop can start the next redraw.
    /// </summary>
    public unsafe void Present()
    {
        if (backBuffer != null)
        {
            uint* back = backBuffer.Pointer;
            uint* front = frontBuffer.Pointer;

            int limit = Width * Height;
            for (var i = 0; i < limit; i++)
            {
                front[i] = back[i];
            }

            Source.Invalidate();
        }

        State = GdiContextState.Idle;
    }

    /// <summary>
    /// State is set to Drawing before the worker starts, so a rendering tick in between neither
    /// presents nor starts a new redraw. An exception from one action is swallowed so the remaining
    /// actions still run. The list is cleared afterwards, which matters because the EMG and
    /// stimulus actions dispose their paths and must run only once.
    /// </summary>
    public void DrawAll()
    {
        lock (locker)
        {
            State = GdiContextState.Drawing;
        }

        ThreadHelper.Start(() =>
        {
            lock (locker)
            {
                if (graphics != null)
                {
                    foreach (Action<Graphics> action in actions)
                    {
                        try
                        {
                            action(graphics);
                        }
                        catch (Exception)
                        {
                            // ignore errors
                        }
                    }
                }

                actions.Clear();
                State = GdiContextState.Ready;
            }
        }, null, "GdiContext.DrawAll", ThreadPriority.Normal);
    }

    /// <summary>
    /// The brush is looked up when the action runs on the worker thread, not when it is queued.
    /// </summary>
    public void FillRectangle(int color, float x, float y, float width, float height)
    {
        actions.Add(g => g.FillRectangle(GetBrush(color), x, y, width, height));
    }

    public void DrawLine(int color, float width, float x1, float y1, float x2, float y2)
    {
        actions.Add(g => g.DrawLine(GetPen(color, width), x1, y1, x2, y2));
    }

    /// <summary>
    /// height is the y of the fill baseline and thickness the stroke pen width; both apply to the
    /// segments added and drawn after this call.
    /// </summary>
    public void EmgSetup(bool filled, float height, float thickness)
    {
        emgFilled = filled;
        emgHeight = height;
        emgThickness = thickness;
    }

    /// <summary>
    /// When a new run starts with filling on, the fill figure first rises vertically from the
    /// baseline to the start point. Example: emgHeight 200 and a first segment from (10,50) to
    /// (20,40) give the fill (10,200)-(10,50) and then (10,50)-(20,40), while the stroke gets only
    /// the segment.
    /// </summary>
    public void EmgLine(float ax, float ay, float bx, float by)
    {
        if (emgClean && emgFilled)
        {
            emgFill.AddLine(ax, emgHeight, ax, ay);
        }

        if (emgFilled)
        {
            emgFill.AddLine(ax, ay, bx, by);
        }

        emgStroke.AddLine(ax, ay, bx, by);

        emgClean = false;
        emgLastX = bx;
        emgLastY = by;
    }

    /// <summary>
    /// Queues nothing when no segment has been added since the last flush, so extra calls are
    /// harmless. The fill is closed by a vertical drop from the last point to the baseline and
    /// drawn with the given RGB, its alpha byte replaced by 0x64. The stroke uses a round pen, and
    /// both paths are replaced by new empty ones so the next run starts fresh.
    /// </summary>
    public void EmgDraw(int color)
    {
        if (emgClean)
        {
            return;
        }

        if (emgFilled)
        {
            // The queued action owns this path and disposes it after its one run. New paths are
            // started below, so later segments don't alter it.
            var fill = emgFill;
            emgFill.AddLine(emgLastX, emgLastY, emgLastX, emgHeight);
            actions.Add(g =>
            {
                var brush = GetBrush(0x64000000 | (color & 0xFFFFFF));
                g.FillPath(brush, fill);
                fill.Dispose();
            });

            emgFill = new();
        }

        // Thickness is captured now because a later EmgSetup can change it before the queued
        // action runs.
        var stroke = emgStroke;
        var thickness = emgThickness;
        actions.Add(g =>
        {
            var pen = GetPen(color, thickness, true);
            g.DrawPath(pen, stroke);
            stroke.Dispose();
        });

        emgStroke = new();
        emgClean = true;
        emgLastX = 0f;
        emgLastY = 0f;
    }

    /// <summary>
    /// StimDraw calls this after handing the old path to a queued action, which disposes it.
    /// </summary>
    public void StimStart(float baseLine)
    {
        stimBaseLine = baseLine;
        stimPath = new();
        stimPath.StartFigure();
        stimStart = true;
    }

    /// <summary>
    /// The first point of each figure is kept so StimBreak can close the shape back to it along the
    /// baseline.
    /// </summary>
    public void StimLine(float ax, float ay, float bx, float by)
    {
        stimPath.AddLine(ax, ay, bx, by);

        if (stimStart)
        {
            stimStartX = ax;
            stimStartY = ay;
            stimStart = false;
        }

        stimLastX = bx;
        stimLastY = by;
    }

    /// <summary>
    /// Closes the current figure into a solid shape. Example: baseline 100, start (10,100), last
    /// point (50,70) adds (50,70)-(50,100), then (50,100)-(10,100), then closes. It does nothing
    /// when no segment was added since the last break.
    /// </summary>
    public void StimBreak()
    {
        if (!stimStart)
        {
            if (stimLastY != stimBaseLine)
            {
                stimPath.AddLine(stimLastX, stimLastY, stimLastX, stimBaseLine);
            }

            stimPath.AddLine(stimLastX, stimBaseLine, stimStartX, stimBaseLine);

            stimPath.CloseFigure();
            stimPath.StartFigure();
            stimStart = true;
        }
    }

    /// <summary>
    /// The shared brush's transform is reset in each action and then set to translate by -offset *
    /// scaleX and scale by scaleX / 100, matching the graph's x = scaleX * (time - offset).
    /// Example: scaleX 50 and offset 2 give a translation of -100 and a scale of 0.5. The outline
    /// is drawn with a 2 px pen of the same color.
    /// </summary>
    public void StimDraw(int index, int color, float scaleX, float offset)
    {
        StimBreak();
        var path = stimPath;
        actions.Add(g =>
        {
            var brush = GetStimBrush(index, color);
            brush.ResetTransform();
            brush.TranslateTransform(scaleX * -offset, 0);
            brush.ScaleTransform(scaleX / 100, scaleX / 100);
            g.FillPath(brush, path);
            var pen = GetPen(color, 2);
            g.DrawPath(pen, path);
            path.Dispose();
        });
        StimStart(stimBaseLine);
    }

    /// <summary>
    /// index must be in 0 to 3; the brush built for an earlier color is disposed before the new one
    /// replaces it.
    /// </summary>
    private TextureBrush GetStimBrush(int index, int color)
    {
        if (stimBrushes[index] == null || stimColors[index] != color)
        {
            if (stimBrushes[index] != null)
            {
                stimBrushes[index].Dispose();
            }

            stimColors[index] = color;
            var bitmap = TextureExtensions.StimPattern(Color.FromArgb(color));
            stimBrushes[index] = new(bitmap);
        }

        return stimBrushes[index];
    }

    /// <summary>
    /// Called only from queued actions, so the brush dictionary is filled on the worker thread.
    /// </summary>
    private Brush GetBrush(int color)
    {
        Brush brush = null;
        if (!brushes.TryGetValue(color, out brush))
        {
            brushes.Add(color, brush = new SolidBrush(Color.FromArgb(color)));
        }

        return brush;
    }

    /// <summary>
    /// Pens are keyed by color, width and roundness, so a round pen and a square pen of the same
    /// color and width are cached separately; each pen is built on the cached brush for its color.
    /// </summary>
    private Pen GetPen(int color, float width, bool isRound = false)
    {
        Pen pen = null;
        var info = new PenInfo(color, width, isRound);
        if (!pens.TryGetValue(info, out pen))
        {
            pen = new(GetBrush(color), width);
            if (isRound)
            {
                pen.LineJoin = LineJoin.Round;
                pen.EndCap = LineCap.Round;
                pen.StartCap = LineCap.Round;
            }

            pens.Add(info, pen);
        }

        return pen;
    }

    /// <summary>
    /// Takes locker so a running DrawAll worker finishes first; afterwards graphics is null, so any
    /// later DrawAll runs no actions.
    /// </summary>
    public void Dispose()
    {
        if (!disposed)
        {
            lock (locker)
            {
                graphics?.Dispose();
                graphics = null;
                for (var i = 0; i < stimBrushes.Length; i++)
                {
                    if (stimBrushes[i] != null)
                    {
                        stimBrushes[i].Dispose();
                        stimBrushes[i] = null;
                    }
                }

                foreach (var brush in brushes.Values)
                {
                    brush.Dispose();
                }

                foreach (var pen in pens.Values)
                {
                    pen.Dispose();
                }

                brushes.Clear();
                pens.Clear();

                if (backBuffer != null)
                {
                    backBuffer.Dispose();
                    backBuffer = null;
                }

                if (frontBuffer != null)
                {
                    frontBuffer.Dispose();
                    frontBuffer = null;
                }

                if (emgStroke != null)
                {
                    emgStroke.Dispose();
                    emgStroke = null;
                }

                if (emgFill != null)
                {
                    emgFill.Dispose();
                    emgFill = null;
                }

                if (stimPath != null)
                {
                    stimPath.Dispose();
                    stimPath = null;
                }

                disposed = true;
            }
        }
    }

    /// <summary>
    /// Cache key for pens; lookups match when all three fields are equal, and the hash XORs the
    /// hashes of the three fields.
    /// </summary>
    private struct PenInfo
    {
        public int Color;
        public float Width;
        public bool IsRound;

        public PenInfo(int color, float width, bool isRound)
        {
            Color = color;
            Width = width;
            IsRound = isRound;
        }

        public override int GetHashCode()
        {
            return Color.GetHashCode()
                   ^ Width.GetHashCode()
                   ^ IsRound.GetHashCode();
        }
    }
}
