using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows one of its levels (LodRoot, most detailed first) by the distance from the camera: level i from Distances[i] on.
/// </summary>
public class LevelOfDetail : MonoBehaviour
{
	/// <summary>
	/// Switching of all levels of detail; off while a race loads.
	/// </summary>
	public static bool Enabled = true;

	/// <summary>
	/// The camera the distance is measured from; null for the main camera.
	/// </summary>
	public static Transform CameraTransform;

	public List<Transform> LodRoot = new List<Transform>();

	public float[] Distances = new float[0];

	private int currentLevel = -1;

	public void Start()
	{
		this.Refresh();
	}

	public void Update()
	{
		if (!Enabled)
		{
			return;
		}
		int level = this.GetLevel();
		if (level != this.currentLevel)
		{
			this.ShowLevel(level);
		}
	}

	public void AddLevel(Transform level)
	{
		this.LodRoot.Add(level);
	}

	/// <summary>
	/// Shows the level for the current distance now.
	/// </summary>
	public void Refresh()
	{
		this.ShowLevel(this.GetLevel());
	}

	/// <summary>
	/// Forgets the level shown, so that the next update shows its level again.
	/// </summary>
	public void Reset()
	{
		this.currentLevel = -1;
	}

	private int GetLevel()
	{
		Transform view = CameraTransform;
		if (view == null && Camera.main != null)
		{
			view = Camera.main.transform;
		}
		if (view == null)
		{
			return 0;
		}
		float distance = Vector3.Distance(view.position, this.transform.position);
		int level = 0;
		for (int i = 1; i < this.LodRoot.Count && i < this.Distances.Length; i++)
		{
			if (distance >= this.Distances[i])
			{
				level = i;
			}
		}
		return level;
	}

	private void ShowLevel(int level)
	{
		this.currentLevel = level;
		for (int i = 0; i < this.LodRoot.Count; i++)
		{
			if (this.LodRoot[i] == null)
			{
				continue;
			}
			foreach (Renderer renderer in this.LodRoot[i].GetComponentsInChildren<Renderer>())
			{
				renderer.enabled = (i == level);
			}
		}
	}
}
