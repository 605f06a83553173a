/*
 * Holds the audio volume levels and a process-wide AudioManager singleton, and gives every
 * playback, query and parameter hook a do-nothing default, so a derived AudioManager overrides
 * only what it supports. Constructing an instance makes it the singleton, and Singleton builds one
 * lazily on first access. Each volume setter stores its value and then calls the matching
 * protected Update hook. The Final volumes multiply a channel by the master level. Tick records
 * whether the game is active, and Dispose clears the singleton reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalteRia.Data;
using NLog;

namespace CalteRia.Audio;

public class AudioManagerBase : IDisposable
{
  public const float MUSIC_SWITCH_FADE_OUT_DURATION = 0.2f;
  public static bool NoSound { get; set; } = false;
  protected static Logger log = LogManager.GetCurrentClassLogger();
  /// <summary>
  /// Set by the constructor through a cast to AudioManager, so constructing any object that is not
  /// an AudioManager throws InvalidCastException.
  /// </summary>
  private static AudioManager _instance;
  protected bool _initialized;
  protected float _masterVolume = 1f;
  protected float _sfxVolume = 1f;
  protected float _voVolume = 1f;
  protected float _musicVolume = 1f;
  protected bool _gameActive = true;

  public string CurrentMusicName { get; protected set; } = "";

  public AudioManagerBase()
  {
    // The most recently constructed instance replaces any earlier one as the singleton.
    AudioManagerBase._instance = (AudioManager) this;
    this.EditorMode = false;
    this._masterVolume = 1f;
    // Master starts at full volume, while the three channel levels start from the engine's default
    // settings.
    this._sfxVolume = EngineSettings.Singleton.DefaultSoundVolume;
    this._voVolume = EngineSettings.Singleton.DefaultVoiceOverVolume;
    this._musicVolume = EngineSettings.Singleton.DefaultMusicVolume;
  }

  public bool IsInitialized => this._initialized;

  public bool EditorMode { get; set; }

  public static AudioManager Singleton
  {
    get
    {
      // The new object is not kept here, because the constructor stores itself in _instance; the
      // getter then reads the field back.
      if (AudioManagerBase._instance == null)
        new AudioManager();
      return AudioManagerBase._instance;
    }
  }

  /// <summary>
  /// For example, SoundVolume 0.5 with MasterVolume 0.8 gives 0.4.
  /// </summary>
  public virtual float FinalSoundVolume => this.SoundVolume * this.MasterVolume;

  public virtual float FinalVoiceOverVolume => this.VoiceOverVolume * this.MasterVolume;

  public virtual float FinalMusicVolume => this.MusicVolume * this.MasterVolume;

  /// <summary>
  /// Reads 0 after a Tick that reported the game inactive, and 1 otherwise. It starts at 1 because
  /// _gameActive is initialized to true.
  /// </summary>
  public float AppVolume => !this._gameActive ? 0.0f : 1f;

  public virtual float MasterVolume
  {
    get => this._masterVolume;
    set
    {
      // All three channel hooks run here because each Final volume depends on the master level;
      // the master hook runs last.
      this._masterVolume = value;
      this.UpdateSFXVolume();
      this.UpdateVOVolume();
      this.UpdateMusicVolume();
      this.UpdateMasterVolume();
    }
  }

  public float MusicVolume
  {
    get => this._musicVolume;
    set
    {
      this._musicVolume = value;
      this.UpdateMusicVolume();
    }
  }

  public virtual float SoundVolume
  {
    get => this._sfxVolume;
    set
    {
      this._sfxVolume = value;
      this.UpdateSFXVolume();
    }
  }

  public virtual float VoiceOverVolume
  {
    get => this._voVolume;
    set
    {
      this._voVolume = value;
      this.UpdateVOVolume();
    }
  }

  public virtual bool SettingsInEditor => false;

  /// <summary>
  /// The base ignores writes and always reads 1.
  /// </summary>
  public virtual float MusicDimVolume
  {
    get => 1f;
    set
    {
    }
  }

  public virtual bool IsMusicPlaying => false;

  public virtual bool IsMusicLoading => false;

  public virtual bool IsMusicLooping => false;

  public virtual float MusicPlayTime => 0.0f;

  protected bool IsGameActive => this._gameActive;

  public bool MusicDebugTraceEnabled => false;

  public List<string> MusicDebugTraceLogs => (List<string>) null;

  /// <summary>
  /// The base never sets _initialized, so the guard only skips repeat calls once a derived
  /// InternalInitalize has set it.
  /// </summary>
  public void Init()
  {
    if (this._initialized)
      return;
    this.InternalInitalize();
  }

  protected virtual void InternalInitalize()
  {
  }

  public virtual void Tick(float deltaTime, bool isGameActive, bool frameChanged)
  {
    this._gameActive = isGameActive;
  }

  public virtual int GetSFXCount() => 0;

  public virtual string GetSFXName(int sfxIndex) => "";

  public virtual int GetGlobalParameterCount() => 0;

  public virtual string GetGlobalParameterName(int paramIndex) => "";

  public virtual int GetMusicIDByName(string name) => -1;

  public virtual int GetMusicCount() => 0;

  public virtual string GetMusicName(int musicIndex) => "";

  public virtual bool IsSFXPaused(int sfxIndex) => false;

  public virtual void SetSFXPaused(int sfxIndex, bool value)
  {
  }

  public virtual bool IsSFXPausedOnStart(int sfxIndex) => false;

  public virtual void SetSFXPausedOnStart(int sfxIndex, bool value)
  {
  }

  public virtual void ResetSFXParameters(int sfxIndex)
  {
  }

  public virtual void SetGlobalParameter(AudioParameterID param, float value)
  {
  }

  public virtual float GetGlobalParameter(AudioParameterID param) => 0.0f;

  public virtual IEnumerable<string> GetSFXParameterNames(int sfxIndex) => Enumerable.Empty<string>();

  public virtual bool TryGetSFXParameter(int sfxIndex, string name, out float value)
  {
    value = 0.0f;
    return false;
  }

  public virtual bool TryGetSFXParameterDefault(int sfxIndex, string name, out float value)
  {
    value = 0.0f;
    return false;
  }

  public virtual void ResetSFXParameter(int sfxIndex, string name)
  {
  }

  public virtual void SetSFXParameter(int sfxIndex, string name, float value)
  {
  }

  public virtual bool IsSoundLooped(int sfxIndex) => false;

  /// <summary>
  /// Forwards the index as is; unlike PlaySound and StopSound, a negative index is not filtered out
  /// here.
  /// </summary>
  public bool IsSoundLooped(SoundID soundID) => this.IsSoundLooped(soundID.GetIndex());

  public virtual bool IsSoundPlaying(int sfxIndex) => false;

  public bool IsSoundPlaying(SoundID soundID) => this.IsSoundPlaying(soundID.GetIndex());

  public virtual int GetSFXIDByName(string name) => -1;

  public virtual int GetGlobalParameterByName(string name) => -1;

  public virtual void ReloadExtraSFXPacks()
  {
  }

  public virtual void PlaySound(int sfxIndex, int playerID = -1)
  {
  }

  public void PlaySound(SoundID soundID, int playerID = -1)
  {
    int index = soundID.GetIndex();
    // A negative index, such as a sound that could not be resolved, is ignored silently.
    if (index < 0)
      return;
    this.PlaySound(index, playerID);
  }

  public virtual void PlayMusic(
    string songName,
    string introName,
    bool loop,
    bool allowResume,
    float volume = 1f)
  {
  }

  /// <summary>
  /// Forwards an empty intro name to the full overload.
  /// </summary>
  public void PlayMusic(string songName, bool loop, bool allowResume, float volume = 1f) => this.PlayMusic(songName, "", loop, allowResume, volume);

  public virtual void StopMusic(float duration = 0.2f)
  {
  }

  public virtual float GetMusicTimelineNormalized() => 0.0f;

  public virtual void StopAllSounds(bool onlyStopPausedSounds)
  {
  }

  public virtual void StopSound(int sfxIndex, bool immediate = true)
  {
  }

  public void StopSound(SoundID soundID, bool immediate = true)
  {
    int index = soundID.GetIndex();
    if (index < 0)
      return;
    this.StopSound(index, immediate);
  }

  protected virtual void UpdateSFXVolume()
  {
  }

  protected virtual void UpdateVOVolume()
  {
  }

  protected virtual void UpdateMusicVolume()
  {
  }

  protected virtual void UpdateMasterVolume()
  {
  }

  public virtual void RenderDebug()
  {
  }

  /// <summary>
  /// Passes false so that the finalizer never touches the static singleton.
  /// </summary>
  ~AudioManagerBase() => this.Dispose(false);

  public void Dispose()
  {
    this.Dispose(true);
    // The static reference is already released, so finalization is no longer needed.
    GC.SuppressFinalize((object) this);
  }

  protected virtual void Dispose(bool disposing)
  {
    // Only an explicit Dispose clears the reference. It sets the reference to null even if a
    // different instance is the current singleton.
    if (!disposing || AudioManagerBase._instance == null)
      return;
    AudioManagerBase._instance = (AudioManager) null;
  }
}
