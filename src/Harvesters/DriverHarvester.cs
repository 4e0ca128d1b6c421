using System;

namespace VellaTia.Harvesters
{
  /// <summary>
  /// Reads the registry values of the installed printer driver that each file names.
  /// </summary>
  public class DriverHarvester : RegistryHarvester
  {
    protected override string KeyPath(string fileName)
    {
      return string.Format(
        @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Environments\{0}\Drivers\Version-3\{1}",
        Environment.Is64BitOperatingSystem ? "Windows x64" : "Windows NT x86", fileName);
    }
  }
}
