/*
 * Reuses copies of one prefab under this object: Spawn wakes a sleeping copy or makes a new one, and
 * DespawnAll puts every copy to sleep.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Galnefen
{
  public class PrefabPool : MonoBehaviour
  {
    public GameObject prefab;

    readonly List<GameObject> spawned = new List<GameObject>();
    readonly List<GameObject> sleeping = new List<GameObject>();

    public T Spawn<T>()
    {
      GameObject instance;
      if (sleeping.Count > 0)
      {
        instance = sleeping[0];
        sleeping.RemoveAt(0);
        // Moved to the end so the spawn order is also the sibling order.
        instance.transform.SetParent(transform, false);
      }
      else
      {
        instance = Instantiate(prefab, transform);
      }

      spawned.Add(instance);
      instance.SetActive(true);
      return instance.GetComponent<T>();
    }

    public void DespawnAll()
    {
      foreach (var instance in spawned)
      {
        instance.SetActive(false);
        sleeping.Add(instance);
      }

      spawned.Clear();
    }
  }
}
