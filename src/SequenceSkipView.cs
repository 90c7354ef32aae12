/*
 * Lets the player skip a sequence: while enabled, a confirm or cancel press raises onSkip.
 */
using System;
using UnityEngine;

namespace Galnefen
{
  public class SequenceSkipView : MonoBehaviour
  {
    public string navScheme = "Default";

    public event Action onSkip;

    void Update()
    {
      if (GalnefenInput.I.IsConfirmButtonDown(navScheme) || GalnefenInput.I.IsCancelButtonDown(navScheme))
      {
        onSkip?.Invoke();
      }
    }
  }
}
