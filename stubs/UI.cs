// Stand-in for Unity's UI packages (not Unity's code): UnityEngine.UI, UnityEngine.EventSystems,
// UnityEngine.Events, TMPro and UnityEngine.UI.Extensions, with only what src/ calls. Toggles register
// with their group while enabled and a group turns its other toggles off; the EventSystem tracks the
// selection and sends select/deselect; the raycaster hits graphics whose rect holds the screen point.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (var listener in listeners.ToArray()) listener(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public enum MoveDirection
    {
        Left,
        Up,
        Right,
        Down,
        None
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is ignored here; Unity's BaseEventData keeps it and exposes
        /// the current input module and selected object through it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public interface ISelectHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler { void OnDeselect(BaseEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        public bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }
        public bool alreadySelecting { get; private set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (current == null) current = this;
        }

        protected override void OnDisable()
        {
            // Disabling the current system leaves current null here even when another is enabled;
            // Unity makes the next enabled EventSystem current instead.
            if (current == this) current = null;
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            // A call made while a selection is under way is dropped silently here, where Unity
            // also logs an error.
            if (alreadySelecting || selected == currentSelectedGameObject) return;
            alreadySelecting = true;
            var data = new BaseEventData(this);
            var previous = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            if (previous != null)
            {
                foreach (var handler in previous.GetComponents<IDeselectHandler>()) handler.OnDeselect(data);
            }
            if (selected != null)
            {
                foreach (var handler in selected.GetComponents<ISelectHandler>()) handler.OnSelect(data);
            }
            alreadySelecting = false;
        }
    }
}

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        public enum Mode
        {
            None,
            Horizontal,
            Vertical,
            Automatic,
            Explicit
        }

        public Mode mode;
        public Selectable selectOnUp;
        public Selectable selectOnDown;
        public Selectable selectOnLeft;
        public Selectable selectOnRight;
    }

    [Serializable]
    public class AnimationTriggers
    {
        public string normalTrigger = "Normal";
        public string highlightedTrigger = "Highlighted";
        public string pressedTrigger = "Pressed";
        public string selectedTrigger = "Selected";
        public string disabledTrigger = "Disabled";
    }

    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        [SerializeField] bool m_Interactable = true;
        [SerializeField] Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };
        [SerializeField] Transition m_Transition = Transition.ColorTint;
        [SerializeField] AnimationTriggers m_AnimationTriggers = new AnimationTriggers();

        /// <summary>
        /// Turning interactable off only stores the flag here; Unity also refreshes the visual
        /// state and clears the selection if this object is selected.
        /// </summary>
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
        public Transition transition { get => m_Transition; set => m_Transition = value; }
        public AnimationTriggers animationTriggers { get => m_AnimationTriggers; set => m_AnimationTriggers = value; }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// These handlers are empty here; in Unity they drive the transition states, and a pointer
        /// down on an interactable, navigable selectable selects it.
        /// </summary>
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : Events.UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] ToggleGroup m_Group;
        [SerializeField] bool m_IsOn;

        public ToggleGroup group { get => m_Group; set => SetToggleGroup(value, true); }

        public bool isOn { get => m_IsOn; set => Set(value, true); }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(m_Group, false);
        }

        protected override void OnDisable()
        {
            SetToggleGroup(null, false);
            base.OnDisable();
        }

        void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            m_Group?.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && IsActive())
            {
                newGroup.RegisterToggle(this);
                if (isOn) newGroup.NotifyToggleOn(this);
            }
        }

        /// <summary>
        /// In an active group, turning on switches the others off, and the last toggle on stays on
        /// when the group does not allow switching off.
        /// </summary>
        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;
        protected List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }

        public void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle);
        }

        public void UnregisterToggle(Toggle toggle) => m_Toggles.Remove(toggle);

        public bool AnyTogglesOn() => m_Toggles.Any(t => t.isOn);

        /// <summary>
        /// No membership check is made here; Unity throws when the toggle is not registered with
        /// this group.
        /// </summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (var other in m_Toggles.ToArray())
            {
                if (other == toggle) continue;
                if (sendCallback) other.isOn = false;
                else other.SetIsOnWithoutNotify(false);
            }
        }

        public void SetAllTogglesOff(bool sendCallback = true)
        {
            var oldAllowSwitchOff = m_AllowSwitchOff;
            m_AllowSwitchOff = true;
            foreach (var toggle in m_Toggles.ToArray())
            {
                if (sendCallback) toggle.isOn = false;
                else toggle.SetIsOnWithoutNotify(false);
            }
            m_AllowSwitchOff = oldAllowSwitchOff;
        }
    }

    public class Scrollbar : Selectable
    {
        [SerializeField] float m_Value;

        public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
    }

    public class ScrollRect : UIBehaviour
    {
        public Scrollbar verticalScrollbar;
        [SerializeField] float m_VerticalNormalizedPosition;

        /// <summary>
        /// Stored and clamped here; in Unity the position is derived from the content and viewport
        /// bounds, and setting it moves the content.
        /// </summary>
        public float verticalNormalizedPosition { get => m_VerticalNormalizedPosition; set => m_VerticalNormalizedPosition = Mathf.Clamp01(value); }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public class LayoutGroup : UIBehaviour
    {
    }

    public static class LayoutRebuilder
    {
        /// <summary>Runs every layout controller at and below the rect, horizontal pass first.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            // Unlike Unity, this skips the layout-element size calculations that come before each
            // pass.
            var controllers = layoutRoot.GetComponentsInChildren<ILayoutController>();
            foreach (var controller in controllers) controller.SetLayoutHorizontal();
            foreach (var controller in controllers) controller.SetLayoutVertical();
        }
    }

    public class Canvas : Behaviour
    {
        public static event Action willRenderCanvases;

        public static void ForceUpdateCanvases() => willRenderCanvases?.Invoke();
    }

    public class CanvasScaler : UIBehaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }

    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
    }

    public class GraphicRaycaster : UIBehaviour
    {
        /// <summary>Appends every enabled raycast-target graphic below this canvas whose rect holds the point.</summary>
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            // Hits are appended in hierarchy order; Unity's raycaster sorts them by depth and also
            // checks the canvas, camera and raycast filters.
            foreach (var graphic in GetComponentsInChildren<Graphic>())
            {
                if (graphic.raycastTarget && graphic.isActiveAndEnabled && graphic.rectTransform != null && graphic.rectTransform.Contains(eventData.position))
                {
                    resultAppendList.Add(new RaycastResult { gameObject = graphic.gameObject });
                }
            }
        }
    }
}

namespace UnityEngine.UI.Extensions
{
    /// <summary>Placeholder: src/ imports this namespace and calls nothing in it.</summary>
    public static class UIExtensionsPlaceholder
    {
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text;
    }
}
