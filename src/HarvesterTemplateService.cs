using System;
using System.Web.Script.Serialization;
using VellaTia.Common;

namespace VellaTia.Controller
{
  public class HarvesterTemplateService : WebService, IHarvesterTemplateService
  {
    public HarvesterTemplateService(Uri baseUri)
      : base(BuildHtsUri(baseUri))
    {
    }
    
    public HarvesterTemplate GetHarvesterTemplates(string productQuery)
    {
      string response = GetReponse(productQuery);

      JavaScriptSerializer serializer = new JavaScriptSerializer();
      // The response body is expected to be JSON matching HarvesterTemplate; a missing or
      // mismatched member is left at its default rather than failing.
      return serializer.Deserialize<HarvesterTemplate>(response);
    }
    
    /// <summary>
    ///   Joins together the uri with the services partial path.
    /// </summary>
    /// <param name="baseUri"> The base uri. </param>
    /// <returns> A complete uri. </returns>
    private static Uri BuildHtsUri(Uri baseUri)
    {
      UriBuilder builder = new UriBuilder(baseUri)
      {
        Path = baseUri.AbsolutePath + @"/solutions/harvestertemplate",
      };
      return builder.Uri;
    }
  }
}
