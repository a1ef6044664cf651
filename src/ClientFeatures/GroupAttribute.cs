/*
 * Attribute whose constructor takes an AssertCondition and discards it, so nothing is stored.
 */
using System;

namespace ClientFeatures
{
	public sealed class GroupAttribute : Attribute
	{
		public GroupAttribute(AssertCondition condition)
		{
		}
	}
}
