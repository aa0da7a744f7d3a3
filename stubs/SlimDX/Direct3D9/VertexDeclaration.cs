// Stands in for SlimDX: a vertex declaration made from its elements.
namespace SlimDX.Direct3D9
{
	public class VertexDeclaration : ComObject
	{
		public VertexDeclaration(Device device, VertexElement[] elements)
		{
		}
	}
}
