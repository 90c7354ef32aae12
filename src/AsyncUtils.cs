/*
 * Waits that resume on the frame loop. A wait given an owner is cancelled once the owner is
 * destroyed, and HandleException passes over such cancellations and logs every other exception, which
 * brings up the error display.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Galnefen
{
  public static class AsyncUtils
  {
    public static Task WaitUntil(Func<bool> condition, UnityEngine.Object owner = null)
    {
      var hasOwner = !ReferenceEquals(owner, null);
      return UnityAsync.Await.Until(() =>
      {
        if (hasOwner && owner == null)
        {
          throw new OperationCanceledException("The owner of this wait was destroyed");
        }

        return condition();
      });
    }

    public static Task WaitOneFrame()
    {
      var frame = Time.frameCount;
      return WaitUntil(() => Time.frameCount > frame);
    }

    /// <summary>Counts real time, so the wait also ends while the game is paused.</summary>
    public static Task WaitForSeconds(float seconds, UnityEngine.Object owner = null)
    {
      var end = Time.realtimeSinceStartup + seconds;
      return WaitUntil(() => Time.realtimeSinceStartup >= end, owner);
    }

    public static void HandleException(Exception e)
    {
      if (e is OperationCanceledException)
      {
        return;
      }

      Debug.LogException(e);
    }
  }
}
