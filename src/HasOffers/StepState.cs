using System.Collections.Generic;

namespace HasOffers
{
	/// <summary>
	/// The report of a UI autotest run: the statistic lines that the checks measured (loading times, frame rates,
	/// memory, in TeamCity's service message form), the step reached and the check that failed, if one did.
	/// </summary>
	public class StepState
	{
		private readonly List<string> lines = new List<string>();

		/// <summary>
		/// The lines of the report, in the order they were added.
		/// </summary>
		public IList<string> Lines
		{
			get { return lines.AsReadOnly(); }
		}

		/// <summary>
		/// Index of the check that runs now (the number of checks passed so far).
		/// </summary>
		public int Step { get; set; }

		/// <summary>
		/// True once every check ran or one failed.
		/// </summary>
		public bool IsFinished { get; set; }

		/// <summary>
		/// The check that failed (ran out of time, or found its state without the control it looks for); null while none did.
		/// </summary>
		public TimedCheck FailedCheck { get; set; }

		public void Add(string line)
		{
			lines.Add(line);
		}
	}
}
