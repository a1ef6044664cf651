using HasOffers;
using Json;
using UnityEngine;
using Xunit;

public class JsonTests
{
	[Fact]
	public void BuiltDocumentParsesBackWithItsValues()
	{
		string name = "Ski Pro: runs, line {1} [2]";
		string json = new JsonBuilder ()
			.Add ("name", name)
			.Add ("speed", -12.5f)
			.Add ("finished", false)
			.Add ("coach", (string)null)
			.Start ("track")
				.Add ("id", "kitz{,}")
				.Add ("pos", new Vector3 (1f, 2.5f, -3f))
				.BeginArray ("splits").Add (10.25f).Add (20.5f).End ()
			.End ()
			.BeginArray ("tags").Add ("a").Add ("b,c").End ()
			.ToJson ();

		JsonNode root = new JsonParser ().Parse (new Jr (json));

		Assert.NotNull (root);
		Assert.Equal (name, ((JT)root.Get ("name")).Value);
		Assert.Equal (-12.5, ((Jt)root.Get ("speed")).Value);
		Assert.False (((JV)root.Get ("finished")).Value);
		Assert.IsType<Jv> (root.Get ("coach"));

		JsonNode track = ((Ju)root.Get ("track")).Value;
		Assert.Equal ("kitz{,}", ((JT)track.Get ("id")).Value);
		JU pos = (JU)track.Get ("pos");
		Assert.Equal (new[] { 1.0, 2.5, -3.0 }, pos.Values.ConvertAll (v => ((Jt)v).Value));
		JU splits = (JU)track.Get ("splits");
		Assert.Equal (new[] { 10.25, 20.5 }, splits.Values.ConvertAll (v => ((Jt)v).Value));

		JU tags = (JU)root.Get ("tags");
		Assert.Equal (new[] { "a", "b,c" }, tags.Values.ConvertAll (v => ((JT)v).Value));
		Assert.Equal (6, root.GetCount ());
	}

	[Theory]
	[InlineData ("")]
	[InlineData ("[1,2]")]
	[InlineData ("{\"a\":{\"b\":1")]
	[InlineData ("{\"a\":\"open")]
	public void MalformedInputGivesNoNode (string json)
	{
		Assert.Null (new JsonParser ().Parse (new Jr (json)));
	}
}
