/*
 * Runs the settings menu. Resolve hands the shared state to every page, opens the menu on the first
 * page, switches pages when a page's header toggle turns on, and returns once the player cancels out
 * of the menu.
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

    public SettingsState settingsState { get; } = new SettingsState();
    public SettingsCategoryView openCategory { get; private set; }

    public async Task Resolve()
    {
      foreach (var category in categories)
      {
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

      await view.Open();
      ShowCategory(categories[0]);

      await AsyncUtils.WaitUntil(() => GalnefenInput.I.IsCancelButtonDown(navScheme), this);

      if (openCategory != null)
      {
        await openCategory.Close();
      }

      openCategory = null;
      await view.Close();
    }

    async void ShowCategory(SettingsCategoryView category)
    {
      if (openCategory == category)
      {
        return;
      }

      var previous = openCategory;
      openCategory = category;
      if (previous != null)
      {
        await previous.Close();
      }

      await category.Open();
    }
  }
}
