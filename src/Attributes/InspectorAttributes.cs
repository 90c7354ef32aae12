/*
 * Inspector attributes. They change only how the editor draws a field and carry the names it reads;
 * at run time they do nothing. Cached marks a reference the editor fills from this GameObject (or,
 * with IncludeParents, from its parents) and saves with the scene.
 */
using System;

namespace Galnefen.Attributes
{
  public enum CacheMode
  {
    Self,
    IncludeParents
  }

  [AttributeUsage(AttributeTargets.Field)]
  public class CachedAttribute : Attribute
  {
    public readonly CacheMode mode;

    public CachedAttribute(CacheMode mode = CacheMode.Self)
    {
      this.mode = mode;
    }
  }
}

namespace Galnefen
{
  [AttributeUsage(AttributeTargets.Field)]
  public class ShowIfBoolAttribute : Attribute
  {
    public readonly string boolName;

    public ShowIfBoolAttribute(string boolName)
    {
      this.boolName = boolName;
    }
  }

  [AttributeUsage(AttributeTargets.Field)]
  public class ShowIfEnumAttribute : Attribute
  {
    public readonly string enumName;
    public readonly string value;

    public ShowIfEnumAttribute(string enumName, string value)
    {
      this.enumName = enumName;
      this.value = value;
    }
  }

  [AttributeUsage(AttributeTargets.Field)]
  public class HideIfEnumAttribute : Attribute
  {
    public readonly string enumName;
    public readonly string value;

    public HideIfEnumAttribute(string enumName, string value)
    {
      this.enumName = enumName;
      this.value = value;
    }
  }

  [AttributeUsage(AttributeTargets.Field)]
  public class DisableInInspectorAttribute : Attribute
  {
  }
}
