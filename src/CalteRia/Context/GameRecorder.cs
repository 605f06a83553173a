#region

using CalteRia.Player;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NLog;
using CalteRia.Save;
using CalteRia.Scene;
using CalteRia.Helper;
using CalteRia.Input;

#endregion

namespace CalteRia.Context;

/// <summary>
///     Handles input recording and playback for demos, and allows the player to
///     make a recording without creating a demo.
/// </summary>
public class GameRecorder {
    /// <summary>
    /// Also used for the fade-in when playback starts and the fade-out stacked near the end of a
    /// demo.
    /// </summary>
    private const float
        FADE_DURATION = 1.5f; //Fade duration to use when returning to timecards or the start of the recording.

    //Recording State
    private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Only accumulated by ComputePlaybackFrame while a frame is held, and reset to zero when
    /// playback starts.
    /// </summary>
    private float mCurrenFrameDuration;

    /// <summary>
    /// While recording this tracks the frame count, so the debug string shows how many frames have
    /// been captured.
    /// </summary>
    private int
        mCurrentFrame; //What frame of input are we on (playing)? 0-based, if mCurrentFrame == mCurrentRecording.Frames.Count, the recording is over.

    //Playback state
    private List<Keys> mEnabledKeys; //Keys to apply when playing a recording

    /// <summary>
    /// The seed, level reset and starting properties are applied on the first started tick of
    /// playback, after any level switch, not in StartPlayback.
    /// </summary>
    private bool mFirstFrameProcessed;

    private GameRecording
        mGameRecording; //Our current recording

    /// <summary>
    /// Stop only pops the context when this is set, so it must be decided before playback runs.
    /// </summary>
    private bool
        mStackedContext; //Did we create a new level just for this recording (so we'll remove it when we're done).

    private RecordingState mState;

    private float mTimer; //how long has the current recording been running?

    public bool RecordingEnabled { get; set; }

    public Keys RecordKey { get; set; }

    public Keys PlayKey { get; set; }

    public RecordingState CurrentState => mState;

    public enum RecordingState {
        Idle,
        Recording,
        Playing
    }

    /// <summary>
    ///     Keys that can be inside of a recording. Play doesn't count as one because it can be used inside of a recording
    ///     to stop it.
    /// </summary>
    public List<Keys> EnabledKeys {
        // The record and play keys are added on every read, so a list assigned through the setter
        // always ends up holding both.
        get {
            if (!mEnabledKeys.Contains(RecordKey)) {
                mEnabledKeys.Add(RecordKey);
            }

            if (!mEnabledKeys.Contains(PlayKey)) {
                mEnabledKeys.Add(PlayKey);
            }

            return mEnabledKeys;
        }
        set => mEnabledKeys = value;
    }

    public bool IsPlaying => CurrentState == RecordingState.Playing;
    public bool IsIdle => CurrentState == RecordingState.Idle;
    public bool IsRecording => CurrentState == RecordingState.Recording;

    public GameRecording Recording => mGameRecording;

    public static GameRecorder Singleton => msSingleton;

    public GameRecorder() {
        // The last constructed instance becomes the singleton.
        msSingleton = this;

        EnabledKeys = new List<Keys>();

        RecordingEnabled = false;
    }

    public void StartRecording() {
        mGameRecording = new GameRecording();
        mGameRecording.UseCompression = true;

        // The same seed is applied before playback so random events replay identically to the
        // recorded run.
        SyrirenMath.Randomize(mGameRecording.RandomSeed);

        //Reset the level to its default
        Scene2d.Active.Reset();
        // Reset must come before the starting properties, or the reset would undo them.
        mGameRecording.ApplyStartingProperties(); //simulates the player getting on the level

        mTimer = 0.0f;
        mCurrentFrame = 0;
        mState = RecordingState.Recording;
    }

    public void StartPlayback(GameRecording recording) {
        // A null recording leaves the state unchanged, so pressing play with nothing recorded does
        // nothing.
        if (recording == null) {
            return;
        }

        mGameRecording = recording;
        mState = RecordingState.Playing;
        mCurrentFrame = 0;
        mCurrenFrameDuration = 0.0f;
        mTimer = 0.0f;

        //if we're not already on the level with this recording - load it.
        if (Scene2d.Active == null || recording.LevelPath != ContextManager.Singleton.CurrentContextPath) {
            mStackedContext = true;

            //Overwrite player 1's save with this recording's save.
            var pm = PlayerManager.Singleton;
            if (pm.LocalHostPlayer == null) {
                pm.AddPlayer(SyrirenInputType.Controller1, 0);
            }

            // The recording's save must replace the host save before the level loads so the level
            // sees the recorded progress.
            pm.LocalHostPlayer.Save = (PlayerSave)mGameRecording.SaveGame;
            mGameRecording.SaveGame.Loaded =
                true; //mark the save as being loaded so we don't try to overwrite it with a smaller save.
            mGameRecording.SaveGame.RequestLoad = false; //so the save won't get loaded from disk during this.
            mGameRecording.SaveGame.SaveDisabled = true; //so the save won't get written out to disk during this level.

            //Fade to black, then switch to the context quietly
            ContextManager.Singleton.SwitchToContext(recording.LevelPath,
                FADE_DURATION,
                Color.Black,
                true);
        } else {
            mStackedContext = false;
        }

        mFirstFrameProcessed = false;
    }

    public void Stop() {
        //pop our temp context
        if (CurrentState == RecordingState.Playing && mStackedContext) {
            //Start the pop, using who knows what random value.
            SyrirenMath.Randomize(GuidHelper.NewGuid().GetHashCode());
            // The seed is rerandomized first so the level returned to does not replay the demo's
            // random sequence.
            ContextManager.Singleton.PopContext(FADE_DURATION, Color.Black);
        }

        mState = RecordingState.Idle;
    }

    public void Tick(float deltaTime) {
        // Nothing is recorded or played until the level has started, so a level switch during
        // playback simply delays the first frame.
        if (Scene2d.Active == null || !Scene2d.Active.Started) {
            return;
        }

        //Don't increase timers, switch states etc while around changing levels or timecards.  that gets confusing.
        //also, by checking this, we stop our timer just when the fade starts, failing to capture the last bit of input.  so we record 1.5s of inputs at the end automatically.
        bool ok_simulate = ContextManager.Singleton.State == ContextManager.LoadingState.None;

        InputManager input = InputManager.Singleton;

        //Handle Key Presses
        if (!IsPlaying && input.IsKeyJustPressed(RecordKey, false)) {
            // Record starts a recording from idle; the record key while recording stops it.
            if (IsIdle) {
                StartRecording();
            } else {
                Stop();
            }
        } else if (!IsRecording &&
                   input.IsKeyJustPressed(PlayKey, false) || (IsPlaying &&
                                                              input.SomeonePressedStart(false, out _) !=
                                                              SyrirenInputType.None)) {
            // Play starts a demo only from idle; the play key or any start press while playing
            // stops it.
            if (IsIdle) {
                StartPlayback(mGameRecording);
            } else {
                Stop();
            }
        }

        if (mState == RecordingState.Recording) {
            //Make an input frame, insert it into our recording
            var frame = new GameRecording.InputFrame();
            frame.Time = mTimer;
            frame.Duration = deltaTime;

            //Fill the frame with input data
            input.FillInputFrame(ref frame.Keyboard, ref frame.GamePad);

            //Save off the input data
            mGameRecording.AddFrame(frame);

            // Recording only appends frames, so frame count equals the next frame index.
            mCurrentFrame = mGameRecording.FrameCount;
        }
        //Handle Playback
        else if (mState == RecordingState.Playing) {
            //Initial Playback Setup
            if (!mFirstFrameProcessed) {
                mFirstFrameProcessed = true;

                SyrirenMath.Randomize(mGameRecording.RandomSeed);

                //Reset the level to its default
                Scene2d.Active.Reset();
                mGameRecording.ApplyStartingProperties(); //simulates the player getting on the level

                // A zero-length fade followed by a fade-out of FADE_DURATION gives a fade in from
                // black over 1.5 seconds.
                Scene2d.Active.CurrentCamera.Fader.StartFade(0.0f);
                Scene2d.Active.CurrentCamera.Fader.StopFade(FADE_DURATION);
            }

            //Advance the current frame
            GameRecording.InputFrame current = Recording.FrameAt(mCurrentFrame);
            // Current is read before ComputePlaybackFrame advances the index, so the input system
            // gets both the previous and the next frame.
            GameRecording.InputFrame playback = ComputePlaybackFrame(deltaTime);

            //stack our fade (if any) on top of the fade that's already running to big, smooth finish.
            if (mTimer + FADE_DURATION > mGameRecording.Duration &&
                mStackedContext &&
                !Scene2d.Active.CurrentCamera.Fader.IsFading) {
                Scene2d.Active.CurrentCamera.Fader.StartFade(FADE_DURATION);
            }

            // A null frame means the index has run past the last frame, which ends playback.
            if (playback != null) {
                //apply the input.
                if (ok_simulate) {
                    ContextManager.Singleton.DisplayMessage(ToDebugString());
                    input.ApplyInputFrame(playback.Keyboard, EnabledKeys, new List<Keys>(), playback.GamePad, current?.GamePad);
                }
            } else {
                //end recording.
                Stop();
            }
        }

        // The timer is frozen during context loading so frame times stay aligned with the level.
        if (ok_simulate) {
            mTimer += deltaTime;
        }
    }

    /// <summary>
    ///     Advances through the recording and returns the frame that should be fed into the input engine.
    /// </summary>
    public GameRecording.InputFrame ComputePlaybackFrame(float deltatime) {
        GameRecording.InputFrame playbackFrame = mGameRecording.FrameAt(mCurrentFrame);
        GameRecording.InputFrame nextFrame = mGameRecording.FrameAt(mCurrentFrame + 1);

        //If we're running out of movement on the current frame, apply the next one.
        if (nextFrame == null || mTimer >= nextFrame.Time) {
            mCurrentFrame++;
            playbackFrame = nextFrame;
        } else {
            mCurrenFrameDuration += deltatime;
        }

        return playbackFrame;
    }

    public string ToDebugString() {
        string current_text = CurrentState == RecordingState.Playing ?
            string.Format("{0} / {1}", mCurrentFrame, mGameRecording.FrameCount) : mCurrentFrame.ToString();

        // The time is shown as minutes, seconds and milliseconds, for example 1:05.250.
        return string.Format("{0} - Frames : {2} - Time : {1:m\\:ss\\.fff}",
            CurrentState,
            TimeSpan.FromSeconds(mTimer),
            current_text);
    }

    #region Singleton

    private static GameRecorder msSingleton;

    #endregion
}
