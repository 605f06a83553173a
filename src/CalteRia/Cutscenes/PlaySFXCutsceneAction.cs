/*
 * Plays a sound effect when started and counts as done once that sound stops. A sound the audio
 * manager marks as looped isn't played here. Instead its index is added to the cutscene's
 * LoopingSounds, and the Stop SFX actions remove it from there.
 */
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Helper;
using System.ComponentModel;
using System.IO;

namespace CalteRia.Cutscenes
{
  [DisplayName("Play SFX")]
  public class PlaySFXCutsceneAction : CutsceneAction
  {
    private SoundID _soundID = new SoundID();

    [Category("Specific")]
    public SoundID SndID
    {
      get => this._soundID;
      set
      {
        this._soundID = value;
        // IsDone depends on which sound is checked, so anything watching IsDone is told as well.
        this.OnSetProperty("IsDone");
        this.OnSetProperty("UIDisplay");
        this.OnSetProperty(nameof (SndID));
        this.updateUIDisplay();
      }
    }

    public override bool IsDone => this.IsStarted && !AudioManagerBase.Singleton.IsSoundPlaying(this.SndID);

    public override string UIDisplay => "Play SFX '" + this.SndID.ID + "'";

    public override void Start(CutsceneCast cast, bool fastforward = false)
    {
      base.Start(cast, fastforward);
      // Nothing is played or registered while fast-forwarding.
      if (fastforward)
        return;
      if (AudioManagerBase.Singleton.IsSoundLooped(this.SndID))
        this.Cutscene.LoopingSounds.Add(this.SndID.GetIndex());
      else
        AudioManagerBase.Singleton.PlaySound(this.SndID);
    }

    public override void Uninit()
    {
      base.Uninit();
      // When the action is torn down, a sound that is still playing is stopped. The true passed
      // here sits where Stop SFX passes its Immediate flag.
      if (!AudioManagerBase.Singleton.IsSoundPlaying(this.SndID))
        return;
      AudioManagerBase.Singleton.StopSound(this.SndID, true);
    }

    public override void Read(BinaryReader reader)
    {
      base.Read(reader);
      this.SndID.ID = reader.ReadString();
    }

    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      writer.Write(this.SndID.ID);
    }
  }
}
