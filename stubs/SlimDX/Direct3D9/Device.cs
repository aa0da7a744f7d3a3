// Stands in for SlimDX: a Direct3D 9 device that draws nothing.
using System;

namespace SlimDX.Direct3D9
{
	public class Device : ComObject
	{
		/// <summary>
		/// Every method is empty, so nothing is created, set or drawn, unlike SlimDX.
		/// </summary>
		public Device(Direct3D direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, params PresentParameters[] presentParameters)
		{
		}

		public VertexDeclaration VertexDeclaration { get; set; }

		public void SetRenderState(RenderState state, bool value)
		{
		}

		public void SetRenderState<T>(RenderState state, T value) where T : struct
		{
		}

		public void SetRenderTarget(int targetIndex, Surface target)
		{
		}

		public void Clear(ClearFlags clearFlags, int color, float zdepth, int stencil)
		{
		}

		public void BeginScene()
		{
		}

		public void SetStreamSource(int stream, VertexBuffer streamData, int offsetInBytes, int stride)
		{
		}

		public void DrawPrimitives(PrimitiveType primitiveType, int startIndex, int primitiveCount)
		{
		}

		public void EndScene()
		{
		}
	}
}
