/*
 * Shared services for the menus, reached through the singleton I. It loads the settings and alert
 * menus from their asset references the first time they are asked for and keeps them across scenes,
 * sends the player back to the main menu scene, and shows the error display for every exception the
 * game logs, with the recent log lines attached.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Galnefen.AssetManagement;

namespace Galnefen
{
  public class GalnefenToolbox : MonoBehaviour
  {
    public static GalnefenToolbox I;

    public PlatformState platform;
    public AssetReferenceSettingsMenu settingsMenu;
    public AssetReferenceAlertMenu alertMenu;
    public AssetReferenceErrorMenu errorMenu;
    public string mainMenuSceneName = "MainMenu";
    public int keptLogLines = 50;

    Task<SettingsMenuController> settingsMenuTask;
    Task<AlertMenuController> alertMenuTask;
    Task<ErrorDisplayController> errorMenuTask;
    readonly Queue<string> logLines = new Queue<string>();

    void Awake()
    {
      if (I)
      {
        Destroy(gameObject);
        return;
      }

      I = this;
      DontDestroyOnLoad(gameObject);
      Application.logMessageReceived += OnLogMessage;
    }

    void OnDestroy()
    {
      if (I == this)
      {
        Application.logMessageReceived -= OnLogMessage;
      }
    }

    public Task<SettingsMenuController> GetSettingsMenu()
    {
      return settingsMenuTask ??= LoadMenu(settingsMenu.InstantiateAsync().Task);
    }

    public Task<AlertMenuController> GetAlertMenu()
    {
      return alertMenuTask ??= LoadMenu(alertMenu.InstantiateAsync().Task);
    }

    public void GotoMainMenu()
    {
      SceneManager.LoadScene(mainMenuSceneName, LoadSceneMode.Single);
    }

    static async Task<T> LoadMenu<T>(Task<T> load) where T : Component
    {
      var menu = await load;
      DontDestroyOnLoad(menu.gameObject);
      return menu;
    }

    async void OnLogMessage(string condition, string stackTrace, LogType type)
    {
      logLines.Enqueue($"[{type}] {condition}");
      while (logLines.Count > keptLogLines)
      {
        logLines.Dequeue();
      }

      if (type != LogType.Exception)
      {
        return;
      }

      var logs = string.Join("\n", logLines);
      var errorDisplay = await (errorMenuTask ??= LoadMenu(errorMenu.InstantiateAsync().Task));
      errorDisplay.ShowError(condition, stackTrace, logs, $"{Environment.OSVersion}, screen {Screen.width}x{Screen.height}");
    }
  }
}
