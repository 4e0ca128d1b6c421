/*
 * Exercises IdfController against ServerUri with AllServices and AbcProductInstance. It covers the
 * synchronous search, the asynchronous search with its progress, error and cancellation reports,
 * the harvester template request, and how the service list and the opt-out flag narrow the
 * builders. Complete subscribes to the completed event before starting the call, then waits up to
 * thirty seconds for it.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Web.Script.Serialization;
using VellaTia.Common;
using VellaTia.Controller;
using Xunit;
using static VellaTia.Tests.StandInEnvironment;

namespace VellaTia.Tests
{
  public class ControllerTests
  {
    [Fact]
    public void FindSolutionDocumentsGivesEachBuildersDocuments()
    {
      IdfController controller = CreateController(AllServices);
      Dictionary<string, List<object>> found = controller.FindSolutionDocuments(AbcProductInstance);

      // The order of the keys matches the builder order asserted for the ABC template further
      // down.
      Assert.Equal(new[] { "sfs", "CQS", "Compressor", "OCV" }, found.Keys);
      Assert.Equal("Firmware 2.2.0 is available for the ABC100", Title(found["sfs"].Single()));
      Assert.Equal("How to replace an ink cartridge", Title(found["CQS"].Single()));
      // Compressor sends no request, so its document shows the exact query: product line ABC
      // followed by the serial record.
      Assert.Equal("productLine=ABC&serial=CN12345678", Decompress(found["Compressor"].Single()));
      Assert.Equal("Extended warranty for the ABC100", Title(found["OCV"].Single()));
      // A product instance without @ has an empty address, so the synchronous call throws
      // ArgumentException.
      Assert.Throws<ArgumentException>(() => controller.FindSolutionDocuments("ABC100"));
    }

    [Fact]
    public void FindSolutionDocumentsAysncReportsProgressThenCompletes()
    {
      IdfController controller = CreateController(AllServices);
      ConcurrentQueue<int> progress = new ConcurrentQueue<int>();
      controller.FindSolutionDocumentsProgressChanged += (sender, e) => progress.Enqueue(e.ProgressPercentage);

      FindSolutionsCompletedEventArgs completed = Complete(controller, () =>
      {
        controller.FindSolutionDocumentsAysnc(AbcProductInstance);
        // Starting again with the same instance while the first search runs is expected to throw
        // ArgumentException.
        Assert.Throws<ArgumentException>(() => controller.FindSolutionDocumentsAysnc(AbcProductInstance));
      });

      Assert.Null(completed.Error);
      // The product instance string serves as the task id of the completed event.
      Assert.Equal(AbcProductInstance, completed.TaskId);
      JavaScriptSerializer serializer = new JavaScriptSerializer();
      // Comparing the JSON of a fresh synchronous search checks that the asynchronous result
      // carries the same documents.
      Assert.Equal(serializer.Serialize(controller.FindSolutionDocuments(AbcProductInstance)), serializer.Serialize(completed.FoundDocuments));
      // Polling up to five seconds allows for progress reports still arriving after the completed
      // event.
      Assert.True(SpinWait.SpinUntil(() => progress.Contains(98), 5000));
      Assert.Equal(98, progress.Max());
    }

    [Fact]
    public void FindSolutionDocumentsAysncReportsAnInvalidProductInstanceAsError()
    {
      IdfController controller = CreateController(AllServices);
      // ABC100@ has a model but an empty address, so IsValid is false; the asynchronous form
      // reports this through Error instead of throwing.
      FindSolutionsCompletedEventArgs completed = Complete(controller, () => controller.FindSolutionDocumentsAysnc("ABC100@"));

      Assert.IsType<ArgumentException>(completed.Error);
    }

    [Fact]
    public void CancelledSearchCompletesAsCancelled()
    {
      IdfController controller = CreateController(AllServices);
      FindSolutionsCompletedEventArgs completed = Complete(controller, () =>
      {
        controller.FindSolutionDocumentsAysnc(AbcProductInstance);
        // Cancelling right after the start, with the same task id, must end in a completed event
        // with Cancelled set.
        controller.CancelFindSolutionDocumentsAsync(AbcProductInstance);
      });

      Assert.True(completed.Cancelled);
    }

    [Fact]
    public void GetHarvesterTemplateAsksForTheProductLine()
    {
      IdfController controller = CreateController(AllServices);

      Assert.Equal(new[] { "sfs", "CQS", "Compressor", "OCV" }, controller.GetHarvesterTemplate("ABC", false).Builders.Select(b => b.Service));
      // With optedOut true, the OCV builder drops out of the ABC template.
      Assert.Equal(new[] { "sfs", "CQS", "Compressor" }, controller.GetHarvesterTemplate("ABC", true).Builders.Select(b => b.Service));
      // An unknown product line gives null rather than an empty template.
      Assert.Null(controller.GetHarvesterTemplate("XYZ", false));
      Uri offline = new Uri("http://127.0.0.1:" + FreePort() + "/");
      // With nothing answering on the port from FreePort, the template service also gives null.
      Assert.Null(new HarvesterTemplateService(offline).GetHarvesterTemplates("productLine=ABC&optedOut=False"));
    }

    [Fact]
    public void ServicesAndOptOutNarrowTheBuilders()
    {
      // Service names match ignoring case, so cqs selects the CQS builder alone.
      Assert.Equal(new[] { "CQS" }, CreateController("cqs").FindSolutionDocuments(AbcProductInstance).Keys);
      // A null service list and an unknown service name both give an empty result, not an
      // exception.
      Assert.Empty(CreateController((string[])null).FindSolutionDocuments(AbcProductInstance));
      Assert.Empty(CreateController("unknown").FindSolutionDocuments(AbcProductInstance));
      // Passing true as the last argument removes OCV from the results, as opting out removes it
      // from the template.
      IdfController optedOut = new IdfController(ServerUri, AllServices, new HarvesterTemplateService(ServerUri), true);
      Assert.Equal(new[] { "sfs", "CQS", "Compressor" }, optedOut.FindSolutionDocuments(AbcProductInstance).Keys);
    }

    [Fact]
    public void FilesWithoutHarvesterOrParserContributeNothing()
    {
      // Adds two files to the Compressor builder: one names an unknown Source harvester and the
      // other an unknown MatchType parser.
      IdfController controller = CreateController(template =>
      {
        List<TemplateFile> files = template.Builders.Single(b => b.Service == "Compressor").Files;
        MatchData status = new MatchData { Name = "status", MatchExpression = "//StatusCategory" };
        files.Add(new TemplateFile { FileName = "DevMgmt/ProductStatusDyn.xml", Source = "unknown", MatchType = "xpath", Matches = status });
        files.Add(new TemplateFile { FileName = "DevMgmt/ProductStatusDyn.xml", Source = "ledm", MatchType = "unknown", Matches = status });
      });

      Dictionary<string, List<object>> found = controller.FindSolutionDocuments(AbcProductInstance);

      // Both extra files are skipped: the Compressor query is unchanged and sfs still returns its
      // single document.
      Assert.Equal("productLine=ABC&serial=CN12345678", Decompress(found["Compressor"].Single()));
      Assert.Single(found["sfs"]);
    }

    private static string Title(object document)
    {
      return (string)((Dictionary<string, object>)document)["Title"];
    }

    /// <summary>
    /// Subscribing before start keeps a quick completion from being missed, which would otherwise
    /// end in a timeout; TrySetResult, unlike SetResult, does not throw if the event fires again.
    /// </summary>
    private static FindSolutionsCompletedEventArgs Complete(IdfController controller, Action start)
    {
      TaskCompletionSource<FindSolutionsCompletedEventArgs> completed = new TaskCompletionSource<FindSolutionsCompletedEventArgs>();
      controller.FindSolutionDocumentsCompleted += (sender, e) => completed.TrySetResult(e);
      start();
      // Fails the test instead of hanging when no completion arrives within thirty seconds.
      Assert.True(completed.Task.Wait(TimeSpan.FromSeconds(30)));
      return completed.Task.Result;
    }
  }
}
