/*
 * A button that shows the current choice and, when confirmed, lists every choice as a pooled button
 * in its own group. Picking one closes the list, shows the pick and reports its index through
 * onChoice.
 */
using System;
using System.Collections.Generic;
using TMPro;

namespace Galnefen
{
  public class DropdownToggleButton : ToggleButton
  {
    public Action<int> onChoice;

    public TMP_Text label;
    public ToggleButtonGroup choiceGroup;
    public PrefabPool choicePool;

    public int choiceIndex { get; private set; }

    List<string> choices = new List<string>();

    protected override void OnEnable()
    {
      base.OnEnable();
      onConfirmSecondary += ShowChoices;
    }

    protected override void OnDisable()
    {
      base.OnDisable();
      onConfirmSecondary -= ShowChoices;
    }

    public void SetChoices(List<string> choices, int onIndex)
    {
      this.choices = choices;
      choiceIndex = onIndex;
      label.text = choices[onIndex];
    }

    void ShowChoices()
    {
      var returnGroup = toggleButtonGroup;
      choicePool.DespawnAll();
      for (var i = 0; i < choices.Count; i++)
      {
        var index = i;
        var button = choicePool.Spawn<ToggleButton>();
        button.GetComponentInChildren<TMP_Text>().text = choices[i];
        button.onConfirm = () => Choose(index, returnGroup);
      }

      ToggleButtonGroup.LoseFocusAll(choiceGroup.navScheme);
      choiceGroup.BuildSortedToggleList(choiceGroup.transform as UnityEngine.RectTransform);
      choiceGroup.Focus();
    }

    void Choose(int index, ToggleButtonGroup returnGroup)
    {
      choicePool.DespawnAll();
      choiceGroup.LoseFocus();
      SetChoices(choices, index);
      onChoice?.Invoke(index);
      returnGroup?.Focus(this);
    }
  }
}
