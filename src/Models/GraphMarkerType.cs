namespace ObnoTec.Models
{
	/// <summary>
	/// Marker is the default; Artifact marks a span of bad signal.
	/// </summary>
	public enum GraphMarkerType
	{
		Marker,
		Artifact
	}
}
