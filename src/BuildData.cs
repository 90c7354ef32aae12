/*
 * Facts about the running build, shared through the singleton I.
 */
using UnityEngine;

namespace Galnefen
{
  public class BuildData
  {
    public static BuildData I { get; } = new BuildData();

    public string buildVersion => Application.version;
  }
}
