/*
 * Shows a localised text on a text cast for Duration seconds. A text cast tracks one current
 * SetTextCutsceneAction. Start ends the action already showing text and takes its place, and End
 * clears the text only while this action is still the current one. The timer counts elapsed ticks
 * from Start, and IsDone compares it with Duration.
 */
using CalteRia.Localisation;
using System.ComponentModel;
using System.IO;

namespace CalteRia.Cutscenes
{
  [DisplayName("Set Text")]
  public class SetTextCutsceneAction : CutsceneAction
  {
    private LocID _textID = new LocID();
    private float _timer;
    private float _duration;

    [Category("Specific")]
    public float Duration
    {
      get => this._duration;
      set
      {
        this._duration = value;
        this.OnSetProperty(nameof (IsDone));
        this.OnSetProperty("UIDisplay");
        this.OnSetProperty(nameof (Duration));
        this.updateUIDisplay();
      }
    }

    [Category("Specific")]
    public LocID TextID
    {
      get => this._textID;
      set
      {
        this._textID = value;
        this.OnSetProperty("UIDisplay");
        this.OnSetProperty(nameof (TextID));
        this.updateUIDisplay();
      }
    }

    public override bool IsDone => (double) this._timer >= (double) this.Duration;

    public override string UIDisplay => string.Format("Set text '{0}' on '{1}' for {2} seconds", (object) this.TextID.GetString(), (object) this.CastName, (object) this.Duration);

    public SetTextCutsceneAction() => this.TextID.Clear();

    public override void Start(CutsceneCast cast, bool fastforward = false)
    {
      base.Start(cast, fastforward);
      // A cast of any other type gets no text, but the timer still runs.
      if (this.CastInstance is TextCutsceneCast castInstance)
      {
        // Example: A shows its text, then B starts. B ends A while A is still current, so A clears
        // the text, and then B takes over. When A's own End comes later, A is no longer current
        // and leaves B's text alone.
        if (castInstance.CurrentTextAction != null)
          castInstance.CurrentTextAction.End(false);
        castInstance.CurrentTextAction = this;
        castInstance.TextID = this.TextID;
      }
      this._timer = 0.0f;
    }

    public override void Tick(float deltaTime)
    {
      // The base tick runs before the timer advances, the reverse of the move actions.
      base.Tick(deltaTime);
      this._timer += deltaTime;
    }

    public override void End(bool fastforward = false)
    {
      base.End(fastforward);
      if (!(this.CastInstance is TextCutsceneCast castInstance) || castInstance.CurrentTextAction != this)
        return;
      castInstance.TextID.Clear();
      castInstance.CurrentTextAction = (SetTextCutsceneAction) null;
    }

    public override void Read(BinaryReader reader)
    {
      base.Read(reader);
      this.Duration = reader.ReadSingle();
      // A new LocID goes through the setter, so the display notifications fire.
      this.TextID = new LocID(reader.ReadString());
    }

    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      writer.Write(this.Duration);
      writer.Write(this.TextID.ID);
    }
  }
}
