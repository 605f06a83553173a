/*
 * Plays a Cutscene as a scene object. Play stops any current run and resets and re-inits every
 * cast. Each Tick then updates the running actions and ends the ones that are done. It starts
 * further actions in list order while no blocking action is running, ticks every cast, and
 * finishes once nothing is left. Stop and Skip end a run early, and Render draws the casts only
 * while playing.
 */
using System.Collections.Generic;
using CalteRia.Attributes;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Plays a cutscene in a scene: each action starts on its cast in turn; the player waits on
    /// a blocking action until it is done, and goes straight on after one that is not. Skip runs
    /// the rest of the actions at once to their end state.
    /// </summary>
    [SyrirenSerializable]
    public class CutscenePlayer : GameObject2d, ICutsceneController
    {
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        public Cutscene Cutscene { get; set; } = new Cutscene();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        public bool PlayOnStart { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        public bool TakeoverCamera { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        public bool MovesCameraOnStart { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        public bool IsPausingPlayerKO { get; set; } = true;

        public bool IsPlaying { get; private set; }
        /// <summary>
        /// A cutscene lock can be sent only while a run is in progress.
        /// </summary>
        public bool CanSendCutsceneLock => IsPlaying;

        /// <summary>
        /// _next is the index of the next action to start. _running holds actions that have started
        /// but are not yet done, in the order they started.
        /// </summary>
        private int _next;
        private readonly List<CutsceneAction> _running = new List<CutsceneAction>();

        public override void Init()
        {
            base.Init();
            // This runs once, before any Play. Each action gets its Cutscene here, and
            // CastInstance and CastName need that to be set.
            foreach (CutsceneAction action in Cutscene.Actions)
            {
                action.Cutscene = Cutscene;
                if (action is INeedCutscenePlayer needsPlayer)
                    needsPlayer.CutscenePlayer = this;
                action.Init();
            }
        }

        public override void ValidateSetup(Context.ContextValidator validator)
        {
            base.ValidateSetup(validator);
            foreach (CutsceneAction action in Cutscene.Actions)
                action.ValidateSetup(validator);
        }

        public override void Reset()
        {
            base.Reset();
            // Stopping first means a run left over from before starts again from the first action.
            Stop();
            if (PlayOnStart)
                Play();
        }

        public void Play()
        {
            // Stop clears the flags of every action and sets _next back to 0. Reset before Init
            // then keeps offsets, follows and scrolling from an earlier run from carrying over.
            Stop();
            foreach (CutsceneCast cast in Cutscene.Casting)
            {
                cast.Reset();
                cast.Init(Cutscene);
            }
            IsPlaying = true;
        }

        /// <summary>Runs every action left at once, to its end state.</summary>
        public void Skip()
        {
            if (!IsPlaying)
                return;
            // Running actions end in fast-forward first. Then each action not yet started is
            // started and ended at once, in list order. The casts are not ticked.
            foreach (CutsceneAction action in _running)
                action.End(true);
            _running.Clear();
            while (_next < Cutscene.Actions.Count)
            {
                CutsceneAction action = Cutscene.Actions[_next++];
                action.Start(action.CastInstance, true);
                action.End(true);
            }
            Finish();
        }

        public void Stop()
        {
            foreach (CutsceneAction action in Cutscene.Actions)
                action.Uninit();
            _running.Clear();
            _next = 0;
            Cutscene.StopLoopingSounds();
            IsPlaying = false;
        }

        private void Finish()
        {
            IsPlaying = false;
            Cutscene.StopLoopingSounds();
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            if (!IsPlaying)
                return;
            for (int i = 0; i < _running.Count; i++)
            {
                _running[i].Tick(deltaTime);
                if (_running[i].IsDone)
                {
                    _running[i].End(false);
                    // Stepping i back after RemoveAt keeps the loop on the element that moved into
                    // slot i.
                    _running.RemoveAt(i--);
                }
            }
            // Actions start until a blocking one is running. For example, with A (non-blocking,
            // lasting), B (blocking, lasting) and C, one Tick starts A and B and stops before C. C
            // then starts on the Tick that removes B. An action that is done on Start ends at
            // once, so it never holds the list. Actions started here are not ticked until the next
            // frame.
            while (_next < Cutscene.Actions.Count && !_running.Exists(a => a.IsBlocking))
            {
                CutsceneAction action = Cutscene.Actions[_next++];
                // CastInstance is null when no cast has the id, and that null is passed on as it
                // is.
                action.Start(action.CastInstance, false);
                if (action.IsDone)
                    action.End(false);
                else
                    _running.Add(action);
            }
            // Casts tick after the actions, so changes the actions make this frame are in place
            // before casts follow and animate.
            foreach (CutsceneCast cast in Cutscene.Casting)
                cast.Tick(Cutscene, deltaTime);
            // An empty action list finishes on the first Tick. Casts are still ticked that frame.
            if (_next >= Cutscene.Actions.Count && _running.Count == 0)
                Finish();
        }

        public override void Render()
        {
            base.Render();
            if (!IsPlaying)
                return;
            foreach (CutsceneCast cast in Cutscene.Casting)
                cast.Render(Cutscene, GetRenderPriority());
        }
    }
}
