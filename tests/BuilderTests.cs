/*
 * Tests Builder in three ways: through CompressorBuilder, whose documents decode back to their
 * queries; through SfsBuilder against a port from FreePort; and through BuilderFactory lookups.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using VellaTia.Common;
using VellaTia.Builders;
using VellaTia.Parsers;
using Xunit;

namespace VellaTia.Tests
{
  public class BuilderTests
  {
    /// <summary>
    /// Indexes are added out of order, 1 before 0, so the tests show that Build sorts by key rather
    /// than by insertion.
    /// </summary>
    private static readonly ParseData<string> Records = new ParseData<string>
    {
      { 1, new Dictionary<string, string> { { "status", "ink low" } } },
      { 0, new Dictionary<string, string> { { "serial", "CN1" } } },
    };

    [Fact]
    public void BuildersTakeTheRecordsInIndexOrderUpToMaxRecordCount()
    {
      Assert.Equal(
        new[] { "productLine=ABC&serial=CN1", "productLine=ABC&status=ink%20low" },
        Build(new CompressorBuilder(), StandInEnvironment.ServerUri, 10).Select(StandInEnvironment.Decompress));
      // With MaxRecordCount 1, Take stops after the first document, which is the query of the
      // index-0 record.
      Assert.Equal(new[] { "productLine=ABC&serial=CN1" }, Build(new CompressorBuilder(), StandInEnvironment.ServerUri, 1).Select(StandInEnvironment.Decompress));
    }

    [Fact]
    public void ServiceBuilderGivesNoDocumentsWhenTheServiceDoesNotAnswer()
    {
      // Expects no documents when the request to the port from FreePort fails.
      Assert.Empty(Build(new SfsBuilder(), new Uri("http://127.0.0.1:" + StandInEnvironment.FreePort() + "/"), 10));
    }

    [Fact]
    public void FactoryFindsBuildersIgnoringCase()
    {
      BuilderFactory<string> factory = new BuilderFactory<string>();
      factory.Register<CQSBuilder>("CQS");

      Assert.Equal("CQS", factory.Find("cqs").Name);
      // Each Find call builds a new instance, so two lookups never return the same object.
      Assert.NotSame(factory.Find("CQS"), factory.Find("CQS"));
      Assert.Null(factory.Find("sfs"));
    }

    private static List<object> Build(IBuilder<string> builder, Uri environmentUri, int maxRecordCount)
    {
      builder.EnvironmentUri = environmentUri;
      builder.ProductInstance = new ProductInstance("ABC100@127.0.0.1");
      builder.MaxRecordCount = maxRecordCount;
      return builder.Build(Records).ToList();
    }
  }
}
