/*
 * Sets one global audio parameter to a fixed value each time the action starts. This includes
 * fast-forward, since Start doesn't check the flag. The parameter ID is saved as a string,
 * followed by the value as a float.
 */
using CalteRia.Audio;
using System.ComponentModel;
using System.IO;

namespace CalteRia.Cutscenes
{
  [DisplayName("Set Audio Parameter")]
  public class SetAudioParamCutsceneAction : CutsceneAction
  {
    /// <summary>
    /// Starts with an empty ID until one is chosen or read.
    /// </summary>
    private AudioParameterID _audioParamName = new AudioParameterID("");
    private float _paramValue;

    [Category("Specific")]
    public AudioParameterID AudioParam
    {
      get => this._audioParamName;
      set
      {
        this._audioParamName = value;
        this.OnSetProperty("UIDisplay");
        this.OnSetProperty(nameof (AudioParam));
        this.updateUIDisplay();
      }
    }

    [Category("Specific")]
    public float Value
    {
      get => this._paramValue;
      set
      {
        this._paramValue = value;
        this.OnSetProperty("UIDisplay");
        this.OnSetProperty(nameof (Value));
        this.updateUIDisplay();
      }
    }

    public override string UIDisplay => string.Format("Set Audio param '{0}' to '{1}'", (object) this.AudioParam.ID, (object) this.Value);

    public override void Start(CutsceneCast cast, bool fastforward = false)
    {
      base.Start(cast, fastforward);
      // No timing is kept here; the value is applied once per Start.
      AudioManagerBase.Singleton.SetGlobalParameter(this.AudioParam, this.Value);
    }

    public override void Read(BinaryReader reader)
    {
      base.Read(reader);
      // The ID is written into the existing parameter object, so the AudioParam setter doesn't
      // run, while the Value setter does.
      this.AudioParam.ID = reader.ReadString();
      this.Value = reader.ReadSingle();
    }

    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      writer.Write(this.AudioParam.ID);
      writer.Write(this.Value);
    }
  }
}
