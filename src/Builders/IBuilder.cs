using System;
using System.Collections.Generic;
using VellaTia.Common;
using VellaTia.Parsers;

namespace VellaTia.Builders
{
  public interface IBuilder<T>
  {
    /// <summary>
    /// Gets the name the builder is registered under.
    /// </summary>
    string Name { get; }

    Uri EnvironmentUri { get; set; }

    ProductInstance ProductInstance { get; set; }

    int MaxRecordCount { get; set; }

    /// <summary>
    /// Turns the parsed records into at most MaxRecordCount documents.
    /// </summary>
    IEnumerable<object> Build(ParseData<T> data);
  }
}
