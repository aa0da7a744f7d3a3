namespace ObnoTec.Controls
{
	/// <summary>
	/// Raised for graph drawing (press, drag and release) events.
	/// </summary>
	public delegate void DrawEventHandler(object sender, DrawEventArgs e);
}
