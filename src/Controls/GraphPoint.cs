/*
 * Sequential layout keeps field order: float X and Y, then double Value and NonOffsetX.
 */
using System.Runtime.InteropServices;

namespace ObnoTec.Controls
{
	[StructLayout(LayoutKind.Sequential)]
	public struct GraphPoint
	{
		public float X;
		public float Y;
		public double Value;
		public double NonOffsetX;
	}
}
