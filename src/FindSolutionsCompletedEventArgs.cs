/*
 * Carries the outcome of a search: the found documents, with the error, cancel flag and state
 * passed to the AsyncCompletedEventArgs base.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace VellaTia.Controller
{
  public class FindSolutionsCompletedEventArgs : AsyncCompletedEventArgs
  {
    public FindSolutionsCompletedEventArgs(
      Dictionary<string, List<object>> foundDocuments, Exception error,
      bool cancelled, object state)
      : base(error, cancelled, state)
    {
      FoundDocuments = foundDocuments;
      // TaskId repeats the state given to the base as UserState.
      TaskId = state;
    }

    public Dictionary<string, List<object>> FoundDocuments { get; private set; }

    public object TaskId { get; private set; }
  }
}
