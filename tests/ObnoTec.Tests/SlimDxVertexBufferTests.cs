/*
 * Checks that SlimDxVertexBuffer counts vertices added in an Open scope only once that scope is
 * disposed, and that after Clear a larger batch is written from the buffer's start. It also checks
 * that ColoredVertex declares position and colour at the offsets Marshal reports.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using ObnoTec.Controls;
using SlimDX.Direct3D9;
using Xunit;

namespace ObnoTec.Tests;

public class SlimDxVertexBufferTests
{
    [Fact]
    public void WritesEachBatchAtTheEndOfItsScope()
    {
        // Device's constructor ignores every argument, so a zero window handle and default
        // PresentParameters are enough.
        var device = new Device(new Direct3D(), 0, DeviceType.Hardware, IntPtr.Zero, CreateFlags.HardwareVertexProcessing, new PresentParameters());
        using var buffer = new SlimDxVertexBuffer<ColoredVertex>(device);

        using (buffer.Open())
        {
            buffer.Add(new ColoredVertex(1, 2, 0x11));
            buffer.Add(new ColoredVertex(3, 4, 0x22));
            Assert.Equal(0, buffer.Count);
        }

        Assert.Equal(2, buffer.Count);
        buffer.Clear();
        Assert.Equal(0, buffer.Count);

        // A batch larger than the first grows the buffer and holds only what was added since Clear.
        using (buffer.Open())
        {
            for (var i = 0; i < 3; i++)
            {
                buffer.Add(new ColoredVertex(10 + i, 20, 0x33 + i));
            }
        }

        Assert.Equal(3, buffer.Count);
        // Lock with size 0 gives the stream from the offset to the end, so Length spans the whole
        // buffer; equalling 3 * Stride shows it was sized for this batch alone, and the first
        // float is 10, not the old 1.
        var reader = new BinaryReader(buffer.Buffer.Lock(0, 0, LockFlags.None));
        Assert.Equal(3 * buffer.Stride, reader.BaseStream.Length);
        Assert.Equal(10f, reader.ReadSingle());
        // Seeks to the third vertex's Color, added as 0x33 + 2 = 0x35.
        reader.BaseStream.Position = 2 * buffer.Stride + Marshal.OffsetOf<ColoredVertex>(nameof(ColoredVertex.Color)).ToInt32();
        Assert.Equal(0x35, reader.ReadInt32());
    }

    [Fact]
    public void DeclaresTheVertexLayoutAtTheStructsOffsets()
    {
        VertexElement[] elements = default(ColoredVertex).VertexDeclaration;

        Assert.Equal(3, elements.Length);
        Assert.Equal(DeclarationUsage.PositionTransformed, elements[0].Usage);
        Assert.Equal(Marshal.OffsetOf<ColoredVertex>(nameof(ColoredVertex.X)).ToInt32(), elements[0].Offset);
        Assert.Equal(DeclarationUsage.Color, elements[1].Usage);
        Assert.Equal(Marshal.OffsetOf<ColoredVertex>(nameof(ColoredVertex.Color)).ToInt32(), elements[1].Offset);
        Assert.Equal(VertexElement.VertexDeclarationEnd, elements[2]);
        // Pins the marshalled size, so an added or resized field fails here.
        Assert.Equal(20, Marshal.SizeOf<ColoredVertex>());
    }
}
