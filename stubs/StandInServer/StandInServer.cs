// Stand-in for the environment's web service host and the product's embedded web server, which
// cannot be had here: answers from the JSON and XML files of its data/ folder.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.Script.Serialization;

namespace StandIn
{
  public class StandInServer
  {
    private static readonly string DataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
    private readonly JavaScriptSerializer _serializer = new JavaScriptSerializer();
    private readonly HttpListener _listener = new HttpListener();

    public StandInServer(string prefix)
    {
      _listener.Prefixes.Add(prefix);
    }

    /// <summary>
    /// Serves on the prefix given, http://127.0.0.1:8080/ when none is, until the process is stopped.
    /// </summary>
    public static void Main(string[] args)
    {
      string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/";
      new StandInServer(prefix).Start();
      Console.WriteLine("Serving {0} on {1}", DataFolder, prefix);
      Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
      _listener.Start();
      new Thread(Listen) { IsBackground = true }.Start();
    }

    private void Listen()
    {
      while (true)
      {
        HttpListenerContext context = _listener.GetContext();
        ThreadPool.QueueUserWorkItem(state => Respond(context));
      }
    }

    private void Respond(HttpListenerContext context)
    {
      string path = context.Request.Url.AbsolutePath.TrimStart('/');
      NameValueCollection query = context.Request.QueryString;
      string body = path == "solutions/harvestertemplate" ? Template(query["productLine"], query["optedOut"] == "True")
        : path.StartsWith("solutions/") ? Solutions(path.Substring("solutions/".Length), query)
        : DevicePage(path);
      context.Response.StatusCode = body == null ? 404 : 200;
      byte[] bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
      context.Response.OutputStream.Write(bytes, 0, bytes.Length);
      context.Response.Close();
    }

    /// <summary>
    /// Gets the template of the product line, without the builders that need the user's consent
    /// when the user opted out; an empty body when there is none.
    /// </summary>
    private string Template(string productLine, bool optedOut)
    {
      object template;
      if (productLine == null || !ReadData("templates.json").TryGetValue(productLine, out template))
      {
        return string.Empty;
      }

      Dictionary<string, object> found = (Dictionary<string, object>)template;
      if (optedOut)
      {
        found["Builders"] = Records(found["Builders"]).Where(builder => !(bool)builder["NeedsConsent"]).ToArray();
      }

      return _serializer.Serialize(found);
    }

    /// <summary>
    /// Gets the service's documents whose match fields all equal values of the query.
    /// </summary>
    private string Solutions(string service, NameValueCollection query)
    {
      object documents;
      if (!ReadData("solutions.json").TryGetValue(service, out documents))
      {
        return null;
      }

      return _serializer.Serialize(Records(documents)
        .Where(document => ((Dictionary<string, object>)document["Match"]).All(field => query[field.Key] == (string)field.Value))
        .ToArray());
    }

    private static string DevicePage(string path)
    {
      string file = Path.Combine(DataFolder, "device", path);
      return File.Exists(file) ? File.ReadAllText(file) : null;
    }

    private Dictionary<string, object> ReadData(string fileName)
    {
      return (Dictionary<string, object>)_serializer.DeserializeObject(File.ReadAllText(Path.Combine(DataFolder, fileName)));
    }

    private static IEnumerable<Dictionary<string, object>> Records(object list)
    {
      return ((object[])list).Cast<Dictionary<string, object>>();
    }
  }
}
