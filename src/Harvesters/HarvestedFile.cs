/*
 * Harvest result pairing the template file's name with the text read for it.
 */
namespace VellaTia.Harvesters
{
  public class HarvestedFile
  {
    public string Filename { get; set; }

    public string Text { get; set; }
  }
}
