/*
 * The display sizes the player can pick: the screen's modes with each width and height listed once.
 */
using System.Linq;
using UnityEngine;

namespace Galnefen
{
  public static class VoScreen
  {
    public static Resolution[] resolutions => Screen.resolutions
      .GroupBy(r => (r.width, r.height))
      .Select(g => g.First())
      .ToArray();
  }
}
