using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SlimDX.Direct3D9;

namespace ObnoTec.Controls;

/// <summary>
/// Collects vertices, and writes them into a Direct3D vertex buffer when the scope that Open
/// returns is disposed. The buffer grows when a batch outgrows it and is never shrunk. Clear
/// empties the collected vertices and what was written.
/// </summary>
public class SlimDxVertexBuffer<T> : IVertexBuffer<T> where T : struct, IVertexType
{
    private readonly Device device;
    private readonly List<T> vertices = new();
    private int capacity;

    public SlimDxVertexBuffer(Device device)
    {
        this.device = device;
    }

    public VertexBuffer Buffer { get; private set; }

    /// <summary>
    /// The number of vertices last written to Buffer.
    /// </summary>
    public int Count { get; private set; }

    public int Stride { get; } = Marshal.SizeOf(typeof(T));

    public IDisposable Open()
    {
        return new Batch(this);
    }

    public void Add(T vertex)
    {
        vertices.Add(vertex);
    }

    public void Clear()
    {
        vertices.Clear();
        Count = 0;
    }

    private void Write()
    {
        if (vertices.Count > capacity)
        {
            Buffer?.Dispose();
            capacity = vertices.Count;
            Buffer = new(device, capacity * Stride, Usage.WriteOnly | Usage.Dynamic, VertexFormat.None, Pool.Default);
        }

        if (vertices.Count > 0)
        {
            // Discard hands back fresh memory, so a buffer that is still being drawn from is not
            // overwritten.
            Buffer.Lock(0, vertices.Count * Stride, LockFlags.Discard).WriteRange(vertices.ToArray());
            Buffer.Unlock();
        }

        Count = vertices.Count;
    }

    public void Dispose()
    {
        Buffer?.Dispose();
        Buffer = null;
        capacity = 0;
        Count = 0;
    }

    private class Batch : IDisposable
    {
        private readonly SlimDxVertexBuffer<T> owner;

        public Batch(SlimDxVertexBuffer<T> owner)
        {
            this.owner = owner;
        }

        public void Dispose()
        {
            owner.Write();
        }
    }
}
