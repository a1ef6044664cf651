/*
 * Attribute with no members; only its presence on a target carries meaning.
 */
using System;

namespace ClientFeatures
{
	public sealed class MarkerAttribute : Attribute
	{
		public MarkerAttribute()
		{
		}
	}
}
