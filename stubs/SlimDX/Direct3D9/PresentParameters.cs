// Stands in for SlimDX: the settings a device is created with.
using System;

namespace SlimDX.Direct3D9
{
	public class PresentParameters
	{
		public bool Windowed { get; set; }

		public SwapEffect SwapEffect { get; set; }

		public IntPtr DeviceWindowHandle { get; set; }
	}
}
