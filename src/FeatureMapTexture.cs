using UnityEngine;

/// <summary>
/// The feature map that the feature map camera ("CameraFeatureMap") sees from above the track: the ground's colours,
/// sampled at a point's viewport position, with a colour blended over them.
/// </summary>
[RequireComponent(typeof(Camera))]
public class FeatureMapTexture : MonoBehaviour
{
	public Texture2D FeatureMap;

	/// <summary>
	/// Colour blended over each sample by BlendFactor (0: none, 1: only this colour).
	/// </summary>
	public Color BlendColor = Color.white;

	public float BlendFactor;
}
