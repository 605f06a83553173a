/*
 * Stops a list of sound effects in one step and counts as done as soon as it has started. A sound
 * the audio manager marks as looped is removed by index from the cutscene's LoopingSounds instead
 * of being stopped directly. Every other sound is stopped, at once when Immediate is set. The list
 * is saved as a count followed by each ID.
 */
using CalteRia.Audio;
using CalteRia.Helper;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace CalteRia.Cutscenes
{
  [DisplayName("Stop Multiple SFX")]
  public class StopMultipleSFXCutsceneAction : CutsceneAction
  {
    private List<SoundID> _soundIDs = new List<SoundID>();
    private bool _immediate;

    [Category("Specific")]
    public List<SoundID> SoundIDs
    {
      get => this._soundIDs;
      set
      {
        this._soundIDs = value;
        this.OnSetProperty("UIDisplay");
        this.OnSetProperty(nameof (SoundIDs));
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

    public override bool IsDone => this.IsStarted;

    /// <summary>
    /// An empty list still produces the "Stop SFX (" prefix, with nothing between the brackets.
    /// </summary>
    public override string UIDisplay => "Stop SFX (" + string.Join(", ", this._soundIDs.Select<SoundID, string>((System.Func<SoundID, string>) (sound => "'" + sound.ID + "'"))) + ") " + (this.Immediate ? "immediately" : "");

    public override void Start(CutsceneCast cast, bool fastforward = false)
    {
      base.Start(cast, fastforward);
      // Runs on fast-forward too; an empty list does nothing.
      foreach (SoundID soundId in this.SoundIDs)
      {
        if (AudioManagerBase.Singleton.IsSoundLooped(soundId))
          this.Cutscene.LoopingSounds.Remove(soundId.GetIndex());
        else
          AudioManagerBase.Singleton.StopSound(soundId, this.Immediate);
      }
    }

    public override void Read(BinaryReader reader)
    {
      base.Read(reader);
      // Cleared first so that reading into a reused action doesn't append to old entries. Items
      // are added to the field directly, so SoundIDs notifications don't fire.
      this._soundIDs.Clear();
      int count = reader.ReadInt32();
      for (int index = 0; index < count; ++index)
        this._soundIDs.Add(new SoundID(reader.ReadString()));
      this.Immediate = reader.ReadBoolean();
    }

    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      // The count comes first so Read knows how many strings follow.
      writer.Write(this.SoundIDs.Count);
      foreach (SoundID soundId in this.SoundIDs)
        writer.Write(soundId.ID);
      writer.Write(this.Immediate);
    }
  }
}
