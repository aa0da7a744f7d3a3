namespace ObnoTec.Framework
{
	public interface IWindow<T> : IWindow, IScreen
	{
		/// <summary>
		/// Result holds the value the window hands back to its caller.
		/// </summary>
		T Result { get; }
	}
}
