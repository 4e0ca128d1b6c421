/*
 * Checks reachability instead of reading files: each template file's text comes from its own TCP
 * connection attempt to the product address.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using VellaTia.Common;

namespace VellaTia.Harvesters
{
  /// <summary>
  /// Tells whether a TCP connection to the product's web server opens: "Connected" or "Disconnected".
  /// </summary>
  public class ConnectivityHarvester : IHarvester
  {
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

    public IEnumerable<HarvestedFile> HarvestFiles(string productAddress, IEnumerable<TemplateFile> files)
    {
      foreach (TemplateFile file in files)
      {
        yield return new HarvestedFile { Filename = file.FileName, Text = Connects(productAddress) ? "Connected" : "Disconnected" };
      }
    }

    private static bool Connects(string productAddress)
    {
      Uri uri = new Uri("http://" + productAddress);
      using (TcpClient client = new TcpClient())
      {
        try
        {
          // Wait gives false after five seconds, which means Disconnected; a refused connection
          // faults the task, and then Wait throws AggregateException.
          return client.ConnectAsync(uri.DnsSafeHost, uri.Port).Wait(Timeout);
        }
        catch (AggregateException)
        {
          return false;
        }
      }
    }
  }
}
