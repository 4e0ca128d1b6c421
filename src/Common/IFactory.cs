namespace VellaTia.Common
{
  public interface IFactory<T>
  {
    /// <summary>
    /// Builds a new instance of the type registered under the name, ignoring case.
    /// </summary>
    /// <returns>The new instance, or null when nothing is registered under the name.</returns>
    T Find(string name);
  }
}
