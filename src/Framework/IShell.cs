/*
 * Shell contract that opens a screen, taking a forceClose flag.
 */
namespace ObnoTec.Framework
{
	public interface IShell
	{
		void OpenScreen(IScreen screen, bool forceClose);
	}
}
