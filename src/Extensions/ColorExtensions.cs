using System.Windows.Media;

namespace ObnoTec.Extensions
{
	public static class ColorExtensions
	{
		/// <summary>
		/// Packs the colour as 0xAARRGGBB.
		/// </summary>
		public static int ToArgb(this Color color)
		{
			return (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
		}

		/// <summary>
		/// Scales R, G and B toward black by amount, 0 to 1; alpha is kept. For example, 0.5
		/// halves each channel.
		/// </summary>
		public static Color Darken(this Color color, float amount)
		{
			float keep = 1f - amount;
			return Color.FromArgb(color.A, (byte)(color.R * keep), (byte)(color.G * keep), (byte)(color.B * keep));
		}
	}
}
