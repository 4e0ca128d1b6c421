/*
 * Carries one search progress report: the percentage and state go to the base class, and the
 * message text and documents found so far sit alongside.
 */
using System.ComponentModel;
using System.Collections.Generic;

namespace VellaTia.Controller
{
  public class FindSolutionProgressChangedEventArgs : ProgressChangedEventArgs
  {
    public FindSolutionProgressChangedEventArgs(
      int progressPercentage, string eventDetails,
      Dictionary<string, List<object>> foundDocuments, object state)
      : base(progressPercentage, state)
    {
      FoundDocuments = foundDocuments;
      EventDetails = eventDetails;
      // TaskId holds the same state object that the base exposes as UserState.
      TaskId = state;
    }

    public Dictionary<string, List<object>> FoundDocuments { get; private set; }

    public string EventDetails { get; private set; }

    public object TaskId { get; private set; }
  }
}
