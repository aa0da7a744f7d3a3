using System;
using System.Collections.Generic;
using ObnoTec.Models;

namespace ObnoTec.Controls.Graphs
{
	/// <summary>
	/// Finds the visible range of a series in time order, where a sample's pixel x is
	/// scaleX * (Time - offset). The range reaches one sample past each edge, so the segments that
	/// cross an edge are drawn.
	/// </summary>
	public static class SampleHelper
	{
		/// <summary>
		/// The last sample at or left of -thickness, or 0 when there is none.
		/// </summary>
		public static int FindFirst(float scaleX, float offset, float thickness, IList<Sample> points)
		{
			int first = 0;
			for (var i = 0; i < points.Count; i++)
			{
				if (scaleX * (Convert.ToSingle(points[i].Time) - offset) > -thickness)
				{
					break;
				}

				first = i;
			}

			return first;
		}

		/// <summary>
		/// The first sample at or right of width + thickness, or the last index when there is none.
		/// </summary>
		public static int FindLast(float width, float scaleX, float offset, float thickness, IList<Sample> points)
		{
			for (var i = 0; i < points.Count; i++)
			{
				if (scaleX * (Convert.ToSingle(points[i].Time) - offset) >= width + thickness)
				{
					return i;
				}
			}

			return points.Count - 1;
		}
	}
}
