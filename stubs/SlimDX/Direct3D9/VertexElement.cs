// Stands in for SlimDX: one element of a vertex declaration.
namespace SlimDX.Direct3D9
{
	public struct VertexElement
	{
		/// <summary>
		/// Ends every declaration: stream 0xFF, type Unused.
		/// </summary>
		public static readonly VertexElement VertexDeclarationEnd = new(0xFF, 0, DeclarationType.Unused, DeclarationMethod.Default, DeclarationUsage.Position, 0);

		public short Stream { get; }

		public short Offset { get; }

		public DeclarationType Type { get; }

		public DeclarationMethod Method { get; }

		public DeclarationUsage Usage { get; }

		public byte UsageIndex { get; }

		public VertexElement(short stream, short offset, DeclarationType declarationType, DeclarationMethod declarationMethod, DeclarationUsage declarationUsage, byte usageIndex)
		{
			Stream = stream;
			Offset = offset;
			Type = declarationType;
			Method = declarationMethod;
			Usage = declarationUsage;
			UsageIndex = usageIndex;
		}
	}
}
