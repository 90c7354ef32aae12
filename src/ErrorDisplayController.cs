/*
 * Shows a crash report over the game in whichever of two layouts fits the screen, and offers to
 * email it, copy it or quit. On load the object survives scene changes, sets timeScale to 0 and
 * strips focus from every Default toggle group so its own buttons can take it. ShowError builds
 * one report string and hands it to both views, and the email and copy actions reuse that stored
 * string. Most steps are wrapped so that a failure logs a warning and the screen still comes up.
 */
using System;
using System.Text;
using UnityEngine;
using TMPro;
using Galnefen.AssetManagement;

namespace Galnefen
{
	/// <summary>
	/// For displaying errors.  The important thing: this will display regardless of the current state of the game, and will attempt to freeze it.
	/// </summary>
	public class ErrorDisplayController : AddressableMonoBehaviour
	{
		public ErrorDisplayView landscapeView;
		public ErrorDisplayView portraitView;

		/// <summary>
		/// Builds a new two-element array on every read, with the landscape view first.
		/// </summary>
		public ErrorDisplayView[] views => new[]
		{
			landscapeView,
			portraitView
		};

		/// <summary>
		/// Set by ShowError and read by the email and copy actions; it stays null until ShowError
		/// runs.
		/// </summary>
		string fullError;

		void Awake()
		{
			// Never kill this, even across scenes.
			DontDestroyOnLoad(gameObject);

			try
			{
				// Freeze the game, because we definitely can't trust that it is in a "good" state.
				Time.timeScale = 0;
			}
			catch (Exception e)
			{
				Debug.LogWarning("Exception encountered while attempting to freeze the game so the error display can be shown: " + e?.Message);
			}

			try
			{
				// Make sure the toggle buttons are ready and NOT waiting for some focus from a menu or alert that will never return to them!
				ToggleButtonGroup.LoseFocusAll("Default");
			}
			catch (Exception e)
			{
				Debug.LogWarning("Exception encountered while attempting to defocus all toggle buttons so the error display can be shown: " + e?.Message);
			}

			if (landscapeView == null)
			{
				Debug.LogWarning("Error display's landscape view is null, it is probably misconfigured");
			}
			if (portraitView == null)
			{
				Debug.LogWarning("Error display's portrait view is null, it is probably misconfigured");
			}
		}

		void OnEnable()
		{
			try
			{
				// Both views are bound to the same handlers so whichever is showing behaves alike;
				// a null view throws, and the warning below logs it.
				foreach (var view in views)
				{
					view.onEmail += OnSendEmail;
					view.onCopy += OnCopyStack;
					view.onQuit += OnQuit;
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("Exception encountered while attempting to bind callbacks to all error display views: " + e?.Message);
			}
		}

		void OnDisable()
		{
			try
			{
				foreach (var view in views)
				{
					view.onEmail -= OnSendEmail;
					view.onCopy -= OnCopyStack;
					view.onQuit -= OnQuit;
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("Exception encountered while attempting to unbind callbacks to all error display views: " + e?.Message);
			}
		}

		void Update()
		{
			// Wider-than-tall screens get the landscape view, while square and tall screens get
			// the portrait one; this runs every frame, so a change of screen shape switches
			// layouts.
			if (Screen.width > Screen.height)
			{
				portraitView.gameObject.SetActive(false);
				landscapeView.gameObject.SetActive(true);
			}
			else
			{
				landscapeView.gameObject.SetActive(false);
				portraitView.gameObject.SetActive(true);
			}
		}

		public void ShowError(string fullErrorLog, string stack, string logs, string systemInfo)
		{
			try
			{
				// Each null part becomes a marker line so the report keeps all four sections; a
				// null stack, for example, yields the line null stack trace under its heading.
				var builder = new StringBuilder();
				builder.AppendLine(fullErrorLog is null ? "null error log" : fullErrorLog);
				builder.AppendLine("\n---STACK TRACE---");
				builder.AppendLine(stack is null ? "null stack trace" : stack);
				builder.AppendLine("---LOGS---");
				builder.AppendLine(logs is null ? "null console logs" : logs);
				builder.AppendLine("\n---SYSTEM INFO---");
				builder.AppendLine(systemInfo is null ? "null system info" : systemInfo);
				fullError = builder.ToString();
			}
			catch (Exception e)
			{
				Debug.LogWarning("Exception encountered while attempting to stringify exception: " + e?.Message);
				fullError = "Exception encountered while attempting to stringify exception: " + e?.Message;
			}

			// Both views get the text, including the hidden one, so switching layout keeps the
			// report on screen.
			foreach (var view in views)
			{
				view.ShowError(BuildData.I.buildVersion, fullError);
			}
		}

		void OnSendEmail()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("mailto:bugs@crashreports.example");
			// Subject and body are appended as escaped query values; if either part fails, an
			// escaped note takes its place so the link still opens.
			builder.Append("?subject=");
			try
			{
				builder.Append(Uri.EscapeUriString(Application.productName + " Crash (" + BuildData.I.buildVersion + ")"));
			}
			catch (Exception e)
			{
				Debug.LogWarning("Exception encountered while appending product name and build version to email subject on error display: " + e?.Message);
				try
				{
					builder.Append(Uri.EscapeUriString("Exception encountered while appending product name and build version to email subject on error display: " + e?.Message));
				}
				catch { }
			}
			builder.Append("&body=");
			try
			{
				// The newlines are escaped as %0A, so the body keeps its blank lines for the
				// player to write in.
				builder.Append(Uri.EscapeDataString("Please describe what you were doing when the crash occurred:\n\n\n\nDebug Output:\n"));
				builder.Append(Uri.EscapeDataString(fullError));
			}
			catch (Exception e)
			{
				Debug.LogWarning("Exception encountered while appending stack trace to email body on error display: " + e?.Message);
				try
				{
					builder.Append(Uri.EscapeUriString("Exception encountered while appending stack trace to email body on error display: " + e?.Message));
				}
				catch { }
			}

			Application.OpenURL(builder.ToString());
		}

		void OnCopyStack()
		{
			try
			{
				var builder = new StringBuilder();
				// The build version goes first because the stored report does not include it.
				builder.AppendLine(BuildData.I.buildVersion);
				builder.AppendLine(fullError);
				GUIUtility.systemCopyBuffer = builder.ToString();
			}
			catch (Exception e)
			{
				Debug.LogWarning("Exception encountered while attempting copy stack trace on error display: " + e?.Message);
				GUIUtility.systemCopyBuffer = "Exception encountered while attempting copy stack trace on error display: " + e?.Message;
			}
		}

		void OnQuit()
		{
			GalnefenToolbox.I.platform.Quit();
		}
	}
}
