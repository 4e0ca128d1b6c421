/*
 * Declares one lookup that turns a product query string into a HarvesterTemplate.
 */
using VellaTia.Common;

namespace VellaTia.Controller
{
  public interface IHarvesterTemplateService
  {
    HarvesterTemplate GetHarvesterTemplates(string productQuery);
  }
}
