/*
 * Runs one asynchronous solution search from the command line. It builds an IdfController for the
 * environment uri and the comma-separated services, prints each progress report, and on completion
 * prints either the error or each found key with its documents as JSON. The main thread blocks on
 * a ManualResetEvent that the completed handler sets, so the process ends only after completion.
 */
using System;
using System.Threading;
using System.Web.Script.Serialization;
using VellaTia.Controller;

namespace FindSolutions
{
  /// <summary>
  /// Finds the solution documents of one product:
  /// FindSolutions.exe ENVIRONMENT_URI MODEL@ADDRESS SERVICE[,SERVICE...]
  /// </summary>
  public static class Program
  {
    public static int Main(string[] args)
    {
      if (args.Length != 3)
      {
        Console.Error.WriteLine("usage: FindSolutions.exe ENVIRONMENT_URI MODEL@ADDRESS SERVICE[,SERVICE...]");
        // Exit code 2 marks a wrong argument count, 1 marks a search error, and 0 marks success.
        return 2;
      }

      Uri environmentUri = new Uri(args[0]);
      IdfController controller = new IdfController(
        environmentUri, args[2].Split(','), new HarvesterTemplateService(environmentUri), false);
      ManualResetEvent completed = new ManualResetEvent(false);
      int exitCode = 0;
      controller.FindSolutionDocumentsProgressChanged += (sender, e) =>
        Console.WriteLine("{0}%: {1}", e.ProgressPercentage, e.EventDetails);
      controller.FindSolutionDocumentsCompleted += (sender, e) =>
      {
        if (e.Error != null)
        {
          Console.Error.WriteLine("Error: " + e.Error.Message);
          exitCode = 1;
        }
        else
        {
          foreach (var documents in e.FoundDocuments)
          {
            Console.WriteLine("{0}: {1}", documents.Key, new JavaScriptSerializer().Serialize(documents.Value));
          }
        }

        completed.Set();
      };

      controller.FindSolutionDocumentsAysnc(args[1]);
      completed.WaitOne();
      return exitCode;
    }
  }
}
