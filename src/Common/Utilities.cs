using System;
using System.Diagnostics;
using HP.SSF.Common;

namespace VellaTia.Common
{
  public static class Utilities
  {
    public static bool IsNullOrWhiteSpace(string value)
    {
      return string.IsNullOrWhiteSpace(value);
    }

    /// <summary>
    /// Builds the message and logs it, in a debug build only.
    /// </summary>
    [Conditional("DEBUG")]
    public static void DebugExpensive(Func<string> message)
    {
      DebugLog.LogDebugMessage(message());
    }
  }
}
