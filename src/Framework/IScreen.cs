/*
 * Screen lifecycle contract: activate, deactivate, ask CanClose, then close.
 */
namespace ObnoTec.Framework
{
	public interface IScreen
	{
		void Activate();

		void Deactivate();

		bool CanClose();

		void Close();
	}
}
