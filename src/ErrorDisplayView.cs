/*
 * Presents one layout of the crash screen: a header, a scrollable report, and email, copy and quit
 * buttons that forward to public actions. Enabling it registers its button group for pending focus
 * and binds the buttons, and disabling releases both. On the first frame after enabling it forces
 * a canvas layout pass and scrolls the report to the top.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Galnefen.Localization;

namespace Galnefen
{
	public class ErrorDisplayView : MonoBehaviour
	{
		public Action onEmail;
		public Action onCopy;
		public Action onQuit;

		public ToggleButtonGroup buttonGroup;

		public ToggleButton emailButton;
		public ToggleButton copyButton;
		public ToggleButton quitButton;

		public ScrollRect scrollRect;
		public TMP_Text errorField;
		public TMP_Text stackField;

		bool firstFrame;

		void OnEnable()
		{
			firstFrame = true;

			try
			{
				// Registers with int.MaxValue, a higher value than the 999999 the alert view uses.
				ToggleButtonGroup.RegisterPendingFocus(buttonGroup, int.MaxValue);
			}
			catch (Exception e)
			{
				Debug.LogWarning("Exception encountered while registering toggle group focus in error display: " + e?.Message);
			}

			try
			{
				// Assigned rather than added, so each enable replaces earlier callbacks; the
				// lambdas read the actions at press time, so handlers bound later still fire.
				emailButton.onConfirm = () => onEmail?.Invoke();
				copyButton.onConfirm = () => onCopy?.Invoke();
				quitButton.onConfirm = () => onQuit?.Invoke();
			}
			catch (Exception e)
			{
				Debug.LogWarning("Exception encountered while binding callbacks to UI elements in error display: " + e?.Message);
			}
		}

		void OnDisable()
		{
			try
			{
				ToggleButtonGroup.UnregisterPendingFocus(buttonGroup);
			}
			catch (Exception e)
			{
				Debug.LogWarning("Exception encountered while unregistering toggle group focus in error display: " + e?.Message);
			}

			emailButton.onConfirm = null;
			copyButton.onConfirm = null;
			quitButton.onConfirm = null;
		}

		void Update()
		{
			if (firstFrame)
			{
				firstFrame = false;

				try
				{
					// Forcing the layout first lets the scroll rect see the text's final size
					// before it moves.
					Canvas.ForceUpdateCanvases();
				}
				catch (Exception e)
				{
					Debug.LogWarning("Exception encountered while forcing canvas update in error display: " + e?.Message);
				}
				try
				{
					// A normalized vertical position of 1 is the top, so the report opens at its
					// first line.
					scrollRect.verticalNormalizedPosition = 1;
					if (scrollRect.verticalScrollbar != null)
					{
						scrollRect.verticalScrollbar.value = 1;
					}
				}
				catch (Exception e)
				{
					Debug.LogWarning("Exception encountered while tweaking vertical scrollbar in error display: " + e?.Message);
				}
			}
		}

		public void ShowError(string header, string body)
		{
			errorField.text = header is null ? "<null error header>" : header;
			stackField.text = body is null ? "<null error body>" : body;
		}
	}
}
