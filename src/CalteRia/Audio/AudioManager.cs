/*
 * Drives game audio through FMOD Studio. InternalInitalize creates and initializes the studio
 * system, loads the Master, MUS and SFX banks, wraps each event in a SoundEventInstance and sorts
 * it into the music or SFX list, then pushes the volume parameters. The rest of the game refers to
 * sounds by integer indexes into those lists, which SoundID and MusicID resolve from names. Global
 * parameters are likewise referred to by indexes into the description array fetched at start-up.
 * Tick ticks every event and pumps the studio system; without it, loops are never culled and FMOD
 * is not updated. Music plays one song at a time through _currentSong, while SFX are played,
 * paused and stopped per index.
 */
using FMOD;
using FMOD.Studio;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Menu;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using static CalteRia.Audio.SoundSettings;

namespace CalteRia.Audio
{
    public class AudioManager : AudioManagerBase
    {
        private const string VCA_MASTER = "vca:/Master";
        private const string VCA_MUSIC = "vca:/MUS";
        private const string VCA_SFX = "vca:/SFX";
        private const string VCA_VO = "vca:/VO";
        private const string MUSIC_MARKER = "MusicMarkers";

        /// <summary>
        /// Every event from every loaded bank, in load order. An event's position here is the
        /// soundEventID it was built with, which its FMOD callback uses to find it again.
        /// </summary>
        public List<SoundEventInstance> _soundEvents = new List<SoundEventInstance>();
        public List<SoundEventInstance> FMODSoundEvents { get { return _soundEvents; } }
        /// <summary>
        /// Events whose name marks them as music. Indexes into this list are the music IDs returned
        /// by GetMusicIDByName and used by GetMusicName.
        /// </summary>
        public List<SoundEventInstance> _musicEvents = new List<SoundEventInstance>();
        public List<SoundEventInstance> FMODMusicEvents { get { return _musicEvents; } }
        /// <summary>
        /// All other events, voice-over included. Indexes here are the SFX indexes taken by
        /// PlaySound, StopSound and the per-SFX accessors.
        /// </summary>
        public List<SoundEventInstance> _sfxEvents = new List<SoundEventInstance>();
        public List<SoundEventInstance> FMODSFXEvents { get { return _sfxEvents; } }
        public List<Bank> _banks = new List<Bank>();
        public List<Bank> _stringsBanks = new List<Bank>();

        /// <summary>
        /// Type built for each event in LoadBank through Activator, so it can name a
        /// SoundEventInstance subclass. It needs a constructor taking the single int ID and must be
        /// set before initialization loads the banks.
        /// </summary>
        public System.Type SoundEventType { get; set; } = typeof(SoundEventInstance);

        // The studio system object
        public FMOD.System _coreSystem;
        public FMOD.Studio.System _studioSystem;

        /// <summary>
        /// Global parameter IDs resolved through GetIndex to indexes into _globalParameters; the
        /// Update*Volume methods write the volume settings into these.
        /// </summary>
        AudioParameterID _masterVolParameter = new AudioParameterID("Vol_Master");
        AudioParameterID _musicVolParameter = new AudioParameterID("Vol_MUS");
        AudioParameterID _voVolParameter = new AudioParameterID("Vol_VO");
        AudioParameterID _sfxVolParameter = new AudioParameterID("Vol_SFX");
        AudioParameterID _musicMarkerParam = new AudioParameterID("MusicMarkers");
        /// <summary>
        /// The song PlayMusic last started, or null when no music is playing; UpdateMusicVolume
        /// does nothing while it is null.
        /// </summary>
        SoundEventInstance _currentSong;
        bool _currentSongLoop = false;
        /// <summary>
        /// Global parameter descriptions, read once after the banks load. Global parameter indexes
        /// point into this array, and it stays null if the studio reports no parameters or the
        /// count query fails.
        /// </summary>
        FMOD.Studio.PARAMETER_DESCRIPTION[] _globalParameters;

        protected override void InternalInitalize()
        {
            base.InternalInitalize();

            RESULT res = RESULT.OK;
            // If the studio system cannot be created, NoSound is set and initialization stops with
            // _initialized still false. The volume and parameter setters then stay inactive and
            // Tick skips the studio update.
            res = FMOD.Studio.System.create(out _studioSystem);
            if (res != RESULT.OK)
            {
                log.Error($"Error creating FMOD System {res}.");
                NoSound = true;
                return;
            }

            _studioSystem.getCoreSystem(out _coreSystem);

            // With NoSound already set, the core output is switched to FMOD's no-sound output
            // before initialize, so events still load and run but produce no audible output.
            if (NoSound)
            {
                _coreSystem.setOutput(FMOD.OUTPUTTYPE.NOSOUND);
            }

            FMOD.Studio.INITFLAGS studioFlags = FMOD.Studio.INITFLAGS.NORMAL;

            // 512 is the maximum number of virtual channels handed to FMOD.
            res = _studioSystem.initialize(512, studioFlags, FMOD.INITFLAGS.NORMAL, IntPtr.Zero);
            if (res != RESULT.OK)
            {
                log.Error($"Error initializing FMOD System {res}.");
                NoSound = true;
                return;
            }

            // Banks load in this fixed order, so events from Master take the lowest sound event
            // IDs, then MUS, then SFX. The global parameter list is read only after all three are
            // loaded.
            LoadBank("Master");
            LoadBank("MUS");
            LoadBank("SFX");

            int count = 0;
            res = _studioSystem.getParameterDescriptionCount(out count);
            if (res == RESULT.OK && count > 0)
            {
                res = _studioSystem.getParameterDescriptionList(out _globalParameters);
            }

            // Outside the editor, the per-sound chance and cooldown from the sound settings asset
            // are copied onto every SFX event whose name equals the entry's SoundID. Music events
            // are never matched here.
            if (!ContextManager.Singleton.EditorMode)
            {
                var soundsSettings = ContextManager.Singleton.LoadContent<SoundSettings>(EngineSettings.Singleton.SoundsSettings, true, false);
                foreach (var sndInfo in soundsSettings.Sounds)
                {
                    foreach (var snd in _sfxEvents)
                    {
                        if (snd.Name == sndInfo.SoundID)
                        {
                            snd.SetSoundSettings(sndInfo);
                        }
                    }
                }
            }
            
            // Set before the volume updates because each Update*Volume call and SetGlobalParameter
            // do nothing until this flag is true.
            _initialized = true;

            // UpdateMusicVolume has no effect at this point since no song is current yet; the
            // music volume is applied when PlayMusic starts a song.
            UpdateMasterVolume();
            UpdateMusicVolume();
            UpdateSFXVolume();
            UpdateVOVolume();
        }

        /// <summary>
        /// Restores the global music-marker parameter to its description default. PlayMusic calls
        /// this before each new song starts; an unresolved or out-of-range marker index leaves the
        /// parameter untouched.
        /// </summary>
        [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Structure cannot be disposed until FMOD API is rewritten")]
        void ResetMusicMarker()
        {
            int markerIdx = _musicMarkerParam.GetIndex();
            if (markerIdx >= 0 && markerIdx < _globalParameters.Length)
            {
                _studioSystem.setParameterByID(_globalParameters[markerIdx].id, _globalParameters[markerIdx].defaultvalue, false);
            }
        }

        [SuppressMessage("Performance", "CA1806:Do not ignore method results", Justification = "Disposable structures cannot be dispose until FMOD API is rewritten")]
        private void LoadBank(string bankName)
        {
            // Bank files live under Audio/Desktop. For example, "Master" becomes
            // Content/Audio/Desktop/Master.bank, or the same relative path under RawDataPath in
            // raw data mode.
            string file = Path.Combine("Audio", "Desktop", bankName + ".bank");
            string path = Path.Combine("Content", file);

            if (SyrirenContentManager.RawDataMode)
            {
                path = Path.Combine(SyrirenContentManager.RawDataPath, file);
            }

            _studioSystem.loadBankFile(path, LOAD_BANK_FLAGS.NORMAL, out var bank);

            {
                // The matching strings bank, e.g. Master.strings.bank, is optional and loads
                // before the events are wrapped. Init reads each event's path, which FMOD resolves
                // from loaded strings banks.
                var stringsPath = path.Replace(".bank", ".strings.bank");
                if (File.Exists(stringsPath))
                {
                    if (_studioSystem.loadBankFile(stringsPath, LOAD_BANK_FLAGS.NORMAL, out var stringsBank) == RESULT.OK)
                    {
                        _stringsBanks.Add(stringsBank);
                    }
                }
            }

            // Each event description becomes one SoundEventInstance whose ID is its position in
            // _soundEvents. Init classifies it, and it then goes into exactly one of the music or
            // SFX lists, so an event's SFX or music index need not equal its sound event ID.
            bank.getEventList(out var desc);

            for (int i = 0; i < desc.Length; i++)
            {
                var e = desc[i];
                int soundEventID = _soundEvents.Count;
                var sndEvtInstance = (SoundEventInstance)Activator.CreateInstance(SoundEventType, new object[] { soundEventID });
                sndEvtInstance.Description = e;
                sndEvtInstance.Init();
                _soundEvents.Add(sndEvtInstance);

                if (sndEvtInstance.IsMusic)
                {
                    _musicEvents.Add(sndEvtInstance);
                }
                else
                {
                    _sfxEvents.Add(sndEvtInstance);
                }
            }

            _banks.Add(bank);
        }

        public override bool IsSoundLooped(int sfxIndex)
        {
            if (sfxIndex < 0)
                return false;

            return _sfxEvents[sfxIndex].IsLoop;
        }

        /// <summary>
        /// Out-of-range indexes fall back to the base implementation instead of touching the list.
        /// </summary>
        public override bool IsSoundPlaying(int sfxIndex)
        {
            if (sfxIndex >= 0 && sfxIndex < _sfxEvents.Count)
                return _sfxEvents[sfxIndex].IsPlaying;

            return base.IsSoundPlaying(sfxIndex);
        }

        /// <summary>
        /// Linear search by exact event name, which is the event path without "event:/". The first
        /// match wins, and no match falls back to the base lookup.
        /// </summary>
        public override int GetSFXIDByName(string name)
        {
            for (int i = 0; i < _sfxEvents.Count; i++)
            {
                if (_sfxEvents[i].Name == name) { return i; }
            }

            return base.GetSFXIDByName(name);
        }

        /// <summary>
        /// FMOD parameter names are converted to string before comparing. The result is an index
        /// into _globalParameters, the same index space SetGlobalParameter and GetGlobalParameter
        /// expect from AudioParameterID.GetIndex.
        /// </summary>
        public override int GetGlobalParameterByName(string name)
        {
            for (int i = 0; i < _globalParameters.Length; i++)
            {
                if ((string)_globalParameters[i].name == name) { return i; }
            }

            return base.GetGlobalParameterByName(name);
        }

        public override int GetSFXCount()
        {
            return _sfxEvents.Count;
        }

        /// <summary>
        /// Out-of-range indexes yield an empty string rather than throwing.
        /// </summary>
        public override string GetSFXName(int sfxIndex)
        {
            if (sfxIndex < 0 || sfxIndex >= _sfxEvents.Count)
                return "";
            return _sfxEvents[sfxIndex].Name;
        }

        public override int GetGlobalParameterCount()
        {
            return _globalParameters.Length;
        }

        public override string GetGlobalParameterName(int paramIndex)
        {
            return _globalParameters[paramIndex].name;
        }

        [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Structure cannot be disposed until FMOD API is rewritten")]
        public override void SetGlobalParameter(AudioParameterID param, float value)
        {
            // The base setter runs first even when FMOD is not ready. The value reaches the studio
            // system only after initialization, for a non-empty ID resolving in range, and with
            // the parameter's seek speed honoured since ignoreseekspeed is false.
            base.SetGlobalParameter(param, value);

            if (_initialized && !param.IsEmpty)
            {
                int idx = param.GetIndex();
                if (idx >= 0 && idx < _globalParameters.Length)
                {
                    _studioSystem.setParameterByID(_globalParameters[idx].id, value, false);
                }
            }
        }

        [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Structure cannot be disposed until FMOD API is rewritten")]
        public override float GetGlobalParameter(AudioParameterID param)
        {
            // Reads the live value from FMOD when possible. Before initialization, for an empty
            // ID, or for an unresolved index, the base value is returned instead.
            if (_initialized && !param.IsEmpty)
            {
                int idx = param.GetIndex();
                // The upper bound uses <, so idx equal to Length fails this check.
                if (idx >= 0 && idx < _globalParameters.Length)
                {
                    float value = 0;
                    _studioSystem.getParameterByID(_globalParameters[idx].id, out value);

                    return value;
                }
            }
            return base.GetGlobalParameter(param);
        }

        /// <summary>
        /// Same search as GetSFXIDByName but over _musicEvents, so the index is only meaningful for
        /// music lookups.
        /// </summary>
        public override int GetMusicIDByName(string name)
        {
            for (int i = 0; i < _musicEvents.Count; i++)
            {
                if (_musicEvents[i].Name == name) { return i; }
            }

            return base.GetMusicIDByName(name);
        }

        public override int GetMusicCount()
        {
            return _musicEvents.Count;
        }

        public override string GetMusicName(int musicIndex)
        {
            if (musicIndex < 0 || musicIndex >= _musicEvents.Count)
                return "";
            return _musicEvents[musicIndex].Name;
        }


        public override bool IsSFXPaused(int sfxIndex)
        {
            if (sfxIndex < 0 || sfxIndex >= _sfxEvents.Count)
                return false;
            return _sfxEvents[sfxIndex].IsPaused;
        }

        public override void SetSFXPaused(int sfxIndex, bool value)
        {
            if (sfxIndex < 0 || sfxIndex >= _sfxEvents.Count)
                return;
            _sfxEvents[sfxIndex].IsPaused = value;
        }


        public override bool IsSFXPausedOnStart(int sfxIndex)
        {
            if (sfxIndex < 0 || sfxIndex >= _sfxEvents.Count)
                return false;
            return _sfxEvents[sfxIndex].IsPausedOnStart;
        }

        public override void SetSFXPausedOnStart(int sfxIndex, bool value)
        {
            if (sfxIndex < 0 || sfxIndex >= _sfxEvents.Count)
                return;

            _sfxEvents[sfxIndex].IsPausedOnStart = value;
        }

        public override void ResetSFXParameters(int sfxIndex)
        {
            if (sfxIndex < 0 || sfxIndex >= _sfxEvents.Count)
                return;

            _sfxEvents[sfxIndex].ResetParameters();
        }

        public override IEnumerable<string> GetSFXParameterNames(int sfxIndex)
        {
            if (sfxIndex < 0 || sfxIndex >= _sfxEvents.Count)
                return Enumerable.Empty<string>();
            return _sfxEvents[sfxIndex].ParameterNames;
        }

        public override bool TryGetSFXParameter(int sfxIndex, string name, out float value)
        {
            if (sfxIndex < 0 || sfxIndex >= _sfxEvents.Count)
            {
                value = 0;
                return false;
            }
            return _sfxEvents[sfxIndex].TryGetParameter(name, out value);
        }

        public override bool TryGetSFXParameterDefault(int sfxIndex, string name, out float value)
        {
            if (sfxIndex < 0 || sfxIndex >= _sfxEvents.Count)
            {
                value = 0;
                return false;
            }
            return _sfxEvents[sfxIndex].TryGetParameterDefault(name, out value);
        }

        public override void ResetSFXParameter(int sfxIndex, string name)
        {
            if (sfxIndex < 0 || sfxIndex >= _sfxEvents.Count)
                return;

            _sfxEvents[sfxIndex].ResetParameter(name);
        }

        public override void SetSFXParameter(int sfxIndex, string name, float value)
        {
            if (sfxIndex < 0 || sfxIndex >= _sfxEvents.Count)
                return;

            _sfxEvents[sfxIndex].SetParameter(name, value);
        }

        /// <summary>
        /// The no-music cheat multiplies the music volume by zero, so 0.8 becomes 0. The parameter
        /// is only written while a song is current, which is why PlayMusic calls this after setting
        /// _currentSong.
        /// </summary>
        protected override void UpdateMusicVolume()
        {
            if (_currentSong != null)
            {
                float no_music = 1f;
                if (CheatManager.Singleton.IsActive(CheatManager.Cheat.NoMusic))      //Cheat with no music
                {
                    no_music = 0f;
                }

                if (_initialized)
                {
                    SetGlobalParameter(_musicVolParameter, MusicVolume * no_music);
                }
            }
        }

        protected override void UpdateMasterVolume()
        {
            base.UpdateMasterVolume();   //do not remove needed to make sure min max is obeyed

            if (_initialized)
            {
                SetGlobalParameter(_masterVolParameter, MasterVolume);
            }
        }

        protected override void UpdateVOVolume()
        {
            base.UpdateVOVolume();   //do not remove needed to make sure min max is obeyed

            if (_initialized)
            {
                SetGlobalParameter(_voVolParameter, VoiceOverVolume);
            }
        }

        protected override void UpdateSFXVolume()
        {
            base.UpdateSFXVolume();   //do not remove needed to make sure min max is obeyed

            if (_initialized)
            {
                SetGlobalParameter(_sfxVolParameter, SoundVolume);
            }
        }

        public override void Tick(float deltaTime, bool isGameActive, bool frameChanged)
        {
            // Compared before base.Tick runs, so it tells whether the game-active flag passed in
            // differs from the value held going into this tick.
            bool changed = IsGameActive != isGameActive;

            base.Tick(deltaTime, isGameActive, frameChanged);

            foreach (var sndEvt in _soundEvents)
            {
                sndEvt.Tick(deltaTime, frameChanged);
            }

            // "Bus:/" is the master bus. AppVolume is applied to it only on the tick where the
            // game-active flag flips, not every frame.
            _studioSystem.getBus("Bus:/", out var bus);

            if (changed)
            {
                bus.setVolume(AppVolume);
            }

            if (_initialized)
            {
                // The studio system is pumped once per tick, and only after a successful
                // initialization.
                _studioSystem.update();
            }
        }

        public override void PlaySound(int sfxIndex, int playerID = -1)
        {
            base.PlaySound(sfxIndex, playerID);
            if (sfxIndex >= 0)
            {
                // sfxIndex indexes _sfxEvents; for a negative index only the base call runs and
                // nothing is started here.
                _sfxEvents[sfxIndex].Play();
            }
        }

        public override void PlayMusic(string songName, string introName, bool loop, bool allowResume, float volume = 1f)
        {
            base.PlayMusic(songName, introName, loop, allowResume, volume);


            _ = FinalMusicVolume;
            _ = AppVolume;

            var new_song = songName;
            var current_song = CurrentMusicName;

            // A different song name, or allowResume false, restarts music. Asking for the current
            // song with allowResume true leaves it playing untouched, and the loop flag is then
            // not updated.
            if (new_song != current_song || !allowResume)
            {
                _currentSongLoop = loop;

                // The old song is stopped before the search, so if no event matches, music ends up
                // silent with CurrentMusicName null.
                StopMusic(MUSIC_SWITCH_FADE_OUT_DURATION);

                var songSearchString = songName;
                // Names not starting with "MUS" are matched as a whole last path segment: "Title"
                // becomes "/Title", which matches "Music/Title" but not "Music/MainTitle". Names
                // starting with "MUS" match any event name that ends with them.
                if (!songSearchString.StartsWith("MUS"))
                {
                    songSearchString = "/" + songSearchString;
                }

                // The loop does not stop at the first match, so every matching event is started
                // and the last one becomes _currentSong.
                foreach (var song in _musicEvents)
                {
                    if (song.Name.EndsWith(songSearchString))
                    {
                        ResetMusicMarker();
                        song.Play();
                        CurrentMusicName = songName;
                        _currentSong = song;
                        UpdateMusicVolume();
                    }
                }
            }
        }

        public override void StopMusic(float duration = 0.2f)
        {
            base.StopMusic(duration);

            // The song stops with FMOD's fade-out mode; the duration argument only reaches the
            // base class. Clearing the name lets a later PlayMusic of the same song with
            // allowResume true start it again.
            if (_currentSong != null)
            {
                _currentSong.Stop(true);
                _currentSong = null;
                CurrentMusicName = null;
            }
        }

        /// <summary>
        /// Pauses only playing non-music events and does nothing in editor mode. ResumeAllSounds
        /// unpauses every paused non-music event, including ones paused by other means.
        /// </summary>
        public void PauseAllSounds()
        {
            if (!EditorMode)
            {
                foreach (var se in _soundEvents)
                {
                    if (!se.IsMusic && se.IsPlaying)
                    {
                        se.IsPaused = true;
                    }
                }
            }
        }

        public void ResumeAllSounds()
        {
            if (!EditorMode)
            {
                foreach (var se in _soundEvents)
                {
                    if (!se.IsMusic && se.IsPaused)
                    {
                        se.IsPaused = false;
                    }
                }
            }
        }

        /// <summary>
        /// With onlyStopPausedSounds true, only paused non-music events stop; otherwise every
        /// non-music event does. Each is unpaused first and then stopped immediately, without
        /// fade-out.
        /// </summary>
        public override void StopAllSounds(bool onlyStopPausedSounds)
        {
            base.StopAllSounds(onlyStopPausedSounds);

            foreach (var se in _soundEvents)
            {
                if (!se.IsMusic)
                {
                    if (se.IsPaused || !onlyStopPausedSounds)
                    {
                        se.IsPaused = false;
                        se.Stop(false);
                    }
                }
            }
        }

        /// <summary>
        /// Stops every event routed through the named bus, e.g. "Bus:/" for all of them. fadeout
        /// selects FMOD's fade-out stop mode over the immediate one.
        /// </summary>
        public void StopAllEvents(string busPath, bool fadeout)
        {
            _studioSystem.getBus(busPath, out var bus);
            bus.stopAllEvents(fadeout ? FMOD.Studio.STOP_MODE.ALLOWFADEOUT : FMOD.Studio.STOP_MODE.IMMEDIATE);
        }

        /// <summary>
        /// The flag is inverted for SoundEventInstance.Stop: immediate true means no fade-out.
        /// </summary>
        public override void StopSound(int sfxIndex, bool immediate = true)
        {
            base.StopSound(sfxIndex, immediate);

            if (sfxIndex >= 0)
            {
                _sfxEvents[sfxIndex].Stop(!immediate);
            }
        }

        /// <summary>
        /// Timeline position and duration are both in seconds, so 30 s into a 120 s song gives
        /// 0.25. With no current song the result is 0.
        /// </summary>
        public override float GetMusicTimelineNormalized()
        {
            if (_currentSong == null)
                return 0f;

            return _currentSong.GetTimelinePosition() / _currentSong.Duration;
        }

        /// <summary>
        /// When audio debugging is enabled, this lists the names of playing SFX, then SFX on
        /// cooldown, starting at (10,10). It wraps to a new 10-pixel row when a name would pass the
        /// game resolution width and alternates white and light blue per entry.
        /// </summary>
        public override void RenderDebug()
        {
            base.RenderDebug();

            if (DebugSettings.Singleton.Audio.Enabled)
            {
                var dims = new Microsoft.Xna.Framework.Vector2(10, 10);
                var drawer = Renderer.Singleton;
                var colors = new[] { Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.LightBlue };
                int colorIndex = 0;

                var font = drawer.DebugFontID;

                drawer.DrawText(font, dims, "Playing:", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.Black);
                dims.Y += 10;
                foreach (var snd in _sfxEvents)
                {
                    if (snd.IsPlaying)
                    {
                        // Draw loop
                        var name = snd.Name;
                        var width = drawer.MeasureString(font, name, false);

                        if (width.X + dims.X > EngineSettings.Singleton.GameResolution.X)
                        {
                            dims.X = 10;
                            dims.Y += 10;
                        }

                        drawer.DrawText(font, dims, name, colors[colorIndex % colors.Length], Microsoft.Xna.Framework.Color.Black);
                        dims.X += width.X;
                        ++colorIndex;
                    }
                }

                dims.X = 10;
                dims.Y += 10;

                drawer.DrawText(font, dims, "On Cooldown:", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.Black);
                dims.Y += 10;

                colorIndex = 0;
                foreach (var snd in _sfxEvents)
                {
                    if (snd.OnCooldown)
                    {
                        // Draw loop
                        var name = $"{snd.Name} ({snd.Cooldown:0.00}s)";

                        var width = drawer.MeasureString(font, name, false);

                        if (width.X + dims.X > EngineSettings.Singleton.GameResolution.X)
                        {
                            dims.X = 10;
                            dims.Y += 10;
                        }

                        drawer.DrawText(font, dims, name, colors[colorIndex % colors.Length], Microsoft.Xna.Framework.Color.Black);
                        dims.X += width.X;
                        ++colorIndex;
                    }
                }
            }
        }
    }
}
