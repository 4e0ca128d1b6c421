namespace VellaTia.Common
{
  /// <summary>
  /// A product instance string written MODEL@ADDRESS, such as "ABC100@127.0.0.1:8080".
  /// </summary>
  public class ProductInstance
  {
    public ProductInstance(string productInstance)
    {
      string[] parts = (productInstance ?? string.Empty).Split(new[] { '@' }, 2);
      Model = parts[0].Trim();
      Address = parts.Length > 1 ? parts[1].Trim() : string.Empty;
    }

    public bool IsValid
    {
      get { return !Utilities.IsNullOrWhiteSpace(Model) && !Utilities.IsNullOrWhiteSpace(Address); }
    }

    /// <summary>
    /// Gets the first three characters of the model.
    /// </summary>
    public string ProductLine
    {
      get { return Model.Length > 3 ? Model.Substring(0, 3) : Model; }
    }

    /// <summary>
    /// Gets the host or IP address of the product, with an optional port.
    /// </summary>
    public string Address { get; private set; }

    private string Model { get; set; }
  }
}
