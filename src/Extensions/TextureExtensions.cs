using System.Drawing;
using System.Drawing.Imaging;

namespace ObnoTec.Extensions
{
	public static class TextureExtensions
	{
		private const int StimPatternSize = 16;

		/// <summary>
		/// A transparent tile crossed by a 2 px diagonal line in the colour, so that tiling it
		/// hatches the stim bands.
		/// </summary>
		public static Bitmap StimPattern(Color color)
		{
			var bitmap = new Bitmap(StimPatternSize, StimPatternSize, PixelFormat.Format32bppArgb);
			for (var x = 0; x < StimPatternSize; x++)
			{
				int y = StimPatternSize - 1 - x;
				bitmap.SetPixel(x, y, color);
				bitmap.SetPixel(x, (y + 1) % StimPatternSize, color);
			}

			return bitmap;
		}
	}
}
