using System.Text.RegularExpressions;
using System.Collections.Generic;
using VellaTia.Common;

namespace VellaTia.Parsers
{
  /// <summary>
  /// Parses text with a multiline regular expression: a match gives its first group when the
  /// pattern has one, else the whole match.
  /// </summary>
  public class RegExParser : IParser<string>
  {
    public ParseData<string> ParseValues(string text, MatchData match)
    {
      ParseData<string> data = new ParseData<string>();
      if (!string.IsNullOrEmpty(text))
      {
        foreach (Match found in Regex.Matches(text, match.MatchExpression, RegexOptions.Multiline))
        {
          string value = found.Groups.Count > 1 ? found.Groups[1].Value : found.Value;
          data.Add(data.Count, new Dictionary<string, string> { { match.Name, value } });
        }
      }

      return data;
    }
  }
}
