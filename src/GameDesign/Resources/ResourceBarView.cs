/*
 * Drives a fill bar from a resource's percent and records the outcome of resource changes. While
 * enabled and bound, ResourceBarView listens to the resource's gain and lose events. Each event
 * starts a coroutine that moves the bar from its current fill to the resource's new percent and
 * tints the color targets along a gradient. A shared counter lets the newest animation cancel
 * older ones. ResourceChangeRecord holds a start amount, a proposed change and the clamped result,
 * and reports whether the change hit or passed zero or the max.
 */
using System.Collections;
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

    
    
    public class ResourceBarView : ResourceView
    {
        public Resource resource { get; private set; }

        [Tooltip("PercentBar is controlled by AnchorMax.x")]
        public RectTransform percentBar;
        public ResourceLabelView label;

        public ChangeAnimation gainAnimation;
        public ChangeAnimation loseAnimation;
        public ChangeAnimation flashAnimation;

        public Image[] colorTargets;

        int animId;

        /// <summary>
        /// Fill fraction is read from and written to anchorMax.x; writes are clamped, so 1.4
        /// becomes 1 and -0.2 becomes 0.
        /// </summary>
        public float percent
        {
            get => percentBar.anchorMax.x;
            set => percentBar.anchorMax = new Vector2(Mathf.Clamp01(value), percentBar.anchorMax.y);
        }

        [System.Serializable]
        public class ChangeAnimation
        {
            public float duration = 1;
            public AnimationCurve movementCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
            public Gradient colorCurve;
        }

        private void OnEnable()
        {
            StartListening();
            UpdateInstant();
        }

        private void OnDisable()
        {
            StopListening();
        }

        void StartListening()
        {
            if (resource == null) return;
            resource.onGain += OnGainResource;
            resource.onLose += OnLoseResource;
        }

        void StopListening()
        {
            if (resource == null) return;
            resource.onGain -= OnGainResource;
            resource.onLose -= OnLoseResource;
        }

        void OnGainResource(ResourceChangeRecord record)
        {
            float endPercent = resource.percent;
            // Starting from the bar's shown percent rather than an earlier target lets an
            // interrupted animation continue from where the bar stands.
            StartCoroutine(AnimateChangeCo(percent, endPercent, gainAnimation));
        }

        void OnLoseResource(ResourceChangeRecord record)
        {
            float endPercent = resource.percent;
            StartCoroutine(AnimateChangeCo(percent, endPercent, loseAnimation));
        }

        void UpdateInstant()
        {
            if (resource == null) return;
            percent = resource.percent;
        }

        IEnumerator AnimateChangeCo(float startPercent, float endPercent, ChangeAnimation anim)
        {
            // Each new animation bumps animId; an older coroutine sees the mismatch after its next
            // yield and stops before writing again, so only the newest one moves the bar.
            animId++;
            int id = animId;

            float time = 0;
            // With a duration of zero or less the loop never runs and the bar is left as it was;
            // otherwise the last pass clamps lerp to 1 and ends on the curve's value at 1.
            while(time < anim.duration)
            {
                time += Time.deltaTime;
                var lerp = Mathf.Clamp01(time / anim.duration);

                var curve = anim.movementCurve.Evaluate(lerp);
                percent = VoHelp.FreeLerp(startPercent, endPercent, curve);

                Color gradient = anim.colorCurve.Evaluate(lerp);
                foreach (var image in colorTargets)
                    image.color = gradient;

                yield return null;
                if (id != animId) yield break;
            }
        }

        public override void Flash()
        {
            // Equal start and end values keep the fill still, so only the color gradient plays; it
            // also halts any running change animation at its current fill.
            StartCoroutine(AnimateChangeCo(percent, percent, flashAnimation));
        }

        public override void SetResource(Resource resource)
        {
            // A resource without a max is only reported; the view still binds to it.
            if (!resource.hasMax)
                Debug.LogError("ResourceBarView can only display resources with max values!", this);
            if (this.resource != null) StopListening();
            this.resource = resource;
            // A disabled view starts listening in OnEnable.
            if (isActiveAndEnabled) StartListening();
            UpdateInstant();
            label?.SetResource(resource);
        }

        public override void ClearResource()
        {
            label?.ClearResource();
            StopListening();
            resource = null;
        }
    }

    public class ResourceChangeRecord
    {
        public Resource resource;
        public int startAmount;
        public int resultAmount;
        public int changeAmount;

        /// <summary>
        /// Uses the unclamped sum: start 8, change 5 and max 10 give didPushMax true even when the
        /// stored result is clamped to 10.
        /// </summary>
        public bool didPushMax => resource.hasMax && startAmount + changeAmount > resource.max;
        public bool didPushZero => (startAmount + changeAmount) < 0;

        public bool didBecomeZero => resultAmount == 0;
        public bool didBecomeMax => resource.hasMax && resultAmount == resource.max;

        public ResourceChangeRecord(Resource resource, int startAmount)
        {
            this.resource = resource;
            this.startAmount = startAmount;
            this.resultAmount = startAmount;
        }

        public ResourceChangeRecord(Resource resource, int startAmount, int changeAmount)
        {
            this.resource = resource;
            this.startAmount = startAmount;
            this.changeAmount = changeAmount;

            this.resultAmount = startAmount + changeAmount;
            ClampResultAmount();
        }

        /// <summary>
        /// For records made with the two-argument constructor, the caller sets resultAmount first;
        /// this clamps it and derives the change, so start 3 and result -2 on a resource that
        /// cannot go negative give result 0 and change -3.
        /// </summary>
        public void CalculateChangeAmount()
        {
            ClampResultAmount();

            this.changeAmount = resultAmount - startAmount;
        }

        void ClampResultAmount()
        {
            if (resource.hasMax && !resource.canGoPastMax && resultAmount > resource.max) this.resultAmount = resource.max;
            if (!resource.canGoNegative && resultAmount < 0) this.resultAmount = 0;
        }
    }
}
