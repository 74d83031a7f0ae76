using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    /// <summary>
    /// Manages StateBehaviours at runtime
    /// </summary>
    public class StateMachine : MonoBehaviour
    {
        [Tooltip("If true, will enable/disable the state's GameObject when the state machine enters/exits it")]
        public bool DebugLog;

        [Tooltip("SetActive gameObject according to its stat's Active value")]
        public bool SynchGameObjectActiveState = true;

        [Tooltip("Enable/Disable stat component according to its stat's Active value")]
        public bool SynchComponentActiveState = true;

        [Tooltip("If set will enter this state on Start")]
        public StateBehaviour FirstState;

        /// <summary>
        /// Starts with an empty handler so Invoke never needs a null check.
        /// </summary>
        public event Action<IState> OnStateChanged = s => { };

        /// <summary>
        /// Last state that was executed by this machine.
        /// Can be null
        /// </summary>
        public IState LastState { get; protected set; }

        /// <summary>
        /// Current state executed by this machine.
        /// Can be null
        /// </summary>
        public IState CurrentState { get; protected set; }

        /// <summary>
        /// The state that is about to be entered or is currently entering.
        /// Is set to null when the state is changed
        /// </summary>
        public IState NextState { get; protected set; }

        /// <summary>
        /// All States managed by this state machine.
        /// Unless explicitly setup all child states are counted as potential states.
        /// </summary>
        public IState[] States { get; protected set; }

        protected CancellationTokenSource _transitionCts;
        protected CancellationTokenSource _pendingTransitionCts;

        /// <summary>
        /// Last state machine transition task
        /// </summary>
        protected Task _transition;

        /// <summary>
        /// Last change state task
        /// </summary>
        protected Task _pendingTransition;

        /// <summary>
        /// States are collected once. GetComponentsInChildren skips inactive objects by default, so
        /// states already inactive before Awake are not managed. Every collected state is then
        /// switched off so only the entered state ends up active.
        /// </summary>
        protected virtual void Awake()
        {
            // Setup available states
            States = GetComponentsInChildren<IState>();

            foreach (var state in States)
            {
                SynchMonoState(state, false);
            }
        }

        /// <summary>
        /// async void: an exception from the first transition reaches Unity's synchronization
        /// context rather than a caller.
        /// </summary>
        protected virtual async void Start()
        {
            //  Transition to first state
            if (FirstState != null) 
            {
                await ChangeState(FirstState);
            }
        }

        /// <summary>
        /// Cancelling does not stop an Exit or Enter already running; StateTransition checks for
        /// destruction after Enter.
        /// </summary>
        protected virtual void OnDestroy()
        {
            // Cancel pending transition
            if (_pendingTransitionCts != null)
            {
                _pendingTransitionCts.Cancel();
                _pendingTransitionCts.Dispose();
            }

            //  Cancel transition
            if (_transitionCts != null)
            {
                _transitionCts.Cancel();
                _transitionCts.Dispose();
            }
        }

        /// <summary>
        /// Return the first state of type T or null if no state of the given type is found
        /// </summary>
        public T GetState<T>()
            where T : IState
        {
            return (T)States.FirstOrDefault(s => s is T);
        }

        /// <summary>
        /// Start the transition to the state of the specified type
        /// It will cancel all previous transition requests that aren't complete yet
        /// </summary>
        public Task ChangeState<T>() where T : IState
        {
            IState nextState = States.FirstOrDefault(s => s is T);

            if (nextState == null)
            {
                throw new ArgumentException("No state of type " + typeof(T).Name + " found.");
            }

            return ChangeState(nextState);
        }

        /// <summary>
        /// Start transition to the specified state.
        /// It will cancel all previous transition requests that aren't complete yet
        /// </summary>
        public async Task ChangeState(IState state)
        {
            // A null or foreign state throws here, before any pending request is cancelled.
            if (!States.Contains(state))
            {
                throw new ArgumentException("State " + state + " is not a state of the StateMachine " + name);
            }

            // During Enter, CurrentState is already the incoming state, so repeating that request
            // while it enters is ignored.
            if (CurrentState == state)
            {
                return;
            }

            //  Cancel previous transition request
            if (_pendingTransitionCts != null)
            {
                // A superseded request still waiting for the previous transition throws
                // OperationCanceledException; one already inside its own transition is stopped
                // through _transitionCts instead.
                _pendingTransitionCts.Cancel();
            }

            var cts = new CancellationTokenSource();

            try 
            {
                _pendingTransitionCts = cts; 
                _pendingTransition = ChangeStateInternal(state, _pendingTransitionCts.Token);
                await _pendingTransition;
            }
            finally 
            {
                cts.Dispose();

                //  A newer request owns the field now
                if (_pendingTransitionCts == cts)
                {
                    _pendingTransitionCts = null; 
                }
            }
        }

        /// <summary>
        /// Cancels the running transition and waits for it, so two transitions never run Exit or
        /// Enter at once. The running one only checks its token after Exit, so an Enter in progress
        /// completes first.
        /// </summary>
        private async Task ChangeStateInternal(IState state, CancellationToken ct)
        {
            //  Cancel previous transition
            if (_transitionCts != null) 
            {
                _transitionCts.Cancel();
                await _transition;

                ct.ThrowIfCancellationRequested();
            }

            _transitionCts = new CancellationTokenSource();

            try { 
                _transition = StateTransition(state, _transitionCts.Token);
                await _transition;
            }
            finally { 
                if (_transitionCts != null)
                {
                    _transitionCts.Dispose();
                }
                
                _transitionCts = null; 
            }
        }

        /// <summary>
        /// Order: Exit the current state, switch it off, record LastState, clear CurrentState, then
        /// Enter the next. Between Exit and Enter CurrentState is null.
        /// </summary>
        private async Task StateTransition(IState nextState, CancellationToken token)
        {
            NextState = nextState;

            //  Call OnExit on current state
            try
            {
                if (DebugLog && CurrentState != null)
                {
                    Debug.Log("[FSM] Exit " + CurrentState.GetType().Name);
                }

                if (CurrentState != null)
                {
                    await CurrentState.Exit();
                }

                SynchMonoState(CurrentState, false);
            }
            catch (Exception e)
            {
                // A failing Exit is logged and the state still switched off; the transition
                // carries on.
                Debug.LogException(e);
                SynchMonoState(CurrentState, false);
            }
            finally
            {
                LastState = CurrentState;
                CurrentState = null;
            }

            //  Cancel if OnExit resulted in a state change
            if (token.IsCancellationRequested)
            {
                // Leaves CurrentState null; the newer request supplies the next state.
                return;
            }

            //  Call OnEnter of next state
            if (DebugLog)
            {
                Debug.Log("[FSM] Enter " + NextState.GetType().Name);
            }

            CurrentState = NextState;
            // With syncing on, Enter runs while the state's component and GameObject are still
            // off; they are switched on afterwards. If Enter throws, the state stays CurrentState
            // but inactive and OnStateChanged is not raised.
            await CurrentState.Enter();

            // Discard call if StateMachine was destroyed while entering a state
            if (this == null)
            {
                return;
            }

            SynchMonoState(CurrentState, true);
            OnStateChanged.Invoke(CurrentState);
        }

        private void SynchMonoState(IState state, bool active)
        {
            // A non-null state that is not a MonoBehaviour causes a NullReferenceException here.
            if (state != null && SynchComponentActiveState)
                (state as MonoBehaviour).enabled = active;

            if (state != null && SynchGameObjectActiveState)
                (state as MonoBehaviour).gameObject.SetActive(active);
        }
    }
}
