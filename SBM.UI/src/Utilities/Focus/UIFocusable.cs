/*
 * Keyboard or gamepad focus navigation for menus. One static FocusedObject is shared by all
 * instances, and only that instance reads menu input in Update. Each frame it handles at most one
 * action: submit, cancel or a move along the serialized up/down/left/right links, and each action
 * fires UnityEvents and plays a sound. A static cooldown, reset by every handled input, makes all
 * focusables wait 50 ms of unscaled time before reading input again. Focus changes always set the
 * new FocusedObject before the old one's lost events fire, so listeners such as UIFocusableGroup
 * see the new owner when they check IsFocused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

using SBM.Shared.Audio;
using SBM.Shared.Input;

namespace SBM.UI.Utilities.Focus
{
    [DisallowMultipleComponent]
    public sealed class UIFocusable : MonoBehaviour
    {
        [SerializeField] private bool focusEnabled = true;
        [SerializeField] private bool inputEnabled = true;
        [SerializeField] private bool submitEnabled = true;
        /// <summary>
        /// Separate from submitEnabled. When submitting is enabled but this is false, a submit
        /// still goes through but counts as failed.
        /// </summary>
        [SerializeField] private bool submitAllowed = true;
        [SerializeField] private bool cancelEnabled = true;
        [SerializeField] private bool navigationEnabled = true;
        [SerializeField] private bool acceptInputFromP1Only = false;
        [SerializeField] private bool passCancelToParent = false;
        /// <summary>
        /// When a neighbor's GameObject is inactive, navigation skips over it and continues in the
        /// same direction from that neighbor.
        /// </summary>
        [SerializeField] private bool bypassNavIfDeactivated = false;
        [SerializeField] private UIFocusable navTargetUp;
        [SerializeField] private UIFocusable navTargetDown;
        [SerializeField] private UIFocusable navTargetLeft;
        [SerializeField] private UIFocusable navTargetRight;

        [SerializeField] private FocusChangeEvent onFocusChanged;
        [SerializeField] private UnityEvent onFocused;
        [SerializeField] private UnityEvent onFocusLost;
        /// <summary>
        /// Target that Focus forwards to when this GameObject's own active flag is off.
        /// </summary>
        [SerializeField] private UIFocusable focusRedirectWhenDeactivated;

        [SerializeField] private SubmitEvent onSubmit;
        [SerializeField] private UnityEvent onSubmitSuccess;
        [SerializeField] private UnityEvent onSubmitFailed;

        [SerializeField] private UnityEvent onCancel;

        [SerializeField] private UnityEvent onNavUpSuccess;
        [SerializeField] private UnityEvent onNavDownSuccess;
        [SerializeField] private UnityEvent onNavLeftSuccess;
        [SerializeField] private UnityEvent onNavRightSuccess;
        [SerializeField] private UnityEvent onNavUpFailed;
        [SerializeField] private UnityEvent onNavDownFailed;
        [SerializeField] private UnityEvent onNavLeftFailed;
        [SerializeField] private UnityEvent onNavRightFailed;

        Coroutine cFocusAfterDelay;
        Coroutine cDisableInputForTime;
        /// <summary>
        /// True while a DisableInputForTime window is running, so overlapping calls do not save the
        /// already-forced false as the value to restore.
        /// </summary>
        bool inputDisableActive;
        bool inputEnabledBeforeDisable;

        const float InputCooldown = 0.05f; //50ms
        /// <summary>
        /// Static, so it is shared across instances. Because the focused object resets it whenever
        /// it handles an input, an object that gains focus during that handling cannot act on the
        /// same press in the same frame.
        /// </summary>
        static float inputCooldownElapsed = 0;

        const bool LoggingEnabled = true;

        private static void Log(string str, UIFocusable f = null)
        {
            if (f == null) Debug.Log("UIFocusable: " + str);
            else           Debug.Log("UIFocusable (" + f.name + "): " + str, f);
        }

        public void Subscribe_FocusChangeEvent(UnityAction<bool> call) => onFocusChanged.AddListener(call);
        public void Unsubscribe_FocusChangeEvent(UnityAction<bool> call) => onFocusChanged.RemoveListener(call);

        public void Subscribe_SubmitEvent(UnityAction<bool> call) => onSubmit.AddListener(call);
        public void Unsubscribe_SubmitEvent(UnityAction<bool> call) => onSubmit.RemoveListener(call);

        /// <summary>
        /// Finds the nearest UIFocusable above this one, including inactive ones.
        /// GetComponentsInParent lists this object first and then its ancestors in upward order,
        /// and DisallowMultipleComponent allows only one per GameObject, so after removing this
        /// object the first entry is the nearest ancestor. It uses the shared static tmp list,
        /// which is overwritten on each call.
        /// </summary>
        public UIFocusable GetParent()
        {
            tmp.Clear();
            GetComponentsInParent(true, tmp);
            tmp.Remove(this);

            return (tmp.Count > 0) ? tmp[0] : null;
        }
        
        /// <summary>
        /// Leaves only direct focusable children, meaning descendants whose nearest focusable
        /// ancestor is this object. Focusables nested under another child focusable are dropped.
        /// The loop runs backward so RemoveAt does not shift entries that have not been checked
        /// yet.
        /// </summary>
        public void GetChildren(List<UIFocusable> children)
        {
            children.Clear();
            GetComponentsInChildren(true, children);
            children.Remove(this);
            
            for (int i = children.Count - 1; i >= 0; i--)
            {
                if (children[i].GetParent() != this)
                    children.RemoveAt(i);
            }
        }

        void Update()
        {
            if (!IsFocused)
                return;
            if (!InputEnabled)
                return;
            // Wait time counts only while some focused, input-enabled object is updating. At 60
            // fps (about 0.0167 s per frame), about three frames are skipped after each input.
            if (inputCooldownElapsed < InputCooldown)
            {
                inputCooldownElapsed += Time.unscaledDeltaTime;
                return;
            }

            bool submit;
            bool cancel;
            bool up;
            bool down;
            bool left;
            bool right;
            // Player index 0 is read only when this flag is set. Otherwise any player's press
            // counts.
            if (AcceptInputFromP1Only)
            {
                submit = InputSystem.GetInput(InputType.MenuSubmit, InputValueType.ButtonDown, 0) > 0f;
                cancel = InputSystem.GetInput(InputType.MenuCancel, InputValueType.ButtonDown, 0) > 0f;
                up = InputSystem.GetInput(InputType.MenuUp, InputValueType.ButtonDown, 0) > 0f;
                down = InputSystem.GetInput(InputType.MenuDown, InputValueType.ButtonDown, 0) > 0f;
                left = InputSystem.GetInput(InputType.MenuLeft, InputValueType.ButtonDown, 0) > 0f;
                right = InputSystem.GetInput(InputType.MenuRight, InputValueType.ButtonDown, 0) > 0f;
            }
            else
            {
                submit = InputSystem.GetInputFromAny(InputType.MenuSubmit, InputValueType.ButtonDown) > 0f;
                cancel = InputSystem.GetInputFromAny(InputType.MenuCancel, InputValueType.ButtonDown) > 0f;
                up = InputSystem.GetInputFromAny(InputType.MenuUp, InputValueType.ButtonDown) > 0f;
                down = InputSystem.GetInputFromAny(InputType.MenuDown, InputValueType.ButtonDown) > 0f;
                left = InputSystem.GetInputFromAny(InputType.MenuLeft, InputValueType.ButtonDown) > 0f;
                right = InputSystem.GetInputFromAny(InputType.MenuRight, InputValueType.ButtonDown) > 0f;
            }

            // When several buttons go down in the same frame, submit wins over cancel, cancel over
            // up, and so on down to right.
            if      (submit) OnInput(UIInput.Submit);
            else if (cancel) OnInput(UIInput.Cancel);
            else if (up)     OnInput(UIInput.Up);
            else if (down)   OnInput(UIInput.Down);
            else if (left)   OnInput(UIInput.Left);
            else if (right)  OnInput(UIInput.Right);
        }

        private void OnInput(UIInput inputType)
        {
            // Runs for every input, even when the matching action is disabled, so a rejected press
            // also starts the cooldown.
            inputCooldownElapsed = 0f;

            switch (inputType)
            {
                case UIInput.Submit:
                    if (SubmitEnabled)
                    {
                        bool submitSuccesful = submitAllowed;
                        if (submitSuccesful)
                        {
                            Log("Submit (success)", this);
                            AudioSystem.PlaySoundEffect(SoundEffect.Submit);
                            onSubmitSuccess?.Invoke();
                        }
                        else
                        {
                            Log("Submit (failed)", this);
                            AudioSystem.PlaySoundEffect(SoundEffect.Invalid);
                            onSubmitFailed?.Invoke();
                        }
                        onSubmit?.Invoke(submitSuccesful);
                    }
                    break;

                case UIInput.Cancel:
                    if (CancelEnabled)
                    {
                        // The parent's OnInput checks the parent's own CancelEnabled and
                        // passCancelToParent, so a cancel can climb several levels. The local
                        // cancel runs only when no focusable ancestor exists.
                        if (passCancelToParent)
                        {
                            UIFocusable parent = GetParent();
                            if (parent != null)
                            {
                                parent.OnInput(UIInput.Cancel);
                                break;
                            }
                        }
                        
                        Log("Cancel", this);
                        AudioSystem.PlaySoundEffect(SoundEffect.Cancel);
                        onCancel?.Invoke();
                    }
                    break;

                case UIInput.Up:    Navigate(UINav.Up); break;
                case UIInput.Down:  Navigate(UINav.Down); break;
                case UIInput.Left:  Navigate(UINav.Left); break;
                case UIInput.Right: Navigate(UINav.Right); break;
            }
        }
        
        /// <summary>
        /// Resolves the target and the events for the direction. If navigation is disabled on this
        /// object, it returns silently, with no sound and no failure event.
        /// </summary>
        private void Navigate(UINav direction)
        {
            if (!NavigationEnabled)
                return;
            UIFocusable target = null;
            UnityEvent successEvent = null;
            UnityEvent failEvent = null;
            switch (direction)
            {
                case UINav.Up:
                    target = navTargetUp;
                    successEvent = onNavUpSuccess;
                    failEvent = onNavUpFailed;
                    break;
                case UINav.Down:
                    target = navTargetDown;
                    successEvent = onNavDownSuccess;
                    failEvent = onNavDownFailed;
                    break;
                case UINav.Left:
                    target = navTargetLeft;
                    successEvent = onNavLeftSuccess;
                    failEvent = onNavLeftFailed;
                    break;
                case UINav.Right:
                    target = navTargetRight;
                    successEvent = onNavRightSuccess;
                    failEvent = onNavRightFailed;
                    break;
            }
            // For an inactive neighbor with bypass set, the call continues as that neighbor's
            // Navigate in the same direction. That call then checks the neighbor's
            // NavigationEnabled and links, and it plays its own sounds and events. Example: A→B
            // (inactive, bypass)→C focuses C, but the success event that fires is B's, not A's.
            if (target != null && !target.gameObject.activeInHierarchy)
            {
                if (target.bypassNavIfDeactivated)
                {
                    target.Navigate(direction);
                    return;
                }
                else
                {
                    target = null;
                }
            }
            // A neighbor whose navigation is disabled counts as a failed move, just like a missing
            // link.
            if (target != null && target.navigationEnabled)
            {
                Log("Navigating to: " + target.name, this);
                AudioSystem.PlaySoundEffect(SoundEffect.Move);
                successEvent?.Invoke();
                target.Focus();
            }
            else
            {
                AudioSystem.PlaySoundEffect(SoundEffect.Invalid);
                failEvent?.Invoke();
            }
        }

        public bool FocusEnabled
        {
            get => focusEnabled;
            set => focusEnabled = value;
        }
        public bool InputEnabled
        {
            get => inputEnabled;
            set => inputEnabled = value;
        }
        public bool SubmitEnabled
        {
            get => submitEnabled;
            set => submitEnabled = value;
        }
        public bool SubmitAllowed
        {
            get => submitAllowed;
            set => submitAllowed = value;
        }
        public bool CancelEnabled
        {
            get => cancelEnabled;
            set => cancelEnabled = value;
        }
        public bool NavigationEnabled
        {
            get => navigationEnabled;
            set => navigationEnabled = value;
        }
        public bool AcceptInputFromP1Only
        {
            get => acceptInputFromP1Only;
            set => acceptInputFromP1Only = value;
        }
        public bool PassCancelToParent
        {
            get => passCancelToParent;
            set => passCancelToParent = value;
        }

        public bool IsFocused => this == FocusedObject;

        /// <summary>
        /// Null means nothing has focus. Only Focus and the static ReleaseFocus write it.
        /// </summary>
        public static UIFocusable FocusedObject { get; private set; }

        /// <summary>
        /// Hands focus to this object. If focusEnabled is false, it only clears the current focus,
        /// leaving nothing focused. Calling it on the object that already has focus fires the lost
        /// events and then the gained events again, because the released object is this object.
        /// </summary>
        public void Focus()
        {
            // Checks activeSelf, not activeInHierarchy, so an object that is active itself under
            // an inactive parent is not redirected.
            if (!gameObject.activeSelf && focusRedirectWhenDeactivated != null)
            {
                focusRedirectWhenDeactivated.Focus();
                return;
            }

            // Sets FocusedObject to this object before the previous owner's lost events run, so
            // their handlers already see the new focus.
            ReleaseFocus(focusEnabled ? this : null);
            if (focusEnabled)
            {
                FocusedObject = this;
                Log("Focused", this);
                onFocusChanged?.Invoke(true);
                onFocused?.Invoke();
            }
        }

        /// <summary>
        /// Reusable buffer for GetParent. It is shared by all instances.
        /// </summary>
        private static List<UIFocusable> tmp = new List<UIFocusable>();

        /// <summary>
        /// Any pending delayed focus is replaced, so only the last call takes effect. The wait is
        /// in real time. Unity stops the coroutine if this object is deactivated, and then no focus
        /// happens.
        /// </summary>
        public void FocusAfterDelay(float seconds)
        {
            if (cFocusAfterDelay != null)
                StopCoroutine(cFocusAfterDelay);
            cFocusAfterDelay = StartCoroutine(c(seconds));

            IEnumerator c(float s)
            {
                yield return new WaitForSecondsRealtime(s);
                this.Focus();
            }
        }

        /// <summary>
        /// Clears whichever object holds focus, not just this one.
        /// </summary>
        public void ReleaseFocus() => ReleaseFocus(null);

        private static void ReleaseFocus(UIFocusable next)
        {
            var released = FocusedObject;
            FocusedObject = next;
            if (released != null)
            {
                released.onFocusChanged?.Invoke(false);
                released.onFocusLost?.Invoke();
            }
        }

        public static void ReleaseFocusedObject()
        {
            if (FocusedObject != null)
                FocusedObject.ReleaseFocus();
        }

        /// <summary>
        /// Forces InputEnabled to false on every frame of the window, so outside writes during it
        /// are overwritten. Afterward it restores the value saved before the first overlapping
        /// call. Example: input enabled, call with 1 s, then again 0.5 s later with 1 s: input
        /// stays off for 1.5 s in total and then returns to true. Restarting also resets the
        /// elapsed time.
        /// </summary>
        public void DisableInputForTime(float duration)
        {
            if (cDisableInputForTime != null)
                StopCoroutine(cDisableInputForTime);
            if (!inputDisableActive)
            {
                inputEnabledBeforeDisable = InputEnabled;
                inputDisableActive = true;
            }
            cDisableInputForTime = StartCoroutine(c(duration));

            IEnumerator c(float seconds)
            {
                bool inputEnabledPrev = inputEnabledBeforeDisable;

                float elapsed = 0f;
                while (elapsed < seconds)
                {
                    elapsed += Time.unscaledDeltaTime;
                    InputEnabled = false;
                    yield return new WaitForEndOfFrame();
                }

                InputEnabled = inputEnabledPrev;
                inputDisableActive = false;
            }
        }

        /// <summary>
        /// Directions other than the four listed are ignored.
        /// </summary>
        public void SetNavigationTarget(UINav direction, UIFocusable focusable)
        {
            switch (direction)
            {
                case UINav.Up:    navTargetUp = focusable; break;
                case UINav.Down:  navTargetDown = focusable; break;
                case UINav.Left:  navTargetLeft = focusable; break;
                case UINav.Right: navTargetRight = focusable; break;
                default: break;
            }
        }
        public void SetNavigationTarget_Up(UIFocusable focusable) => SetNavigationTarget(UINav.Up, focusable);
        public void SetNavigationTarget_Down(UIFocusable focusable) => SetNavigationTarget(UINav.Down, focusable);
        public void SetNavigationTarget_Left(UIFocusable focusable) => SetNavigationTarget(UINav.Left, focusable);
        public void SetNavigationTarget_Right(UIFocusable focusable) => SetNavigationTarget(UINav.Right, focusable);

        /// <summary>
        /// Unlike Navigate, there are no checks for active state or NavigationEnabled, and no
        /// sounds or events. Focus still applies its own redirect and focusEnabled rules.
        /// </summary>
        public void PassFocusToNearby(UINav direction)
        {
            UIFocusable target = null;
            switch (direction)
            {
                case UINav.Up:    target = navTargetUp; break;
                case UINav.Down:  target = navTargetDown; break;
                case UINav.Left:  target = navTargetLeft; break;
                case UINav.Right: target = navTargetRight; break;
            }
            if (target != null)
                target.Focus();
        }

        /// <summary>
        /// Invokes only onSubmit(true), skipping the SubmitEnabled and SubmitAllowed checks, the
        /// sound and the success/failure events. It does nothing outside editor play mode.
        /// </summary>
        [ContextMenu("Debug/Submit")]
        public void DebugSubmit()
        {
            if (!Application.isEditor || !Application.isPlaying)
                return;
            onSubmit?.Invoke(true);
        }
        [ContextMenu("Debug/Release Focus")]
        public void DebugReleaseFocus()
        {
            if (!Application.isEditor || !Application.isPlaying)
                return;
            ReleaseFocus();
        }
    }

    /// <summary>
    /// Concrete subclasses let Unity serialize these bool UnityEvents and show them in the
    /// inspector.
    /// </summary>
    [Serializable]
    public class FocusChangeEvent : UnityEvent<bool> { }
    [Serializable]
    public class SubmitEvent : UnityEvent<bool> { }
}
