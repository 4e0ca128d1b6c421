/*
 * Named match expression with nested matches; the constructor makes Matches an empty list rather
 * than null.
 */
using System.Collections.Generic;

namespace VellaTia.Common
{
  public class MatchData
  {
    public MatchData()
    {
      Matches = new List<MatchData>();
    }

    public string Name { get; set; }

    public string MatchExpression { get; set; }

    public List<MatchData> Matches { get; set; }
  }
}
