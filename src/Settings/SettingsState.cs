/*
 * A tree of settings: named ints and named child states. Asking for a child that is not there yet
 * adds an empty one, and isDirty marks changes the player has not applied. CopyFrom takes another
 * state's values, which is how a page keeps its applied values and goes back to them or to defaults.
 */
using System.Collections.Generic;

namespace Galnefen
{
  public class SettingsState
  {
    readonly Dictionary<string, object> values = new Dictionary<string, object>();

    public bool isDirty { get; set; }

    public T GetObject<T>(string key) where T : new()
    {
      if (!values.TryGetValue(key, out var value))
      {
        value = new T();
        values[key] = value;
      }

      return (T)value;
    }

    public int GetInt(string key)
    {
      return values.TryGetValue(key, out var value) ? (int)value : 0;
    }

    public void SetInt(string key, int value)
    {
      values[key] = value;
    }

    public void CopyFrom(SettingsState other)
    {
      // Child states are shared, not copied; a category page holds only ints.
      values.Clear();
      foreach (var pair in other.values)
      {
        values[pair.Key] = pair.Value;
      }
    }
  }
}
