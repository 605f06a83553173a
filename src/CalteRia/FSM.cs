/*
 * Runs a state machine whose states are delegates kept in a list, so a state's byte number is its
 * position in the order AddState was called. Tick, PostTick and Render forward to the current
 * state's delegate with the matching StateStep. ChangeState calls the old state's Destructor and
 * then the new state's Constructor, while SetState calls only the new Constructor. HasChanged
 * reports a switch until the next PreTick clears it.
 */
using NLog;
using System;
using System.Collections.Generic;

namespace CalteRia
{
    public class FSM
    {
        public enum StateStep : int
        {
            Constructor = 0,
            Tick,
            PostTick,
            Render,
            Destructor
        }

        public delegate void State(StateStep stateStep, float deltaTime);

        /// <summary>
        /// Marks no current, next or previous state. Because indexes are bytes, only states 0 to
        /// 254 can be selected.
        /// </summary>
        public const byte NO_STATE = 255;

        protected static Logger _log = LogManager.GetCurrentClassLogger();

        private List<State> _states = new List<State>();
        private byte _currentState = NO_STATE;
        private byte _nextState = NO_STATE;
        private byte _previousState = NO_STATE;

        private bool _hasChanged = false;
        public bool HasChanged
        {
            get { return _hasChanged; }
        }

        /// <summary>
        /// Keeps HasChanged true across the next PreTick. PostTick clears this flag, so it covers a
        /// single tick.
        /// </summary>
        public bool CanChangeBetweenTicks { get; set; }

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

        public string NextStateName
        {
            get { return GetStateName(NextState); }
        }

        public string PreviousStateName
        {
            get { return GetStateName(PreviousState); }
        }

        public void Init()
        {
            _currentState = NO_STATE;
            _hasChanged = false;
        }

        public void PreTick()
        {
            if (!CanChangeBetweenTicks)
                _hasChanged = false;
        }

        public void Tick(float deltaTime)
        {
            if (_currentState != NO_STATE)
                _states[_currentState](StateStep.Tick, deltaTime);
        }

        public void PostTick(float deltaTime)
        {
            if (_currentState != NO_STATE)
                _states[_currentState](StateStep.PostTick, deltaTime);

            // Clearing the flag here lets the following PreTick reset HasChanged as usual.
            if (CanChangeBetweenTicks)
                CanChangeBetweenTicks = false;
        }

        public void Render()
        {
            if (_currentState != NO_STATE)
                _states[_currentState](StateStep.Render, 0);
        }

        public void AddState(State state)
        {
            _states.Add(state);
        }

        public bool IsInState(byte state)
        {
            return _currentState == state;
        }

        public void Uninit()
        {
            _currentState = NO_STATE;
            _states.Clear();
        }

        /// <summary>
        /// Example: if the first delegate added points to a method named Idle, state 0 gives
        /// "Idle", 255 gives "None", and any index past the list gives "Invalid".
        /// </summary>
        public string GetStateName(byte state)
        {
            if (state == NO_STATE)
                return "None";

            if (state >= _states.Count)
                return "Invalid";

            return _states[state].Method.Name;
        }

        /// <summary>
        /// Switches state without calling the old state's Destructor and clears PreviousState. An
        /// index outside the list is still stored as current, but no Constructor runs for it.
        /// </summary>
        public void SetState(byte newState)
        {
            _previousState = NO_STATE;
            _currentState = newState;

            if (newState >= 0 && newState < _states.Count)
                _states[_currentState](StateStep.Constructor, 0);

            _hasChanged = true;
        }

        /// <summary>
        /// Indexes outside the list are ignored. The old Destructor runs, the old index moves to
        /// PreviousState, and then the new Constructor runs. NextState and IsChanging hold the
        /// target only while those two calls run.
        /// </summary>
        public void ChangeState(byte newState)
        {
            if (newState >= 0 && newState < _states.Count)
            {
                _nextState = newState;

                if (_currentState >= 0 && _currentState < _states.Count)
                    _states[_currentState](StateStep.Destructor, 0);

                _previousState = _currentState;
                _currentState = newState;

                _states[_currentState](StateStep.Constructor, 0);

                _hasChanged = true;
                _nextState = NO_STATE;
            }
		}
	}
}
