/*
 * Moves a cutscene cast along a curve that belongs to another cast, over Duration seconds. Easing
 * sets how far along the curve the cast is at each moment. Start uses CutscenePlayer to look up
 * the cast named by TargetCastID and keeps its game object as the path. Tick turns timer/Duration
 * into a 0 to 1 ratio, eases it and asks the curve for the position at that ratio, and End puts
 * the cast at the curve's end. Without a path, Tick and End leave the cast where it is.
 */
using Microsoft.Xna.Framework;
using CalteRia.GameObject;
using CalteRia.Helper;
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace CalteRia.Cutscenes
{
  [DisplayName("Follow Path")]
  public class FollowPathAction : CutsceneAction, INeedCutscenePlayer
  {
    private EasingType _easeType = EasingType.Quadratic;
    private EasingDirection _easeDirection = EasingDirection.InOut;
    private float _timer;
    /// <summary>
    /// Set only in Start; when the lookup there fails, it keeps the curve from an earlier Start, if
    /// there was one.
    /// </summary>
    private CurveObject _path;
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
        // UIDisplay resolves the path cast's name through the player, so the display text is
        // refreshed whenever the player changes.
        this.OnSetProperty("UIDisplay");
        this.OnSetProperty(nameof (CutscenePlayer));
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
        // IsDone depends on Duration, so anything watching IsDone is told as well.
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
    /// With a Duration of zero or less this is true right after Start.
    /// </summary>
    public override bool IsDone => (double) this._timer >= (double) this.Duration;

    public override string UIDisplay
    {
      get
      {
        string str = "";
        // Only the path cast's name is shown; with no target ID or no player, that part of the
        // text stays empty.
        if (this.TargetCastID != Guid.Empty && string.IsNullOrEmpty(str) && this.CutscenePlayer != null)
          str = this.CutscenePlayer.Cutscene.CastNameForId(this.TargetCastID);
        return string.Format("'{0}' follow path '{1}' over {2} seconds with {3} {4} easing", (object) this.CastName, (object) str, (object) this.Duration, (object) this.EaseType, (object) this.EaseDirection);
      }
    }

    public override void Start(CutsceneCast cast, bool fastforward = false)
    {
      base.Start(cast, fastforward);
      // The path is looked up only when all of these hold: the cast exists, isn't skipped and can
      // act, a player is set, and the target ID is not empty.
      if (cast != null && !this.ShouldSkip(cast, fastforward) && (cast.CanDoCutsceneActions && this.CutscenePlayer != null) && this.TargetCastID != Guid.Empty)
      {
        CutsceneCast castInstance = this.CutscenePlayer.Cutscene.GetCastInstance(this.TargetCastID);
        // The cast is a CurveObject. If the game object is any other type, no path is set.
        if (castInstance != null && castInstance.Cast is BasicGameObjectCutsceneCast gameObjectCast)
          this._path = gameObjectCast.GameObject as CurveObject;
      }
      // Reset in every case, so timing always starts from this Start.
      this._timer = 0.0f;
    }

    public override void End(bool fastforward = false)
    {
      base.End(fastforward);
      if (this.CastInstance == null || this.ShouldSkip(this.CastInstance, fastforward) || (!this.CastInstance.CanDoCutsceneActions || this._path == null))
        return;
      // Ratio 1 is the end of the curve, so the cast finishes there whatever the last tick
      // reached.
      this.CastInstance.Position = this._path.GetPositionAtRatio(1f);
    }

    public override void Tick(float deltaTime)
    {
      this._timer += deltaTime;
      if (this.CastInstance != null && this.CastInstance.CanDoCutsceneActions && this._path != null)
      {
        // Clamping keeps the curve ratio in range once the timer passes Duration. For example,
        // Duration 4 with the timer at 5 gives 1.25, which is clamped to 1.
        double ratio = SyrirenMath.Clamp((double) (this._timer / this.Duration), 0.0, 1.0);
        switch (this._easeDirection)
        {
          case EasingDirection.In:
            // The easing maps the 0 to 1 time ratio onto a 0 to 1 distance ratio along the curve.
            this.CastInstance.Position = this._path.GetPositionAtRatio(Easing.EaseIn(0.0, 1.0, ratio, this.EaseType));
            break;
          case EasingDirection.Out:
            this.CastInstance.Position = this._path.GetPositionAtRatio(Easing.EaseOut(0.0, 1.0, ratio, this.EaseType));
            break;
          case EasingDirection.InOut:
          // InOut and any unlisted value use the same easing type for both halves.
          default:
            this.CastInstance.Position = this._path.GetPositionAtRatio(Easing.EaseInOut(0.0, 1.0, ratio, this.EaseType, this.EaseType));
            break;
        }
      }
      base.Tick(deltaTime);
    }

    public override void Read(BinaryReader reader)
    {
      base.Read(reader);
      // Order must match Write. Unlike the straight-line move, no Vector3 target is stored.
      this.Duration = reader.ReadSingle();
      this.TargetCastID = NetworkHelper.ReadGuid(reader);
      this.EaseType = (EasingType) reader.ReadByte();
      this.EaseDirection = (EasingDirection) reader.ReadByte();
    }

    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      writer.Write(this.Duration);
      NetworkHelper.Write(writer, this.TargetCastID);
      writer.Write((byte) this.EaseType);
      writer.Write((byte) this.EaseDirection);
    }
  }
}
