/*
 * Stops one sound effect and counts as done as soon as it has started. A looped sound is stopped
 * by removing its index from the cutscene's LoopingSounds, the list Play SFX adds it to. Any other
 * sound is stopped through the audio manager, immediately when Immediate is set.
 */
using CalteRia.Audio;
using CalteRia.Helper;
using System.ComponentModel;
using System.IO;

namespace CalteRia.Cutscenes
{
  [DisplayName("Stop SFX")]
  public class StopSFXCutsceneAction : CutsceneAction
  {
    private SoundID _soundID = new SoundID();
    private bool _immediate;

    [Category("Specific")]
    public SoundID SndID
    {
      get => this._soundID;
      set
      {
        this._soundID = value;
        this.OnSetProperty("UIDisplay");
        this.OnSetProperty(nameof (SndID));
        this.updateUIDisplay();
      }
    }

    [Category("Specific")]
    public bool Immediate
    {
      get => this._immediate;
      set
      {
        this._immediate = value;
        this.OnSetProperty("UIDisplay");
        this.OnSetProperty(nameof (Immediate));
        this.updateUIDisplay();
      }
    }

    /// <summary>
    /// This doesn't wait for a fading sound to finish.
    /// </summary>
    public override bool IsDone => this.IsStarted;

    public override string UIDisplay => "Stop SFX '" + this.SndID.ID + "' " + (this.Immediate ? "immediately" : "");

    public override void Start(CutsceneCast cast, bool fastforward = false)
    {
      base.Start(cast, fastforward);
      // Runs on fast-forward too, since Start doesn't check the flag.
      if (AudioManagerBase.Singleton.IsSoundLooped(this.SndID))
        this.Cutscene.LoopingSounds.Remove(this.SndID.GetIndex());
      else
        AudioManagerBase.Singleton.StopSound(this.SndID, this.Immediate);
    }

    public override void Read(BinaryReader reader)
    {
      base.Read(reader);
      // Order must match Write: the ID string, then Immediate.
      this.SndID.ID = reader.ReadString();
      this.Immediate = reader.ReadBoolean();
    }

    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      writer.Write(this.SndID.ID);
      writer.Write(this.Immediate);
    }
  }
}
