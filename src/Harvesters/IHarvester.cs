using System.Collections.Generic;
using VellaTia.Common;

namespace VellaTia.Harvesters
{
  public interface IHarvester
  {
    /// <summary>
    /// Harvests one file for each template file, in the same order, one at a time.
    /// </summary>
    IEnumerable<HarvestedFile> HarvestFiles(string productAddress, IEnumerable<TemplateFile> files);
  }
}
