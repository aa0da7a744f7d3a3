using System.Runtime.InteropServices;
using SlimDX.Direct3D9;

namespace ObnoTec.Controls
{
	/// <summary>
	/// A vertex already transformed to screen space, x and y in pixels, with a packed ARGB colour.
	/// Sequential layout keeps the field order that VertexDeclaration describes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct ColoredVertex : IVertexType
	{
		public float X;
		public float Y;
		public float Z;
		public float Rhw;
		public int Color;

		public ColoredVertex(float x, float y, int color)
		{
			X = x;
			Y = y;
			Z = 0f;
			Rhw = 1f;
			Color = color;
		}

		public VertexElement[] VertexDeclaration => new[]
		{
			new VertexElement(0, 0, DeclarationType.Float4, DeclarationMethod.Default, DeclarationUsage.PositionTransformed, 0),
			new VertexElement(0, 16, DeclarationType.Color, DeclarationMethod.Default, DeclarationUsage.Color, 0),
			VertexElement.VertexDeclarationEnd
		};
	}
}
