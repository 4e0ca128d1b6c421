using System;
using System.Net;
using System.Text;
using HP.SSF.Common;

namespace VellaTia.Common
{
  /// <summary>
  /// Reads the responses of one web service uri with HTTP GET.
  /// </summary>
  public class WebService
  {
    private readonly Uri _serviceUri;

    public WebService(Uri serviceUri)
    {
      _serviceUri = serviceUri;
    }

    /// <summary>
    /// Gets the body of the service's response to the query, which is passed through unchanged.
    /// </summary>
    /// <returns>The response body, or an empty string when the request fails.</returns>
    public string GetReponse(string query)
    {
      string address = string.IsNullOrEmpty(query) ? _serviceUri.AbsoluteUri : _serviceUri.AbsoluteUri + "?" + query;
      try
      {
        using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
        {
          return client.DownloadString(address);
        }
      }
      catch (WebException ex)
      {
        DebugLog.LogDebugMessage(string.Format("Request to {0} failed: {1}", address, ex.Message));
        return string.Empty;
      }
    }
  }
}
