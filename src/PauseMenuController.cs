/*
 * Runs one pause session at a time. ResolvePause freezes Time.timeScale, opens the view and polls
 * until a caller fills unpauseRequest, then closes the view and either eases the time scale back
 * or, on a quit, resets it to 1. Resume, GotoMainMenu and Quit are the view's button handlers, and
 * only the first request of a session counts. The two quitting paths may ask about unsaved
 * progress, then wait for ResolvePause to clear the static isActive before leaving. isSubmenuOpen
 * stops Update from reading pause input while another menu is up.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Galnefen.AssetManagement;

namespace Galnefen
{
  /// <summary>
  /// Result of a pause session: either a standard UnpauseType, or Custom with a caller-chosen name
  /// in customType.
  /// </summary>
  public readonly struct UnpauseRequest
  {
    public readonly UnpauseType type;
    public readonly string customType;

    public UnpauseRequest(UnpauseType type)
    {
      this.type = type;
      customType = null;
    }

    public UnpauseRequest(string customType)
    {
      type = UnpauseType.Custom;
      this.customType = customType;
    }
  }

  public class PauseMenuController : AddressableMonoBehaviour
  {
    /// <summary>
    /// This is static, so every instance shares it; a second ResolvePause while it is true logs an
    /// error and returns a None request at once.
    /// </summary>
    public static bool isActive { get; private set; }
    public bool hasUnsavedChanges { get; set; }
    public UnpauseRequest unpauseRequest { get; set; }
    public bool isSubmenuOpen { get; set; }

    public PauseMenuView view;
    public bool setTimeScaleToZero = true;
    [ShowIfBool("setTimeScaleToZero")] public float resumeTimeScaleLerpTime = 0.1f;

    public bool warnOnQuit;
    [Header("Strings")]
    public string unsavedAlertHeader = "Unsaved Progress";
    public string unsavedAlertContent = "Any unsaved progress will be lost! Are you sure you want to quit?";
    public string unsavedAlertYes = "Yes";
    public string unsavedAlertNo = "Cancel";

    private void OnEnable()
    {
      view.onClickResume += Resume;
      view.onClickSettings += OpenSettings;
      view.onClickMenu += GotoMainMenu;
      view.onClickQuit += Quit;
    }

    private void OnDisable()
    {
      view.onClickResume -= Resume;
      view.onClickSettings -= OpenSettings;
      view.onClickMenu -= GotoMainMenu;
      view.onClickQuit -= Quit;

      isActive = false;
    }

    private void Update()
    {
      if(!view.isOpen)
      {
        return;
      }
      
      // don't accept input from the pause menu if a UI submenu is open
      if(isSubmenuOpen)
      {
        return;
      }

      if(!string.IsNullOrEmpty(view.menuAction) && GalnefenInput.I.IsActionTriggered(view.menuAction))
      {
        Resume();
      }

      // Cancel resumes only when no button group holds focus, and not on the frame the view
      // finished opening.
      if(!ToggleButtonGroup.IsAnythingFocused() && Time.frameCount > view.openedOnFrame &&
         GalnefenInput.I.IsCancelButtonDown(view.buttonGroup.navScheme))
      {
        Resume();
      }
    }

    public async Task<UnpauseRequest> ResolvePause(bool hasUnsavedChanges = true)
    {
      if(isActive)
      {
        Debug.LogError("Trying to pause, but the pause menu is already active");
        return new UnpauseRequest(UnpauseType.None);
      }

      isActive = true;
      unpauseRequest = new UnpauseRequest(UnpauseType.None);
      this.hasUnsavedChanges = hasUnsavedChanges;

      var saveTimeScale = Time.timeScale;
      if(setTimeScaleToZero)
      {
        Time.timeScale = 0f;
      }

      try
      {
        await view.Open();

        // Polls until Resume, GotoMainMenu, Quit or an outside caller sets a request other than
        // None.
        await AsyncUtils.WaitUntil(() => unpauseRequest.type != UnpauseType.None, this);

        switch(unpauseRequest.type)
        {
          case UnpauseType.Resumed:
          case UnpauseType.Custom:
            if(setTimeScaleToZero)
            {
              // Closing the view and easing the time scale run together, and isActive is cleared
              // only after both finish.
              await Task.WhenAll(view.Close(), LerpTimescale(saveTimeScale));
            }
            else
            {
              await view.Close();
            }

            isActive = false;
            break;
          case UnpauseType.Quit:
            isActive = false;
            Time.timeScale = 1;
            view.Close();
            break;
        }
      }
      catch(Exception e)
      {
        AsyncUtils.HandleException(e);
      }

      return unpauseRequest;
    }

    public void Resume()
    {
      // Only the first request of a session counts; later presses, and any press outside a
      // session, are ignored.
      if(!isActive || unpauseRequest.type != UnpauseType.None)
      {
        return;
      }

      unpauseRequest = new UnpauseRequest(UnpauseType.Resumed);
    }

    public async void OpenSettings()
    {
      isSubmenuOpen = true;
      var settingsMenu = await GalnefenToolbox.I.GetSettingsMenu();
      await settingsMenu.Resolve();
      isSubmenuOpen = false;
    }

    public async void GotoMainMenu()
    {
      if(!isActive || unpauseRequest.type != UnpauseType.None)
      {
        return;
      }

      try
      {
        var doQuit = !warnOnQuit || await PromptDiscardUnsavedChanges();

        if(doQuit)
        {
          unpauseRequest = new UnpauseRequest(UnpauseType.Quit);
          // Waits for ResolvePause to handle the Quit request and clear isActive before changing
          // scene.
          await AsyncUtils.WaitUntil(() => !isActive, this);
          GalnefenToolbox.I.GotoMainMenu();
        }
      }
      catch(Exception e)
      {
        AsyncUtils.HandleException(e);
      }
    }

    public async void Quit()
    {
      if(!isActive || unpauseRequest.type != UnpauseType.None)
      {
        return;
      }

      try
      {
        var doQuit = !warnOnQuit || await PromptDiscardUnsavedChanges();

        if(doQuit)
        {
          unpauseRequest = new UnpauseRequest(UnpauseType.Quit);
          await AsyncUtils.WaitUntil(() => !isActive, this);
          GalnefenToolbox.I.platform.Quit();
        }
      }
      catch(Exception e)
      {
        AsyncUtils.HandleException(e);
      }
    }

    public async Task<bool> PromptDiscardUnsavedChanges()
    {
      // With no unsaved changes the answer is yes and no prompt is shown; otherwise true means the
      // player confirmed discarding.
      if(!hasUnsavedChanges)
      {
        return true;
      }

      // Blocks the resume input in Update while the alert is showing.
      isSubmenuOpen = true;
      var alertMenu = await GalnefenToolbox.I.GetAlertMenu();
      var doDiscard = await alertMenu.PromptConfirm(unsavedAlertHeader, unsavedAlertContent, unsavedAlertYes, unsavedAlertNo);
      isSubmenuOpen = false;
      return doDiscard;
    }

    private async Task LerpTimescale(float goalScale)
    {
      try
      {
        var startScale = Time.timeScale;
        var t = 0f;
        while(t < resumeTimeScaleLerpTime)
        {
          // Unscaled time is needed because the scaled delta is zero while timeScale is 0. With a
          // resumeTimeScaleLerpTime of 0.1 at 60 frames per second, the loop runs for about six
          // frames; a value of 0 or less skips the loop and sets the goal directly.
          t += Time.unscaledDeltaTime;
          var progress = VoHelp.Smooth(Mathf.Clamp01(t / resumeTimeScaleLerpTime));
          Time.timeScale = Mathf.Lerp(startScale, goalScale, progress);
          await AsyncUtils.WaitOneFrame();
        }

        Time.timeScale = goalScale;
      }
      catch(Exception e)
      {
        AsyncUtils.HandleException(e);
      }
    }
  }
}
