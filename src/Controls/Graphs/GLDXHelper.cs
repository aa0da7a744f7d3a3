using ObnoTec.Models;

namespace ObnoTec.Controls.Graphs
{
	/// <summary>
	/// Colour rules shared by the GDI and Direct3D renderers.
	/// </summary>
	public static class GLDXHelper
	{
		/// <summary>
		/// Rega wins over Rest; anything else, Unknown included, draws in the work colour. The
		/// EMGContinuous flag does not change the colour.
		/// </summary>
		public static int GetColor(SampleType type, int regaColor, int workColor, int restColor)
		{
			if (type.HasFlag(SampleType.Rega))
			{
				return regaColor;
			}

			if (type.HasFlag(SampleType.Rest))
			{
				return restColor;
			}

			return workColor;
		}
	}
}
