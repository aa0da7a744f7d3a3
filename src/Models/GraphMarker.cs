using System;

namespace ObnoTec.Models
{
	/// <summary>
	/// A marked time span on the graph.
	/// </summary>
	public class GraphMarker
	{
		public TimeSpan StartTime { get; set; }

		public TimeSpan EndTime { get; set; }

		public GraphMarkerType Type { get; set; }
	}
}
