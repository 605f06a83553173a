/*
 * Runs a byte-indexed state machine in which each state is a delegate called with a step kind and
 * an elapsed time. AddState registers states in order, so a state's index is its position in the
 * list, and NO_STATE (255) means no state. ChangeState runs the old state's Destructor step,
 * records that state as previous, then runs the new state's Constructor step. SetState enters a
 * state directly, with no Destructor call, and clears the previous state. Tick, PostTick and
 * Render forward to the current state's delegate with the matching step. HasChanged stays true
 * after a change until PreTick resets it.
 */
using NLog;
using System.Collections.Generic;

namespace Syriren.System.FSM
{
    public class FSM
    {
        protected static Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A state delegate receives one call per step; the Constructor, Destructor and Render
        /// steps always pass 0 as deltaTime.
        /// </summary>
        public delegate void State(StateStep stateStep, float deltaTime);

        public enum StateStep
        {
            Constructor = 0,
            Tick,
            PostTick,
            Render,
            Destructor
        }

        /// <summary>
        /// Because 255 is reserved, only indices 0 to 254 can name a registered state.
        /// </summary>
        public const byte NO_STATE = 255;

        private bool _hasChanged = false;

        public bool HasChanged
        {
            get { return _hasChanged; }
        }

        /// <summary>
        /// When true, the next PreTick keeps HasChanged set, and PostTick then turns this off
        /// again, so it covers a single frame.
        /// </summary>
        public bool CanChangeBetweenTicks { get; set; } = false;

        public byte CurrentState
        {
            get { return _currentState; }
        }

        public byte NextState
        {
            get { return _nextState; }
        }

        public bool IsChanging
        {
            // _nextState differs from NO_STATE only inside ChangeState, so this reads true only
            // from within the Destructor or Constructor callbacks it runs.
            get { return _nextState != NO_STATE; }
        }

        public byte PreviousState
        {
            get { return _previousState; }
        }

        public bool HasState
        {
            get { return _currentState != NO_STATE; }
        }

        public string CurrentStateName
        {
            get { return GetStateName(CurrentState); }
        }

        public string PreviousStateName
        {
            get { return GetStateName(PreviousState); }
        }

        private byte _currentState = NO_STATE;
        private byte _nextState = NO_STATE;
        private byte _previousState = NO_STATE;

        private List<State> _states = new List<State>();

        /// <summary>
        /// Keeps the registered states and the previous state; only the current state and the
        /// change flag are reset.
        /// </summary>
        public void Init()
        {
            _currentState = NO_STATE;
            _hasChanged = false;
        }

        public void PreTick()
        {
            if (!CanChangeBetweenTicks)
            {
                _hasChanged = false;
            }
        }

        public void Tick(float deltaTime)
        {
            if (_currentState != NO_STATE)
            {
                _states[_currentState].Invoke(StateStep.Tick, deltaTime);
            }
        }

        public void PostTick(float deltaTime)
        {
            if (_currentState != NO_STATE)
            {
                _states[_currentState].Invoke(StateStep.PostTick, deltaTime);
            }
            if (CanChangeBetweenTicks)
            {
                CanChangeBetweenTicks = false;
            }
        }

        public void Render()
        {
            if (_currentState != NO_STATE)
            {
                _states[_currentState].Invoke(StateStep.Render, 0.0f);
            }
        }

        public void AddState(State state)
        {
            // The new state's index is the count before adding, e.g. the third call registers
            // index 2.
            _states.Add(state);
        }

        public bool IsInState(byte state)
        {
            return _currentState == state;
        }

        /// <summary>
        /// The previous state keeps its value, so PreviousStateName may report "Invalid" once the
        /// list is empty.
        /// </summary>
        public void Uninit()
        {
            _currentState = NO_STATE;
            _states.Clear();
        }

        public string GetStateName(byte state)
        {
            if (state == NO_STATE)
            {
                return "None";
            }
            if (state >= _states.Count)
            {
                return "Invalid";
            }

            // Uses the name of the delegate's target method, e.g. a state registered as a method
            // named Idle reports "Idle".
            return _states[state].Method.Name;
        }

        /// <summary>
        /// The index is stored even when no delegate is registered for it; Constructor runs only
        /// for a registered index. For example, SetState(NO_STATE) empties the machine with no
        /// callbacks.
        /// </summary>
        public void SetState(byte newState)
        {
            _previousState = NO_STATE;
            _currentState = newState;
            if (newState >= 0 && newState < _states.Count)
            {
                _states[_currentState].Invoke(StateStep.Constructor, 0.0f);
            }
            _hasChanged = true;
        }

        public void ChangeState(byte newState)
        {
            // Unregistered indices, NO_STATE included, are ignored without error; changing to the
            // current state runs its Destructor and then its Constructor.
            if (newState >= 0 && newState < _states.Count)
            {
                // Set before the callbacks so that IsChanging reads true while they run.
                _nextState = newState;
                // When there is no current state, NO_STATE (255) is at least the count, so no
                // Destructor runs.
                if (_currentState >= 0 && _currentState < _states.Count)
                {
                    _states[_currentState].Invoke(StateStep.Destructor, 0.0f);
                }

                _previousState = _currentState;
                _currentState = newState;

                _states[_currentState].Invoke(StateStep.Constructor, 0.0f);
                _hasChanged = true;

                _nextState = NO_STATE;
            }
        }
    }
}
