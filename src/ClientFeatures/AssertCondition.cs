namespace ClientFeatures
{
	/// <summary>
	/// The condition that an assertion method's parameter (marked with GroupAttribute) is checked for.
	/// </summary>
	public enum AssertCondition
	{
		/// <summary>
		/// The parameter must be true.
		/// </summary>
		Rq,
	}
}
