/*
 * Plain holder pairing a screen rectangle with a caption string.
 */
using UnityEngine;

namespace App.Achievements {
	public class LayoutInfo {
		public Rect Bounds;
		public string Caption;
	}
}
