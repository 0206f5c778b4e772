/*
 * Slides a UI element between an on-screen anchored position and an off-screen position just past
 * the parent canvas edge. Transition checks for duplicates, works out the hidden position, sets
 * the start and end points and the state, then fires the start event; Update then advances the
 * slide each frame by unscaled time and, on completion, settles the state, re-enables focus input
 * or deactivates the object, and fires the end event. Show and Hide jump straight to the settled
 * states without animating or firing events. The one state field is shared by all of these and
 * decides whether a new request is ignored as a duplicate.
 */
using System;
using Torviza.Utilities;
using SBM.UI.Utilities.Focus;
using UnityEngine;
using UnityEngine.Events;

namespace SBM.UI.Utilities.Transitioner
{
    /// <summary>
    /// Enables simple In and Out transitions by moving the item along its local X and Y axes.
    /// The item must already be anchored to the parent (ie. be layed out via a parent LayoutGroup).
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class UITransitioner : MonoBehaviour
    {
        /// <summary>
        /// Four-step lifecycle: Transition sets a transitioning state, Update moves it to the
        /// matching settled state when the ratio reaches 1, and Show/Hide set settled states
        /// directly.
        /// </summary>
        private enum TransitionState
        {
            TransitionedOut     = 0,
            TransitioningIn     = 1,
            TransitionedIn      = 2,
            TransitioningOut    = 3,
        }

        // -- Config --

        [SerializeField]
        private float           duration        = 0.4f;
        /// <summary>
        /// End point of every In slide and the position Show snaps to; it is in anchoredPosition
        /// space, whereas Out slides work in localPosition.
        /// </summary>
        [SerializeField]
        private Vector2         anchoredPosWhenShown;
        /// <summary>
        /// When true, OnDisable calls Hide, so an object disabled mid-slide returns to
        /// TransitionedOut instead of resuming later.
        /// </summary>
        [SerializeField]
        private bool            hideOnDisable   = true;
        /// <summary>
        /// If true, this transitioner will move to the hidden state on its first transition.
        /// Useful for when you don't explicitly set the position and do want it to start from a hidden position.
        /// </summary>
        [SerializeField]
        private bool            hideBeforeFirstTransition = false;
        /// <summary>
        /// Curves Update passes to Mathfx.Interpolate, one for In and one for Out.
        /// </summary>
        [SerializeField]
        private Mathfx.Interpolation   transIn_Interpolation = Mathfx.Interpolation.SmootherStep;
        [SerializeField]
        private Mathfx.Interpolation   transOut_Interpolation = Mathfx.Interpolation.SmootherStep;

        // -- Events ---

        [SerializeField]
        private UnityEvent      onTransition_InStart;
        [SerializeField]
        private UnityEvent      onTransition_InEnd;
        [SerializeField]
        private UnityEvent      onTransition_OutStart;
        [SerializeField]
        private UnityEvent      onTransition_OutEnd;

        // -- State --
        private RectTransform   rt;
        private Canvas          parentCanvas;
        private UIFocusable     focusable;
        /// <summary>
        /// Starts as TransitionedOut, so the first In is treated as coming from hidden and snaps to
        /// the off-screen position before sliding.
        /// </summary>
        private TransitionState state                   = TransitionState.TransitionedOut;
        /// <summary>
        /// Accumulates Time.unscaledDeltaTime, so slides still run while Time.timeScale is zero.
        /// </summary>
        private float           t_elapsed; // for update
        private Trans           t_type;
        /// <summary>
        /// For In these hold anchoredPosition values, for Out localPosition values; Update writes
        /// them back to the same property.
        /// </summary>
        private Vector3         t_start;
        private Vector3         t_end;
        /// <summary>
        /// Cleared on the first Transition call even if that call is then rejected as a duplicate.
        /// </summary>
        private bool            isFirstTransition       = true;
        /// <summary>
        /// Extra gap beyond the canvas edge so the element sits fully clear of the screen when
        /// hidden.
        /// </summary>
        private const float     ScreenEdgeOffsetWhenHidden = 20f; // pixels

        // -- Debug --
        public static bool DebugLogTransitions { get; set; } = false;

        #region API

        /// <summary>
        /// Returns true if the transitioner is currently transitioning either in or out.
        /// </summary>
        public bool IsTransitioning
        {
            // Gate for the per-frame work in Update.
            get { return state == TransitionState.TransitioningIn || state == TransitionState.TransitioningOut; }
        }
        
        /// <summary>
        /// Returns true if the transitioner is currently transitioning in.
        /// </summary>
        public bool IsTransitioningIn
        {
            get { return state == TransitionState.TransitioningIn; }
        }

        /// <summary>
        /// Returns true if the transitioner is currently transitioning out.
        /// </summary>
        public bool IsTransitioningOut
        {
            get { return state == TransitionState.TransitioningOut; }
        }

        /// <summary>
        /// Returns whether the transitioner object is currently transitioned in.
        /// </summary>
        public bool IsTransitionedIn
        {
            get { return state == TransitionState.TransitionedIn; }
        }

        /// <summary>
        /// Returns whether the transitioner object is currently transitioned out.
        /// </summary>
        public bool IsTransitionedOut
        {
            get { return state == TransitionState.TransitionedOut; }
        }

        private void OnEnable()
        {
            if (DebugLogTransitions) Debug.Log("UITransitioner:\t\t" + name + "\t\tENABLED", gameObject);
        }

        private void OnDisable()
        {
            if (DebugLogTransitions) Debug.Log("UITransitioner:\t\t" + name + "\t\tDISABLED", gameObject);

            if (hideOnDisable)
            {
                Hide();
            }
        }

        /// <summary>
        /// Example: with duration 0.4 at 60 fps each frame adds about 0.0167 s, so the ratio
        /// reaches 1 after about 24 frames; Clamp01 makes the last sample land exactly on t_end.
        /// </summary>
        private void Update()
        {
            if (IsTransitioning)
            {
                t_elapsed += Time.unscaledDeltaTime;
                var ratio = Mathf.Clamp01(t_elapsed / duration);

                switch (t_type)
                {
                    case Trans.In:
                        // In drives anchoredPosition and Out drives localPosition, matching how
                        // t_start and t_end were captured in Transition.
                        rt.anchoredPosition = Mathfx.Interpolate(transIn_Interpolation, t_start, t_end, ratio);
                        break;

                    case Trans.Out:
                        rt.localPosition = Mathfx.Interpolate(transOut_Interpolation, t_start, t_end, ratio);
                        break;
                }

                // Runs once per slide, because the state change below makes IsTransitioning false
                // on the next frame.
                if (ratio >= 1)
                {
                    switch (t_type)
                    {
                        case Trans.In:
                            state = TransitionState.TransitionedIn;

                            // Input comes back only when an In slide finishes; Out leaves it
                            // disabled, as Transition turned it off.
                            if (focusable != null)
                            {
                                focusable.InputEnabled = true;
                            }

                            onTransition_InEnd?.Invoke();
                            break;

                        case Trans.Out:
                            state = TransitionState.TransitionedOut;
                            // Deactivating triggers OnDisable before the end event fires, so with
                            // hideOnDisable set Hide also runs here.
                            gameObject.SetActive(false);

                            if (DebugLogTransitions)
                            {
                                Debug.Log("UITransitioner:\t\t" + name + "\t\tTransition-OUT END. Informing event listeners:", gameObject);
                                // Only inspector-assigned (persistent) listeners are listed;
                                // listeners added in code are not counted.
                                var count = onTransition_OutEnd.GetPersistentEventCount();
                                for (int i = 0; i < count; i++)
                                {
                                    var handler = onTransition_OutEnd.GetPersistentTarget(i);
                                    Debug.Log("\t\t\t\t" + handler.name, handler);
                                }
                            }
                            onTransition_OutEnd?.Invoke();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: the first-transition hide and duplicate check must run before the state
        /// is overwritten, and the hidden position must be computed before the snap and before
        /// t_end uses it.
        /// </summary>
        private void Transition(Trans type, Direction dir)
        {
            if (DebugLogTransitions) Debug.Log("UITransitioner:\t\t" + name + "\t\tTransitioning-" + type.ToString().ToUpper(), gameObject);

            // Hide sets TransitionedOut and deactivates, so a first In is not rejected and starts
            // off-screen, while a first Out is then ignored as a duplicate.
            if (hideBeforeFirstTransition && isFirstTransition)
            {
                Hide();
            }
            isFirstTransition = false;


            // Ignore double transitions
            bool isDoubleTransition = false;
            switch (type)
            {
                // An In counts as duplicate only while the object is active in the hierarchy, so
                // an inactive object still marked TransitionedIn slides in again; Out is rejected
                // regardless of activity.
                case Trans.In:  isDoubleTransition = (IsTransitionedIn || IsTransitioningIn) && gameObject.activeInHierarchy; break;
                case Trans.Out: isDoubleTransition = IsTransitionedOut || IsTransitioningOut;  break;
            }
            if (isDoubleTransition)
            {
                if (DebugLogTransitions)
                {
                    Debug.LogWarning($"UITransitioner ({name}): Ignored duplicate transition ({type.ToString()}).", gameObject);
                }
                return;
            }


            // Component checks
            if (rt == null) rt = GetComponent<RectTransform>();
            // Components are looked up lazily and cached; GetComponentInParent also checks this
            // object itself.
            if (parentCanvas == null) parentCanvas = GetComponentInParent<Canvas>();
            if (focusable == null) focusable = GetComponent<UIFocusable>();

            t_elapsed = 0;
            t_type = type;

            // Transition calcs
            var canvasSize = parentCanvas.pixelRect.size;
            // Converts the canvas's top-right and bottom-left screen corners into this element's
            // local space; the null camera treats them as screen points on an overlay canvas.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, canvasSize, null, out var screenTopRightPoint);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, Vector2.zero, null, out var screenBottomLeftPoint);

            // Adds the corner (in the element's own space) to localPosition to get a parent-space
            // point past that edge, then keeps the other axis at its current value so the slide is
            // straight.
            Vector3 CalculateLocalPosWhenHidden()
            {
                var localPos = rt.localPosition;

                if (type == Trans.In)
                {
                    switch (dir)
                    {
                        // TransitionInFrom already swapped Left and Right, so swapping again for
                        // In puts the hidden position on the side the element appears from.
                        case Direction.Left: dir = Direction.Right; break;
                        case Direction.Right: dir = Direction.Left; break;
                    }
                }

                switch (dir)
                {
                    case Direction.Left:
                        var leftCompensation = NegativeCompensation();
                        var outLeft = (Vector3)screenBottomLeftPoint + localPos + leftCompensation;
                        outLeft.y = localPos.y;
                        return outLeft;
                    // Example: width 200, pivot x 0.5 gives a compensation of 100 + 20 = 120, so
                    // the element's left edge ends up 20 px past the right screen edge.
                    case Direction.Right:
                        var rightCompensation = PositiveCompensation();
                        var outRight = (Vector3)screenTopRightPoint + localPos + rightCompensation;
                        outRight.y = localPos.y;
                        return outRight;
                    case Direction.Top:
                        var topCompensation = PositiveCompensation();
                        var outTop = (Vector3)screenTopRightPoint + localPos + topCompensation;
                        outTop.x = localPos.x;
                        return outTop;
                    case Direction.Bottom:
                        var bottomCompensation = NegativeCompensation();
                        var outBottom = (Vector3)screenBottomLeftPoint + localPos + bottomCompensation;
                        outBottom.x = localPos.x;
                        return outBottom;
                    // Direction.None and any other value use the parent's local origin as the
                    // hidden position.
                    default: // Center: no compensation
                        return Vector3.zero;
                }
            }


            // Example: size 200x100, pivot (0.5, 0.5) gives (-200 - 20 + 100, -100 - 20 + 50) =
            // (-120, -70), putting the far edge 20 px beyond the left or bottom edge.
            Vector3 NegativeCompensation()
            {
                var o_size = rt.rect.size;
                var o_pivot = rt.pivot;
                return new Vector2(-o_size.x - ScreenEdgeOffsetWhenHidden + o_size.x * o_pivot.x,
                                   -o_size.y - ScreenEdgeOffsetWhenHidden + o_size.y * o_pivot.y);
            }

            // Same example gives (100 + 20, 50 + 20) = (120, 70), putting the near edge 20 px
            // beyond the right or top edge.
            Vector3 PositiveCompensation()
            {
                var o_size = rt.rect.size;
                var o_pivot = rt.pivot;
                return new Vector2(0 + o_size.x * o_pivot.x + ScreenEdgeOffsetWhenHidden, 
                                   0 + o_size.y * o_pivot.y + ScreenEdgeOffsetWhenHidden);
            }

            // Computed for both types: used as the snap start for In from hidden, and as the end
            // point for Out.
            var localPosWhenHidden = CalculateLocalPosWhenHidden();

            // When transitioning in from the transitioned-out state, start from the offscreen position
            if (state == TransitionState.TransitionedOut && type == Trans.In)
            {
                rt.localPosition = localPosWhenHidden;
            }

            // Set the current state to transitioning in|out
            switch (type)
            {
                case Trans.In:
                    state = TransitionState.TransitioningIn;
                    break;
                case Trans.Out:
                    state = TransitionState.TransitioningOut;
                    break;
            }


            // Input stays off for the whole slide, in either direction.
            if (focusable != null)
            {
                focusable.InputEnabled = false;
            }

            // When transitioning, reset the rotation so that it is actually onscreen
            rt.localRotation = Quaternion.identity;

            // Apply transition target positions
            t_start = Vector3.zero;
            t_end = Vector3.zero;
            switch (type)
            {
                case Trans.In:
                    t_start = rt.anchoredPosition;
                    t_end = anchoredPosWhenShown;
                    break;

                case Trans.Out:
                    t_start = rt.localPosition;
                    t_end = localPosWhenHidden;
                    break;
            }

            // Activated for Out as well, so an outgoing slide is visible until Update deactivates
            // it at the end.
            gameObject.SetActive(true);
            // Focus is given at the start of an In, while input is still disabled; the start
            // events fire after activation so listeners see an active object.
            switch (t_type)
            {
                case Trans.In:
                    state = TransitionState.TransitioningIn;
                    if (focusable != null)
                    {
                        focusable.Focus();
                    }
                    onTransition_InStart?.Invoke();
                    break;

                case Trans.Out:
                    state = TransitionState.TransitioningOut;
                    onTransition_OutStart?.Invoke();
                    break;
            }
        }

        /// <summary>
        /// The object immedately will appear transitioned in.
        /// </summary>
        public void Show()
        {
            if (DebugLogTransitions) Debug.Log("UITransitioner:\t\t" + name + "\t\tSHOWN", gameObject);

            if (rt == null) rt = GetComponent<RectTransform>();
            // Snaps without touching focus input or firing events; Update does nothing because the
            // state is already settled.
            rt.anchoredPosition = anchoredPosWhenShown;
            state = TransitionState.TransitionedIn;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// The object immedately will appear transitioned out.
        /// </summary>
        public void Hide()
        {
            if (DebugLogTransitions) Debug.Log("UITransitioner:\t\t" + name + "\t\tHIDDEN", gameObject);

            // Stops any running slide, since the state is no longer transitioning and the object
            // is inactive; no end event fires.
            state = TransitionState.TransitionedOut;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Moves the object in from the specified direction, sliding onto the specified anchorPos.
        /// </summary>
        public void TransitionInFrom(Direction inFrom)
        {
            // Example: inFrom Left becomes Right here, Transition swaps it back to Left, so the
            // element starts off the left edge and slides right; Top and Bottom pass through
            // unchanged.
            var newDir = inFrom;
            switch (inFrom)
            {
                case Direction.Left: newDir = Direction.Right; break; // Convert from direction that the item will appear from to the direction it will be placed at
                case Direction.Right: newDir = Direction.Left; break;
            }

            Transition(Trans.In, newDir);
        }

        /// <summary>
        /// Moves the object out towards the specified direction, sliding off the current anchorPos.
        /// </summary>
        public void TransitionOutTo(Direction outTo)
        {
            // Out is not swapped, so the element leaves towards outTo.
            Transition(Trans.Out, outTo);
        }

        // Utilities
        [ContextMenu("Transition/In/From center")]
        public void Transition_In_From_Center()
        {
            // None falls to the default branch, so the slide starts from the parent's local
            // origin.
            TransitionInFrom(Direction.None);
        }

        [ContextMenu("Transition/In/From left")]
        public void Transition_In_From_Left()
        {
            TransitionInFrom(Direction.Left);
        }

        [ContextMenu("Transition/In/From right")]
        public void Transition_In_From_Right()
        {
            TransitionInFrom(Direction.Right);
        }

        [ContextMenu("Transition/In/From top")]
        public void Transition_In_From_Top()
        {
            TransitionInFrom(Direction.Top);
        }

        [ContextMenu("Transition/In/From bottom")]
        public void Transition_In_From_Bottom()
        {
            TransitionInFrom(Direction.Bottom);
        }

        [ContextMenu("Transition/Out/To center")]
        public void Transition_Out_To_Center()
        {
            TransitionOutTo(Direction.None);
        }

        [ContextMenu("Transition/Out/To left")]
        public void Transition_Out_To_Left()
        {
            TransitionOutTo(Direction.Left);
        }

        [ContextMenu("Transition/Out/To right")]
        public void Transition_Out_To_Right()
        {
            TransitionOutTo(Direction.Right);
        }

        [ContextMenu("Transition/Out/To top")]
        public void Transition_Out_To_Top()
        {
            TransitionOutTo(Direction.Top);
        }

        [ContextMenu("Transition/Out/To bottom")]
        public void Transition_Out_To_Bottom()
        {
            TransitionOutTo(Direction.Bottom);
        }

        #endregion
    }
}
