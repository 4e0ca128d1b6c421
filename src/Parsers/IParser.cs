using VellaTia.Common;

namespace VellaTia.Parsers
{
  public interface IParser<T>
  {
    /// <summary>
    /// Parses the text: the n-th match of the match expression becomes record n, under the match name.
    /// </summary>
    ParseData<T> ParseValues(string text, MatchData match);
  }
}
