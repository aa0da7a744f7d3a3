/*
 * Public enum offering three engine choices: DirectX, GdiHigh and GdiLow.
 */
namespace ObnoTec.Controls
{
	public enum GraphEngine
	{
		DirectX,
		GdiHigh,
		GdiLow
	}
}
