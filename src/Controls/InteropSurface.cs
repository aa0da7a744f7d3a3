/*
 * Creates one page-file-backed memory section, maps a view of it, and wraps that same memory
 * twice: as a GDI+ Bitmap over the view and as a WPF InteropBitmap over the section, so pixels
 * drawn by either path are seen by the other without copying. The steps must run in order:
 * section, view, then both wrappers. Dispose undoes them in reverse, so nothing outlives the
 * memory it points into.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using PixelFormats = System.Windows.Media.PixelFormats;

namespace ObnoTec.Controls;

/// <summary>
/// A width x height 32-bit premultiplied BGRA pixel buffer in one shared memory section. GDI+
/// draws into it through Bitmap, code writes it through Pointer, and WPF shows it through Source,
/// which picks up new pixels when it is invalidated.
/// </summary>
unsafe class InteropSurface : IDisposable
{
    private const uint PageReadWrite = 0x04;
    private const uint FileMapAllAccess = 0xF001F;
    private static readonly IntPtr InvalidHandleValue = new(-1);

    private IntPtr section;
    private IntPtr view;

    public Bitmap Bitmap { get; private set; }

    public uint* Pointer => (uint*)view;

    public InteropBitmap Source { get; private set; }

    public InteropSurface(int width, int height)
    {
        // Four bytes per pixel with no row padding; for example, 800 x 400 gives stride 3200 and
        // size 1,280,000 bytes, passed as the low 32 bits with the high part 0.
        int stride = width * 4;
        uint size = (uint)(stride * height);
        // The invalid handle as file backs the section with the system paging file instead of a
        // file on disk.
        section = CreateFileMapping(InvalidHandleValue, IntPtr.Zero, PageReadWrite, 0, size, null);
        view = MapViewOfFile(section, FileMapAllAccess, 0, 0, (UIntPtr)size);
        Bitmap = new(width, height, stride, PixelFormat.Format32bppPArgb, view);
        Source = (InteropBitmap)Imaging.CreateBitmapSourceFromMemorySection(section, width, height, PixelFormats.Pbgra32, stride, 0);
    }

    public void Dispose()
    {
        if (Bitmap != null)
        {
            // The Bitmap points into the view, so it is disposed before the view is unmapped.
            Bitmap.Dispose();
            Bitmap = null;
        }

        Source = null;
        if (view != IntPtr.Zero)
        {
            UnmapViewOfFile(view);
            view = IntPtr.Zero;
        }

        if (section != IntPtr.Zero)
        {
            // The handle is closed last, after the view into it is unmapped.
            CloseHandle(section);
            section = IntPtr.Zero;
        }
    }

    [DllImport("kernel32.dll")]
    private static extern IntPtr CreateFileMapping(IntPtr file, IntPtr attributes, uint protect, uint maximumSizeHigh, uint maximumSizeLow, string name);

    [DllImport("kernel32.dll")]
    private static extern IntPtr MapViewOfFile(IntPtr mapping, uint desiredAccess, uint offsetHigh, uint offsetLow, UIntPtr numberOfBytes);

    [DllImport("kernel32.dll")]
    private static extern bool UnmapViewOfFile(IntPtr address);

    [DllImport("kernel32.dll")]
    private static extern bool CloseHandle(IntPtr handle);
}
