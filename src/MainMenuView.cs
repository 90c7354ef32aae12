using System;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Galnefen
{
  public class MainMenuView : OpenCloseView
  {
    public Action onClickContinue;
    public Action onClickNewGame;
    public Action onClickNewGamePlus;
    public Action onClickLoad;
    public Action onClickSettings;
    public Action onClickCredits;
    public Action onClickQuit;
    public Action onClickDebug;

    public ToggleButtonGroup buttonGroup;
    public ToggleButton continueButton;
    public ToggleButton newGameButton;
    public ToggleButton newGamePlusButton;
    public ToggleButton loadButton;
    public ToggleButton settingsButton;
    public ToggleButton quitButton;
    public ToggleButton twitterButton;
    public ToggleButton discordButton;
    public ToggleButton creditsButton;
    public SocialQRView discordPopup;
    public SocialQRView twitterPopup;
    [Tooltip("A temporary button for testing things in the build. It should be empty for the release build.")]
    public ToggleButton debugButton;
    [Tooltip("Force the console twitter/discord popups. It should be false for the release build.")]
    public bool forcePopups;

    public TMP_Text versionField;

    bool doForcePopups =>
      #if UNITY_EDITOR
      false;
      #else
      forcePopups;
      #endif

    protected override void Awake()
    {
      base.Awake();

      versionField.text = BuildData.I.buildVersion;
    }

    protected override void OnEnable()
    {
      base.OnEnable();
      ToggleButtonGroup.RegisterPendingFocus(buttonGroup, 0);

      continueButton.onConfirm += OnClickContinue;
      newGameButton.onConfirm += OnClickNewGame;
      loadButton.onConfirm += OnClickLoad;
      settingsButton.onConfirm += OnClickSettings;
      quitButton.onConfirm += OnClickQuit;
      twitterButton.onConfirm += OnClickTwitter;
      discordButton.onConfirm += OnClickDiscord;

      if(creditsButton != null)
      {
        creditsButton.onConfirm += OnClickCredits;
      }

      if(debugButton != null)
      {
        debugButton.onConfirm += OnClickDebug;
      }

      if(newGamePlusButton != null)
      {
        newGamePlusButton.onConfirm += OnClickNewGamePlus;
      }
    }

    protected override void OnDisable()
    {
      base.OnDisable();
      ToggleButtonGroup.UnregisterPendingFocus(buttonGroup);

      continueButton.onConfirm -= OnClickContinue;
      newGameButton.onConfirm -= OnClickNewGame;
      loadButton.onConfirm -= OnClickLoad;
      settingsButton.onConfirm -= OnClickSettings;
      quitButton.onConfirm -= OnClickQuit;
      twitterButton.onConfirm -= OnClickTwitter;
      discordButton.onConfirm -= OnClickDiscord;

      if(creditsButton != null)
      {
        creditsButton.onConfirm -= OnClickCredits;
      }

      if(debugButton != null)
      {
        debugButton.onConfirm -= OnClickDebug;
      }

      if(newGamePlusButton != null)
      {
        newGamePlusButton.onConfirm -= OnClickNewGamePlus;
      }
    }

    public void ShowContinueButton(bool flag)
    {
      continueButton.gameObject.SetActive(flag);
    }

    public void ShowLoadButton(bool flag)
    {
      loadButton.gameObject.SetActive(flag);
    }
    
    public void ShowNewGamePlusButton(bool flag)
    {
      newGamePlusButton.gameObject.SetActive(flag);
    }

    void OnClickContinue()
    {
      onClickContinue?.Invoke();
    }

    void OnClickNewGame()
    {
      onClickNewGame?.Invoke();
    }
    
    void OnClickNewGamePlus()
    {
      onClickNewGamePlus?.Invoke();
    }

    void OnClickLoad()
    {
      onClickLoad?.Invoke();
    }

    void OnClickCredits()
    {
      onClickCredits?.Invoke();
    }

    void OnClickSettings()
    {
      onClickSettings?.Invoke();
    }

    void OnClickQuit()
    {
      onClickQuit?.Invoke();
    }

    private async void OnClickTwitter()
    {
      if(!PlatformState.supportsOutgoingLinks || doForcePopups)
      {
        GalnefenInput.I.AddDisableRequest();
        await ResolveSocialPopup(twitterPopup);
        GalnefenInput.I.RemoveDisableRequest();
      }
      else
      {
        Application.OpenURL("http://studio.example/twitter");
      }
    }

    private async void OnClickDiscord()
    {
      if(!PlatformState.supportsOutgoingLinks || doForcePopups)
      {
        GalnefenInput.I.AddDisableRequest();
        await ResolveSocialPopup(discordPopup);
        GalnefenInput.I.RemoveDisableRequest();
      }
      else
      {
        Application.OpenURL("http://studio.example/discord");
      }
    }

    private async Task ResolveSocialPopup(SocialQRView qrViewPrefab)
    {
      // lock the buttons to prevent nav scheme mismatch (when using left stick for social wheel, the dpad does not focus them)
      ToggleButtonGroup.LoseFocusAll();
      var minimumFocus = ToggleButtonGroup.GetMinimumFocusPriority();
      ToggleButtonGroup.SetMinimumFocusPriority(minimumFocus + 1);
      
      var qrView = Instantiate(qrViewPrefab);
      await qrView.Resolve();
      Destroy(qrView.gameObject);
      ToggleButtonGroup.SetMinimumFocusPriority(minimumFocus);
    }

    void OnClickDebug()
    {
      onClickDebug?.Invoke();
    }
  }
}
