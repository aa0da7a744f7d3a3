// Stands in for SlimDX: a vertex buffer that keeps the bytes written to it.
namespace SlimDX.Direct3D9
{
	public class VertexBuffer : ComObject
	{
		private readonly byte[] bytes;

		public VertexBuffer(Device device, int sizeInBytes, Usage usage, VertexFormat format, Pool pool)
		{
			bytes = new byte[sizeInBytes];
		}

		/// <summary>
		/// A size of 0 locks the rest of the buffer from offset, as in Direct3D.
		/// </summary>
		public DataStream Lock(int offset, int size, LockFlags flags)
		{
			return new DataStream(bytes, offset, size == 0 ? bytes.Length - offset : size);
		}

		public void Unlock()
		{
		}
	}
}
