/*
 * Fills an alert panel with localized text and one pooled button per option, and moves input focus
 * to it and back. Show takes focus from the Default group that holds it and registers the alert's
 * group for pending focus; Hide despawns the buttons, drops that focus and refocuses the
 * remembered group. Button presses report their index through onChoice, and a countdown reports
 * expiry unless closing stops it first.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using TMPro;
using Galnefen.Localization;

namespace Galnefen
{
	public class AlertMenuView : OpenCloseView
	{
		public Action<int> onChoice;
		public Action onTimerExpire;

		public ToggleButtonGroup buttonGroup;
		public PrefabPool buttonPool;

		public TMP_Text headerField;
		public TMP_Text contentField;
		public TMP_Text timerField;

		ToggleButtonGroup savedGroup;
		bool timerActive;
		int timerId;

		public async Task Show(string header, string content, params string[] options)
		{
			headerField.text = await Localizer.GetString(header);
			contentField.text = await Localizer.GetString(content);

			timerField?.gameObject.SetActive(false);

			buttonPool.DespawnAll();

			int index = 0;
			foreach (var option in options)
			{
				// Copied on each pass so every button's callback reports its own index rather than
				// the shared counter's final value.
				int saveIndex = index;
				var button = buttonPool.Spawn<ToggleButton>();
				var label = button.GetComponentInChildren<TMP_Text>();
				label.text = await Localizer.GetString(option);
				button.onConfirm = () => onChoice?.Invoke(saveIndex);
				button.isOn = false;
				index++;
			}

			// Take focus away from whatever group currently holds it, remembering it for later.
			savedGroup = null;
			// Repeats while any Default group still has focus, up to 32 times; savedGroup ends up
			// as the last group defocused.
			for (int attempt = 0; ToggleButtonGroup.GetFocusedGroup("Default") != null && attempt < 32; attempt++)
			{
				savedGroup = ToggleButtonGroup.GetFocusedGroup("Default");
				savedGroup.LoseFocus(true);
			}

			ToggleButtonGroup.RegisterPendingFocus(buttonGroup, 999999);
		}

		public void Hide()
		{
			buttonPool.DespawnAll();
			buttonGroup.LoseFocus(true);
			ToggleButtonGroup.UnregisterPendingFocus(buttonGroup);

			if (savedGroup != null)
			{
				savedGroup.Focus(null);
			}
		}

		public async void StartTimer(int seconds)
		{
			timerActive = true;
			int id = ++timerId;
			timerField.gameObject.SetActive(true);

			// Counts down from seconds to 0 inclusive, one step per second, so 3 shows 3, 2, 1, 0
			// and expires about four seconds later.
			while (seconds >= 0)
			{
				timerField.text = seconds.ToString();
				seconds--;

				try
				{
					await AsyncUtils.WaitForSeconds(1f, null);
				}
				catch
				{
				}

				// Checked after every wait so that OnCloseStart, or a newer timer, ends the
				// countdown without raising expiry.
				if (!timerActive || id != timerId)
				{
					return;
				}
			}

			onTimerExpire?.Invoke();
		}

		public override void OnCloseStart()
		{
			timerActive = false;
		}
	}
}
