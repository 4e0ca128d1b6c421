using System.Collections.Generic;

namespace VellaTia.Parsers
{
  /// <summary>
  /// Parsed records by index, each a map of match name to value.
  /// </summary>
  public class ParseData<T> : Dictionary<int, Dictionary<string, T>>
  {
    /// <summary>
    /// Merges the records of the same index into a new instance; the second's value wins on the same name.
    /// </summary>
    public static ParseData<T> Join(ParseData<T> first, ParseData<T> second)
    {
      ParseData<T> joined = new ParseData<T>();
      foreach (ParseData<T> data in new[] { first, second })
      {
        foreach (KeyValuePair<int, Dictionary<string, T>> record in data)
        {
          Dictionary<string, T> values;
          if (!joined.TryGetValue(record.Key, out values))
          {
            values = new Dictionary<string, T>();
            joined.Add(record.Key, values);
          }

          foreach (KeyValuePair<string, T> value in record.Value)
          {
            values[value.Key] = value.Value;
          }
        }
      }

      return joined;
    }
  }
}
