/*
 * Checks that Json writes and reads back every value kind, including strings with quotes,
 * backslashes and newlines, and nested objects and arrays. It also checks that malformed text
 * parses to null.
 */
using System.Globalization;
using System.IO;
using System.Text;
using Xunit;

public class JsonTests
{
	[Fact]
	public void SerializeThenParseGivesTheSameTree(){
		CultureInfo saved = CultureInfo.CurrentCulture;
		// With a decimal comma culture, -12.375 must still round-trip unchanged. The finally block
		// puts the culture back for later tests.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a comma decimal mark
		try{
			JsonObj root = Json.CreateObj();
			root.AddString("text", "say \"hi\" to C:\\dir\nnext line");
			root.AddLong("neg", -42);
			root.AddDouble("frac", -12.375);
			root.AddTrue("yes");
			root.AddFalse("no");
			root.AddNull("nothing");
			JsonObj inner = root.AddObj("inner");
			inner.AddObj("deeper").AddString("k", "v");
			JsonArray arr = inner.AddArray("list");
			arr.AddLong(1);
			arr.AddString("two");
			arr.AddObj().AddBool("b", false);
			arr.AddArray();

			MemoryStream stream = new MemoryStream();
			root.Serialize(stream, 1);
			stream.Position = 0;
			JsonObj parsed = Json.Parse(stream).AsObj();
			Assert.NotNull(parsed);

			string expected = string.Empty, actual = string.Empty;
			// Serializing both trees to text compares the whole structure at once, the empty array
			// included.
			root.Serialize(ref expected);
			parsed.Serialize(ref actual);
			Assert.Equal(expected, actual);

			Assert.Equal("say \"hi\" to C:\\dir\nnext line", parsed.GetString("text"));
			Assert.Equal(-42, parsed.GetInt("neg"));
			Assert.Equal(-12.375, parsed.GetDouble("frac"));
			Assert.True(parsed.GetBool("yes"));
			Assert.False(parsed.GetBool("no"));
			Assert.True(parsed.IsNull("nothing"));
			Assert.Equal("two", parsed.GetObj("inner").GetArray("list").GetString(1));
		}
		finally{
			CultureInfo.CurrentCulture = saved;
		}
	}

	[Theory]
	[InlineData("{\"a\": {\"b\": 1}")]
	[InlineData("{\"a\": bare}")]
	public void MalformedTextGivesNull(string text){
		// One text leaves the outer object unclosed, and the other uses an unquoted word as a
		// value.
		Assert.Null(Json.Parse(new MemoryStream(Encoding.ASCII.GetBytes(text))));
	}
}
