using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using SlimDX.Direct3D9;

namespace ObnoTec.Controls;

/// <summary>
/// Graph control that renders through Direct3D 9 into a render-target surface of its own size and
/// shows it through a D3DImage in an Image.
/// </summary>
public class SlimDxGraph : GraphBaseControl
{
    private readonly Image image;
    private readonly D3DImage d3dImage = new();
    private Direct3D direct3D;
    private Device device;
    private Surface surface;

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
            surface = Surface.CreateRenderTarget(device, width, height, Format.A8R8G8B8, MultisampleType.None, 0, true);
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

    private void Redraw()
    {
        d3dImage.Lock();
        device.SetRenderTarget(0, surface);
        device.Clear(ClearFlags.Target, unchecked((int)0xFFFFFFFF), 1f, 0);
        device.BeginScene();
        device.EndScene();
        d3dImage.AddDirtyRect(new Int32Rect(0, 0, d3dImage.PixelWidth, d3dImage.PixelHeight));
        d3dImage.Unlock();

        // A property change arriving after this sets the flag again and causes another frame.
        changed = false;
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

        ReleaseSurface();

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
