using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia.Attributes;
using CalteRia.Graphics.Playfield;

namespace CalteRia
{
    /// <summary>
    /// The base of every object placed in a scene or a menu: its identity, its position (X across,
    /// Y in depth, Z up; on screen Y - Z), its active and editor state, the objects it holds and
    /// the one it follows, and the per-frame calls that its owner makes (Tick, Render, ...).
    /// </summary>
    [SyrirenSerializable]
    public class GameObject2d : SyrirenObject, IGameObject
    {
        Vector3 _position;
        Vector3 _initialPosition;
        bool _horizontalFlipped;
        bool _disposed;

        public GameObject2d GameObject => this;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Browsable(false)]
        public Guid Id { get; set; } = Guid.NewGuid();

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

        public override string ToString()
        {
            return string.IsNullOrEmpty(Name) ? GetType().Name + " " + Id : Name;
        }
    }
}
