/*
 * One row of a settings page. A standard option is an on/off toggle kept in its category's state
 * under key as 1 or 0; turning it marks the state dirty. Rows a page drives itself leave
 * isStandardOption off.
 */
namespace Galnefen
{
  public class SettingsOptionView : UnityEngine.MonoBehaviour
  {
    public bool isStandardOption = true;
    public string key;
    public ToggleButton toggle;

    SettingsState state;

    void OnEnable()
    {
      if (toggle != null)
      {
        toggle.onToggle += OnToggle;
      }
    }

    void OnDisable()
    {
      if (toggle != null)
      {
        toggle.onToggle -= OnToggle;
      }
    }

    public void SetState(SettingsState categoryState)
    {
      state = categoryState;
      if (toggle != null)
      {
        toggle.SetIsOnWithoutNotify(state.GetInt(key) != 0);
      }
    }

    void OnToggle(bool isOn)
    {
      if (state == null)
      {
        return;
      }

      state.SetInt(key, isOn ? 1 : 0);
      state.isDirty = true;
    }
  }
}
