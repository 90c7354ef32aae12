/*
 * Shows one page of the settings menu. SetState uses categoryKey to pick this page's child
 * SettingsState out of the shared one and passes it to the page's standard option views. Opening
 * refreshes those options and registers the option group for focus, and closing undoes the
 * registration. The menu's apply, cancel-changes and default-settings buttons call ApplyChanges,
 * CancelChanges and ResetToDefaults on the open page.
 */
using UnityEngine;

namespace Galnefen
{
  public class SettingsCategoryView : OpenCloseView
  {
    [Header("Category Options")]
    [Tooltip("The key in the main SettingsState that references this category's child SettingState")]
    public string categoryKey;
    [Tooltip("Do we show the apply changes / cancel changes / default settings buttons?")]
    public bool showApplyOptions = true;
    
    public ToggleButton headerToggle;
    public ToggleButtonGroup optionGroup;
    
    [Header("Category Text")]
    public string resetPromptHeader = "Reset to Defaults";
    public string resetPromptContent = "Are you sure you want to reset this category to its default settings? This will discard your changes.";
    
    public SettingsState settingsState { get; private set; }
    public SettingsState categoryState { get; private set; }
    public int focusGroupPriority { get; set; } = 0;

    readonly SettingsState appliedState = new SettingsState();

    public virtual void SetState(SettingsState settingsState)
    {
      this.settingsState = settingsState;
      
      if(string.IsNullOrEmpty(categoryKey))
      {
        // With no key there is no category state, and ShowCurrentSettings then returns without
        // touching any option.
        categoryState = null;
      }
      else
      {
        categoryState = settingsState.GetObject<SettingsState>(categoryKey);
        // Cancel changes goes back to these values until the next apply.
        appliedState.CopyFrom(categoryState);
      }
      
      ShowCurrentSettings();
    }

    public virtual void ApplyChanges()
    {
      appliedState.CopyFrom(categoryState);
      categoryState.isDirty = false;
    }

    public void CancelChanges()
    {
      categoryState.CopyFrom(appliedState);
      categoryState.isDirty = false;
      ShowCurrentSettings();
    }

    public void ResetToDefaults()
    {
      // The defaults are what an empty state gives.
      categoryState.CopyFrom(new SettingsState());
      categoryState.isDirty = true;
      ShowCurrentSettings();
    }

    public override void OnOpenStart()
    {
      // Runs on every open, so the options reflect the state even if it changed while the page was
      // closed.
      ShowCurrentSettings();

      if(optionGroup != null)
      {
        ToggleButtonGroup.RegisterPendingFocus(optionGroup, focusGroupPriority);
        optionGroup.ResetIndex();
      }
    }

    public override void OnCloseStart()
    {
      if(optionGroup != null)
      {
        ToggleButtonGroup.UnregisterPendingFocus(optionGroup);
        optionGroup.LoseFocus(true);
      }
    }

    protected virtual void ShowCurrentSettings()
    {
      if(categoryState == null)
      {
        return;
      }

      // Includes inactive children, so options that are hidden at the moment still receive the
      // state.
      var allOptions = GetComponentsInChildren<SettingsOptionView>(true);
      foreach(var settingsOption in allOptions)
      {
        // Options without the isStandardOption flag receive no state here.
        if(!settingsOption.isStandardOption)
        {
          continue;
        }
        
        settingsOption.SetState(categoryState);
      }
    }
  }
}
