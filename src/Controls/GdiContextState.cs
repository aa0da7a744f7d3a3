/*
 * Internal enum naming three GDI context states: Idle, Drawing and Ready.
 */
namespace ObnoTec.Controls
{
	internal enum GdiContextState
	{
		Idle,
		Drawing,
		Ready
	}
}
