/*
 * Title menu controller that forwards the view's button events to scene loading, the settings
 * menu, platform quit and a test exception. It subscribes and opens the view on enable, and
 * unsubscribes and closes it on disable.
 */
using System;
using UnityEngine.SceneManagement;
using Galnefen.AssetManagement;
using Galnefen.Attributes;

namespace Galnefen
{
  public class MainMenuController : AddressableMonoBehaviour
  {
    public MainMenuView view;
    public string startSceneName;

    public virtual async void OnEnable()
    {
      view.onClickContinue += OnClickContinue;
      view.onClickNewGame += OnClickNewGame;
      view.onClickLoad += OnClickLoad;
      view.onClickSettings += OnClickSettings;
      view.onClickQuit += OnClickQuit;
      view.onClickDebug += OnClickDebug;
      
      await view.Open();
    }

    public virtual async void OnDisable()
    {
      view.onClickContinue -= OnClickContinue;
      view.onClickNewGame -= OnClickNewGame;
      view.onClickLoad -= OnClickLoad;
      view.onClickSettings -= OnClickSettings;
      view.onClickQuit -= OnClickQuit;
      view.onClickDebug -= OnClickDebug;
      
      await view.Close();
    }

    public virtual void OnClickNewGame()
    {
      // Single mode unloads every currently loaded scene before showing the start scene.
      SceneManager.LoadScene(startSceneName, LoadSceneMode.Single);
    }

    public virtual void OnClickContinue()
    {
      
    }

    public virtual void OnClickLoad()
    {
    }

    public virtual async void OnClickSettings()
    {
      // Waits for the shared settings menu to load, then waits until the player is done with it.
      var settingsMenu = await GalnefenToolbox.I.GetSettingsMenu();
      await settingsMenu.Resolve();
    }

    public virtual void OnClickQuit()
    {
      GalnefenToolbox.I.platform.Quit();
    }

    public virtual void OnClickDebug()
    {
      // Builds a long message from 30 copies of a fixed sentence and throws it out of the button
      // handler.
      var repeat = "";
      for (var i = 0; i < 30; i++)
      {
        repeat += "This is a test exception thrown from the menu! It should always be caught and displayed on the mint screen of death and the player should always be able to interact with it.";
      }
      
      throw new Exception(repeat);
    }
  }
}
