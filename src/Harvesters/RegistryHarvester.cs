/*
 * Reads the registry keys named by the template files into name=value lines; subclasses change
 * only how a file name becomes a key path.
 */
using System.Linq;
using System.Text;
using System.Collections.Generic;
using Microsoft.Win32;
using VellaTia.Common;

namespace VellaTia.Harvesters
{
  /// <summary>
  /// Reads the values of registry keys whose paths start with their hive, as name=value lines.
  /// </summary>
  public class RegistryHarvester : IHarvester
  {
    public IEnumerable<HarvestedFile> HarvestFiles(string productAddress, IEnumerable<TemplateFile> files)
    {
      foreach (TemplateFile file in files)
      {
        yield return new HarvestedFile { Filename = file.FileName, Text = ReadValues(KeyPath(file.FileName)) };
      }
    }

    protected virtual string KeyPath(string fileName)
    {
      return fileName;
    }

    private static string ReadValues(string keyPath)
    {
      // Splitting at the first backslash only, HKEY_CURRENT_USER\Software\X gives the hive
      // HKEY_CURRENT_USER and the subkey Software\X. The hive name must match exactly, including
      // case.
      string[] parts = keyPath.Split(new[] { '\\' }, 2);
      RegistryKey hive = new[] { Registry.LocalMachine, Registry.CurrentUser, Registry.ClassesRoot, Registry.Users, Registry.CurrentConfig }
        .FirstOrDefault(h => h.Name == parts[0]);
      StringBuilder text = new StringBuilder();
      // An unknown hive, a path with no subkey, or a missing key leaves key null, so the text is
      // empty.
      using (RegistryKey key = hive == null || parts.Length < 2 ? null : hive.OpenSubKey(parts[1]))
      {
        foreach (string name in key == null ? new string[0] : key.GetValueNames())
        {
          text.AppendFormat("{0}={1}\n", name, key.GetValue(name));
        }
      }

      return text.ToString();
    }
  }
}
