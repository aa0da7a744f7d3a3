// Stands in for SlimDX: the Direct3D 9 enumerations that ObnoTec names, with their Direct3D values.
using System;

namespace SlimDX.Direct3D9
{
	public enum DeviceType
	{
		Hardware = 1
	}

	[Flags]
	public enum CreateFlags
	{
		FpuPreserve = 0x02,
		Multithreaded = 0x04,
		HardwareVertexProcessing = 0x40
	}

	public enum SwapEffect
	{
		Discard = 1
	}

	public enum Format
	{
		A8R8G8B8 = 21
	}

	public enum MultisampleType
	{
		None = 0
	}

	[Flags]
	public enum ClearFlags
	{
		Target = 1
	}
}
