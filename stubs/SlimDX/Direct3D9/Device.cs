// Stands in for SlimDX: a Direct3D 9 device that keeps its state and draws nothing.
using System;

namespace SlimDX.Direct3D9
{
	public class Device : ComObject
	{
		public Device(Direct3D direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, params PresentParameters[] presentParameters)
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

		public void EndScene()
		{
		}
	}
}
