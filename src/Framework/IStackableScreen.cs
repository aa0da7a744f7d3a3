/*
 * Screen that also holds a settable Parent screen.
 */
namespace ObnoTec.Framework
{
	public interface IStackableScreen : IScreen
	{
		IScreen Parent { get; set; }
	}
}
