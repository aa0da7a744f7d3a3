// Stands in for SlimDX: drawing nothing, it holds no COM object, so ComPointer stays zero.
using System;

namespace SlimDX
{
	public abstract class ComObject : IDisposable
	{
		public IntPtr ComPointer { get; protected set; }

		public virtual void Dispose()
		{
		}
	}
}
