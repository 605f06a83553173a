using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using NLog;
using CalteRia.Attributes;
using CalteRia.Damage;
using CalteRia.Data;
using CalteRia.Graphics.Playfield;
using CalteRia.Physic;
using CalteRia.Scene;

namespace CalteRia
{
    /// <summary>
    /// The base of every object placed in a scene or a menu: its identity, its position (X across,
    /// Y in depth, Z up; on screen Y - Z), its active and editor state, the objects it holds and
    /// the one it follows, and the per-frame calls that its owner makes (Tick, Render, ...).
    /// </summary>
    [SyrirenSerializable]
    public class GameObject2d : SyrirenObject, IGameObject, ISubLayer
    {
        static readonly Logger _log = LogManager.GetCurrentClassLogger();

        Vector3 _position;
        Vector3 _initialPosition;
        bool _horizontalFlipped;
        bool _disposed;
        Guid _id = Guid.NewGuid();
        Scene2d _scene;

        public GameObject2d GameObject => this;

        /// <summary>The object's id; the scene's registry finds the object by it.</summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Browsable(false)]
        public Guid Id
        {
            get { return _id; }
            set
            {
                _scene?.Registry.Unregister(this);
                _id = value;
                _scene?.Registry.Register(this);
            }
        }

        /// <summary>The scene the object is in, which registers it under its id (again when set to the same scene, as a scene's Reset does after clearing its registry).</summary>
        [Browsable(false), Newtonsoft.Json.JsonIgnore]
        public Scene2d Scene
        {
            get { return _scene; }
            set
            {
                _scene?.Registry.Unregister(this);
                _scene = value;
                _scene?.Registry.Register(this);
            }
        }

        /// <summary>Where the object is drawn among the others (see RenderPriorityID); the default priority when empty.</summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        public RenderPriorityID RenderPriority { get; set; } = new RenderPriorityID();

        /// <summary>The object's sprite depth: 1 at the back, 0 in front.</summary>
        public virtual float GetRenderPriority()
        {
            return RenderPriority.GetRenderPriority();
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public string Name { get; set; } = "";

        /// <summary>The content file this object's template was loaded from.</summary>
        [Browsable(false)]
        public string Filename { get; set; } = "";

        /// <summary>The object that spawned this one, if any.</summary>
        [Browsable(false)]
        public GameObject2d Creator { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public virtual Vector3 Position
        {
            get { return _position; }
            set { _position = value; }
        }

        /// <summary>The screen position: X, and Y less the height Z. Setting it keeps the depth Y.</summary>
        [Browsable(false)]
        public Vector2 Position2D
        {
            get { return new Vector2(Position.X, Position.Y - Position.Z); }
            set { Position = new Vector3(value.X, Position.Y, Position.Y - value.Y); }
        }

        /// <summary>Where the object starts; Reset puts it back there.</summary>
        [Browsable(false)]
        public virtual Vector3 InitialPosition
        {
            get { return _initialPosition; }
            set { _initialPosition = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public virtual bool HorizontalFlipped
        {
            get { return _horizontalFlipped; }
            set { _horizontalFlipped = value; }
        }

        /// <summary>Whether the object is active once reset.</summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public bool StartActive { get; set; } = true;

        [Browsable(false)]
        public bool Active { get; set; }

        /// <summary>Set once the object is to be taken out of its scene.</summary>
        [Browsable(false)]
        public virtual bool Disposed
        {
            get { return _disposed; }
            set { _disposed = value; }
        }

        [Browsable(false)]
        public bool Selected { get; set; }

        [Browsable(false)]
        public bool EditorHidden { get; set; }

        [Browsable(false)]
        public bool Locked { get; set; }

        /// <summary>Set when the object's data changed and its owner must save or resend it.</summary>
        [Browsable(false)]
        public bool Dirty { get; set; }

        [Browsable(false)]
        public virtual bool ShouldTick => Active && !Disposed;

        [Browsable(false)]
        public virtual bool IsTickedWhenNotReady => false;

        [Browsable(false)]
        public virtual bool NeedsVisibilityCheck => false;

        [Browsable(false)]
        public Syriren.PrioritySettings.Priority ClassPriority { get; set; }

        [Browsable(false)]
        public Syriren.PrioritySettings.Priority InstancePriority { get; set; }

        [Browsable(false)]
        public List<GameObject2d> Children { get; set; } = new List<GameObject2d>();

        /// <summary>The children, their children and so on, depth first.</summary>
        [Browsable(false)]
        public IEnumerable<GameObject2d> RecursiveChildren
        {
            get
            {
                foreach (GameObject2d child in Children)
                {
                    yield return child;
                    foreach (GameObject2d grandChild in child.RecursiveChildren)
                        yield return grandChild;
                }
            }
        }

        /// <summary>The first object of that name among the children and their children.</summary>
        public virtual GameObject2d GetChildObject(string name)
        {
            foreach (GameObject2d child in RecursiveChildren)
            {
                if (child.Name == name)
                    return child;
            }
            return null;
        }

        /// <summary>The object this one follows: each frame it moves to Link's position plus LinkAttachmentOffset.</summary>
        [Browsable(false)]
        public GameObject2d Link { get; set; }

        [Browsable(false)]
        public int LinkType { get; set; }

        [Browsable(false)]
        public Vector3 LinkAttachmentOffset { get; set; }

        /// <summary>
        /// Follows the linked object. Returns true when the link itself changed: a link to an
        /// object that is gone or inactive is dropped.
        /// </summary>
        public virtual bool UpdateChildLink()
        {
            if (Link == null)
                return false;

            if (Link.Disposed || !Link.Active)
            {
                Link = null;
                return true;
            }

            Position = Link.Position + LinkAttachmentOffset;
            return false;
        }

        [Browsable(false)]
        public virtual IEnumerable<ISubLayer> SubLayers
        {
            get { yield break; }
        }

        [Browsable(false)]
        public virtual bool IsTranslucent => false;

        [Browsable(false)]
        public virtual bool IgnoreOriginPositionCheck => false;

        [Browsable(false)]
        public virtual bool IsVisibleWhenEditingOtherGroups => false;

        [Browsable(false)]
        public virtual bool CanBeTreatedByCollisionManager => true;

        [Browsable(false)]
        public virtual bool ShouldLogCrashInfo => false;

        public override void Init()
        {
            base.Init();
            _initialPosition = Position;
            Active = StartActive;
            Disposed = false;
        }

        public override void Reset()
        {
            base.Reset();
            Position = InitialPosition;
            Active = StartActive;
            Disposed = false;
        }

        /// <summary>Called after a pooled object's Reset, once it has its spawn data.</summary>
        public virtual void PostReset()
        {
        }

        /// <summary>Called once a pooled object has been placed in the scene.</summary>
        public virtual void JustSpawned()
        {
        }

        /// <summary>Loads what the object needs after Init (textures, sounds).</summary>
        public virtual void Load()
        {
        }

        public virtual void PreTick()
        {
        }

        public virtual void Tick(float deltaTime)
        {
        }

        public virtual void PostTick(float deltaTime)
        {
        }

        /// <summary>The tick made instead of Tick while the game is frozen on a frame.</summary>
        public virtual void TickFreezeFrame(float deltaTime)
        {
        }

        public virtual void Render()
        {
        }

        public virtual void RenderEditor()
        {
        }

        /// <summary>Whether the object also draws flat on the ground (its shadow layer in 3D scenes).</summary>
        [Browsable(false)]
        public virtual bool CanRenderFlat => false;

        public virtual float GetRenderFlatPriority()
        {
            return GetRenderPriority();
        }

        public virtual void RenderFlat()
        {
        }

        public virtual void RenderShadow()
        {
        }

        public virtual void RenderDebug()
        {
        }

        public virtual void RenderDebugMultiplayer()
        {
        }

        public virtual void RenderOverlay()
        {
        }

        public virtual void RenderHUD()
        {
        }

        public virtual void RenderMinimap(Rectangle area, float scale)
        {
        }

        /// <summary>The area the editor selects the object by.</summary>
        public virtual Rectangle GetSelectionZone()
        {
            Vector2 position = Position2D;
            return new Rectangle((int)position.X - 8, (int)position.Y - 8, 16, 16);
        }

        /// <summary>The area the object draws in; empty when it has none to check.</summary>
        public virtual Rectangle GetVisibilityZone()
        {
            return Rectangle.Empty;
        }

        public virtual void UpdateScreenVisibility()
        {
        }

        public virtual void OnMovedOutsideScene()
        {
        }

        /// <summary>Called when this object spawned another one (an effect of its animation).</summary>
        public virtual void OnSpawnedObject(GameObject2d spawned)
        {
        }

        public virtual void OnLanguageChanged()
        {
        }

        /// <summary>The icon the editor draws for an object that has no picture of its own.</summary>
        public virtual string GetEditorTexture()
        {
            return "";
        }

        public virtual void LogCrashInfo()
        {
        }

        public virtual void LogDump()
        {
            _log.Info("{0} ({1}) at {2}, active {3}, disposed {4}", Name, GetType().Name, Position, Active, Disposed);
        }

        /// <summary>Sets the properties that the list names (values of another copy of the object).</summary>
        public void InitProperties(List<PropertyData> properties)
        {
            foreach (PropertyData property in properties)
            {
                var info = GetType().GetProperty(property.Name);
                if (info != null && info.CanWrite)
                    info.SetValue(this, property.PropertyValue);
            }
        }

        /// <summary>When the object was last disposed (seconds of the game's run), so that pools reuse the oldest first.</summary>
        [Browsable(false)]
        public double DisposedTime { get; private set; }

        /// <summary>Takes a pooled object out of the scene, ready to be spawned again.</summary>
        public virtual void Unspawn()
        {
            Disposed = true;
            Active = false;
            DisposedTime = Environment.TickCount64 / 1000.0;
            Link = null;
        }

        #region Groups

        IEnumerable<GameObjectGroup> GroupsOfType(GameObjectGroup.GroupType type)
        {
            if (Scene?.Groups == null)
                return Enumerable.Empty<GameObjectGroup>();
            return Scene.Groups.Where(g => g.Type == type && g.Members != null && g.Members.ContainsKey(Id));
        }

        public IEnumerable<GameObjectGroup> GetDifficultyGroups() => GroupsOfType(GameObjectGroup.GroupType.Difficulty);
        public IEnumerable<GameObjectGroup> GetGameModeGroups() => GroupsOfType(GameObjectGroup.GroupType.GameMode);

        /// <summary>The difficulties the object is in, one bit each; 0 when it is in every one.</summary>
        public uint GetDifficulties()
        {
            uint result = 0;
            foreach (GameObjectGroup group in GetDifficultyGroups())
                result |= 1u << (int)group.Difficulty;
            return result;
        }

        #endregion

        #region Network

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        public bool IsNetworkObject { get; set; }

        [Browsable(false)]
        public NetworkRole Role { get; set; } = NetworkRole.Authority;

        /// <summary>Whether this machine decides what the object does (always so offline).</summary>
        [Browsable(false)]
        public bool HasAuthority => !IsNetworkObject || Role == NetworkRole.Authority || Role == NetworkRole.SharedAuthority;

        [Browsable(false)]
        public bool ForceNetworkSync { get; set; }

        [Browsable(false)]
        public bool SendReliable { get; set; }

        [Browsable(false)]
        public virtual bool ShouldUpdateNetwork => IsNetworkObject && HasAuthority && Dirty;

        [Browsable(false)]
        public virtual bool ShouldGameSync => IsNetworkObject;

        /// <summary>Seconds between two updates of the object sent over the network.</summary>
        [Browsable(false)]
        public virtual float UpdateNetworkFrequency => 0.1f;

        public virtual void WritePacket(BinaryWriter writer, bool forGameSync)
        {
            NetworkHelper.Write(writer, Position);
            writer.Write(HorizontalFlipped);
        }

        public virtual bool ReadPacket(BinaryReader reader, bool forGameSync)
        {
            Position = NetworkHelper.ReadVector3(reader);
            HorizontalFlipped = reader.ReadBoolean();
            return true;
        }

        public virtual void DoneGameSync()
        {
        }

        #endregion

        #region Physics and combat

        /// <summary>The point the camera follows instead of the position, if any.</summary>
        [Browsable(false)]
        public virtual Vector3? CameraFollowPosition => null;

        [Browsable(false)]
        public virtual bool CanApplyGravityModifier => true;

        /// <summary>Called while the object's body is over a pit, with the pit's depth.</summary>
        public virtual void OnInsidePit(short pitHeight)
        {
        }

        /// <summary>Whether the object's body is stopped by the other body (it is unless this says no).</summary>
        public virtual bool OnCollision(RigidBody body, RigidBody other)
        {
            return true;
        }

        public virtual void HasCollidedWith(RigidBody body, RigidBody other)
        {
        }

        /// <summary>Whether the boxes change from frame to frame (an animation): the collision manager then tests them each frame.</summary>
        [Browsable(false)]
        public virtual bool HasDynamicBoxes => false;

        /// <summary>How many collision quadrants beyond its own an attack box reaches, across and down.</summary>
        [Browsable(false)]
        public virtual Vector2 AttackRange => Vector2.One;

        [Browsable(false)]
        public virtual Vector2 VulnerabilityRange => Vector2.One;

        public virtual int GetAttackBoxCount() => 0;
        public virtual Rectangle GetAttackBox(int index, bool global = true) => Rectangle.Empty;
        public virtual CollisionFlag GetAttackBoxDefaultType() => CollisionFlag.NONE;
        public virtual CollisionFlag GetAttackBoxType(int index) => GetAttackBoxDefaultType();
        public virtual DamageInfo GetAttackBoxDamageInfo(int index) => new DamageInfo();
        public virtual Types.Range Get3DAttackBoxDepth(int index) => Types.Range.Zero;

        public virtual int GetVulnerabilityBoxCount() => 0;
        public virtual Rectangle GetVulnerabilityBox(int index, bool global = true) => Rectangle.Empty;
        public virtual CollisionFlag GetVulnerabilityBoxDefaultType() => CollisionFlag.NONE;
        public virtual CollisionFlag GetVulnerabilityBoxType(int index) => GetVulnerabilityBoxDefaultType();
        public virtual Types.Range Get3DVulnerabilityBoxDepth(int index) => Types.Range.Zero;

        /// <summary>Whether the object cannot be hit at all now (its vulnerability boxes are not tested).</summary>
        public virtual bool SkipVulnerabilityCheck() => false;

        /// <summary>Called on the attacker with the vulnerability boxes of the victim its attack boxes touched this frame.</summary>
        public virtual void ProcessAttackBoxCollisionsDetected(GameObject2d victim, List<int> vulnerabilityBoxes)
        {
        }

        /// <summary>Called on the victim before the hits are applied; dodged tells that it avoids them.</summary>
        public virtual void ProcessVulnerabilityBoxCollisionsDetected(DamageInfo damage, List<int> vulnerabilityBoxes, out bool dodged)
        {
            dodged = false;
        }

        /// <summary>Takes a hit: the attack pushes along the line from the attacker to the victim.</summary>
        public virtual AttackResult ApplyAttack(GameObject2d attacker, int attackBoxIndex, DamageInfo damage, int vulnerabilityBoxIndex)
        {
            Vector3 normal = Position - attacker.Position;
            if (normal != Vector3.Zero)
                normal.Normalize();
            return new AttackResult(AttackResultType.Unaffected, damage, normal);
        }

        public virtual void DodgeAttack(GameObject2d attacker, int attackBoxIndex, DamageInfo damage, int vulnerabilityBoxIndex)
        {
        }

        /// <summary>Told to the attacker once the victim took the hit.</summary>
        public virtual void OnAttackOutcome(AttackResult result, int attackBoxIndex, int vulnerabilityBoxIndex)
        {
        }

        #endregion

        public override string ToString()
        {
            return string.IsNullOrEmpty(Name) ? GetType().Name + " " + Id : Name;
        }
    }
}
