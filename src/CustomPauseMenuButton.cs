/*
 * Gives the pause menu an extra button that asks the enclosing pause menu controller to unpause
 * with a configured request type, optionally only after the unsaved-changes warning is accepted.
 * While that warning is up, the button's own header and content replace the menu's, and the menu's
 * text is put back afterwards.
 */
using System;
using UnityEngine;
using Galnefen;
using Galnefen.Attributes;
using Galnefen.Localization;

namespace Galnefen
{
    public class CustomPauseMenuButton : MonoBehaviour
    {
        [SerializeField] private string unpauseRequestType;
        [SerializeField] private bool showQuitWarning = true;

        [SerializeField] private string unsavedAlertHeaderOverride = "";
        [SerializeField] private string unsavedAlertContentOverride = "";

        [SerializeField][Cached] private ToggleButton button;
        [SerializeField][Cached(CacheMode.IncludeParents)] private PauseMenuController pauseMenuController;

        void OnEnable()
        {
            button.onConfirm += OnConfirm;
        }

        void OnDisable()
        {
            button.onConfirm -= OnConfirm;
        }

        async void OnConfirm()
        {
            // Ignored unless the pause menu is open and no unpause request has been set yet.
            if (!PauseMenuController.isActive || pauseMenuController.unpauseRequest.type != default)
            {
                return;
            }

            try
            {
                // Kept so the menu's own text can be restored once this button's prompt is done.
                var saveAlertHeader = pauseMenuController.unsavedAlertHeader;
                var saveAlertContent = pauseMenuController.unsavedAlertContent;

                // An empty override leaves the menu's text in place, and the restore below skips
                // it the same way.
                if (!string.IsNullOrEmpty(unsavedAlertContentOverride))
                {
                    pauseMenuController.unsavedAlertContent = unsavedAlertContentOverride;
                }
                if (!string.IsNullOrEmpty(unsavedAlertHeaderOverride))
                {
                    pauseMenuController.unsavedAlertHeader = unsavedAlertHeaderOverride;
                }

                // With showQuitWarning off, the request is sent at once; otherwise it waits for
                // the player to accept discarding unsaved changes.
                var quit = !showQuitWarning ||
                            await pauseMenuController.PromptDiscardUnsavedChanges();

                if (quit)
                {
                    pauseMenuController.unpauseRequest = new UnpauseRequest(unpauseRequestType);
                }

                if (!string.IsNullOrEmpty(unsavedAlertHeaderOverride))
                {
                    pauseMenuController.unsavedAlertHeader = saveAlertHeader;
                }
                if (!string.IsNullOrEmpty(unsavedAlertContentOverride))
                {
                    pauseMenuController.unsavedAlertContent = saveAlertContent;
                }
            }
            catch (Exception e)
            {
                AsyncUtils.HandleException(e);
            }
        }
    }
}
