using System;
using System.Linq;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using VellaTia.Common;
using VellaTia.Parsers;

namespace VellaTia.Builders
{
  /// <summary>
  /// Turns each record, in index order, into the query "productLine=ABC&amp;name=value&amp;..." and
  /// asks the environment's solutions/{Name} service for the documents that match it.
  /// </summary>
  public abstract class Builder : IBuilder<string>
  {
    protected Builder(string name)
    {
      Name = name;
    }

    public string Name { get; private set; }

    public Uri EnvironmentUri { get; set; }

    public ProductInstance ProductInstance { get; set; }

    public int MaxRecordCount { get; set; }

    public IEnumerable<object> Build(ParseData<string> data)
    {
      return data.OrderBy(record => record.Key)
        .SelectMany(record => BuildDocuments(BuildQuery(record.Value)))
        .Take(MaxRecordCount);
    }

    /// <summary>
    /// Gets the documents for one record's query.
    /// </summary>
    protected virtual IEnumerable<object> BuildDocuments(string query)
    {
      UriBuilder builder = new UriBuilder(EnvironmentUri)
      {
        Path = EnvironmentUri.AbsolutePath + @"/solutions/" + Name,
      };
      string response = new WebService(builder.Uri).GetReponse(query);
      return new JavaScriptSerializer().DeserializeObject(response) as object[] ?? new object[0];
    }

    private string BuildQuery(Dictionary<string, string> values)
    {
      return "productLine=" + Uri.EscapeDataString(ProductInstance.ProductLine) + string.Concat(
        values.Select(pair => "&" + Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value)).ToArray());
    }
  }
}
