using System;
using System.IO;
using System.Net;
using System.Text;
using System.Net.Sockets;
using System.IO.Compression;
using StandIn;
using VellaTia.Common;
using VellaTia.Controller;

namespace VellaTia.Tests
{
  /// <summary>
  /// The stand-in server, started in-process on a free port, and controllers joined to it.
  /// </summary>
  internal static class StandInEnvironment
  {
    public static readonly string[] AllServices = { "sfs", "Compressor", "CQS", "OCV" };

    /// <summary>
    /// Set by the static initializer, so the server starts on first use of the class and every test
    /// shares it.
    /// </summary>
    public static readonly Uri ServerUri = Start();

    public static string AbcProductInstance
    {
      get { return "ABC100@" + ServerUri.Authority; }
    }

    public static IdfController CreateController(params string[] services)
    {
      return new IdfController(ServerUri, services, new HarvesterTemplateService(ServerUri), false);
    }

    /// <summary>
    /// A controller whose template is the stand-in's, changed by the test.
    /// </summary>
    public static IdfController CreateController(Action<HarvesterTemplate> change)
    {
      return new IdfController(ServerUri, AllServices, new ChangedTemplateService(change), false);
    }

    public static int FreePort()
    {
      // Port 0 lets the operating system pick a free port. It is read while bound, then released
      // so the server can bind it.
      TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }

    public static string Decompress(object document)
    {
      // The document must be a Base64 string; any other type fails the cast.
      using (GZipStream zip = new GZipStream(new MemoryStream(Convert.FromBase64String((string)document)), CompressionMode.Decompress))
      using (StreamReader reader = new StreamReader(zip, Encoding.UTF8))
      {
        return reader.ReadToEnd();
      }
    }

    private static Uri Start()
    {
      Uri uri = new Uri("http://127.0.0.1:" + FreePort() + "/");
      new StandInServer(uri.AbsoluteUri).Start();
      return uri;
    }

    private class ChangedTemplateService : IHarvesterTemplateService
    {
      private readonly Action<HarvesterTemplate> _change;

      public ChangedTemplateService(Action<HarvesterTemplate> change)
      {
        _change = change;
      }

      public HarvesterTemplate GetHarvesterTemplates(string productQuery)
      {
        HarvesterTemplate template = new HarvesterTemplateService(ServerUri).GetHarvesterTemplates(productQuery);
        // The test's change runs on each template fetch.
        _change(template);
        return template;
      }
    }
  }
}
