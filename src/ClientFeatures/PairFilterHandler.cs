using AssetStreaming;

namespace ClientFeatures
{
	/// <summary>
	/// Decides whether two bodies whose bounds overlap are tested for contact.
	/// </summary>
	public delegate bool PairFilterHandler(Body first, Body second);
}
