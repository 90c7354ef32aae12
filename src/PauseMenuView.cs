/*
 * Pause panel that turns its four buttons into the onClick actions and takes button focus for its
 * group whenever it is enabled.
 */
using System;
using UnityEngine;
using Galnefen;

namespace Galnefen
{
  public class PauseMenuView : OpenCloseView
  {
    public Action onClickResume;
    public Action onClickSettings;
    public Action onClickMenu;
    public Action onClickQuit;

    public ToggleButton resumeButton;
    public ToggleButton settingsButton;
    public ToggleButton menuButton;
    public ToggleButton quitButton;
    public ToggleButtonGroup buttonGroup;

    /// <summary>
    /// PauseMenuController checks this input action each frame while the menu is open; an empty
    /// string turns off resuming from the menu key.
    /// </summary>
    public string menuAction = "UI/Menu";

    protected override void OnEnable()
    {
      base.OnEnable();
      
      // Assignment replaces any other onConfirm handler on these buttons, and OnDisable sets them
      // back to null.
      resumeButton.onConfirm = () => { onClickResume?.Invoke(); };
      settingsButton.onConfirm = () => { onClickSettings?.Invoke(); };
      menuButton.onConfirm = () => { onClickMenu?.Invoke(); };
      quitButton.onConfirm = () => { onClickQuit?.Invoke(); };

      ToggleButtonGroup.LoseFocusAll();
      ToggleButtonGroup.RegisterPendingFocus(buttonGroup, 9999);
    }

    protected override void OnDisable()
    {
      base.OnDisable();

      resumeButton.onConfirm = null;
      settingsButton.onConfirm = null;
      menuButton.onConfirm = null;
      quitButton.onConfirm = null;
      buttonGroup.LoseFocus(true);
      
      ToggleButtonGroup.UnregisterPendingFocus(buttonGroup);
    }

    public event Action onOpened;

    /// <summary>
    /// Raised at the start of opening, for both animated and instant opens, rather than when the
    /// open finishes.
    /// </summary>
    public override void OnOpenStart()
    {
      base.OnOpenStart();
      
      onOpened?.Invoke();
    }
  }
}
