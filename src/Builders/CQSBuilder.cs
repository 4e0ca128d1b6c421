/*
 * Builder that asks the environment's solutions/CQS service for documents.
 */
namespace VellaTia.Builders
{
  public class CQSBuilder : Builder
  {
    public CQSBuilder()
      : base("CQS")
    {
    }
  }
}
