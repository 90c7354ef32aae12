/*
 * Extends a settings category page with a resolution picker. Showing the settings fills a dropdown
 * from the resolutions VoScreen reports and preselects the stored width and height. A dropdown
 * choice writes the picked size back into the category state and marks it dirty, and applying sets
 * the screen to it, full screen when the display mode option is on. The dropdown handler is
 * attached on enable and detached on disable, and the display-mode and resolution rows are shown
 * only where PlatformState allows resolution changes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Galnefen
{
  public class GraphicsCategoryView : SettingsCategoryView
  {
    [Header("Options")]
    public SettingsOptionView displayModeOption;
    public SettingsOptionView resolutionOption;
    [Header("Keys")]
    public string resolutionWidthKey = "resolutionX";
    public string resolutionHeightKey = "resolutionY";
    public string displayModeKey = "displayMode";

    public DropdownToggleButton resolutionDropdown;

    public System.Action<float> onSetUIScale;
    public System.Action<int, int> onSetResolution;

    /// <summary>
    /// Holds width and height pairs in the same order as the dropdown labels, so a dropdown index
    /// maps straight back to a size; the list is rebuilt each time the settings are shown.
    /// </summary>
    private List<(int width, int height)> availableResolutions;
    
    protected override void OnEnable()
    {
      base.OnEnable();
      
      resolutionDropdown.onChoice += OnNewResolutionChoice;

      // This is re-evaluated on every enable, so the two rows follow the current PlatformState
      // value each time the page is shown.
      if(PlatformState.canChangeResolution)
      {
        displayModeOption.gameObject.SetActive(true);
        resolutionOption.gameObject.SetActive(true);
      }
      else
      {
        displayModeOption.gameObject.SetActive(false);
        resolutionOption.gameObject.SetActive(false);
      }
    }

    protected override void OnDisable()
    {
      base.OnDisable();
      
      resolutionDropdown.onChoice -= OnNewResolutionChoice;
    }

    protected override void ShowCurrentSettings()
    {
      base.ShowCurrentSettings();
      
      ShowCurrentResolution();
    }

    public override void ApplyChanges()
    {
      // The dropdown shows the stored size, or its fallback when the state holds none.
      var (width, height) = availableResolutions[resolutionDropdown.choiceIndex];
      categoryState.SetInt(resolutionWidthKey, width);
      categoryState.SetInt(resolutionHeightKey, height);
      base.ApplyChanges();

      if(PlatformState.canChangeResolution)
      {
        Screen.SetResolution(width, height, categoryState.GetInt(displayModeKey) != 0);
        onSetResolution?.Invoke(width, height);
      }
    }

    void ShowCurrentResolution()
    {
      var choices = SetupResolutionList(out var onIndex);
      resolutionDropdown.SetChoices(choices, onIndex);
    }

    private List<string> SetupResolutionList(out int onIndex)
    {
      // Euclid's algorithm reduces a size to its aspect ratio. GCD(1920, 1080) steps through
      // (1080, 840), (840, 240), (240, 120) and (120, 0) and returns 120, which gives 1920/120 :
      // 1080/120 = 16:9.
      int GCD(int k, int l)
      {
        if (l == 0)
        {
          return k;
        }

        return GCD(l, k % l);
      }
      
      availableResolutions = new List<(int width, int height)>();

      var goalWidth = categoryState.GetInt(resolutionWidthKey);
      var goalHeight = categoryState.GetInt(resolutionHeightKey);

      var rawResolutions = VoScreen.resolutions;
      // Falls back to the last entry when no listed size matches the stored width and height.
      onIndex = rawResolutions.Length - 1;

      var choices = new List<string>();

      for (var i = 0; i < rawResolutions.Length; i++)
      {
        var rawResolution = rawResolutions[i];

        var theGCD = GCD(rawResolution.width, rawResolution.height);
        var aspectRatio = $"{rawResolution.width / theGCD}:{rawResolution.height / theGCD}";

        choices.Add($"{rawResolution} ({aspectRatio})");
        availableResolutions.Add((rawResolution.width, rawResolution.height));

        if (goalWidth == rawResolution.width && goalHeight == rawResolution.height)
        {
          onIndex = i;
        }
      }

      return choices;
    }

    private void OnNewResolutionChoice(int index)
    {
      var newResolution = availableResolutions[index];

      categoryState.SetInt(resolutionWidthKey, newResolution.width);
      categoryState.SetInt(resolutionHeightKey, newResolution.height);
      categoryState.isDirty = true;
    }
  }
}
