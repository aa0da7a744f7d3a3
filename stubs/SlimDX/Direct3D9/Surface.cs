// Stands in for SlimDX: a render-target surface with no pixels.
namespace SlimDX.Direct3D9
{
	public class Surface : ComObject
	{
		public static Surface CreateRenderTarget(Device device, int width, int height, Format format, MultisampleType multisampleType, int multisampleQuality, bool lockable)
		{
			return new Surface();
		}
	}
}
