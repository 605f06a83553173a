/*
 * Drives a HUD dialog bubble, with text, speaker portrait and a timed fade, from audio and speech
 * messages. Init looks up its controls in a menu and must run before any other member touches
 * them. ProcessMessage shows the bubble when a sound hits a marker beginning with "VOBubble_" or a
 * PlaySpeechBubble message arrives, and hides it when that sound stops or a "HideVOBubble" marker
 * is hit. Each Tick refreshes the speaker's "CharActive" sound parameter and advances the timer
 * that finally turns the hidden HUD off, while Render sets visibility from the show flag and the
 * subtitle setting.
 */
using CalteRia.Audio;
using CalteRia.Data;
using CalteRia.Helper;
using CalteRia.Input;
using CalteRia.Localisation;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.Messaging;
using CalteRia.Player;
using System.Collections.Generic;

namespace CalteRia.Cutscenes
{
    public class DialogBubble
    {
        protected static NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();

        private GroupControl _dialogBubbleHUD;

        /// <summary>
        /// With these values a hidden bubble stays up for 0.8 s and is switched off once the fade
        /// timer reaches 0.86 s.
        /// </summary>
        private const float DIALOG_BUBBLE_FADE_TIME = 0.06f;
        private const float DIALOG_BUBBLE_FADE_OUT_DELAY = 0.8f;

        private DialogControl _dialogBubbleText;
        private AnimatedObjectControl _dialogBubblePortrait;

        /// <summary>
        /// Previous text of the bubble; null once a fade-out has completed, and a null or hidden
        /// bubble makes the next show restart the fade timer.
        /// </summary>
        private LocID _dialogBubbleOldText = new LocID();

        private string _dialogBubbleSoundName;
        private string _dialogBubbleMarkerName;

        private bool _dialogBubbleShouldShow;
        /// <summary>
        /// Seconds since the bubble was last shown or hidden; it keeps rising every Tick.
        /// </summary>
        private float _dialogBubbleFadeTimer;

        private string _dialogSpeakerID;

        /// <summary>
        /// Speakers marked active outside the player roster; matched case-insensitively, so "hero"
        /// and "Hero" are the same entry.
        /// </summary>
        private HashSet<string> _dialogActiveGuestSpeakers = new HashSet<string>(System.StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Shared by all instances; when false, Render and the speech-bubble show path keep the HUD
        /// hidden.
        /// </summary>
        public static bool SubtitlesEnabled { get; set; } = true;

        /// <summary>
        /// The casts throw if the named controls exist with a different type; the HUD starts
        /// hidden.
        /// </summary>
        public void Init(GameMenu menu)
        {
            _dialogBubbleHUD = (GroupControl)menu.GetMenuObjectByName("DialogBubbleHUD");
            _dialogBubbleHUD.Visible = false;

            _dialogBubbleText = (DialogControl)menu.GetMenuObjectByName("DialogBubbleText");
            _dialogBubblePortrait = (AnimatedObjectControl)menu.GetMenuObjectByName("DialogBubblePortrait");
        }

        /// <summary>
        /// Clears show state and guest speakers but keeps the current speaker and sound names.
        /// </summary>
        public void Reset()
        {
            _dialogBubbleShouldShow = false;
            _dialogBubbleFadeTimer = 0;
            _dialogBubbleHUD.Visible = false;
            _dialogActiveGuestSpeakers.Clear();
        }

        /// <summary>
        /// The speaker parameter and portrait position are refreshed even while the bubble is
        /// hidden.
        /// </summary>
        public void Tick(float deltaTime)
        {
            RefreshDialogBubbleSpeakerActive(_dialogBubbleSoundName, _dialogSpeakerID);
            UpdateTextPosition(_dialogSpeakerID);

            _dialogBubbleFadeTimer += deltaTime;
            if (!_dialogBubbleShouldShow)
            {
                if (_dialogBubbleHUD.Visible)
                {
                    float alpha = SyrirenMath.Clamp((_dialogBubbleFadeTimer - DIALOG_BUBBLE_FADE_OUT_DELAY) / DIALOG_BUBBLE_FADE_TIME, 0, 1);
                    // For example, after a HideDialogBubble the timer restarts at 0, and this
                    // branch switches the HUD off once it reaches 0.8 + 0.06 = 0.86 s, also
                    // clearing the previous text.
                    if (_dialogBubbleFadeTimer >= DIALOG_BUBBLE_FADE_OUT_DELAY + DIALOG_BUBBLE_FADE_TIME)
                    {
                        _dialogBubbleHUD.Visible = false;
                        _dialogBubbleOldText = null;
                    }
                }
            }
        }

        public void Render()
        {
            if (SubtitlesEnabled)
                _dialogBubbleHUD.Visible = _dialogBubbleShouldShow;
            else
                _dialogBubbleHUD.Visible = false;
        }

        /// <summary>
        /// Does nothing unless both a sound and a speaker are known; a negative ID means no
        /// instance of that sound is found, so no parameter is set.
        /// </summary>
        private void RefreshDialogBubbleSpeakerActive(string soundName, string speakerID)
        {
            if (string.IsNullOrEmpty(soundName) || string.IsNullOrEmpty(speakerID))
                return;

            int instanceID = AudioManagerBase.Singleton.GetSFXIDByName(soundName);
            if (instanceID >= 0)
            {
                AudioManagerBase.Singleton.ResetSFXParameters(instanceID);
                // Parameters are reset before setting CharActive to 1 or 0, so the value follows
                // the speaker's current state on every refresh.
                AudioManagerBase.Singleton.SetSFXParameter(instanceID, "CharActive", IsDialogSpeakerActive(speakerID) ? 1 : 0);
            }
        }

        /// <summary>
        /// Guest speakers are checked first; otherwise the speaker is active if any player reports
        /// that character active.
        /// </summary>
        public bool IsDialogSpeakerActive(string speakerID)
        {
            if (speakerID != null && _dialogActiveGuestSpeakers.Contains(speakerID))
                return true;

            foreach (PlayerInfo player in PlayerManager.Singleton.Players)
            {
                if (player.IsCharacterActive(speakerID))
                    return true;
            }

            return false;
        }

        public void SetDialogGuestSpeakerActive(string speakerID, bool active)
        {
            if (active)
                _dialogActiveGuestSpeakers.Add(speakerID);
            else
                _dialogActiveGuestSpeakers.Remove(speakerID);
        }

        /// <summary>
        /// Path for PlaySpeechBubble messages. A bubble already on screen with text keeps its fade
        /// timer; only a hidden or cleared one restarts it.
        /// </summary>
        private void ShowDialogBubble(string character, LocID dialogText, string soundName, float duration)
        {
            _dialogSpeakerID = character;
            _dialogBubbleSoundName = soundName;

            if (_dialogBubbleOldText == null || _dialogBubbleShouldShow == false)
            {
                _dialogBubbleShouldShow = true;
                _dialogBubbleFadeTimer = 0;
            }
            _dialogBubbleOldText = _dialogBubbleText.Text;
            _dialogBubbleHUD.Visible = SubtitlesEnabled;
            _dialogBubbleText.Text = dialogText;
            _dialogBubbleText.Dlg.ClearOnDone = false;
            // Only dialogs with more than one line get auto-advance, using the given duration for
            // each block.
            if (_dialogBubbleText.Dlg.Lines.Count > 1)
                _dialogBubbleText.Dlg.SetAutoAdvancePerBlock(duration);

            UpdatePortrait(_dialogSpeakerID);

            RefreshDialogBubbleSpeakerActive(_dialogBubbleSoundName, _dialogSpeakerID);
        }

        /// <summary>
        /// Path for sound markers named "VOBubble_&lt;speaker&gt;_&lt;key&gt;"; the key is used as
        /// the localisation ID.
        /// </summary>
        private void ShowDialogBubble(string soundName, string markerName)
        {
            _dialogBubbleSoundName = soundName;
            _dialogBubbleMarkerName = markerName;

            // The limit of 3 keeps underscores in the key: "VOBubble_Hero_line_02" gives speaker
            // "Hero" and key "line_02". A marker with fewer than two underscores is logged and
            // ignored.
            string[] markerTokens = markerName.Split(new char[] { '_' }, 3);
            if (markerTokens.Length < 3)
            {
                _log.Error("MainHUD.ShowDialogBubble: invalid dialog marker '" + markerName + "' in sound '" + soundName + "'. ignoring.");
                return;
            }
            string character = markerTokens[1];
            string key = markerTokens[2];

            _dialogSpeakerID = character;

            if (_dialogBubbleOldText == null || _dialogBubbleShouldShow == false)
            {
                _dialogBubbleShouldShow = true;
                _dialogBubbleFadeTimer = 0;
            }
            _dialogBubbleOldText = _dialogBubbleText.Text;
            // Unlike the speech-bubble path, the HUD is made visible here whatever
            // SubtitlesEnabled says.
            _dialogBubbleHUD.Visible = true;
            _dialogBubbleText.Text = new LocID(key);

            UpdatePortrait(character);

            RefreshDialogBubbleSpeakerActive(_dialogBubbleSoundName, _dialogSpeakerID);
        }

        /// <summary>
        /// Looks for an animation named "Portrait" plus the speaker ID and hides the portrait when
        /// none exists.
        /// </summary>
        private void UpdatePortrait(string speakerID)
        {
            string portraitName = "Portrait" + speakerID;
            if (_dialogBubblePortrait.Animator.HasAnimationByName(portraitName))
            {
                _dialogBubblePortrait.Animator.CurrentAnimationName = portraitName;
                _dialogBubblePortrait.Animator.Visible = true;
            }
            else
                _dialogBubblePortrait.Animator.Visible = false;
        }

        /// <summary>
        /// Keeps the portrait a fixed 22 units left of the text's render position, moving it only
        /// when that X has changed.
        /// </summary>
        private void UpdateTextPosition(string speakerID)
        {
            if (!_dialogBubblePortrait.Visible)
                return;

            float offsetX = _dialogBubbleText.Dlg.RenderPosition.X - 22;
            if (offsetX != _dialogBubblePortrait.Position.X)
                _dialogBubblePortrait.Position = _dialogBubblePortrait.Position.WithX(offsetX);
        }

        /// <summary>
        /// Clearing the sound name stops a later SoundStopped for the same sound from matching, and
        /// restarting the timer begins the 0.8 s fade-out delay.
        /// </summary>
        private void HideDialogBubble()
        {
            _dialogBubbleSoundName = "";
            _dialogBubbleMarkerName = "";

            _dialogBubbleOldText = _dialogBubbleText.Text;
            _dialogBubbleShouldShow = false;
            _dialogBubbleFadeTimer = 0;
        }

        public void ProcessMessage(SyrirenObject sender, Messaging.MessageType messageType, MessageExtraInfo param)
        {
            switch (messageType)
            {
                case Messaging.MessageType.SoundStopped:
                    {
                        if (!(param is SoundMessageExtraInfo soundParam))
                            break;

                        if (soundParam.SoundName == _dialogBubbleSoundName)
                            HideDialogBubble();

                        break;
                    }
                case Messaging.MessageType.SoundMarkerHit:
                    {
                        if (!(param is SoundMarkerHitMessageExtraInfo soundParam2))
                            break;

                        if (soundParam2.MarkerName.StartsWith("VOBubble_"))
                        {
                            ShowDialogBubble(soundParam2.SoundName, soundParam2.MarkerName);
                        }
                        else if (soundParam2.MarkerName == "HideVOBubble")
                        {
                            HideDialogBubble();
                            // Jumping the timer to the delay skips the 0.8 s wait, so the HUD is
                            // switched off 0.06 s later.
                            _dialogBubbleFadeTimer = DIALOG_BUBBLE_FADE_OUT_DELAY;
                        }
                        break;
                    }
                case Messaging.MessageType.SoundPreStart:
                    {
                        if (!(param is SoundMessageExtraInfo soundParam))
                            break;

                        // Uses Contains, not StartsWith, so the prefix may appear anywhere in the
                        // sound name.
                        if (!soundParam.SoundName.Contains("VOBubble_"))
                            break;

                        // Split without a limit, so the speaker is the second token:
                        // "VOBubble_Hero_line_02" gives "Hero"; a name with no underscore gives no
                        // speaker and no refresh.
                        string[] tokens = soundParam.SoundName.Split(new char[] { '_' });
                        string speakerID = tokens.Length >= 2 ? tokens[1] : "";
                        if (!string.IsNullOrEmpty(speakerID))
                            RefreshDialogBubbleSpeakerActive(soundParam.SoundName, speakerID);

                        int instanceID = AudioManagerBase.Singleton.GetSFXIDByName(soundParam.SoundName);
                        if (instanceID < 0)
                            break;

                        // Unpauses the sound's instance, if one is found, once the speaker
                        // parameter has been set.
                        AudioManagerBase.Singleton.SetSFXPaused(instanceID, false);
                        break;
                    }
                case Messaging.MessageType.PlaySpeechBubble:
                    {
                        if (!(param is PlaySpeechBubbleMessageInfo info))
                            break;

                        ShowDialogBubble(info.Character, info.DialogText, info.SoundName, info.Duration);
                        break;
                    }
            }
        }
    }
}
