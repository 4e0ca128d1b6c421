/*
 * Builder that asks the environment's solutions/sfs service for documents.
 */
namespace VellaTia.Builders
{
  public class SfsBuilder : Builder
  {
    public SfsBuilder()
      : base("sfs")
    {
    }
  }
}
