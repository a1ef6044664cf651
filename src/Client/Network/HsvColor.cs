using UnityEngine;

namespace Client.Network
{
	/// <summary>
	/// A colour as hue, saturation and value, each from 0 to 1.
	/// </summary>
	public struct HsvColor
	{
		/// <summary>hue</summary>
		public float aqA;
		/// <summary>saturation</summary>
		public float aqa;
		/// <summary>value (brightness)</summary>
		public float aQz;

		public HsvColor(float hue, float saturation, float value)
		{
			aqA = hue;
			aqa = saturation;
			aQz = value;
		}

		/// <summary>
		/// The RGB colour (opaque).
		/// </summary>
		public Color A()
		{
			float h = (aqA - Mathf.Floor(aqA)) * 6f;
			int sector = (int)h % 6;
			float f = h - Mathf.Floor(h);
			float p = aQz * (1f - aqa);
			float q = aQz * (1f - aqa * f);
			float t = aQz * (1f - aqa * (1f - f));
			switch (sector)
			{
				case 0: return new Color(aQz, t, p, 1f);
				case 1: return new Color(q, aQz, p, 1f);
				case 2: return new Color(p, aQz, t, 1f);
				case 3: return new Color(p, q, aQz, 1f);
				case 4: return new Color(t, p, aQz, 1f);
				default: return new Color(aQz, p, q, 1f);
			}
		}

		/// <summary>
		/// The hue, saturation and value of an RGB colour.
		/// </summary>
		public static HsvColor A(Color color)
		{
			float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
			float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
			float delta = max - min;
			float hue = 0f;
			if (delta > 0f)
			{
				if (max == color.r)
				{
					hue = (color.g - color.b) / delta;
				}
				else if (max == color.g)
				{
					hue = 2f + (color.b - color.r) / delta;
				}
				else
				{
					hue = 4f + (color.r - color.g) / delta;
				}
				hue /= 6f;
				if (hue < 0f)
				{
					hue += 1f;
				}
			}
			return new HsvColor(hue, max > 0f ? delta / max : 0f, max);
		}
	}
}
