/*
 * Groups Unity toggles for controller or keyboard navigation, reading per-frame input from
 * GalnefenInput in Update. Toggles are sorted by world position into sortedToggles, or linked to
 * their nearest neighbours in gridMap, and selectedIndex walks that order. Static dictionaries
 * keyed by navScheme hold at most one focused group per scheme, plus pending groups ranked by
 * priority; a pending group takes focus when an intent button is pressed while nothing is focused.
 * At list ends, on explicit targets or on perpendicular input, focus passes to neighbouring
 * groups, skipping disabled or empty ones. The sorted list is cleared on Awake and OnEnable and
 * rebuilt lazily.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using System.Linq;
using UnityEngine.EventSystems;
using Toggle = UnityEngine.UI.Toggle;

namespace Galnefen
{
    /// <summary>
    /// Extends Unity's ToggleGroup, so toggles still register themselves through Toggle.group into
    /// the inherited m_Toggles list. Every navigation step here works on sortedToggles, a
    /// position-sorted copy of that list made by BuildSortedToggleList, so changes to membership
    /// are not seen until that method runs again.
    /// </summary>
    public class ToggleButtonGroup : ToggleGroup
    {
        /*
         * 
         * A replacement for Toggle Groups, designed to be Horizontal/Vertical/Grid agnostic, and support navigation out of the group.
         *
         */

        #region Inspector Variables
        [Header("Input")] 
        public Axis axis = Axis.Horizontal;
        /// <summary>
        /// Neighbouring groups for each direction. They are read when input leaves the ends of the
        /// list, runs perpendicular to a Horizontal or Vertical axis, or finds no grid neighbour. A
        /// null entry means there is no group to move to, but the matching onNavigateAway event
        /// still fires.
        /// </summary>
        public ToggleButtonGroupNavigation groupNavigation;
        
        [Header("Behavior")]
        [Tooltip("ToggleOnConfirm: Toggles change state when they are clicked.\nToggleOnSelect: Toggles change state when they are navigated to.")]
        public ToggleBehavior toggleBehavior = ToggleBehavior.ToggleOnConfirm;
        /// <summary>
        /// When true, Focus turns every toggle off through the inherited SetAllTogglesOff before
        /// the new selection is made.
        /// </summary>
        public bool onGainFocusTurnOffAll = false;
        /// <summary>
        /// Update calls Focus once per enable while the group is unfocused. hasAutoFocused is set
        /// even if Focus logs and returns because another group holds the scheme, so the attempt is
        /// not repeated until OnEnable clears the flag.
        /// </summary>
        public bool autoFocus;
        /// <summary>
        /// Used by Focus when no toggle is passed, but only while it is active and enabled.
        /// Otherwise Focus steps to the first valid toggle at or after the remembered index.
        /// </summary>
        public Toggle defaultSelection;
        /// <summary>
        /// Key into the static focus and pending-focus dictionaries, and the scheme passed to every
        /// GalnefenInput query. Groups with different schemes can therefore each hold focus at the
        /// same time.
        /// </summary>
        public string navScheme = "Default";
        /// <summary>
        /// Read by GetNextToggleIndex. When true, a press past either end continues from the other
        /// end, while a held repeat stops there; when false, the selection stays where it is. In
        /// Horizontal and Vertical mode, a neighbouring group set in groupNavigation takes the move
        /// before wrapping is considered.
        /// </summary>
        public bool wrapSelection = true;
        /// <summary>
        /// Lets the cancel button make the group lose focus and fire onCancel; when false, cancel
        /// input is ignored while the group is focused.
        /// </summary>
        public bool canManuallyLoseFocus = true;
        /// <summary>
        /// When true, confirm ends focus after onConfirm runs. When false, the group stays focused
        /// and the selected toggle, if it is a ToggleButton, gets ForceSelectAnimation.
        /// </summary>
        public bool onConfirmLoseFocus = true;
        /// <summary>
        /// Applied on every LoseFocus call, including the one from OnDisable, even when this group
        /// did not hold focus.
        /// </summary>
        public bool onLoseFocusTurnOffAll = true;
        /// <summary>
        /// When true, LoseFocus sets selectedIndex to 0. The next Focus without a toggle or default
        /// then starts its search at the first sorted toggle instead of the previous selection.
        /// </summary>
        public bool onLoseFocusResetIndex = true;
        /// <summary>
        /// True means the next Update returns at once. It starts true, so the first Update after
        /// the object is created is skipped, and Focus sets it again each time the group gains
        /// focus. BuildSortedToggleList (when given no layout transform) and BuildGridMap log a
        /// warning if they run while it is still set.
        /// </summary>
        private bool firstFrame = true;
        #endregion

        #region Variables
        // state
        private bool hasStarted = false;
        /// <summary>
        /// Guards autoFocus so that Update tries Focus only once; OnEnable resets it.
        /// </summary>
        private bool hasAutoFocused = false;
        
        // input based
        private bool isDirty = true;
        
        //--Data
        public System.Action onGainFocus;
        /// <summary>
        /// Fired only when a focused group actually loses focus, after the static slot is cleared,
        /// so handlers already see isFocused as false.
        /// </summary>
        public System.Action onLoseFocus;
        /// <summary>
        /// Fired by every successful SelectToggle, including one that reselects the toggle already
        /// selected.
        /// </summary>
        public System.Action onChangeToggle;
        /// <summary>
        /// Fired when confirm is pressed while the group is focused. It runs after ToggleOnConfirm
        /// has set the toggle on and before onConfirmLoseFocus is applied.
        /// </summary>
        public System.Action onConfirm;
        /// <summary>
        /// Fired after LoseFocus has already run, so a handler can focus another group without
        /// Focus rejecting it.
        /// </summary>
        public System.Action onCancel;
        /// <summary>
        /// The four navigate-away events fire whenever input in that direction leaves the group,
        /// whether or not groupNavigation names a target. In Horizontal and Vertical mode they fire
        /// for input perpendicular to the axis, and in Grid mode when no valid neighbour exists.
        /// Moving past the ends along the axis does not fire them.
        /// </summary>
        public System.Action onNavigateAwayUp;
        public System.Action onNavigateAwayDown;
        public System.Action onNavigateAwayLeft;
        public System.Action onNavigateAwayRight;
        //--

        // sorted toggles
        public List<Toggle> sortedToggles { get; private set; }
        /// <summary>
        /// Index into sortedToggles. It is kept while the group is unfocused (unless
        /// onLoseFocusResetIndex is set) and can point out of range, which is why selectedToggle
        /// checks the bounds.
        /// </summary>
        public int selectedIndex { get; private set; }

        // grid map
        public List<NavigationMap> gridMap = new List<NavigationMap>();

        // focus management
        private static Dictionary<string, ToggleButtonGroup> focusedGroup { get; set;}
        /// <summary>
        /// Per scheme, the lowest pending priority that GetPendingFocusGroup will return. A missing
        /// entry is read as Int32.MinValue, so every priority qualifies.
        /// </summary>
        private static Dictionary<string, int> minimumFocusPriority { get; set;}
        /// <summary>
        /// Per scheme, a map from priority to pending group. Each priority holds one group, and the
        /// highest key wins.
        /// </summary>
        private static Dictionary<string, Dictionary<int, ToggleButtonGroup>> pendingFocusGroups { get; set;}

        // helper fields
        private static StringBuilder logStringBuilder = new StringBuilder();
        /// <summary>
        /// Caps the loops that follow explicit navigation targets, groupNavigation chains and the
        /// next-valid-index search. Each of these could otherwise cycle forever on a circular setup
        /// or on a list with no valid toggle.
        /// </summary>
        private static int infiniteLoopMaximum = 50; // used for catching stack overflow exceptions

        // cached tilemap optimization
        private Toggle leftmostGridToggle;
        /// <summary>
        /// These outermost active toggles are set by BuildGridMap from toggle centres.
        /// Focus(MoveDirection) uses them in Grid mode to enter at the edge facing the direction of
        /// travel. They are null until a grid map is built, or when no toggle is active.
        /// </summary>
        private Toggle rightmostGridToggle;
        private Toggle upmostGridToggle;
        private Toggle downmostGridToggle;
        #endregion

        #region Getters
        // while focused, these tell you about the toggle that is currently selected
        // (returns null if we aren't focused)
        public bool isFocused => GetFocusedGroup(navScheme) == this;
        /// <summary>
        /// Null whenever this group is not the focused group for its scheme, or when selectedIndex
        /// lies outside sortedToggles. SelectToggle relies on this to reject a selection on an
        /// unfocused group.
        /// </summary>
        public Toggle selectedToggle => isFocused && selectedIndex >= 0 && selectedIndex < sortedToggles.Count ? sortedToggles[selectedIndex] : null;
        /// <summary>
        /// Null when the selected toggle is not a ToggleButton, as well as in every case where
        /// selectedToggle is null.
        /// </summary>
        public ToggleButton selectedToggleButton => sortedToggles != null ? selectedToggle as ToggleButton : null;

        // returns true if any of our sorted toggles can currently be navigated to
        public bool anyOptionsAvailable => sortedToggles?.Any(IsValidToggle) ?? false;
        #endregion
        
        #region Monobehaviour

        protected override void Awake()
        {
            // unity callback
            base.Awake();
            // A null list makes anyOptionsAvailable false and makes Focus and BuildGridMap build
            // the list on demand.
            sortedToggles = null;
        }

        protected override void OnEnable()
        {
            // make sure if we are re-enabled, we auto focus next time
            base.OnEnable();
            hasAutoFocused = false;
            // Toggles may have moved or changed while the group was disabled, so the list is
            // dropped. It is rebuilt the next time Focus, MarkDirty or a neighbouring group's
            // option check needs it.
            sortedToggles = null;
        }

        protected override void OnDisable()
        {
            // this is important for ensuring we don't end up with stale focus on destroyed/disable objects
            base.OnDisable();
            if (Application.isPlaying)
            {
                // Runs only in play mode. If this group held focus, the scheme slot is cleared.
                // Either way, toggles are turned off and the index is reset according to the
                // onLoseFocus flags, and an EventSystem selection inside this group is dropped.
                LoseFocus(true);
            }
        }

        /// <summary>
        /// Runs the group's per-frame handling in a fixed order. It skips one frame after the group
        /// gains focus and rebuilds the sorted list if it is marked dirty. Then it either tries to
        /// take focus (auto focus or pending focus) or, when focused, passes all direction flags to
        /// HandleNavigation.
        /// </summary>
        private void Update()
        {
            
            // sometimes other logic drops into a group and expects to see it focused right away
            // to get around this problem, we skip permanently the first frame after focusing on it
            if (firstFrame)
            {
                // Returning here also delays the dirty rebuild by a frame, so anything reading
                // sortedToggles right after Focus still sees the list that existed at Focus time.
                firstFrame = false;
                return;
            }
            
            // if the button list changed, rebuild the sortedButton list
            if (isDirty)
            {
                // isDirty starts true, so the first frame that gets past the skip always builds
                // the list.
                BuildSortedToggleList();
                isDirty = false;
            }
            
            if (!isFocused)
            {
                if (autoFocus && !hasAutoFocused)
                {
                    // this group has auto focus, so it should immediately dump its option to pick up focus right away
                    Focus();
                    hasAutoFocused = true;
                }
                else
                {
                    // if this group is registered to pick up focus from other things, watch for input so it can start navigation
                    if (GetPendingFocusGroup(navScheme) == this && !IsAnythingFocused(navScheme))
                    {
                        // we detected that we are registered as pending focus, and no one else picked us up yet
                        // check for some valid input that should take us over
                        bool buttonDown = GalnefenInput.I.IsIntentButtonDown(navScheme);
                        // A pending group reacts only when it is the highest eligible pending
                        // group and no group in the scheme is focused. The intent button is what
                        // lets it claim focus.
                        if (buttonDown)
                        {
                            // ok we're trained and ready,  if we don't have a selected button, sorted the list again
                            // sometimes groups are disabled and we can't detect if navigation options are available
                            if (!anyOptionsAvailable)
                            {
                                // The list can be empty or stale if it was built while toggles
                                // were inactive, or null after OnEnable, so it is rebuilt once
                                // before the group gives up.
                                BuildSortedToggleList();
                            }

                            if (anyOptionsAvailable)
                            {
                                Focus();
                            }
                            else
                            {
                                Debug.LogWarning($"Trying to focus on pending group '{name}', but it has no options available", this);
                            }
                        }
                        
                    }
                }

                // don't do anything else when it isn't focused
                return;
            }
            
            
            // first handle navigation
            HandleNavigation(GalnefenInput.I.IsUpButtonDown(navScheme),
                GalnefenInput.I.IsUpButtonRepeating(navScheme),
                GalnefenInput.I.IsDownButtonDown(navScheme),
                GalnefenInput.I.IsDownButtonRepeating(navScheme),
                GalnefenInput.I.IsLeftButtonDown(navScheme),
                GalnefenInput.I.IsLeftButtonRepeating(navScheme),
                GalnefenInput.I.IsRightButtonDown(navScheme),
                GalnefenInput.I.IsRightButtonRepeating(navScheme));
        }

        /// <summary>
        /// Applies one frame of navigation to the focused group. Explicit Selectable navigation on
        /// the selected toggle is tried first; if it moves focus, axis and grid input are skipped.
        /// Otherwise Horizontal and Vertical step the index or hand off to a neighbouring group,
        /// and Grid uses the grid map. Confirm and cancel are then read from live input. The
        /// Repeating flags drive explicit, perpendicular and grid moves; along the axis, a Down
        /// flag also steps. It reads selectedToggle, so it must run only while the group is
        /// focused.
        /// </summary>
        private void HandleNavigation(
            bool isUpDown = false, bool isUpRepeating = false, bool isDownDown = false, bool isDownRepeating = false,
            bool isLeftDown = false, bool isLeftRepeating = false, bool isRightDown = false, bool isRightRepeating = false)
        {
            
            // Set once an explicit target has taken focus, so the same input is not also applied
            // along the axis.
            bool skipInput = false;
            
            // start by checking if the current selection has explicit navigation options and use that if it exists
            // This is for special cases, like manually setting the main menu, so you can "jump" to a navigation like
            // exit or settings. 
            if (selectedToggle.navigation.mode == Navigation.Mode.Explicit)
            {
                // Follows the toggle's explicit target in the input direction. A target must be a
                // Toggle whose group is a ToggleButtonGroup. When that target or its group cannot
                // take focus, the search continues from the target's own explicit target in the
                // same direction, for at most infiniteLoopMaximum + 1 hops. With no direction flag
                // set, the first lookup returns null and nothing happens here.
                int iterations = 0;
                var nextNavigation = GetNavigationSelectableFromInput(selectedToggle, isUpRepeating, isDownRepeating, isLeftRepeating, isRightRepeating);
                
                while (nextNavigation != null && iterations <= infiniteLoopMaximum)
                {
                    // validate the nav target is a Toggle
                    var toggle = nextNavigation as Toggle;
                    if (toggle != null)
                    {
                        // validate the nav target is in a ToggleButtonGroup
                        var group = toggle.group as ToggleButtonGroup;
                        if (group != null)
                        {
                            // the toggle is on an ToggleButtonGroup, try to navigate to it
                            
                            // validate that it actually has valid options and if not rebuild the list first
                            if (!group.anyOptionsAvailable)
                            {
                                // The target group may not have built its list yet, for example
                                // after OnEnable cleared it, so it gets one rebuild before being
                                // judged.
                                group.BuildSortedToggleList();
                            }

                            // validate that we can actually navigate to that toggle (exist on the frame) and if we can't
                            // keep going on the navigation chain until we find a valid target
                            var isToggleButtonActive = toggle.gameObject.activeInHierarchy;
                            var isToggleButtonGroupActive = group.gameObject.activeInHierarchy;
                            
                            // By operator precedence, this reads: the group has options, and
                            // either the target is in this group and its own object is active, or
                            // it is in another group whose object is active. An inactive toggle in
                            // an active other group still counts; that group is then focused
                            // without a specific toggle.
                            if (group.anyOptionsAvailable && (group == this && (isToggleButtonActive) || (group != this && isToggleButtonGroupActive)))
                            {
                                // we have a valid target to explicitly nav to, so lose focus and then focus
                                // The exception to this rule is the self group, we don't lost focus on that since it would instantly gain focus anyway
                                if (group != this)
                                {
                                    // Focus refuses while another group holds the scheme, so this
                                    // group must release it first. For the same group that step is
                                    // skipped, and Focus only changes the selection.
                                    LoseFocus(true);
                                }
                                // Passing null lets the target group fall back to its
                                // defaultSelection or to its next valid index.
                                group.Focus(toggle.gameObject.activeInHierarchy ? toggle : null);
                                
                                // don't perform regular nav input
                                skipInput = true;
                                break; //---found target, end navigation loop
                            }
                            else
                            {
                                // keep going on the navigation loop
                                nextNavigation = GetNavigationSelectableFromInput(toggle, isUpRepeating, isDownRepeating, isLeftRepeating, isRightRepeating);
                                iterations++;
                            }
                        }
                        else
                        {
                            // mis-configured navigation: explicit target toggle is not on an valid group
                            Debug.LogWarning($"Trying to navigate to {nextNavigation}, but it has no valid ToggleButtonGroup.", nextNavigation);
                            // A misconfigured target ends the whole call, so confirm and cancel
                            // input is not checked this frame either.
                            return;
                        }
                    }
                    else
                    {
                        Debug.LogWarning($"Navigation target on {selectedToggle.name} is not a Toggle!", selectedToggle);
                        return;
                    }
                }
                
                // Logs when the hop count reached infiniteLoopMaximum, which points to a circular
                // or very long chain of explicit targets.
                if (iterations >= infiniteLoopMaximum)
                {
                    Debug.LogWarning($"ToggleButtonGroup '{name}' stuck in infinite loop while trying to navigate to an explicit target! (Maybe {nextNavigation.name})", this);
                }
            }
            
            if (!skipInput)
            {
                switch (axis)
                {
                    case Axis.Horizontal:
                    case Axis.Vertical:
                        
                        // Set when perpendicular input moved focus to another group. It stops the
                        // repeating flag from also stepping the index along the axis in the same
                        // call; a Down flag along the axis is not blocked.
                        var repeatTriggeredNav = false;
                        
                        // translate horizontal and vertical to left/right or up/down
                        var negativeDirDown = axis == Axis.Horizontal ? isRightDown : isDownDown;
                        // Right or down maps to index +1, and left or up to -1. This matches the
                        // sort: Horizontal ascends in x, and Vertical puts the highest toggle at
                        // index 0.
                        var negativeDirRepeat = axis == Axis.Horizontal ? isRightRepeating : isDownRepeating;
                        var positiveDirDown = axis == Axis.Horizontal ? isLeftDown : isUpDown;
                        var positiveDirRepeat = axis == Axis.Horizontal ? isLeftRepeating : isUpRepeating;

                        // input perpendicular to the axis navigates away from the group
                        if (axis == Axis.Horizontal)
                        {
                            if (isUpRepeating)
                            {
                                // NavigateToGroup is given the first usable group along the
                                // selectOnUp chain, skipping inactive or empty ones. If that chain
                                // ends in null, it logs a warning and focus stays here.
                                if (groupNavigation.selectOnUp != null)
                                {
                                    NavigateToGroup(GetNavigationGroupByDirection(groupNavigation.selectOnUp, MoveDirection.Up), MoveDirection.Up);
                                }
                                    
                                // fire the event
                                onNavigateAwayUp?.Invoke();

                                repeatTriggeredNav = !isFocused; // navigated to another group, don't change index again until focus is regained
                            }
                            else if (isDownRepeating)
                            {
                                if (groupNavigation.selectOnDown != null)
                                {
                                    NavigateToGroup(GetNavigationGroupByDirection(groupNavigation.selectOnDown, MoveDirection.Down), MoveDirection.Down);
                                }
                                
                                // fire the event
                                onNavigateAwayDown?.Invoke();

                                repeatTriggeredNav = !isFocused; // navigated to another group, don't change index again until focus is regained
                            }
                        }
                        else
                        {
                            if (isLeftRepeating)
                            {
                                if (groupNavigation.selectOnLeft != null)
                                {
                                    NavigateToGroup(GetNavigationGroupByDirection(groupNavigation.selectOnLeft, MoveDirection.Left), MoveDirection.Left);
                                }
                                
                                // fire the event
                                onNavigateAwayLeft?.Invoke();

                                repeatTriggeredNav = !isFocused; // navigated to another group, don't change index again until focus is regained
                            }
                            else if (isRightRepeating)
                            {
                                if (groupNavigation.selectOnRight != null)
                                {
                                    NavigateToGroup(GetNavigationGroupByDirection(groupNavigation.selectOnRight, MoveDirection.Right), MoveDirection.Right);
                                }
                                
                                // fire the event
                                onNavigateAwayRight?.Invoke();

                                repeatTriggeredNav = !isFocused; // navigated to another group, don't change index again until focus is regained
                            }
                        }

                        if (negativeDirDown || (negativeDirRepeat && !repeatTriggeredNav))
                        {
                            // The next index is computed from the current selection before the
                            // hand-off check. Example: four toggles, index 3, down pressed,
                            // wrapSelection on, so newIndex is 0. If groupNavigation.selectOnDown
                            // leads to a usable group, focus moves there and newIndex is
                            // discarded; otherwise SelectToggle(0) runs.
                            var newIndex = GetNextToggleIndex(1, negativeDirDown);

                            // The hand-off only looks at selectedIndex + 1, not at whether a valid
                            // toggle lies beyond it. At index 2 of 4 with toggle 3 inactive, no
                            // hand-off happens: the step wraps to a valid toggle at the start, or
                            // stays put when wrapping is off.
                            if (!HandleGroupNavigationInput(1))
                            {
                                // check if group navigation changed the state of this focused group
                                // if it is no longer focused, do not attempt to navigate within the group. 
                                if (newIndex != selectedIndex)
                                {
                                    // handle local navigation
                                    SelectToggle(newIndex);
                                }
                            }
                        }
                        else if (positiveDirDown || (positiveDirRepeat && !repeatTriggeredNav))
                        {
                            // Mirror of the forward case. At index 0 with up (or left for
                            // Horizontal) pressed, a usable selectOnUp or selectOnLeft group takes
                            // focus; otherwise the index wraps to the last valid toggle or stays
                            // where it is.
                            var newIndex = GetNextToggleIndex(-1, positiveDirDown);
                            
                            if (!HandleGroupNavigationInput(-1))
                            {
                                // check if group navigation changed the state of this focused group
                                // if it is no longer focused, do not attempt to navigate within the group. 
                                if (newIndex != selectedIndex)
                                {
                                    // handle local navigation
                                    SelectToggle(newIndex);
                                }
                            }
                        }
                        break;
                    
                    
                    
                    case Axis.Grid:
                        // Grid mode skips the axis-level perpendicular logic; HandleGridInput
                        // resolves every direction through gridMap.
                        HandleGridInput(isUpDown, isUpRepeating, isDownDown, isDownRepeating, isLeftDown, isLeftRepeating, isRightDown, isRightRepeating);
                        break;
                
                }
            }
            
            // handle confirm and cancel interactions
            if (GalnefenInput.I.IsConfirmButtonDown(navScheme))
            {
                // Only ToggleOnConfirm changes state on confirm; with ToggleOnSelect, the toggle
                // was already turned on when it was selected.
                if (toggleBehavior == ToggleBehavior.ToggleOnConfirm)
                {
                    // A non-interactable toggle can still be confirmed, firing onConfirm and
                    // possibly losing focus, but its state is left alone.
                    if (selectedToggle.interactable)
                    {
                        selectedToggle.isOn = true;
                    }
                }

                onConfirm?.Invoke();
                
                // lose focus on confirm if set to
                if (onConfirmLoseFocus)
                {
                    LoseFocus();
                }
                else
                {
                    (selectedToggle as ToggleButton)?.ForceSelectAnimation();
                }
            }
            else if (canManuallyLoseFocus && GalnefenInput.I.IsCancelButtonDown(navScheme))
            {
                LoseFocus();
                onCancel?.Invoke();
            }
        }
        #endregion

        /// <summary>
        /// Maps the first set flag, in the order up, down, left, right, to the matching field of
        /// the toggle's Unity navigation struct. With no flag set it returns null, which ends the
        /// explicit-navigation loop before it starts.
        /// </summary>
        private Selectable GetNavigationSelectableFromInput(Toggle toggle, bool up, bool down, bool left, bool right)
        {
            if (up)
            {
                return toggle.navigation.selectOnUp;
            }
            else if (down)
            {
                return toggle.navigation.selectOnDown;
            }
            else if (left)
            {
                return toggle.navigation.selectOnLeft;
            }
            else if (right)
            {
                return toggle.navigation.selectOnRight;
            }

            return null;
        }

        /// <summary>
        /// Starting from target, walks the same direction through each group's own groupNavigation
        /// while the current group should be skipped. It returns the first usable group, or null
        /// when the chain ends. Example: A's selectOnRight is B, B is disabled, and B's
        /// selectOnRight is C, so C is returned. After infiniteLoopMaximum hops it logs and returns
        /// whatever group it reached, usable or not.
        /// </summary>
        private ToggleButtonGroup GetNavigationGroupByDirection(ToggleButtonGroup target, MoveDirection direction)
        {
            // in this case, follow navigation until we find a list with valid options
            // this handles cases where groups might have been disabled, so we skip over them and get to the next group
            // that has valid options so clicking a nav button always goes to a group with active options
            
            int iterations = 0;
            while (target != null && ShouldSkipTargetGroup(target) && iterations < infiniteLoopMaximum)
            {
                iterations++;
                switch (direction)
                {
                    case MoveDirection.Down:
                        target = target.groupNavigation.selectOnDown;
                        break;
                    case MoveDirection.Left:
                        target = target.groupNavigation.selectOnLeft;
                        break;
                    case MoveDirection.Up:
                        target = target.groupNavigation.selectOnUp;
                        break;
                    case MoveDirection.Right:
                        target = target.groupNavigation.selectOnRight;
                        break;
                }
            }
            
            if (iterations >= infiniteLoopMaximum)
            {
                Debug.LogWarning($"ToggleButtonGroup '{name}' stuck in infinite loop while navigating {direction}!", this);
            }
            
            return target;

            // check if we should continue navigation through the target group
            // so:
            //      - the group is inactive
            //      - the group has no valid options available
            bool ShouldSkipTargetGroup(ToggleButtonGroup tbGroup)
            {
                // isActiveAndEnabled covers both a disabled component and an inactive GameObject.
                if (!tbGroup.isActiveAndEnabled)
                {
                    // skip inactive groups
                    return true;
                }
                
                // A null or stale list reads as having no options, for example right after
                // OnEnable, so the group gets one rebuild before being skipped. That rebuild logs
                // a warning if the group has not yet passed its first frame.
                if (!tbGroup.anyOptionsAvailable)
                {
                    // if we haven't built the group's toggle list, try to build it first before deciding to skip
                    tbGroup.BuildSortedToggleList();
                    
                    if (!tbGroup.anyOptionsAvailable)
                    {
                        // skip groups with no valid toggles navigation target
                        return true;
                    }
                }                
                
                return false;
            }
        }
        
        #region List Helpers
        // this method allows you to manually refresh the list of buttons and sorts them into an order based on their axis
        // doing this every time the button list is updated would be a lot of duplicated work, so it's left to whatever
        // changes the list to intiitate the rebuild.
        public void BuildSortedToggleList(RectTransform forceRebuildOnTransform = null)
        {
            // Warn if list is being build this early, we don't expect to need to so it's probably a mistake somewhere
            if (firstFrame && forceRebuildOnTransform == null)
            {
                Debug.LogWarning($"ToggleButtonGroup: Trying to build toggle list on {name} before the first frame! This is dangerous.", this);
            }

            // Forcing the layout first makes positions current when the list is built straight
            // after toggles were added or moved in the same frame. Passing a transform also
            // suppresses the first-frame warning above.
            if (forceRebuildOnTransform != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(forceRebuildOnTransform);
            }
            
            // Read from the old list before it is replaced. It is non-null only while the group is
            // focused, so only a focused group keeps its selection across a resort.
            var currentSelectedToggle = selectedToggle;
            // Copies the inherited m_Toggles, the toggles currently registered with this
            // ToggleGroup, so sorting never reorders the base class's own list.
            sortedToggles = new List<Toggle>(m_Toggles);
            
            switch (axis)
            {
                case Axis.Horizontal:
                    // List.Sort is not stable, so toggles sharing an x position can end up in
                    // either order.
                    sortedToggles.Sort((a, b) => a.transform.position.x.CompareTo(b.transform.position.x));
                    break;
                
                case Axis.Vertical:
                    // flip the comparison so toggles display from top -> bottom
                    sortedToggles.Sort((a, b) => b.transform.position.y.CompareTo(a.transform.position.y));
                    break;
                
                case Axis.Grid:
                    // sort in the same space as vertical
                    sortedToggles.Sort((a, b) => b.transform.position.y.CompareTo(a.transform.position.y));
                    // Grid uses the same top-to-bottom order as Vertical, but neighbours come from
                    // the map. The order only decides where Focus's forward search for a valid
                    // toggle starts.
                    BuildGridMap();
                    break;
            }
            
            // preserve the current index if we are currently focused
            if (currentSelectedToggle != null)
            {
                // IndexOf gives -1 when the selected toggle has left the group, which makes
                // selectedToggle null from then on. When the group is unfocused, the old number is
                // kept as is and may now name a different toggle.
                selectedIndex = sortedToggles.IndexOf(currentSelectedToggle);
            }
        }
        #endregion

        #region Focus Management
        
        /// <summary>
        /// Makes this group the focused group for its scheme and selects onToggle, or the default
        /// or next valid toggle when onToggle is null. If the group is already focused, it only
        /// reselects a given toggle. It refuses when another group in the scheme holds focus or
        /// when no toggle is valid, so callers such as NavigateToGroup release the current group
        /// first.
        /// </summary>
        public void Focus(Toggle onToggle = null)
        {
            // check that nothing is focused
            if (!isFocused && GetFocusedGroup(navScheme) != null)
            {
                Debug.LogWarning($"ToggleButtonGroup: Trying to focus on {name}, but {GetFocusedGroup(navScheme)} is already selected", this);
                return;
            }

            if (sortedToggles == null)
            {
                // The list is built here only when it is null; a stale non-null list is used as it
                // is.
                BuildSortedToggleList();
            }
            
            if (!anyOptionsAvailable)
            {
                Debug.LogWarning($"ToggleButtonGroup: {name} has no valid options!", this);
                return;
            }

            if (!isFocused)
            {
                // we aren't focused and no one is focused, so we should become the focused group
                
                // perform focus
                SetFocusedGroup(this);
                // Makes this group's next Update return at once, so the press that handed focus
                // here this frame is not also handled by this group as navigation or confirm.
                firstFrame = true;
                // Fires after SetFocusedGroup, so handlers already see isFocused as true.
                onGainFocus?.Invoke();
                Log($"ToggleButtonGroup: {name} Gains Focus");
                
                if (onGainFocusTurnOffAll)
                {
                    SetAllTogglesOff(true);
                }

                // select the new toggle
                if (onToggle == null)
                {
                    // A default that is inactive or disabled is ignored rather than selected.
                    if (defaultSelection != null && defaultSelection.isActiveAndEnabled)
                    {
                        // if we have a default, always use the default
                        SelectToggle(defaultSelection);
                    }
                    else
                    {
                        // fix for cases where the last button in a list is currently selected
                        // and it is made non interactable, inactive, or no longer available.
                        // this forces the list to be rebuilt and attempt to grab a new index
                        // that is still available but maintains the previous selected button
                        selectedIndex--;
                        // Decrementing first makes the forward search start at the old index
                        // itself. Index 2 becomes 1, and GetNextToggleIndex(1) checks 2 first. It
                        // keeps 2 if it is still valid; otherwise it moves on to the next valid
                        // toggle, wrapping if wrapSelection allows.
                        selectedIndex = GetNextToggleIndex(1);
                        SelectToggle(selectedIndex);
                    }
                }
                else
                {
                    // A toggle that is not in sortedToggles only logs a warning; the group stays
                    // focused with its previous index.
                    SelectToggle(onToggle);
                }
            }
            else
            {
                // the group that we want to select is already active, so we don't need to do any work
                if (onToggle != null)
                {
                    SelectToggle(onToggle);
                }
            }
        }

        /// <summary>
        /// Enters the group from a neighbour. fromDirection is the direction of travel, so moving
        /// Left enters a horizontal list at its last (rightmost) toggle, and moving Up enters a
        /// vertical list at its last (bottom) toggle. The other directions fall back to
        /// Focus(null). It indexes sortedToggles directly, so the list must exist and be non-empty,
        /// which NavigateToGroup ensures through anyOptionsAvailable.
        /// </summary>
        public void Focus(MoveDirection fromDirection)
        {
            switch (axis)
            {
                // when focusing, we go in the opposite direction that you're coming from
                // so we would expect to "come in from the right" when focusing
                
                case Axis.Horizontal:
                    switch (fromDirection)
                    {
                        case MoveDirection.Left:    // from the right -> left side
                            // This toggle is selected even if it is inactive or non-interactable;
                            // there is no search past it.
                            Focus(sortedToggles[sortedToggles.Count - 1]);
                            break;
                        
                        case MoveDirection.Right:   // from the left -> right side
                        case MoveDirection.Up:      // (using vertical)
                        case MoveDirection.Down:    // (using vertical)
                            // Entering across the axis, or from its start, uses the default
                            // selection or the remembered index.
                            Focus((Toggle)null); 
                            break;
                    }
                    break;
                
                case Axis.Vertical:
                    switch (fromDirection)
                    {
                        case MoveDirection.Left:    // from the right -> left side (using horizontal)
                        case MoveDirection.Right:   // from the left -> right side (using horizontal)
                        case MoveDirection.Down:    // from the top -> bottom
                            Focus((Toggle)null);
                            break;
                        
                        case MoveDirection.Up:   // from the bottom -> top
                            Focus(sortedToggles[sortedToggles.Count - 1]);
                            break;
                    }
                    break;
                
                case Axis.Grid:
                    switch (fromDirection)
                    {
                        case MoveDirection.Left:    // from the right -> left side
                            // The cached extremes are null if the map was never built or no toggle
                            // was active, and then this behaves like Focus(null).
                            Focus(rightmostGridToggle);
                            break;
                        
                        case MoveDirection.Right:   // from the left -> right side
                            Focus(leftmostGridToggle);
                            break;
                        
                        case MoveDirection.Down:    // from the top -> bottom
                            Focus(upmostGridToggle);
                            break;
                        
                        case MoveDirection.Up:   // from the bottom -> top
                            Focus(downmostGridToggle);
                            break;
                    }
                    break;
                
            }
        }

        // useful if you want to keep something on the screen but stop it from getting input
        public void LoseFocus(bool fireEvent = true)
        {
            // Turning toggles off and resetting the index happen even when this group is not
            // focused, which is what OnDisable relies on.
            if (onLoseFocusTurnOffAll)
            {
                SetAllTogglesOff(true);
            }

            if (onLoseFocusResetIndex)
            {
                ResetIndex();
            }

            // prevent the selected toggle from being active while another group has focus
            if (EventSystem.current != null && sortedToggles != null)
            {
                var eventSystem = EventSystem.current.GetComponent<EventSystem>();
                var focusedToggle = eventSystem.currentSelectedGameObject != null ? eventSystem.currentSelectedGameObject.GetComponent<Selectable>() as Toggle : null;
                // Only a selection that belongs to this group is cleared, so a toggle that another
                // group has selected keeps its EventSystem selection.
                if (focusedToggle != null && sortedToggles.Contains(focusedToggle))
                {
                    eventSystem.SetSelectedGameObject(null);
                }
            }
            
            // Only the focused group clears the scheme slot. Calling this on an unfocused group
            // therefore never unfocuses another group, and onLoseFocus fires only on a real
            // transition.
            if (isFocused)
            {
                ClearFocusedGroup(navScheme);
                onLoseFocus?.Invoke();
                Log($"ToggleButtonGroup: {name} Lost Focus");
            }
        }

        /// <summary>
        /// With index 0, Focus's forward search (which steps from selectedIndex - 1) begins at the
        /// first sorted toggle.
        /// </summary>
        public void ResetIndex()
        {
            selectedIndex = 0;
        }

        /// <summary>
        /// Only one group per scheme can hold focus, so releasing it leaves the scheme with nothing
        /// focused. Pending groups can then pick up focus on their next intent press.
        /// </summary>
        public static void LoseFocusAll(string navScheme = "Default")
        {
            var focusedGroup = GetFocusedGroup(navScheme);
            if (focusedGroup != null)
            {
                focusedGroup.LoseFocus();
            }
        }

        /// <summary>
        /// Moves focus from this group to another, entering it from direction. A null target only
        /// logs. A target with no valid toggles after one rebuild is ignored, and this group keeps
        /// focus. Otherwise this group loses focus first, because Focus refuses while another group
        /// holds the scheme.
        /// </summary>
        protected void NavigateToGroup(ToggleButtonGroup toggleButtonGroup, MoveDirection direction)
        {
            if (toggleButtonGroup == null)
            {
                Debug.LogWarning($"ToggleButtonGroup: Attempted to navigate to null toggle button group from '{name}'");
                return;
            }

            if (!toggleButtonGroup.anyOptionsAvailable)
            {
                // if this group is stale and doesn't have any valid options, try to rebuild it before navigating
                toggleButtonGroup.BuildSortedToggleList();

                if (!toggleButtonGroup.anyOptionsAvailable)
                {
                    // can't navigate to a list without buttons
                    return;
                }
            }
            
            LoseFocus();
            toggleButtonGroup.Focus(direction);
        }
        #endregion
        
        #region Toggle Navigation Helpers
        /// <summary>
        /// Hands off to the neighbouring group when stepping by dir (1 or -1) would leave the list.
        /// Forward maps to Right in Horizontal mode and Down otherwise; backward maps to Left or
        /// Up. The target is the first usable group along that groupNavigation chain. It returns
        /// true whenever such a group was found. Any other dir, an in-range step or no neighbour
        /// returns false, so the caller moves locally.
        /// </summary>
        private bool HandleGroupNavigationInput(int dir)
        {

            if (selectedIndex + dir < 0 || selectedIndex + dir >= sortedToggles.Count)
            {
                
                // we are out of range for something else in the button group, then let the group handle it
                ToggleButtonGroup target = null;
                MoveDirection moveDirection = MoveDirection.Down;
                if (dir == -1)           // reversed?
                {
                    moveDirection = axis == Axis.Horizontal ? MoveDirection.Left : MoveDirection.Up;
                    target = axis == Axis.Horizontal ? GetNavigationGroupByDirection(groupNavigation.selectOnLeft, moveDirection) : GetNavigationGroupByDirection(groupNavigation.selectOnUp, moveDirection);
                }
                else if (dir == 1)      // forwards?
                {
                    moveDirection = axis == Axis.Horizontal ? MoveDirection.Right : MoveDirection.Down;
                    target = axis == Axis.Horizontal ? GetNavigationGroupByDirection(groupNavigation.selectOnRight, moveDirection) : GetNavigationGroupByDirection(groupNavigation.selectOnDown, moveDirection);
                }
                
                
                if (target != null)
                {
                    NavigateToGroup(target, moveDirection);

                    return true;
                }
                
            }

            return false;
        }

        /// <summary>
        /// Steps from selectedIndex by dir, skipping toggles that are inactive or non-interactable,
        /// and returns the first valid index. Example with five toggles, index 3, dir 1 and toggle
        /// 4 inactive: 4 is skipped, 5 wraps to 0, and 0 is returned if valid. With wrapSelection
        /// or allowWrap off, the call returns 3 and the selection stays. If the walk comes all the
        /// way round, the original index is returned when it is still valid.
        /// </summary>
        private int GetNextToggleIndex(int dir, bool allowWrap = true)
        {
            // A zero step would never move, so it is forced to 1 after a warning.
            if (dir == 0)
            {
                Debug.LogWarning($"ButtonList: Next Button Index Direction cannot be Zero", this);
                // ReSharper disable once RedundantAssignment
                dir = 1;
            }

            var origIndex = selectedIndex;
            var nextIndex = origIndex;

            var iterations = 0;
            do
            {
                nextIndex += dir;
                iterations += 1;
                
                if (dir < 0 && nextIndex < 0)
                {
                    if (wrapSelection && allowWrap)
                    {
                        nextIndex = sortedToggles.Count - 1;
                    }
                    else
                    {
                        // Without wrapping, reaching an end returns the current index clamped into
                        // range, so the caller sees no change and selects nothing.
                        return Mathf.Clamp(selectedIndex, 0, sortedToggles.Count - 1);
                    }
                }
                else if (dir > 0 && nextIndex >= sortedToggles.Count)
                {
                    if (wrapSelection && allowWrap)
                    {
                        nextIndex = 0;
                    }
                    else
                    {
                        return Mathf.Clamp(selectedIndex, 0, sortedToggles.Count - 1);
                    }
                }
            }
            while (!IsValidToggle(sortedToggles[nextIndex]) && iterations <= infiniteLoopMaximum);
            
            // With no valid toggle at all, the loop stops after infiniteLoopMaximum + 1 steps, and
            // the index it reached is returned anyway.
            if (iterations >= infiniteLoopMaximum)
            {
                Debug.LogWarning($"ToggleButtonGroup '{name}' stuck in infinite loop while trying to find next toggle index!", this);
            }
            
            return nextIndex;
        }

        /// <summary>
        /// A toggle counts as a navigation target only when it is interactable and active in the
        /// hierarchy. allowNonInteractable is fixed to false here, so the interactable check always
        /// applies.
        /// </summary>
        private bool IsValidToggle(Toggle toggle)
        {
            bool allowNonInteractable = false;
            var interactable = toggle.interactable || allowNonInteractable;
            var isValid = interactable && toggle.gameObject.activeInHierarchy;
            return isValid;
        }

        private void SelectToggle(Toggle toggle)
        {
            var idx = sortedToggles.IndexOf(toggle);
            if (idx == -1)
            {
                Debug.LogWarning($"ToggleButtonGroup: Trying to select a toggle that is not in {name}");
                return;
            }
            
            SelectToggle(idx);
        }

        /// <summary>
        /// Sets selectedIndex, then checks it through selectedToggle, which is null when the group
        /// is unfocused or the index is out of range. In that case it logs, restores the previous
        /// index and fires nothing. On success it moves the EventSystem selection, sets the toggle
        /// on for ToggleOnSelect, and fires onChangeToggle.
        /// </summary>
        private void SelectToggle(int index)
        {
            var prevIndex = selectedIndex;
            selectedIndex = index;
            
            if (selectedToggle == null)
            {
                if (sortedToggles == null)
                {
                    Debug.LogWarning($"ToggleButtonGroup: Prevented null toggle button at index {index} on '{name}' from being selected (sortedToggles are null)");
                }
                else
                {
                    Debug.LogWarning($"ToggleButtonGroup: Prevented null toggle button at index {index} of {sortedToggles.Count} on '{name}'  from being selected");
                }

                selectedIndex = prevIndex;
                return;
            }
            // Selectable.Select makes this toggle the EventSystem's current selection, which
            // LoseFocus later clears.
            selectedToggle.Select();
            if (toggleBehavior == ToggleBehavior.ToggleOnSelect)
            {
                // Setting isOn on a toggle that belongs to the base ToggleGroup turns the group's
                // other toggles off, so only the highlighted toggle stays on.
                selectedToggle.isOn = true;
            }
            onChangeToggle?.Invoke();
        }

        /// <summary>
        /// The next Update that gets past the first-frame skip rebuilds the list, and the grid map
        /// for Grid. Call this after adding, removing or moving toggles. It does not rebuild right
        /// away; BuildSortedToggleList does that.
        /// </summary>
        public void MarkDirty()
        {
            isDirty = true;
        }
        #endregion
        
        #region Other Navigation Input

        // allow other UI to drive navigation events
        public void NavigateUp(bool canWrap = true)
        {
            // Lets other UI drive one navigation step. canWrap is passed as the pressed-this-frame
            // flag while the repeating flag is always true, so a move is attempted either way.
            // Call only while this group is focused, since HandleNavigation reads selectedToggle;
            // confirm and cancel input for the frame are also checked.
            HandleNavigation(isUpDown: canWrap, isUpRepeating: true);
        }
        
        public void NavigateDown(bool canWrap = true)
        {
            HandleNavigation(isDownDown: canWrap, isDownRepeating: true);
        }
        
        public void NavigateLeft(bool canWrap = true)
        {
            HandleNavigation(isLeftDown: canWrap, isLeftRepeating: true);
        }
        
        public void NavigateRight(bool canWrap = true)
        {
            HandleNavigation(isRightDown: canWrap, isRightRepeating: true);
        }
        #endregion
        
        #region Debugging
        /// <summary>
        /// Writes only when GalnefenInput.I.logDebug is on, using this group as the log context.
        /// </summary>
        public void Log(string text)
        {
            if (GalnefenInput.I.logDebug)
            {
                Debug.Log(text, this);
            }
        }
        #endregion
        
        
        /// <summary>
        /// An unknown scheme reports that nothing is focused.
        /// </summary>
        public static bool IsAnythingFocused(string navScheme = "Default")
        {
            return GetFocusedGroup(navScheme) != null;
        }

        public static bool IsAnythingPendingFocus(string navScheme = "Default")
        {
            return GetPendingFocusGroup(navScheme) != null;
        }

        /// <summary>
        /// True while a group is focused, or while a pending group would currently be returned,
        /// which takes the minimum focus priority into account.
        /// </summary>
        public static bool IsAnythingFocusedOrPending(string navScheme = "Default")
        {
            return IsAnythingFocused(navScheme) || IsAnythingPendingFocus(navScheme);
        }

        /// <summary>
        /// Stores null instead of removing the key; GetFocusedGroup treats a null value and a
        /// missing key the same way.
        /// </summary>
        private static void ClearFocusedGroup(string navScheme)
        {
            if (focusedGroup == null)
                focusedGroup = new Dictionary<string, ToggleButtonGroup>();
            focusedGroup[navScheme] = null;
        }

        /// <summary>
        /// Keyed by the group's own scheme. Focus checks the slot first, so this does not replace
        /// another focused group behind its back.
        /// </summary>
        private static void SetFocusedGroup(ToggleButtonGroup group)
        {
            if (focusedGroup == null)
                focusedGroup = new Dictionary<string, ToggleButtonGroup>();
            focusedGroup[group.navScheme] = group;
        }

        /// <summary>
        /// The static dictionaries are created on first use by each accessor. They are shared by
        /// every group and outlive any single group.
        /// </summary>
        public static ToggleButtonGroup GetFocusedGroup(string navScheme = "Default")
        {
            if (focusedGroup == null)
                focusedGroup = new Dictionary<string, ToggleButtonGroup>();
            if (!focusedGroup.ContainsKey(navScheme))
                return null;
            return focusedGroup[navScheme];
        }

        /// <summary>
        /// Raises or lowers the bar for pending groups in a scheme. With a minimum of 10, a group
        /// registered at 5 is no longer returned by GetPendingFocusGroup, even if it is the only
        /// one.
        /// </summary>
        public static void SetMinimumFocusPriority(int priority, string navScheme = "Default")
        {
            if (minimumFocusPriority == null)
                minimumFocusPriority = new Dictionary<string, int>();
            minimumFocusPriority[navScheme] = priority;
        }

        /// <summary>
        /// Writes Int32.MinValue for a scheme seen for the first time, so later reads find the key.
        /// </summary>
        public static int GetMinimumFocusPriority(string navScheme = "Default")
        {
            if (minimumFocusPriority == null)
                minimumFocusPriority = new Dictionary<string, int>();
            if (!minimumFocusPriority.ContainsKey(navScheme))
                minimumFocusPriority[navScheme] = Int32.MinValue;
            return minimumFocusPriority[navScheme];
        }

        /// <summary>
        /// Stores group as the pending group for priority in its scheme. A different live group
        /// already at that priority is reported as an error and then replaced. Nothing stops the
        /// same group from being stored under several priorities.
        /// </summary>
        public static void RegisterPendingFocus(ToggleButtonGroup group, int priority = 0)
        {
            group.Log($"ToggleButtonGroup: {group.name} registering pending focus at priority {priority}");

            var dictionary = GetPendingFocusDictionary(group.navScheme);
            if (dictionary.ContainsKey(priority) && dictionary[priority] != null && dictionary[priority] != group)
            {
                var otherGroup = pendingFocusGroups[group.navScheme][priority];
                Debug.LogError($"RegisterPendingFocus: Trying to register {group.name} with priority {priority}, but it conflicts with {otherGroup.name}!", otherGroup);
            }
            dictionary[priority] = group;
        }

        /// <summary>
        /// Removes the single entry whose value is this group. Single throws when there is no such
        /// entry or more than one, and the empty catch then leaves the dictionary as it was.
        /// </summary>
        public static void UnregisterPendingFocus(ToggleButtonGroup group)
        {
            try
            {
                group.Log($"ToggleButtonGroup: {group.name} unregistering pending focus");

                var dictionary = GetPendingFocusDictionary(group.navScheme);
                dictionary.Remove(dictionary.Single(e => e.Value == group).Key);
            }
            catch
            {
                // sometimes destroyed objects will try to get removed again, so to protect from errors getting thrown
                // when functions are called on destroyed gameobjects
            }
        }

        public static bool IsRegisteredPendingFocus(ToggleButtonGroup group)
        {
            return GetPendingFocusDictionary(group.navScheme).Any(x => x.Value == group);
        }

        /// <summary>
        /// Returns the pending group with the highest priority key, provided that key is not below
        /// the scheme's minimum. Example: entries {0: A, 5: B} with a minimum of 3 give B. With a
        /// minimum of 6 they give null, since A's lower key cannot pass either.
        /// </summary>
        public static ToggleButtonGroup GetPendingFocusGroup(string navScheme = "Default")
        {
            // find the highest priority registered group
            var dictionary = GetPendingFocusDictionary(navScheme);
            if (dictionary.Count <= 0)
            {
                return null;
            }

            // Linear scan for the largest key; dictionary order plays no part.
            var max = dictionary.First();
            foreach (var kvp in dictionary)
            {
                if (kvp.Key > max.Key)
                {
                    max = kvp;
                }
            }

            var maxGoup = max.Value;
            var maxKey = max.Key;

            // Unity's == makes a destroyed group compare equal to null, so its stale entry is
            // dropped here. Each recursive call removes one entry, so the recursion ends.
            if (maxGoup == null)
            {
                // this pending group object was destroyed before it could unregister
                dictionary.Remove(max.Key);
    
                // but there can still be other valid pending focus groups, so we'll check again
                return GetPendingFocusGroup(navScheme);
            }
            
            if (maxKey < GetMinimumFocusPriority(navScheme))
            {
                return null;
            }
            return maxGoup;
        }

        /// <summary>
        /// Creates the outer and inner dictionaries on demand, so merely querying a scheme adds an
        /// empty entry for it.
        /// </summary>
        private static Dictionary<int, ToggleButtonGroup> GetPendingFocusDictionary(string navScheme)
        {
            if (pendingFocusGroups == null)
                pendingFocusGroups = new Dictionary<string, Dictionary<int, ToggleButtonGroup>>();
            if (!pendingFocusGroups.ContainsKey(navScheme) || pendingFocusGroups[navScheme] == null)
                pendingFocusGroups[navScheme] = new Dictionary<int, ToggleButtonGroup>();
            return pendingFocusGroups[navScheme];
        }

        #region Grid Support

        /// <summary>
        /// Builds one NavigationMap per sorted toggle. For each active toggle it records the
        /// nearest active toggle to the left, right, above and below, plus the four outermost
        /// toggles used to enter the grid. Inactive toggles keep -1 neighbours and are never chosen
        /// as neighbours. Every pair is compared, so cost grows with the square of the toggle
        /// count. didTryRebuild allows a single forced-layout retry when centres overlap.
        /// </summary>
        public void BuildGridMap(bool didTryRebuild = false)
        {
            // Averages the four world corners of the RectTransform, which gives the rect's centre
            // regardless of its pivot. A toggle without a RectTransform falls back to its
            // transform position.
            Vector2 GetCenter(Toggle toggle)
            {
                var rt = toggle.GetComponent<RectTransform>();

                if (rt != null)
                {
                    Vector3[] corners = new Vector3[4];
                    rt.GetWorldCorners(corners);

                    var center = Vector3.zero;
                    foreach (var corner in corners)
                    {
                        center += corner;
                    }

                    center /= corners.Length;

                    return center;
                }
                else
                {
                    return toggle.transform.position;
                }
            }
            
            if (firstFrame)
            {
                Debug.LogWarning($"ToggleButtonGroup: Trying to build grid map on {name} on the first frame! That is not supported yet.", this);
            }

            // if the sorted list doesn't exist yet for some reason, build it
            if (sortedToggles == null)
            {
                // For Grid, BuildSortedToggleList itself calls back into this method, so the map
                // is built in that call and then again by the rest of this one.
                BuildSortedToggleList();
            }
            
            // examine every toggle in the grid and find the closest neighbor for all 4 directions 
            gridMap = new List<NavigationMap>();
            // Entries stay aligned with sortedToggles by index, and HandleGridInput indexes both
            // lists with the same numbers.
            for (var i = 0; i < sortedToggles.Count; i++)
            {
                var navData = new NavigationMap();
                navData.index = i;
                gridMap.Add(navData);
            }
            
            // reset cached values
            var minX = float.MaxValue;
            var maxX = float.MinValue;
            var minY = float.MaxValue;
            var maxY = float.MinValue;
            // The extremes are cleared so that a toggle which has become inactive cannot stay
            // cached as an entry point.
            leftmostGridToggle = null;
            rightmostGridToggle = null;
            upmostGridToggle = null;
            downmostGridToggle = null;
            
            // find the closest neighbor for every active toggle
            for (var k = 0; k < sortedToggles.Count; k++)
            {
                //---only build for active toggles
                if (!sortedToggles[k].gameObject.activeInHierarchy)
                    continue; 
                
                var nav = gridMap[k];
                var originCenter = GetCenter(sortedToggles[k]);

                // cache the outermost toggles in every direction
                if (leftmostGridToggle == null || originCenter.x < minX)
                {
                    // The first active toggle seeds all four extremes. On ties, the earlier toggle
                    // in sorted order keeps the slot, because the comparisons are strict.
                    leftmostGridToggle = sortedToggles[k];
                    minX = originCenter.x;
                }

                if (rightmostGridToggle == null || originCenter.x > maxX)
                {
                    rightmostGridToggle = sortedToggles[k];
                    maxX = originCenter.x;
                }

                if (downmostGridToggle == null || originCenter.y < minY)
                {
                    downmostGridToggle = sortedToggles[k];
                    minY = originCenter.y;
                }

                if (upmostGridToggle == null || originCenter.y > maxY)
                {
                    upmostGridToggle = sortedToggles[k];
                    maxY = originCenter.y;
                }

                for (var j = 0; j < sortedToggles.Count; j++)
                {
                    // only build for active toggles
                    if (k == j || !sortedToggles[j].gameObject.activeInHierarchy)
                        continue;
                    
                    var toggleCenter = GetCenter(sortedToggles[j]);

                    // Signed distance along each axis and absolute offset across it. A neighbour
                    // to the right has a positive distx, and its adisty is how far it sits off the
                    // row.
                    var distx = toggleCenter.x - originCenter.x;
                    var adistx = Mathf.Abs(distx);

                    var disty = toggleCenter.y - originCenter.y;
                    var adisty = Mathf.Abs(disty);
                
                    // distance == 0 on both axes means the toggles have overlapping centers. this is 
                    // a big problem and shouldn't happen so just try to rebuild that list and hope
                    // that resolves it
                    if (adistx == 0f && adisty == 0f)
                    {
                        // A retry is attempted only once, and only when both toggles share a
                        // parent that has one of the two layout components checked, since an
                        // immediate layout rebuild can then move them apart. The retry restarts
                        // the whole map and ends this call.
                        if (!didTryRebuild &&
                            sortedToggles[k].transform.parent == sortedToggles[j].transform.parent &&
                            (sortedToggles[k].transform.parent.GetComponent<VoLayoutGroup>() != null ||
                             sortedToggles[k].transform.parent.GetComponent<LayoutGroup>() != null))
                        {
                            Debug.LogWarning(
                                $"Found overlapping toggles {sortedToggles[k].name} and {sortedToggles[j].name} -- forcing a rebuild to try to fix it.");
                            LayoutRebuilder.ForceRebuildLayoutImmediate(sortedToggles[k].transform.parent as RectTransform);
                            BuildGridMap(true);
                            return;
                        }
                    
                        // Without a retry, the map is still built. Two toggles with the same
                        // centre are not neighbours of each other in any direction, because each
                        // comparison below is strict.
                        Debug.LogError($"Trying to build grid with overlapping toggles: {sortedToggles[k].name} / {sortedToggles[j].name}");
                    }
                    
                    // Left/right and up/down are judged separately, so a diagonal toggle can be a
                    // candidate in both a horizontal and a vertical direction. IsCloser weighs the
                    // offset across the axis as much as the distance along it.
                    if (toggleCenter.x > originCenter.x && nav.right.IsCloser(distx, adisty))
                    {
                        nav.right.dist = distx;
                        nav.right.delta = adisty;
                        nav.right.index = j;
                    }
                    else if (toggleCenter.x < originCenter.x && nav.left.IsCloser(-distx, adisty))
                    {
                        // Distances are stored as positive values for left and down, so IsCloser
                        // compares like with like.
                        nav.left.dist = -distx;
                        nav.left.delta = adisty;
                        nav.left.index = j;
                    }

                    if (toggleCenter.y > originCenter.y && nav.up.IsCloser(disty, adistx))
                    {
                        nav.up.dist = disty;
                        nav.up.delta = adistx;
                        nav.up.index = j;
                    }
                    else if (toggleCenter.y < originCenter.y && nav.down.IsCloser(-disty, adistx))
                    {
                        nav.down.dist = -disty;
                        nav.down.delta = adistx;
                        nav.down.index = j;
                    }
                }
            }
        }
        
        /// <summary>
        /// Moves within the grid through gridMap and responds only to the Repeating flags.
        /// Left/right is handled before up/down and independently of it, so one call with both set
        /// can take two steps. When no valid neighbour exists in a direction, focus goes to that
        /// direction's groupNavigation group if there is one, and the navigate-away event fires.
        /// </summary>
        private void HandleGridInput(
            bool isUpDown = false, bool isUpRepeating = false, bool isDownDown = false, bool isDownRepeating = false,
            bool isLeftDown = false, bool isLeftRepeating = false, bool isRightDown = false, bool isRightRepeating = false)
        {
            // The mismatch is only logged; the lookups below still index gridMap by sorted index.
            if (sortedToggles.Count != gridMap.Count)
            {
                Debug.LogError("Grid Map was not rebuilt when button list changed!");
            }

            // Follows neighbours in one direction from the selection, past toggles that are active
            // but non-interactable (inactive ones are never linked). Example: in a row A, B, C
            // with B non-interactable, going right from A gives B, and B's right neighbour is C,
            // so C is returned. If the chain ends on an invalid toggle, the result is -1. Each hop
            // moves strictly further in that direction, so the walk cannot cycle.
            int GetValidIndex(Func<int, int> nextIndex)
            {
                // find the next valid index after index. If can't, return -1
                int newIndex = nextIndex(selectedIndex);
                while (newIndex != -1 && nextIndex(newIndex) != -1 && !IsValidToggle(sortedToggles[newIndex]))
                {
                    newIndex = nextIndex(newIndex);
                }
                
                if (newIndex != -1 && !IsValidToggle(sortedToggles[newIndex]))
                {
                    return -1;
                }
                return newIndex;
            }
            
            if (isRightRepeating)
            {
                var nextIdex = GetValidIndex(i => gridMap[i].right.index);
                if (nextIdex != -1)
                {
                    SelectToggle(nextIdex);
                }
                else
                {
                    // navigate out
                    if (groupNavigation.selectOnRight != null)
                    {
                        // This passes the direct neighbour group without skipping disabled groups
                        // along the chain. NavigateToGroup only rebuilds it and gives up if it
                        // still has no options.
                        NavigateToGroup(groupNavigation.selectOnRight, MoveDirection.Right);
                    }
                    
                    // fire the event
                    onNavigateAwayRight?.Invoke();
                }
            } 
            else if (isLeftRepeating)
            {
                var nextIdex = GetValidIndex(i => gridMap[i].left.index);
                if (nextIdex != -1)
                {
                    SelectToggle(nextIdex);
                }
                else
                {
                    // navigate out
                    if (groupNavigation.selectOnLeft != null)
                    {
                        NavigateToGroup(groupNavigation.selectOnLeft, MoveDirection.Left);
                    }
                    
                    // fire the event
                    onNavigateAwayLeft?.Invoke();
                }
            }
            
            if (isUpRepeating)
            {
                var nextIdex = GetValidIndex(i => gridMap[i].up.index);
                if (nextIdex != -1)
                {
                    SelectToggle(nextIdex);
                }
                else
                {
                    // navigate out
                    if (groupNavigation.selectOnUp != null)
                    {
                        NavigateToGroup(groupNavigation.selectOnUp, MoveDirection.Up);
                    }
                    
                    // fire the event
                    onNavigateAwayUp?.Invoke();
                }
            } 
            else if (isDownRepeating)
            {
                var nextIdex = GetValidIndex(i => gridMap[i].down.index);
                if (nextIdex != -1)
                {
                    SelectToggle(nextIdex);
                }
                else
                {
                    // navigate out
                    if (groupNavigation.selectOnDown != null)
                    {
                        NavigateToGroup(groupNavigation.selectOnDown, MoveDirection.Down);
                    }
                    
                    // fire the event
                    onNavigateAwayDown?.Invoke();
                }
            }
        }
        #endregion

        #region Enums/Types Etc
        
        /// <summary>
        /// Horizontal sorts by ascending x. Vertical and Grid sort by descending y, and Grid adds
        /// nearest-neighbour maps.
        /// </summary>
        public enum Axis
        {
            Horizontal,
            Vertical,
            Grid
        }

        // what is required to change the boolean state of the toggle
        public enum ToggleBehavior
        {
            ToggleOnConfirm, // pressing confirm while the toggle is selected
            ToggleOnSelect // navigating to a toggle (changes boolean user scrolls up and down)
        }
        
        /// <summary>
        /// Neighbour record for the toggle at sortedToggles[index]; each DirData holds the best
        /// candidate found so far in one direction.
        /// </summary>
        public class NavigationMap
        {
            public int index;
            
            public class DirData
            {
                /// <summary>
                /// -1 means no neighbour. The float.MaxValue defaults make any real candidate
                /// closer, because squaring them in IsCloser overflows to infinity.
                /// </summary>
                public int index = -1;
                public float dist = float.MaxValue;
                public float delta = float.MaxValue;

                /// <summary>
                /// Returns the entry to the same no-neighbour state it has when constructed.
                /// </summary>
                public void Clear()
                {
                    index = -1;
                    dist = float.MaxValue;
                    delta = float.MaxValue;
                }

                // returns whether this neighbor is closer than other based on distance and delta
                public bool IsCloser(float dist, float delta)
                {
                    // Compares the squared lengths of (distance along, offset across). Example: a
                    // candidate at dist 100, delta 0 scores 10000, and one at dist 60, delta 90
                    // scores 3600 + 8100 = 11700, so the farther but better-aligned toggle wins.
                    // Equal scores keep the earlier candidate.
                    var otherVec = new Vector2(dist, delta);
                    var otherMagnitude = otherVec.sqrMagnitude;
                
                    var myVec = new Vector2(this.dist, this.delta);
                    var myMagnitude = myVec.sqrMagnitude;
                
                    return otherMagnitude < myMagnitude;
                }
            }

            public DirData left = new DirData();
            public DirData right = new DirData();
            public DirData up = new DirData();
            public DirData down = new DirData();
            
            /// <summary>
            /// Debug text naming the toggle and its neighbours. toggles must be the same
            /// sortedToggles the map was built from, or the indices point at the wrong toggles.
            /// </summary>
            public string GetString(List<Toggle> toggles)
            {
                var lStr = "";
                var rStr = "";
                var uStr = "";
                var dStr = "";
                
                if (left.index != -1)
                {
                    lStr = $"Left: {toggles[left.index]}"; 
                }
                if (right.index != -1)
                {
                    rStr = $"Right: {toggles[right.index]}"; 
                }
                if (up.index != -1)
                {
                    uStr = $"Up: {toggles[up.index]}"; 
                }
                if (down.index != -1)
                {
                    dStr = $"Down: {toggles[down.index]}"; 
                }

                return $"{toggles[index]}: {lStr} {rStr} {uStr} {dStr}";
            }
        }
        #endregion
    }
}
