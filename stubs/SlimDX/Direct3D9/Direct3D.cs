// Stands in for SlimDX: the Direct3D 9 object, with no adapter behind it.
namespace SlimDX.Direct3D9
{
	public class Direct3D : ComObject
	{
	}
}
