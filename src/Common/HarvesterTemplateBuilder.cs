/*
 * One template builder entry, with its service name and the template files it reads.
 */
using System.Collections.Generic;

namespace VellaTia.Common
{
  public class HarvesterTemplateBuilder
  {
    public string Service { get; set; }

    public string Description { get; set; }

    public List<TemplateFile> Files { get; set; }
  }
}
