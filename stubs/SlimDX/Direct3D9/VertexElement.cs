// Stands in for SlimDX: one element of a vertex declaration.
namespace SlimDX.Direct3D9
{
	public struct VertexElement
	{
	}
}
