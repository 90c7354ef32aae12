/*
 * Stacks its active children from the top down, spacing apart, and lays them out again on the frame
 * after it is marked dirty; SetDirtyGlobal marks every enabled group, as a change of UI scale needs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Galnefen
{
  public class VoLayoutGroup : MonoBehaviour, ILayoutController
  {
    static readonly List<VoLayoutGroup> allGroups = new List<VoLayoutGroup>();

    public float spacing = 10f;

    bool isDirty = true;

    public static void SetDirtyGlobal()
    {
      foreach (var group in allGroups)
      {
        group.isDirty = true;
      }
    }

    void OnEnable()
    {
      allGroups.Add(this);
      isDirty = true;
    }

    void OnDisable()
    {
      allGroups.Remove(this);
    }

    void LateUpdate()
    {
      if (isDirty)
      {
        SetLayoutVertical();
      }
    }

    public void SetLayoutHorizontal()
    {
    }

    public void SetLayoutVertical()
    {
      isDirty = false;
      var top = transform.position.y;
      for (var i = 0; i < transform.childCount; i++)
      {
        var child = transform.GetChild(i);
        if (!child.gameObject.activeSelf)
        {
          continue;
        }

        var height = child is RectTransform rect ? rect.sizeDelta.y : 0f;
        child.position = new Vector3(transform.position.x, top - height / 2f, child.position.z);
        top -= height + spacing;
      }
    }
  }
}
