/*
 * Disposable typed buffer contract: Open returns an IDisposable, Add takes a vertex, Clear
 * empties.
 */
using System;

namespace ObnoTec.Controls
{
	public interface IVertexBuffer<T> : IDisposable
	{
		IDisposable Open();

		void Add(T vertex);

		void Clear();
	}
}
