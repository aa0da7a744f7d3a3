namespace ObnoTec.Framework
{
	/// <summary>
	/// A window the host shows through IShow.
	/// </summary>
	public interface IWindow
	{
	}

	public interface IWindow<T> : IWindow, IScreen
	{
		/// <summary>
		/// Result holds the value the window hands back to its caller.
		/// </summary>
		T Result { get; }
	}
}
