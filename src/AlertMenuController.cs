/*
 * Runs modal alerts: each prompt fills the view with text and buttons, then awaits a shared choice
 * index that a button press, the timer or the cancel button sets. The static isActive flag stays
 * raised from the start of a prompt until its result returns. Confirm dialogs list No first and
 * Yes second, so index 1 means yes.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Galnefen.Localization;
using Galnefen.AssetManagement;

namespace Galnefen
{
	public class AlertMenuController : AddressableMonoBehaviour
	{
		public static bool isActive { get; private set; }

		public AlertMenuView view;

		public string defaultYes = "Yes";
		public string defaultNo = "No";
		public string defaultOk = "Ok";

		int choiceIndex;
		bool isConfirmChoice;

		void OnEnable()
		{
			view.onChoice += OnChoice;
			view.onTimerExpire += OnTimerExpire;
		}

		void OnDisable()
		{
			view.onChoice -= OnChoice;
			view.onTimerExpire -= OnTimerExpire;
		}

		private void Update()
		{
			// In confirm prompts and the single-button prompt, cancel picks index 0, which is No
			// or the only button.
			if (isConfirmChoice && GalnefenInput.I.IsCancelButtonDown(view.buttonGroup.navScheme, 0, false))
			{
				choiceIndex = 0;
			}
		}

		// "Returns" the index of the option that should be taken.
		public async Task<int> PromptOptions(string header, string content, params string[] options)
		{
			isActive = true;
			// Plain option lists ignore cancel, so the player has to press one of the buttons.
			isConfirmChoice = false;

			await view.Show(header, content, options);

			return await GetAlertResult();
		}

		// Shows a confirm dialog, in which the user can confirm yes or no for an action.
		public async Task<bool> PromptConfirm(string header, string content, string yesOption = null, string noOption = null)
		{
			isActive = true;
			isConfirmChoice = true;

			if (yesOption == null)
			{
				yesOption = defaultYes;
			}

			if (noOption == null)
			{
				noOption = defaultNo;
			}

			// No is passed first so it gets index 0, the same index that cancel and the timer
			// pick.
			await view.Show(header, content, noOption, yesOption);

			return (await GetAlertResult()) == 1;
		}

		// Same as confirm, but there is an automatic NO in X seconds.
		public async Task<bool> PromptConfirmTimer(string header, string content, int seconds, string yesOption = null, string noOption = null)
		{
			isActive = true;
			isConfirmChoice = true;

			if (yesOption == null)
			{
				yesOption = defaultYes;
			}

			if (noOption == null)
			{
				noOption = defaultNo;
			}

			await view.Show(header, content, noOption, yesOption);

			// Started after Show, which hides the timer field; on expiry the view reports expiry
			// and the choice becomes 0, No.
			view.StartTimer(seconds);

			return (await GetAlertResult()) == 1;
		}

		// Shows ok button/prompt.
		public async Task Prompt(string header, string content, string buttonText = null)
		{
			isActive = true;
			isConfirmChoice = true;

			if (buttonText == null)
			{
				buttonText = defaultOk;
			}

			await view.Show(header, content, buttonText);

			await GetAlertResult();
		}

		public async Task<int> GetAlertResult()
		{
			try
			{
				await view.Open();

				// Reset after the view opens, so a choice left over from an earlier prompt is not
				// taken as the answer.
				choiceIndex = -1;
				await AsyncUtils.WaitUntil(() => choiceIndex != -1, this);

				await view.Close();
				view.Hide();
			}
			catch (Exception e)
			{
				// On failure the method still returns, with choiceIndex as it stands, and isActive
				// is still lowered.
				AsyncUtils.HandleException(e);
			}

			isActive = false;

			return choiceIndex;
		}

		void OnChoice(int index)
		{
			choiceIndex = index;
		}

		void OnTimerExpire()
		{
			choiceIndex = 0;
		}
	}
}
