using System.Windows;

namespace ObnoTec.Controls
{
	/// <summary>
	/// Point is in data coordinates: x in seconds, y in value units.
	/// </summary>
	public class DrawEventArgs : RoutedEventArgs
	{
		public Point Point { get; }

		public DrawEventArgs(Point point, RoutedEvent routedEvent)
			: base(routedEvent)
		{
			Point = point;
		}
	}
}
