/*
 * Stops the current music over a fade time. The action stays unfinished until the audio manager
 * reports that no music is playing. A Duration of zero or less falls back to 0.2 seconds, both in
 * the stop call and in the displayed text.
 */
using CalteRia.Audio;
using CalteRia.Helper;
using System.ComponentModel;
using System.IO;

namespace CalteRia.Cutscenes
{
  [DisplayName("Stop Music")]
  public class StopMusicCutsceneAction : CutsceneAction
  {
    private float _duration;

    /// <summary>
    /// IsStarted is required so the action doesn't count as done before Start when no music is
    /// playing.
    /// </summary>
    public override bool IsDone => this.IsStarted && !AudioManagerBase.Singleton.IsMusicPlaying;

    public override string UIDisplay => "Stop Music over " + ((double) this.Duration > 0.0 ? this.Duration.ToString() : 0.2f.ToString()) + "'";

    [Category("Specific")]
    public float Duration
    {
      get => this._duration;
      set
      {
        this._duration = value;
        this.OnSetProperty("UIDisplay");
        this.OnSetProperty(nameof (Duration));
        this.updateUIDisplay();
      }
    }

    public override void Start(CutsceneCast cast, bool fastforward = false)
    {
      base.Start(cast, fastforward);
      // This runs on fast-forward as well, as Play Music does, so a skipped cutscene leaves no
      // music playing that it stopped.
      float duration = (double) this.Duration > 0.0 ? this.Duration : 0.2f;
      AudioManagerBase.Singleton.StopMusic(duration);
    }

    public override void Read(BinaryReader reader)
    {
      base.Read(reader);
      // Duration is the only field saved after the base data.
      this.Duration = reader.ReadSingle();
    }

    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      writer.Write(this.Duration);
    }
  }
}
