/*
 * Shows a resource's amount as formatted text and can count up toward new values over several
 * frames. While bound, amount and max change events call UpdateDisplay, which compares against the
 * last value it handled and then either writes the new text at once or starts a counting
 * coroutine. ShowValue does all text, color and auto-activation work, so each display path ends by
 * calling it with the final amount.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Galnefen.GameDesign.Resources
{
using TooltipAttribute = UnityEngine.TooltipAttribute;
using HeaderAttribute = UnityEngine.HeaderAttribute;
using SerializeField = UnityEngine.SerializeField;
using Range = UnityEngine.RangeAttribute;
using Multiline = UnityEngine.MultilineAttribute;
using TextArea = UnityEngine.TextAreaAttribute;
using Color = UnityEngine.Color;

    public class ResourceLabelView : ResourceView
    {
        public enum AnimationType
        {
            None,
            Speed,
            Lerp,
        }

        public Resource resource { get; private set; }

        public TMP_Text label;

        [Tooltip("{value} = current value\n{max} = max value\n{remaining} = max-value")]
        public string format = "{value}/{max}";
        public AnimationType animationType;
        [ShowIfEnum("animationType", nameof(AnimationType.Speed))]
        public float animSpeed = 1000;

        [HideIfEnum("animationType", nameof(AnimationType.None))]
        public int defaultAnimStartValue;

        [Tooltip("Add commas to numbers larger than 999?")]
        public bool addCommas;

        [Tooltip("Turn this on to have this GameObject automatically enable/disable if the value is >0")]
        public bool autoActivate;

        public bool changeColor;
        [ShowIfBool("changeColor")]
        public Color defaultColor;
        [ShowIfBool("changeColor")]
        public Color aboveStartAmntColor;
        [ShowIfBool("changeColor")]
        public Color belowStartAmntColor;

        public bool isAnimating { get; private set; }
        public System.Action onAnimationComplete;
        public event System.Action<float> onValueTick;

        int animId;
        int lastUpdatedValue;

        private void Reset()
        {
            label = GetComponent<TMP_Text>();
        }

        private void OnEnable()
        {
            // With autoActivate, ShowValue deactivates this GameObject when the value reaches
            // zero, so subscribing is not tied to enable state and is left to SetResource,
            // ClearResource and OnDestroy.
            if (!autoActivate)
                StartListening();
            if (resource != null)
            {
                ShowValue(resource.amount);
                lastUpdatedValue = resource.amount;
            }
        }

        private void OnDisable()
        {
            if (!autoActivate)
                StopListening();
        }

        private void OnDestroy()
        {
            // An autoActivate label still listens while hidden, so it stops here.
            StopListening();
        }

        void StartListening()
        {
            if (resource == null) return;
            resource.onChangeAmount += OnChangeAmount;
            resource.onChangeMax += OnChangeMax;
        }

        void StopListening()
        {
            if (resource == null) return;
            resource.onChangeAmount -= OnChangeAmount;
            resource.onChangeMax -= OnChangeMax;
        }

        void OnChangeMax(int oldMax, int newMax)
        {
            UpdateDisplay();
        }

        void OnChangeAmount(ResourceChangeRecord record)
        {
            UpdateDisplay();
        }

        void UpdateDisplay()
        {
            if (resource == null) return;
            // Only an autoActivate label still listens while hidden. It shows the new amount at
            // once, which turns it back on when the amount is above zero, and OnEnable then
            // reseeds lastUpdatedValue.
            if (!gameObject.activeInHierarchy)
            {
                if (autoActivate) ShowValue(resource.amount);
                return;
            }

            // A max change with no amount change leaves lastUpdatedValue equal to the amount, so
            // the text is redrawn at once for the new {max} and {remaining}, unless a count is
            // running, whose next step draws them.
            if (lastUpdatedValue != resource.amount)
            {
                switch (animationType)
                {
                    case AnimationType.None: ShowValue(resource.amount); break;
                    case AnimationType.Speed: StartCoroutine(AnimateSpeedCo()); break;
                    default: Debug.LogWarning("ResourceLabelView animation type " + animationType + " not implemented!", this); break;
                }
                lastUpdatedValue = resource.amount;
            }
            else if (!isAnimating) ShowValue(resource.amount);
        }

        void ShowValue(int value)
        {
            // Example: format "{value}/{max} ({remaining} left)" with value 1234, max 2000 and
            // addCommas off gives "1234/2000 (766 left)"; only {value} gets comma formatting, and
            // {remaining} becomes ∞ when the resource has no max.
            string output = format;
            if (addCommas)
                output = output.Replace("{value}", value.AddCommas());
            else
                output = output.Replace("{value}", value.ToString());
            output = output.Replace("{max}", resource.max.ToString());
            output = output.Replace("{remaining}", resource.hasMax ? (resource.max - value).ToString() : "∞");

            label.text = output;

            // Intermediate counting values also pass through here, so an auto-activated label
            // appears as soon as the shown count rises above zero.
            if (autoActivate) gameObject.SetActive(value > 0);

            if (changeColor)
            {
                // Colors are chosen by comparing with the resource's startAmount, not with the
                // previously shown value.
                if (value > resource.startAmount) label.color = aboveStartAmntColor;
                else if (value < resource.startAmount) label.color = belowStartAmntColor;
                else label.color = defaultColor;
            }
        }

        IEnumerator AnimateSpeedCo()
        {
            animId++;
            int id = animId;

            // StartCoroutine runs this up to its first yield before UpdateDisplay updates
            // lastUpdatedValue, so this still reads the previous amount; an interrupting change
            // therefore counts from the earlier goal, not from the number on screen.
            float startAmount = lastUpdatedValue;
            float showAmount = startAmount;
            int goalAmount = resource.amount;

            isAnimating = true;
            // Counts upward only: when the amount drops, the loop is skipped, and the goal is
            // shown and completion fired in the same call. At animSpeed 1000 and 60 frames a
            // second each frame adds about 16.7, so counting from 200 to 1200 takes about one
            // second.
            while (showAmount < goalAmount)
            {
                showAmount += animSpeed * Time.deltaTime;
                showAmount = Mathf.Min(showAmount, goalAmount);
                // Progress is reported as a 0-to-1 fraction of the way from start to goal.
                onValueTick?.Invoke(Mathf.InverseLerp(startAmount, goalAmount, showAmount));
                ShowValue((int)showAmount);
                yield return null;
                if (id != animId) yield break;
            }

            ShowValue(goalAmount);
            isAnimating = false;
            onAnimationComplete?.Invoke();
        }

        public void SkipAnimation()
        {
            if (!isAnimating) return;
            // Bumping animId makes the running coroutine exit at its next check without firing
            // onAnimationComplete, so completion is raised once, here.
            animId++;
            isAnimating = false;
            ShowValue(resource.amount);
            onAnimationComplete?.Invoke();
        }

        public override void SetResource(Resource resource)
        {
            if (this.resource != null) StopListening();
            this.resource = resource;
            ShowValue(resource.amount);
            // Seeding lastUpdatedValue keeps the first change event from counting up from a stale
            // value.
            lastUpdatedValue = resource.amount;
            // A disabled label without autoActivate starts listening in OnEnable.
            if (autoActivate || isActiveAndEnabled) StartListening();
        }

        public override void ClearResource()
        {
            StopListening();
            resource = null;
        }

        public override void DisplayUnknown()
        {
            ClearResource();
            label.text = "?";
        }
    }
}
