/*
 * Extends Unity's Toggle so one control works either as a latching on/off switch or as a button
 * that resets itself, and passes selection, pointer and value changes to public delegate fields.
 * Value changes go through OnToggleChanged, which is registered only while the control is enabled
 * in play mode. It syncs the animator bool and fires the confirm and toggle callbacks, except
 * during the frame the control was enabled. For Button behavior it then sets isOn back to false,
 * which runs the off path. The usable flag moves weight between two named animator layers, and a
 * ToggleButtonGroup parent is marked dirty on enable and is handed focus.
 */
using System;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Galnefen
{
    public class ToggleButton : Toggle, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// Toggle keeps a confirmed value on. Button fires the confirm callbacks and then sets
        /// itself back to off in the same call.
        /// </summary>
        public enum Behavior
        {
            Toggle,
            Button
        }

        /// <summary>
        /// These must match layer names in the Animator controller, because they are looked up by
        /// name in OnEnable.
        /// </summary>
        const string DEFAULT_LAYER_NAME = "Default";
        const string CANNOT_USE_LAYER_NAME = "Cannot Use";

        /// <summary>
        /// Each primary callback has a Secondary twin that fires right after it, so two subscribers
        /// can listen without sharing one delegate.
        /// </summary>
        public Action onConfirm;
        public Action onSelect;
        public Action onDeselect;
        public Action onHighlight;
        public Action onUnhighlight;
        public Action onHoldStart;
        public Action onHoldRelease;

        public Action onConfirmSecondary;
        public Action onSelectSecondary;
        public Action onDeselectSecondary;
        public Action onHighlightSecondary;
        public Action onUnhighlightSecondary;

        /// <summary>
        /// Receives the new value. It is not raised during the enable frame.
        /// </summary>
        public Action<bool> onToggle;

        /// <summary>
        /// Name of the Animator bool parameter that is set to match isOn on enable and on every
        /// value change.
        /// </summary>
        public string animatorBool = "ToggleOn";

        public Behavior behavior;

        bool _isUsable = true;

        /// <summary>
        /// These are resolved only in OnEnable and only when useAnimator is true, and
        /// UpdateLayerWeights reads them.
        /// </summary>
        int defaultLayerIndex;
        int cannotUseLayerIndex;

        /// <summary>
        /// Time.frameCount when this <see cref="ToggleButton"/> becomes enabled in OnEnable().
        /// The <see cref="onToggle"/>/<see cref="onConfirm"/> event will not fire during this frame. Only state will update.  
        /// </summary>
        int enabledFrame;

        /// <summary>
        /// Returns this ToggleButton's base UnityEngine ToggleGroup, cast as a ToggleButtonGroup
        /// </summary>
        public ToggleButtonGroup toggleButtonGroup => group as ToggleButtonGroup;

        /// <summary>
        /// Returns this ToggleButton's Animator component
        /// </summary>
        public Animator animator { get; private set; }

        /// <summary>
        /// Returns true if this ToggleButton is using Unity's "animator" transition type (utilizes Animator component)
        /// </summary>
        public bool useAnimator => transition == Transition.Animation;

        /// <summary>
        /// Returns true if this ToggleButton is using a "Toggle" behavior
        /// </summary>
        public bool isToggle => behavior == Behavior.Toggle;

        /// <summary>
        /// Returns true if this ToggleButton is currently selected through the EventSystem
        /// </summary>
        public bool isSelected { get; private set; }

        /// <summary>
        /// Returns true if this ToggleButton is being held down with a pointer/touch/mouse button/etc input
        /// </summary>
        public bool isHoldActive { get; private set; }

        /// <summary>
        /// When this ToggleButton is set as not usable, it will play the default animation if you call the function ForceSelectAnimation()
        /// This will also happen when calling base UnityEngine Toggle.isOn or base Toggle.Select()
        /// </summary>
        public bool isUsable
        {
            get
            {
                return _isUsable;
            }

            set
            {
                // The value is always stored, but the layer weights are applied only while the
                // control is active, enabled and animated. Otherwise OnEnable applies them later.
                _isUsable = value;

                if (isActiveAndEnabled && useAnimator)
                {
                    UpdateLayerWeights();
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            if (Application.isPlaying)
            {
                // The enable frame is recorded so that a value set in the same frame updates the
                // visuals without firing onConfirm or onToggle.
                enabledFrame = Time.frameCount;

                // Added on each enable and removed on each disable, so the listener is registered
                // at most once at a time.
                onValueChanged.AddListener(OnToggleChanged);

                // This MUST be called when the ToggleButton is being enabled.
                // This preconditions this instance to use this ToggleButton's Animator as a "Cannot Use"/Default switch
                // NOT a disabled/enabled Normal state switch.
                if (useAnimator)
                {
                    animator = GetComponent<Animator>();

                    if (animator == null)
                    {
                        Debug.LogError(name + " is set to use an animator, but none is present!", this);
                    }
                    else
                    {
                        defaultLayerIndex = animator.GetLayerIndex(DEFAULT_LAYER_NAME);
                        cannotUseLayerIndex = animator.GetLayerIndex(CANNOT_USE_LAYER_NAME);

                        UpdateLayerWeights();

                        // The listener was absent while the control was disabled, so the bool is
                        // brought in line with the current isOn here.
                        animator.SetBool(animatorBool, isOn);
                    }
                }

                if (toggleButtonGroup != null)
                {
                    // Tells the parent group, on every play-mode enable, that this member has
                    // become active again.
                    toggleButtonGroup.MarkDirty();
                }
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (Application.isPlaying)
            {
                onValueChanged.RemoveListener(OnToggleChanged);
            }
        }

        protected virtual void UpdateLayerWeights()
        {
            // The two weights always complement each other. Usable gives Default 1 and Cannot Use
            // 0, and not usable gives the reverse.
            animator.SetLayerWeight(defaultLayerIndex, isUsable ? 1.0f : 0.0f);
            animator.SetLayerWeight(cannotUseLayerIndex, isUsable ? 0.0f : 1.0f);
        }

        void OnToggleChanged(bool toggleOn)
        {
            if (Application.isPlaying)
            {
                if (useAnimator)
                {
                    animator.SetBool(animatorBool, toggleOn);
                }

                if (toggleOn)
                {
                    // For example, if the control is enabled on frame 120 and isOn is set to true
                    // in that frame, only the animator bool changes. The same change on frame 121
                    // fires onConfirm, onConfirmSecondary and onToggle(true).
                    if (Time.frameCount != enabledFrame)
                    {
                        onConfirm?.Invoke();
                        onConfirmSecondary?.Invoke();

                        onToggle?.Invoke(true);

                        if (behavior == Behavior.Button)
                        {
                            // A ToggleGroup that disallows switch-off keeps one toggle on, so a
                            // Button cannot reset itself there. The method logs an error and
                            // returns before the focus and navigation steps.
                            if (group != null && !group.allowSwitchOff)
                            {
                                Debug.LogError(name + " has behavior of type Button but is a assigned to a ToggleGroup with allowSwitchOff set to false", this);

                                return;
                            }
                            else
                            {
                                // Setting isOn re-enters OnToggleChanged with false, which fires
                                // the normal trigger, raises onToggle(false) and clears selection.
                                // This call then resumes and runs FixExplicitNavBug again.
                                isOn = false;
                            }
                        }
                    }

                    // Don't focus if this is a button.
                    // When used with NavBump, the button will focus once the mouse button is released
                    if (behavior == Behavior.Toggle)
                    {
                        // If the group is focused on a different member, focus moves to this
                        // toggle and the method stops without clearing EventSystem selection.
                        if (toggleButtonGroup != null && toggleButtonGroup.isFocused && toggleButtonGroup.selectedToggle != this)
                        {
                            toggleButtonGroup.Focus(this);

                            return;
                        }
                    }
                    else
                    {
                        FixExplicitNavBug();
                    }
                }
                else
                {
                    if (useAnimator)
                    {
                        // Turning off fires the normal trigger so the animator leaves its on or
                        // selected presentation.
                        animator.SetTrigger(animationTriggers.normalTrigger);
                    }

                    if (Time.frameCount != enabledFrame)
                    {
                        onToggle?.Invoke(false);
                    }

                    FixExplicitNavBug();
                }
            }
        }

        void FixExplicitNavBug()
        {
            // Selection is left alone when the group is focused on this control, so the group
            // keeps its current member.
            bool isGroupFocused = toggleButtonGroup != null && toggleButtonGroup.isFocused && toggleButtonGroup.selectedToggle == this;

            if (!isGroupFocused)
            {
                // When toggling another toggle in a ToggleGroup, the Explicit Navigation AutoDeselect function will
                // stop following through and the most recent toggle will remain "selected" even if false, which
                // results in "navigate to selected object" bugs within the ButtonNavigationSystem
                EventSystem eventSystem = EventSystem.current.GetComponent<EventSystem>();
                GameObject selectedObject = eventSystem.currentSelectedGameObject;

                // Only this control's own selection is cleared; a selection held by another object
                // is left untouched.
                if (selectedObject == gameObject)
                {
                    eventSystem.SetSelectedGameObject(null);
                }
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);

            // isSelected follows the EventSystem selection. It is set after the base call has
            // updated the visual state.
            isSelected = true;

            onSelect?.Invoke();
            onSelectSecondary?.Invoke();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);

            isSelected = false;

            onDeselect?.Invoke();
            onDeselectSecondary?.Invoke();
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);

            // The highlight callbacks fire only for an interactable control that is off. If isOn
            // changes while the pointer is over it, an exit can arrive without a matching enter
            // callback.
            if (interactable && !isOn)
            {
                onHighlight?.Invoke();
                onHighlightSecondary?.Invoke();
            }
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);

            if (interactable && !isOn)
            {
                onUnhighlight?.Invoke();
                onUnhighlightSecondary?.Invoke();
            }
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);

            if (interactable)
            {
                // The hold flag is set on press and cleared on release. Both are gated on
                // interactable, and onHoldStart pairs with onHoldRelease.
                isHoldActive = true;

                onHoldStart?.Invoke();
            }
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);

            if (interactable)
            {
                isHoldActive = false;

                onHoldRelease?.Invoke();
            }
        }

        public void ForceSelectAnimation()
        {
            // The animator is assigned only in OnEnable when the transition is Animation. The
            // selected trigger fires whatever the value of isUsable, and when the Cannot Use layer
            // carries the weight, that layer's response is what plays.
            if (animator != null)
            {
                animator.SetTrigger(animationTriggers.selectedTrigger);
            }
        }
    }
}
