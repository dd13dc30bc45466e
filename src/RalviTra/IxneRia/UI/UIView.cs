/*
 * Base for animated UI panels, built on a four-state machine. Show and Hide either switch state at
 * once or play the Animator states "Show" or "Hide". In the animated case WaitForAnimation waits
 * for the clip's length, then settles the state and raises the animation events. Awake marks the
 * view Visible and Start calls Hide(true), so every view starts hidden. The first-animation flag
 * lets that first call bypass the guard that ignores repeated requests.
 */
using System.Collections;
using UnityEngine;

namespace RalviTra.IxneRia.UI
{
    /// <summary>
    /// Base class for an UI panel. Subclasses extend it with their own behaviour.
    /// </summary>
    public class UIView : MonoBehaviour
    {
        #region Variables Declarations
        // Public Types
        public enum States
        {
            /// <summary>
            /// The two TransitionTo states last while an animation plays; Hidden is the only state
            /// with the GameObject deactivated by this class.
            /// </summary>
            Hidden,
            Visible,
            TransitionToVisible,
            TransitionToHidden
        }

        /// <summary>
        /// The animation event argument classes carry no data and only fill the delegate
        /// signatures.
        /// </summary>
        public class AnimationStartedArgs { }
        public class AnimationEndedArgs { }
        public class StateChangedArgs
        {
            public StateChangedArgs(States oldState, States newState)
            {
                OldState = oldState;
                NewState = newState;
            }

            public States OldState { get; private set; }
            public States NewState { get; private set; }
        }

        // Delegates
        public delegate void AnimationStartedDelegate(UIView sender, AnimationStartedArgs eventArgs);
        public delegate void AnimationEndedDelegate(UIView sender, AnimationEndedArgs eventArgs);
        public delegate void StateChangedDelegate(UIView sender, StateChangedArgs eventArgs);       

        // Public Variables
        public States State
        {
            get
            {
                return _state;
            }
            protected set
            {
                // Assigning the current state again raises no StateChangedEvent.
                if (_state == value)
                    return;
                
                States oldState = _state;
                _state = value;
                OnStateChanged(new StateChangedArgs(oldState, _state));
            }
        }

        // Protected Properties
        protected Animator Animator
        {
            get
            {
                return _animator;
            }
        }

        // Events
        public event AnimationStartedDelegate AnimationStartedEvent;
        void OnAnimationStarted(AnimationStartedArgs eventArgs)
        {
            // The delegate is copied to a local so the null check and the call use the same
            // subscriber list.
            var handler = AnimationStartedEvent;
            if (handler != null)
                handler(this, eventArgs);
        }

        public event AnimationEndedDelegate AnimationEndedEvent;
        void OnAnimationEnded(AnimationEndedArgs eventArgs)
        {
            var handler = AnimationEndedEvent;
            if (handler != null)
                handler(this, eventArgs);
        }

        public event StateChangedDelegate StateChangedEvent;
        void OnStateChanged(StateChangedArgs eventArgs)
        {
            var handler = StateChangedEvent;
            if (handler != null)
                handler(this, eventArgs);
        }

        // Inspector Variables
        [SerializeField]
        private Animator _animator;

        // Private Variables
        private bool _isFirstAnimation;
        private States _state;
        #endregion
        
        #region MonoBehaviour CallBacks
        public virtual void OnDestroy()
        {
            // Dropping all subscribers on destroy means no handler is called by, or kept alive
            // through, this view afterwards.
            AnimationEndedEvent = null;
            AnimationStartedEvent = null;
            StateChangedEvent = null;
        }

        public virtual void Awake()
        {
            // An Animator set in the Inspector wins; otherwise one on this GameObject is used, and
            // if there is none Show and Hide switch immediately.
            if(_animator == null)
                _animator = GetComponent<Animator>();
            
            _isFirstAnimation = true;
            // The backing field is written directly so no StateChangedEvent fires during Awake.
            _state = States.Visible;
        }

        /// <summary>
        /// Hides this view immediately on start
        /// </summary>
        public virtual void Start()
        {
            Hide(true);
        }
        #endregion

        #region Public & Protected Methods
        public virtual void Show(bool immediate = false)
        {
            // Repeat requests are ignored unless this is the first call. For example, right after
            // Awake the state is Visible, but a first Show still runs.
            if(State == States.Visible || State == States.TransitionToVisible)
                if(!_isFirstAnimation)
                    return;
            
            _isFirstAnimation = false;
            
            // Show animation
            gameObject.SetActive(true);
            // The object is activated above even for the animated path, since Unity cannot start a
            // coroutine on an inactive GameObject.
            if(immediate || Animator == null)
            {
                State = States.Visible;
            }
            else
            {
                State = States.TransitionToVisible;
                Animator.Play("Show");
                StartCoroutine(WaitForAnimation());
            }
        }
        public virtual void Hide(bool immediate = false)
        {
            // A Hide during TransitionToVisible is not blocked, so it interrupts a running show.
            if(State == States.Hidden || State == States.TransitionToHidden)
                if(!_isFirstAnimation)
                    return;
            
            _isFirstAnimation = false;

            // Hide animation
            if (immediate || Animator == null)
            {
                // Only the immediate path deactivates here; the animated path deactivates at the
                // end of WaitForAnimation.
                gameObject.SetActive(false);
                State = States.Hidden;
            }
            else
            {
                State = States.TransitionToHidden;
                Animator.Play("Hide");
                StartCoroutine(WaitForAnimation());
            }
        }

        protected virtual IEnumerator WaitForAnimation()
        {
            // Start event
            OnAnimationStarted(new AnimationStartedArgs());
            States transition = State;

            // Wait for animation to end. The Animator takes up the played state on its next
            // update, so clip info is read from the next frame on.
            yield return null;
            while (Animator.GetCurrentAnimatorClipInfo(0).Length == 0)
            {
                // Layer 0 may report no clip yet, so this polls once per frame until one appears.
                yield return null;
            }
            // The wait is the clip length in scaled time, for example 0.5 s for a half-second
            // clip, regardless of any Animator speed.
            yield return new WaitForSeconds(Animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);

            // Change State. A Show or Hide issued meanwhile runs its own wait, so this one ends
            // without settling the state or raising the finish event.
            if (State != transition)
                yield break;
            if (State == States.TransitionToHidden)
            {
                gameObject.SetActive(false);
                State = States.Hidden;
            }
            else if (State == States.TransitionToVisible)
                State = States.Visible;

            // Finish event
            OnAnimationEnded(new AnimationEndedArgs());
        }
        #endregion
    }
}
