/*
 * Lets a vertex type supply its SlimDX Direct3D9 vertex element declaration.
 */
using SlimDX.Direct3D9;

namespace ObnoTec.Controls
{
	public interface IVertexType
	{
		VertexElement[] VertexDeclaration { get; }
	}
}
