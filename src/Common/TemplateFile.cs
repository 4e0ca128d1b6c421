namespace VellaTia.Common
{
  public class TemplateFile
  {
    public string FileName { get; set; }

    /// <summary>
    /// Gets or sets the name of the harvester that reads the file.
    /// </summary>
    public string Source { get; set; }

    /// <summary>
    /// Gets or sets the name of the parser that reads the file's values.
    /// </summary>
    public string MatchType { get; set; }

    public MatchData Matches { get; set; }
  }
}
