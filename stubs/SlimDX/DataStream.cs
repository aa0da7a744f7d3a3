// Stands in for SlimDX: a stream over a locked buffer's bytes.
using System.IO;
using System.Runtime.InteropServices;

namespace SlimDX
{
	/// <summary>
	/// Wraps a managed array, not unmanaged memory as SlimDX does.
	/// </summary>
	public class DataStream : MemoryStream
	{
		public DataStream(byte[] buffer, int index, int count)
			: base(buffer, index, count, true)
		{
		}

		public void WriteRange<T>(T[] data) where T : struct
		{
			var bytes = new byte[data.Length * Marshal.SizeOf(typeof(T))];
			var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				Marshal.Copy(handle.AddrOfPinnedObject(), bytes, 0, bytes.Length);
			}
			finally
			{
				handle.Free();
			}

			Write(bytes, 0, bytes.Length);
		}
	}
}
