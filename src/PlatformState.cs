/*
 * What the platform offers and how the player is playing right now. The component, held by
 * GalnefenToolbox, watches each frame for a new screen size and for input from a different kind of
 * device, and raises the matching static event; the primary input follows the device used last, with
 * the keyboard counting as mouse.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Galnefen
{
  public class PlatformState : MonoBehaviour
  {
    public enum PrimaryInput
    {
      Mouse,
      Pen,
      Touch,
      Gamepad
    }

    public static event Action onChangeScreenSize;
    public static event Action onChangePrimaryInput;

    public static bool canChangeResolution { get; set; } = true;
    public static bool supportsOutgoingLinks { get; set; } = true;

    public static PrimaryInput primaryInput { get; private set; }
    public static bool isUsingMouse => primaryInput == PrimaryInput.Mouse;
    public static bool isUsingPen => primaryInput == PrimaryInput.Pen;
    public static bool isUsingTouch => primaryInput == PrimaryInput.Touch;
    public static bool isUsingGamepad => primaryInput == PrimaryInput.Gamepad;

    int screenWidth;
    int screenHeight;

    void Awake()
    {
      screenWidth = Screen.width;
      screenHeight = Screen.height;
    }

    void Update()
    {
      if (Screen.width != screenWidth || Screen.height != screenHeight)
      {
        screenWidth = Screen.width;
        screenHeight = Screen.height;
        onChangeScreenSize?.Invoke();
      }

      InputDevice latest = null;
      foreach (var device in InputSystem.devices)
      {
        if (latest == null || device.lastUpdateTime > latest.lastUpdateTime)
        {
          latest = device;
        }
      }

      if (latest == null || latest.lastUpdateTime <= 0)
      {
        return;
      }

      var input = latest is Gamepad ? PrimaryInput.Gamepad : latest is Pen ? PrimaryInput.Pen : PrimaryInput.Mouse;
      if (input != primaryInput)
      {
        primaryInput = input;
        onChangePrimaryInput?.Invoke();
      }
    }

    public void Quit()
    {
      Application.Quit();
    }
  }
}
