using HasOffers;
using Json;
using Xunit;

public class JsonTests
{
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
