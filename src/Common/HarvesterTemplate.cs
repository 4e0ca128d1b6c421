/*
 * Template data holding its builders, each with the files to harvest, and a RecordCount.
 */
using System.Collections.Generic;

namespace VellaTia.Common
{
  public class HarvesterTemplate
  {
    public List<HarvesterTemplateBuilder> Builders { get; set; }

    public int RecordCount { get; set; }
  }
}
