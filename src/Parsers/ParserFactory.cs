/*
 * Registry of parser constructors by name, looked up ignoring case through Factory.
 */
using VellaTia.Common;

namespace VellaTia.Parsers
{
  public class ParserFactory<T> : Factory<IParser<T>>
  {
  }
}
