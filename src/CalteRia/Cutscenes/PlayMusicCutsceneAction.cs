/*
 * Starts a music track when the cutscene reaches this action. The action stays unfinished until
 * the audio manager no longer reports music playing. The track ID and loop flag are saved in
 * binary form.
 */
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Helper;
using System.ComponentModel;
using System.IO;

namespace CalteRia.Cutscenes
{
  [DisplayName("Play music")]
  public class PlayMusicCutsceneAction : CutsceneAction
  {
    private MusicID _music = new MusicID();
    private bool _loop;

    [Category("Specific")]
    public MusicID Music
    {
      get => this._music;
      set
      {
        this._music = value;
        this.OnSetProperty("UIDisplay");
        this.OnSetProperty(nameof (Music));
        this.updateUIDisplay();
      }
    }

    [Category("Specific")]
    public bool Loop
    {
      get => this._loop;
      set
      {
        this._loop = value;
        // UIDisplay doesn't show Loop, so only Loop itself is announced.
        this.OnSetProperty(nameof (Loop));
        this.updateUIDisplay();
      }
    }

    /// <summary>
    /// IsStarted is required so the action isn't done before Start just because no music is playing
    /// yet.
    /// </summary>
    public override bool IsDone => this.IsStarted && !AudioManagerBase.Singleton.IsMusicPlaying;

    public override string UIDisplay => "Play Music '" + this.Music.ID + "'";

    public override void ValidateSetup(ContextValidator validator) => validator.CheckCondition(!this.Music.IsEmpty, ContextValidateLogSeverity.Error, "Music is empty.", (object) this);

    public override void Start(CutsceneCast cast, bool fastforward = false)
    {
      base.Start(cast, fastforward);
      // Runs on fast-forward too, since the flag isn't checked here.
      AudioManagerBase.Singleton.PlayMusic(this.Music.ID, this.Loop, false);
    }

    public override void Read(BinaryReader reader)
    {
      base.Read(reader);
      // The ID is written into the existing MusicID, so the Music setter and its notifications
      // don't run.
      this.Music.ID = reader.ReadString();
      this.Loop = reader.ReadBoolean();
    }

    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      writer.Write(this.Music.ID);
      writer.Write(this.Loop);
    }
  }
}
