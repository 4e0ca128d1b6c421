// Stand-in for the outside HP.SSF.Common library, which cannot be had here: only the member that
// the controller calls, writing through System.Diagnostics.Trace.
using System.Diagnostics;

namespace HP.SSF.Common
{
  public static class DebugLog
  {
    public static void LogDebugMessage(string message)
    {
      Trace.WriteLine(message);
    }
  }
}
