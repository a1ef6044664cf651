using System.Collections.Generic;
using System.Text;

namespace HasOffers
{
	/// <summary>
	/// A JSON array value.
	/// </summary>
	public class JU : JS
	{
		public readonly List<JS> Values;

		public JU (List<JS> values)
		{
			Values = values;
		}

		public override string A ()
		{
			StringBuilder json = new StringBuilder ("[");

			for (int i = 0; i < Values.Count; i++) {
				if (i > 0) {
					json.Append (',');
				}
				json.Append (Values [i].A ());
			}

			return json.Append (']').ToString ();
		}
	}
}
