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
		X8R8G8B8 = 22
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

	[Flags]
	public enum Usage
	{
		WriteOnly = 0x08,
		Dynamic = 0x200
	}

	[Flags]
	public enum VertexFormat
	{
		None = 0
	}

	public enum Pool
	{
		Default = 0
	}

	[Flags]
	public enum LockFlags
	{
		None = 0,
		Discard = 0x2000
	}

	public enum DeclarationType
	{
		Float4 = 3,
		Color = 4,
		Unused = 17
	}

	public enum DeclarationMethod
	{
		Default = 0
	}

	public enum DeclarationUsage
	{
		Position = 0,
		PositionTransformed = 9,
		Color = 10
	}

	public enum PrimitiveType
	{
		TriangleList = 4
	}

	public enum RenderState
	{
		CullMode = 22,
		AlphaBlendEnable = 27,
		SourceBlend = 19,
		DestinationBlend = 20
	}

	public enum Blend
	{
		SourceAlpha = 5,
		InverseSourceAlpha = 6
	}

	public enum Cull
	{
		None = 1
	}
}
