/*
 * Delegate for marker events, following the sender-plus-event-args pattern.
 */
namespace ObnoTec.Controls
{
	public delegate void MarkerEventHandler(object sender, MarkerEventArgs e);
}
