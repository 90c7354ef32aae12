/*
 * Runs the settings menu. Resolve hands the shared state to every page, opens the menu on the first
 * page, switches pages when a page's header toggle turns on, and returns once the player cancels out
 * of the menu. While it is open, the open page's option group takes focus above whatever opened the
 * menu, and the apply, cancel-changes and default-settings buttons act on that page where it shows
 * them.
 */
using System.Threading.Tasks;
using Galnefen.AssetManagement;

namespace Galnefen
{
  public class SettingsMenuController : AddressableMonoBehaviour
  {
    public OpenCloseView view;
    public SettingsCategoryView[] categories;
    public string navScheme = "Default";
    [UnityEngine.Tooltip("Above the pause menu's buttons (9999) and below the alert menu (999999)")]
    public int focusGroupPriority = 99999;

    public ToggleButton applyButton;
    public ToggleButton cancelChangesButton;
    public ToggleButton defaultSettingsButton;

    public SettingsState settingsState { get; } = new SettingsState();
    public SettingsCategoryView openCategory { get; private set; }

    public async Task Resolve()
    {
      foreach (var category in categories)
      {
        category.focusGroupPriority = focusGroupPriority;
        category.SetState(settingsState);
        var page = category;
        category.headerToggle.onToggle = isOn =>
        {
          if (isOn)
          {
            ShowCategory(page);
          }
        };
      }

      applyButton.onConfirm = () => openCategory.ApplyChanges();
      cancelChangesButton.onConfirm = () => openCategory.CancelChanges();
      defaultSettingsButton.onConfirm = ResetOpenCategory;

      // Like the social popups, takes focus from the opener and keeps its groups below the pages
      // until the menu closes.
      ToggleButtonGroup.LoseFocusAll(navScheme);
      var minimumFocus = ToggleButtonGroup.GetMinimumFocusPriority(navScheme);
      ToggleButtonGroup.SetMinimumFocusPriority(focusGroupPriority, navScheme);

      await view.Open();
      ShowCategory(categories[0]);

      // Cancel on the reset prompt answers the prompt and leaves the menu open.
      await AsyncUtils.WaitUntil(() => !AlertMenuController.isActive && GalnefenInput.I.IsCancelButtonDown(navScheme), this);

      if (openCategory != null)
      {
        await openCategory.Close();
      }

      openCategory = null;
      await view.Close();
      ToggleButtonGroup.SetMinimumFocusPriority(minimumFocus, navScheme);
    }

    async void ShowCategory(SettingsCategoryView category)
    {
      if (openCategory == category)
      {
        return;
      }

      var previous = openCategory;
      openCategory = category;
      applyButton.gameObject.SetActive(category.showApplyOptions);
      cancelChangesButton.gameObject.SetActive(category.showApplyOptions);
      defaultSettingsButton.gameObject.SetActive(category.showApplyOptions);
      if (previous != null)
      {
        await previous.Close();
      }

      await category.Open();
    }

    async void ResetOpenCategory()
    {
      var category = openCategory;
      var alertMenu = await GalnefenToolbox.I.GetAlertMenu();
      if (await alertMenu.PromptConfirm(category.resetPromptHeader, category.resetPromptContent))
      {
        category.ResetToDefaults();
      }
    }
  }
}
