using System;

namespace VellaTia.Harvesters
{
  /// <summary>
  /// Reads the files from whole uris in which {0} stands for the product address.
  /// </summary>
  public class NetApiHarvester : LedmHarvester
  {
    protected override Uri FileUri(string productAddress, string fileName)
    {
      return new Uri(string.Format(fileName, productAddress));
    }
  }
}
