/*
 * Builder that asks the environment's solutions/OCV service for documents.
 */
namespace VellaTia.Builders
{
  public class OcvBuilder : Builder
  {
    public OcvBuilder()
      : base("OCV")
    {
    }
  }
}
