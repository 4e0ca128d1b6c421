/*
 * Checks parse results by record index: the XPath and regular expression parsers number their
 * matches from 0, and Join merges two results index by index.
 */
using System.Collections.Generic;
using VellaTia.Common;
using VellaTia.Parsers;
using Xunit;

namespace VellaTia.Tests
{
  public class ParserTests
  {
    [Fact]
    public void XpathParserGivesOneRecordPerSelectedNode()
    {
      ParseData<string> data = new XpathParser().ParseValues(
        "<Status><Category>ready</Category><Category>inkLow</Category></Status>", Match("status", "//Category"));

      Assert.Equal(new[] { "ready", "inkLow" }, new[] { data[0]["status"], data[1]["status"] });
      // Empty text gives no records, and the XML is never loaded.
      Assert.Empty(new XpathParser().ParseValues("", Match("status", "//Category")));
    }

    [Fact]
    public void RegExParserGivesTheFirstGroupOrTheWholeMatch()
    {
      const string Text = "Language=fr\nCountry=CA\n";

      // The pattern has a group, so the value is fr rather than the whole line; ^ and $ work per
      // line because of Multiline.
      Assert.Equal("fr", new RegExParser().ParseValues(Text, Match("language", "^Language=(.*)$"))[0]["language"]);
      // Without a group, each whole matching line becomes a record.
      ParseData<string> lines = new RegExParser().ParseValues(Text, Match("line", @"^\w+=\w+$"));
      Assert.Equal(new[] { "Language=fr", "Country=CA" }, new[] { lines[0]["line"], lines[1]["line"] });
    }

    [Fact]
    public void JoinMergesRecordsOfTheSameIndex()
    {
      ParseData<string> first = new ParseData<string> { { 0, new Dictionary<string, string> { { "a", "1" }, { "b", "1" } } } };
      ParseData<string> second = new ParseData<string>
      {
        { 0, new Dictionary<string, string> { { "b", "2" } } },
        { 1, new Dictionary<string, string> { { "c", "3" } } },
      };

      ParseData<string> joined = ParseData<string>.Join(first, second);

      // Index 0 has b in both results; the second's value 2 wins, while a stays from the first.
      Assert.Equal(new Dictionary<string, string> { { "a", "1" }, { "b", "2" } }, joined[0]);
      Assert.Equal(new Dictionary<string, string> { { "c", "3" } }, joined[1]);
      // Join builds new dictionaries, so the first result is left unchanged.
      Assert.Equal("1", first[0]["b"]);
    }

    private static MatchData Match(string name, string expression)
    {
      return new MatchData { Name = name, MatchExpression = expression };
    }
  }
}
