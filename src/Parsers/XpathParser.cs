using System.IO;
using System.Xml.XPath;
using System.Collections.Generic;
using VellaTia.Common;

namespace VellaTia.Parsers
{
  /// <summary>
  /// Parses XML text: each node that the XPath expression selects gives its string value.
  /// </summary>
  public class XpathParser : IParser<string>
  {
    public ParseData<string> ParseValues(string text, MatchData match)
    {
      ParseData<string> data = new ParseData<string>();
      if (!string.IsNullOrEmpty(text))
      {
        XPathNavigator document = new XPathDocument(new StringReader(text)).CreateNavigator();
        foreach (XPathNavigator node in document.Select(match.MatchExpression))
        {
          data.Add(data.Count, new Dictionary<string, string> { { match.Name, node.Value } });
        }
      }

      return data;
    }
  }
}
