/*
 * Looks up display text by key in the current string table; a key with no entry is shown as it is.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Galnefen.Localization
{
  public static class Localizer
  {
    public static readonly Dictionary<string, string> table = new Dictionary<string, string>();

    public static Task<string> GetString(string key)
    {
      return Task.FromResult(key != null && table.TryGetValue(key, out var text) ? text : key);
    }
  }
}
