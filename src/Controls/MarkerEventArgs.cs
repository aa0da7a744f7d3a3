using System.Windows;
using ObnoTec.Models;

namespace ObnoTec.Controls
{
	/// <summary>
	/// Carries the marker that was clicked or added.
	/// </summary>
	public class MarkerEventArgs : RoutedEventArgs
	{
		public GraphMarker Marker { get; }

		public MarkerEventArgs(GraphMarker marker, RoutedEvent routedEvent)
			: base(routedEvent)
		{
			Marker = marker;
		}
	}
}
