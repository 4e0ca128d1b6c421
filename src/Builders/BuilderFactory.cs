/*
 * Registry of builder constructors by name, looked up ignoring case through Factory.
 */
using VellaTia.Common;

namespace VellaTia.Builders
{
  public class BuilderFactory<T> : Factory<IBuilder<T>>
  {
  }
}
