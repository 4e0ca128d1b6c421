/*
 * Maps names, ignoring case, to parameterless constructors. Registering a name again replaces its
 * entry, and Find builds a new instance on each call, or default(T) when the name is unknown.
 */
using System;
using System.Collections.Generic;

namespace VellaTia.Common
{
  public class Factory<T> : IFactory<T>
  {
    private readonly Dictionary<string, Func<T>> _constructors =
      new Dictionary<string, Func<T>>(StringComparer.OrdinalIgnoreCase);

    public void Register<TImpl>(string name) where TImpl : T, new()
    {
      _constructors[name] = () => new TImpl();
    }

    public T Find(string name)
    {
      Func<T> constructor;
      return _constructors.TryGetValue(name, out constructor) ? constructor() : default(T);
    }
  }
}
