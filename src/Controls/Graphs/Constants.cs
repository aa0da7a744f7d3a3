namespace ObnoTec.Controls.Graphs
{
	/// <summary>
	/// Sizes shared by the graph renderers, in pixels unless noted.
	/// </summary>
	public static class Constants
	{
		/// <summary>
		/// Height of the marker header strip at the top of the graph.
		/// </summary>
		public const int GraphsMarkerHeight = 20;

		public const int GraphsTopPadding = 20;

		public const float GraphLineThickness = 2f;

		/// <summary>
		/// The stim level, in stim units, that fills a stim band.
		/// </summary>
		public const int GraphsMaxStim = 100;
	}
}
