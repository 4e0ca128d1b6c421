/*
 * Checks each harvester against real resources. Registry keys are created under HKEY_CURRENT_USER
 * and HKEY_LOCAL_MACHINE and removed in finally, so the run needs rights to write
 * HKEY_LOCAL_MACHINE. Connectivity is checked by reaching the server address and a port from
 * FreePort.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using VellaTia.Common;
using VellaTia.Harvesters;
using Xunit;

namespace VellaTia.Tests
{
  public class HarvesterTests
  {
    [Fact]
    public void RegistryAndDriverHarvestersReadTheKeysValues()
    {
      // Mirrors the path that DriverHarvester builds, without the HKEY_LOCAL_MACHINE prefix, so
      // the driver name alone finds the key.
      string driverKey = string.Format(
        @"SYSTEM\CurrentControlSet\Control\Print\Environments\{0}\Drivers\Version-3\Harvester Test Driver",
        Environment.Is64BitOperatingSystem ? "Windows x64" : "Windows NT x86");
      using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\VellaTia\HarvesterTests"))
      {
        key.SetValue("Language", "fr");
        key.SetValue("Country", "CA");
      }

      using (RegistryKey key = Registry.LocalMachine.CreateSubKey(driverKey))
      {
        key.SetValue("DriverVersion", "1.0");
      }

      try
      {
        Assert.Equal(
          new[] { "Country=CA", "Language=fr" },
          Harvest(new RegistryHarvester(), @"HKEY_CURRENT_USER\Software\VellaTia\HarvesterTests").Split('\n').Where(l => l != "").OrderBy(l => l));
        Assert.Equal("DriverVersion=1.0\n", Harvest(new DriverHarvester(), "Harvester Test Driver"));
        // Missing keys give empty text rather than an error, for both harvesters.
        Assert.Equal("", Harvest(new RegistryHarvester(), @"HKEY_CURRENT_USER\Software\VellaTia\Missing"));
        Assert.Equal("", Harvest(new DriverHarvester(), "Missing Driver"));
      }
      finally
      {
        // Cleanup runs even when an assertion fails, so later runs start without these keys.
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\VellaTia\HarvesterTests");
        Registry.LocalMachine.DeleteSubKeyTree(driverKey);
      }
    }

    [Fact]
    public void ConnectivityHarvesterTellsWhetherTheProductListens()
    {
      Assert.Equal("Connected", Harvest(new ConnectivityHarvester(), "Connectivity", StandInEnvironment.ServerUri.Authority));
      Assert.Equal("Disconnected", Harvest(new ConnectivityHarvester(), "Connectivity", "127.0.0.1:" + StandInEnvironment.FreePort()));
    }

    private static string Harvest(IHarvester harvester, string fileName, string productAddress = "127.0.0.1")
    {
      // Passing one template file checks that the harvester answers with exactly one file of the
      // same name.
      HarvestedFile file = harvester.HarvestFiles(productAddress, new[] { new TemplateFile { FileName = fileName } }).Single();
      Assert.Equal(fileName, file.Filename);
      return file.Text;
    }
  }
}
