/*
 * Registry of harvester constructors by name, looked up ignoring case through Factory.
 */
using VellaTia.Common;

namespace VellaTia.Harvesters
{
  public class HarvesterFactory : Factory<IHarvester>
  {
  }
}
