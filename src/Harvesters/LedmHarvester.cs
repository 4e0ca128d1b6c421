using System;
using System.Collections.Generic;
using VellaTia.Common;

namespace VellaTia.Harvesters
{
  /// <summary>
  /// Reads the files from the product's LEDM web service.
  /// </summary>
  public class LedmHarvester : IHarvester
  {
    public IEnumerable<HarvestedFile> HarvestFiles(string productAddress, IEnumerable<TemplateFile> files)
    {
      foreach (TemplateFile file in files)
      {
        WebService service = new WebService(FileUri(productAddress, file.FileName));
        yield return new HarvestedFile { Filename = file.FileName, Text = service.GetReponse(null) };
      }
    }

    /// <summary>
    /// Subclasses override this to change only the address; NetApiHarvester treats the file name as
    /// a format string.
    /// </summary>
    protected virtual Uri FileUri(string productAddress, string fileName)
    {
      return new Uri(string.Format("http://{0}/{1}", productAddress, fileName));
    }
  }
}
