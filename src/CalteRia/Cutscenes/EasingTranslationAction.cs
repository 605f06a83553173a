/*
 * Moves a cutscene cast in a straight line over Duration seconds with a chosen easing curve. It
 * goes from where the cast stands when the action starts to either a fixed point or another cast's
 * position. Start captures both end points. Tick advances a timer and places the cast at the eased
 * point for timer/Duration, and End snaps the cast onto the end point. When TargetCastID is not
 * Guid.Empty the end point comes from that cast, which needs CutscenePlayer set before Start;
 * otherwise Target is used.
 */
using Microsoft.Xna.Framework;
using CalteRia.Helper;
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace CalteRia.Cutscenes
{
  [DisplayName("Move To")]
  public class EasingTranslationAction : CutsceneAction, INeedCutscenePlayer
  {
    private EasingType _easeType = EasingType.Quadratic;
    private EasingDirection _easeDirection = EasingDirection.InOut;
    private float _timer;
    private Vector3 _startPosition;
    private Vector3 _endPosition;
    /// <summary>
    /// Fixed destination, used only while TargetCastID is Guid.Empty.
    /// </summary>
    private Vector3 _target = new Vector3();
    private Guid _targetCastID = Guid.Empty;
    private float _duration;
    private CutscenePlayer _cutscenePlayer;

    [Browsable(false)]
    [XmlIgnore]
    public CutscenePlayer CutscenePlayer
    {
      get => this._cutscenePlayer;
      set
      {
        this._cutscenePlayer = value;
        // UIDisplay needs the player to turn the target cast's ID into a name, so the display text
        // is refreshed whenever the player changes.
        this.OnSetProperty("UIDisplay");
        this.OnSetProperty(nameof (CutscenePlayer));
      }
    }

    [Category("Specific")]
    public Vector3 Target
    {
      get => this._target;
      set
      {
        this._target = value;
        this.OnSetProperty("UIDisplay");
        this.OnSetProperty(nameof (Target));
        this.updateUIDisplay();
      }
    }

    [Category("Specific")]
    public virtual Guid TargetCastID
    {
      get => this._targetCastID;
      set
      {
        this._targetCastID = value;
        this.OnSetProperty("UIDisplay");
        this.OnSetProperty(nameof (TargetCastID));
        this.updateUIDisplay();
      }
    }

    [Category("Specific")]
    public float Duration
    {
      get => this._duration;
      set
      {
        this._duration = value;
        // IsDone compares the timer against Duration, so anything watching IsDone is told as well.
        this.OnSetProperty("IsDone");
        this.OnSetProperty("UIDisplay");
        this.OnSetProperty(nameof (Duration));
        this.updateUIDisplay();
      }
    }

    [Category("Specific")]
    public EasingType EaseType
    {
      get => this._easeType;
      set
      {
        this._easeType = value;
        this.OnSetProperty("UIDisplay");
        this.OnSetProperty(nameof (EaseType));
        this.updateUIDisplay();
      }
    }

    [Category("Specific")]
    public EasingDirection EaseDirection
    {
      get => this._easeDirection;
      set
      {
        this._easeDirection = value;
        this.OnSetProperty("UIDisplay");
        this.OnSetProperty(nameof (EaseDirection));
        this.updateUIDisplay();
      }
    }

    /// <summary>
    /// Start resets the timer to zero, so a Duration of zero or less makes the action count as done
    /// straight away.
    /// </summary>
    public override bool IsDone => (double) this._timer >= (double) this.Duration;

    public override string UIDisplay
    {
      get
      {
        string str = "";
        // When a target cast is set, its name is shown only if a player is available to look it
        // up; without one that part of the text stays empty.
        if (this.TargetCastID != Guid.Empty)
        {
          if (string.IsNullOrEmpty(str) && this.CutscenePlayer != null)
            str = this.CutscenePlayer.Cutscene.CastNameForId(this.TargetCastID);
        }
        else
          str = this.Target.ToString();
        return string.Format("Move '{0}' to '{1}' over {2} seconds with {3} {4} easing", (object) this.CastName, (object) str, (object) this.Duration, (object) this.EaseType, (object) this.EaseDirection);
      }
    }

    public override void Start(CutsceneCast cast, bool fastforward = false)
    {
      base.Start(cast, fastforward);
      if (cast != null && !this.ShouldSkip(cast, fastforward) && cast.CanDoCutsceneActions)
      {
        // The start point is wherever the cast is at this moment, so the move begins from its live
        // position rather than a stored one.
        this._startPosition = cast.Position;
        if (this.CutscenePlayer != null)
        {
          // If there is no player, or the target cast can't be found, _endPosition keeps whatever
          // it held before this Start.
          if (this.TargetCastID != Guid.Empty)
          {
            CutsceneCast castInstance = this.CutscenePlayer.Cutscene.GetCastInstance(this.TargetCastID);
            if (castInstance != null)
              this._endPosition = castInstance.Position;
          }
          else
            this._endPosition = this.Target;
        }
      }
      // Reset even when the move is skipped, so IsDone always counts from this Start.
      this._timer = 0.0f;
    }

    public override void End(bool fastforward = false)
    {
      base.End(fastforward);
      if (this.CastInstance == null || this.ShouldSkip(this.CastInstance, fastforward) || !this.CastInstance.CanDoCutsceneActions)
        return;
      // Putting the cast exactly on the end point removes any gap left by the last eased step.
      this.CastInstance.Position = this._endPosition;
    }

    public override void Tick(float deltaTime)
    {
      // The timer advances before positioning, so each frame shows the point for the time already
      // elapsed. For example, Duration 2 with the timer at 0.5 gives a ratio of 0.25.
      this._timer += deltaTime;
      if (this.CastInstance != null && this.CastInstance.CanDoCutsceneActions)
      {
        // Unlike FollowPathAction, the ratio is passed to the easing call without clamping.
        switch (this._easeDirection)
        {
          case EasingDirection.In:
            this.CastInstance.Position = SyrirenMath.EaseInTo(this._startPosition, this._endPosition, (double) (this._timer / this.Duration), this.EaseType);
            break;
          case EasingDirection.Out:
            this.CastInstance.Position = SyrirenMath.EaseOutTo(this._startPosition, this._endPosition, (double) (this._timer / this.Duration), this.EaseType);
            break;
          case EasingDirection.InOut:
          // InOut and any unlisted value, such as an unknown byte read back by Read, use the
          // two-sided easing.
          default:
            this.CastInstance.Position = SyrirenMath.EaseTo(this._startPosition, this._endPosition, (double) (this._timer / this.Duration), this.EaseType);
            break;
        }
      }
      base.Tick(deltaTime);
    }

    public override void Read(BinaryReader reader)
    {
      base.Read(reader);
      // Field order must match Write: Duration, Target, TargetCastID, then the two enums as one
      // byte each.
      this.Duration = reader.ReadSingle();
      this.Target = NetworkHelper.ReadVector3(reader);
      this.TargetCastID = NetworkHelper.ReadGuid(reader);
      this.EaseType = (EasingType) reader.ReadByte();
      this.EaseDirection = (EasingDirection) reader.ReadByte();
    }

    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      writer.Write(this.Duration);
      NetworkHelper.Write(writer, this.Target);
      NetworkHelper.Write(writer, this.TargetCastID);
      // Each enum is narrowed to a single byte, and Read casts it back the same way.
      writer.Write((byte) this.EaseType);
      writer.Write((byte) this.EaseDirection);
    }
  }
}
