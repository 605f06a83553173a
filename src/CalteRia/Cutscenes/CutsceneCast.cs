/*
 * Defines the parts a cutscene plays with. The base cast keeps a position, an offset, an alpha and
 * a facing, and can follow another cast at a distance fixed when Follow is set. It also works out
 * a draw point from its position, its offset and the cutscene's RenderOffset. Subclasses either
 * pass position and facing through to a scene object, found by id or through the player manager,
 * or draw something of their own: an animation, a wrapped scrolling texture, a localised text or a
 * dialog. CutscenePlayer calls Reset then Init on each cast before a run, then Tick every frame
 * and Render while playing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.DialogSystem;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using CalteRia.Localisation;
using CalteRia.Player;
using CalteRia.Scene;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// One of the parts a cutscene plays with: a position (plus an offset that shakes add to),
    /// an alpha, a facing, and optionally another cast it follows.
    /// </summary>
    public class CutsceneCast : ICutsceneCast
    {
        /// <summary>
        /// Each new cast gets a fresh id. Actions find their cast by this id through
        /// Cutscene.GetCastInstance, which returns the first match.
        /// </summary>
        public Guid ID { get; set; } = Guid.NewGuid();
        public string Name { get; set; } = "";

        [Browsable(false), XmlIgnore]
        public CutsceneCast Cast => this;

        public virtual Vector3 Position { get; set; }

        /// <summary>
        /// The offset is added only where the cast is drawn. It does not move Position, so casts
        /// following this one ignore it, and Reset sets it back to zero.
        /// </summary>
        [Browsable(false), XmlIgnore]
        public Vector3 Offset { get; set; }

        public float Alpha { get; set; } = 1f;
        public virtual bool HorizontalFlipped { get; set; }

        /// <summary>The cast this one moves with, keeping its distance from it.</summary>
        [Browsable(false), XmlIgnore]
        public CutsceneCast Follow
        {
            get { return _follow; }
            // The distance is measured once, when Follow is set. For example, a cast at (10,0,0)
            // that follows one at (4,0,0) keeps (6,0,0), and Tick then puts it at the leader's
            // position plus (6,0,0). Setting the cast's Position afterwards does not change the
            // stored distance. Setting Follow to null clears it.
            set { _follow = value; _followOffset = value == null ? Vector3.Zero : Position - value.Position; }
        }
        private CutsceneCast _follow;
        private Vector3 _followOffset;

        /// <summary>
        /// The base cast is always available. Casts tied to game objects override this.
        /// </summary>
        [Browsable(false)]
        public virtual bool CanDoCutsceneActions => true;

        /// <summary>Where the cast is drawn: its position, its offset and the cutscene's shake.</summary>
        protected Vector2 RenderPosition(Cutscene cutscene)
        {
            Vector3 position = Position + Offset;
            // Z counts as height and lifts the draw point. For example, a cast at (100,50,10) with
            // no offset and no shake is drawn at (100,40).
            return new Vector2(position.X, position.Y - position.Z) + cutscene.RenderOffset;
        }

        public virtual void Init(Cutscene cutscene)
        {
        }

        public virtual void Reset()
        {
            Offset = Vector3.Zero;
            // This clears the field directly rather than going through Follow, so _followOffset
            // keeps its old value. The old value has no effect, because Tick reads it only while
            // _follow is set.
            _follow = null;
        }

        public virtual void Tick(Cutscene cutscene, float deltaTime)
        {
            // Casts tick in Casting order. If the leader also follows a cast, its place in the
            // list decides whether this cast reads the leader's new position or its position from
            // the previous frame.
            if (_follow != null)
                Position = _follow.Position + _followOffset;
        }

        public virtual void Render(Cutscene cutscene, float priority)
        {
        }
    }

    /// <summary>A cast that stands for a game object of the scene.</summary>
    public class BasicGameObjectCutsceneCast : CutsceneCast, ICutsceneCastWithGameObject
    {
        /// <summary>The id of the scene object, when the cast is tied to one.</summary>
        public Guid GameObjectID { get; set; }

        /// <summary>
        /// The object stays null until Init finds it, and stays null when GameObjectID is empty or
        /// no scene is active.
        /// </summary>
        [Browsable(false), XmlIgnore]
        public GameObject2d GameObject { get; protected set; }

        public override Vector3 Position
        {
            // While an object is bound, reads and writes go to that object, and base.Position is
            // left unchanged.
            get { return GameObject != null ? GameObject.Position : base.Position; }
            set { if (GameObject != null) GameObject.Position = value; else base.Position = value; }
        }

        public override bool HorizontalFlipped
        {
            get { return GameObject?.HorizontalFlipped ?? base.HorizontalFlipped; }
            // Unlike Position, the facing is also stored in the base. Once the object is gone,
            // reads fall back to the last value that was set.
            set { if (GameObject != null) GameObject.HorizontalFlipped = value; base.HorizontalFlipped = value; }
        }

        /// <summary>
        /// A cast with no object still counts as available. One whose object has been disposed does
        /// not.
        /// </summary>
        public override bool CanDoCutsceneActions => GameObject == null || !GameObject.Disposed;

        public override void Init(Cutscene cutscene)
        {
            base.Init(cutscene);
            // When the id is empty or no scene is active, GameObject keeps whatever it held
            // before.
            if (GameObjectID != Guid.Empty && Scene2d.Active != null)
                GameObject = Scene2d.Active.Registry.Resolve(GameObjectID);
        }
    }

    /// <summary>A cast whose game object a cutscene action spawns.</summary>
    public class GameObjectCutsceneCast : BasicGameObjectCutsceneCast, ICutsceneCastWithAnimator
    {
        [Browsable(false), XmlIgnore]
        public Animator2d Animator => (GameObject as IAnimatedGameObject)?.Animator;

        public void SetGameObject(GameObject2d gameObject)
        {
            // Binds an object that an action spawned. A later Init replaces it only when
            // GameObjectID is set.
            GameObject = gameObject;
        }
    }

    /// <summary>A cast that stands for the actor of a player.</summary>
    public class PlayerCast : BasicGameObjectCutsceneCast, ICutsceneCastWithAnimator
    {
        public int PlayerIndex { get; set; }

        [Browsable(false), XmlIgnore]
        public Animator2d Animator => (GameObject as IAnimatedGameObject)?.Animator;

        /// <summary>
        /// Unlike its base class, a player cast with no actor is not available.
        /// </summary>
        public override bool CanDoCutsceneActions => GameObject != null && !GameObject.Disposed;

        public PlayerInfo FindPlayerInfo()
        {
            return PlayerManager.Singleton.GetPlayerByID(PlayerIndex);
        }

        /// <summary>Finds the player's actor in the active scene; false while it has none.</summary>
        public bool ResolvePlayer()
        {
            PlayerInfo info = FindPlayerInfo();
            // Each call replaces the binding. A missing player info or no active scene leaves
            // GameObject null.
            GameObject = info == null ? null : Scene2d.Active?.GetPlayer(info) as GameObject2d;
            return GameObject != null;
        }

        public override void Init(Cutscene cutscene)
        {
            base.Init(cutscene);
            // This runs after the base lookup, so the player's actor takes the place of any object
            // found by GameObjectID.
            ResolvePlayer();
        }
    }

    /// <summary>A cast drawn with an animation set.</summary>
    public class AnimationCutsceneCast : CutsceneCast, ICutsceneCastWithAnimator
    {
        [Attributes.AnimationPath]
        public string AnimationPath { get; set; } = "";
        public string StartAnimation { get; set; } = "";

        [Browsable(false), XmlIgnore]
        public Animator2d Animator { get; } = new Animator2d();

        /// <summary>The colour the animation flashes to; transparent for none.</summary>
        [Browsable(false), XmlIgnore]
        public Color FlashColor { get; set; } = Color.Transparent;

        public override void Init(Cutscene cutscene)
        {
            base.Init(cutscene);
            Animator.Init();
            // The start animation plays only when one is named. Otherwise the animator is left
            // with just its set.
            Animator.AnimationSetPath = AnimationPath;
            if (!string.IsNullOrEmpty(StartAnimation))
                Animator.Play(StartAnimation);
        }

        public override void Tick(Cutscene cutscene, float deltaTime)
        {
            base.Tick(cutscene, deltaTime);
            Animator.Tick(deltaTime);
        }

        public override void Render(Cutscene cutscene, float priority)
        {
            Animator.HorizontalFlipped = HorizontalFlipped;
            Animator.SetPosition(RenderPosition(cutscene));
            // The flash colour replaces the animator's colour for this draw only, and the old
            // colour is put back afterwards, so the flash does not stay after FlashColor is
            // cleared. Any colour with a non-zero alpha counts as a flash.
            Color color = Animator.AnimColor;
            if (FlashColor.A > 0)
                Animator.AnimColor = FlashColor;
            Animator.Render(priority);
            Animator.AnimColor = color;
        }
    }

    /// <summary>A cast drawn as a texture, which may scroll.</summary>
    public class TextureCutsceneCast : CutsceneCast
    {
        [Attributes.TexturePath]
        public string TexturePath { get; set; } = "";

        [Browsable(false), XmlIgnore]
        public Vector3 Scrolling { get; set; }

        private Texture2D _texture;

        public override void Init(Cutscene cutscene)
        {
            base.Init(cutscene);
            // With no path there is no texture, and Render then draws nothing.
            _texture = string.IsNullOrEmpty(TexturePath) ? null : ContextManager.Singleton.LoadContent<Texture2D>(TexturePath);
        }

        public override void Reset()
        {
            base.Reset();
            Scrolling = Vector3.Zero;
        }

        public override void Render(Cutscene cutscene, float priority)
        {
            if (_texture == null)
                return;
            Vector2 scroll = new Vector2(Scrolling.X, Scrolling.Y - Scrolling.Z);
            Vector2 size = new Vector2(_texture.Width, _texture.Height);
            // Z is folded into Y as height. Each axis is then wrapped into [0, size) by a double
            // modulo that also handles negative values. For example, with a width of 64, an X of
            // -10 gives ((-10 % 64) + 64) % 64 = 54, and an X of 130 gives 2.
            Vector2 source = new Vector2(((scroll.X % size.X) + size.X) % size.X, ((scroll.Y % size.Y) + size.Y) % size.Y);
            Vector2 at = RenderPosition(cutscene);
            // Source and destination are both the size of the texture, and the source starts at
            // the wrapped offset. Alpha fades the white tint.
            Renderer.Singleton.DrawTextureWrapped(_texture, new Rectangle((int)source.X, (int)source.Y, _texture.Width, _texture.Height),
                new Rectangle((int)at.X, (int)at.Y, _texture.Width, _texture.Height), HorizontalFlipped ? SpriteEffects.FlipHorizontally : SpriteEffects.None, Color.White * Alpha, priority);
        }
    }

    /// <summary>A cast that shows a localised text.</summary>
    public class TextCutsceneCast : CutsceneCast
    {
        public FontID Font { get; set; } = new FontID();
        public Color Color { get; set; } = Color.White;
        public Renderer.Alignment Alignment { get; set; } = Renderer.Alignment.Centered;

        [Browsable(false), XmlIgnore]
        public LocID TextID { get; set; } = new LocID();

        /// <summary>The action whose text is shown.</summary>
        [Browsable(false), XmlIgnore]
        public SetTextCutsceneAction CurrentTextAction { get; set; }

        public override void Render(Cutscene cutscene, float priority)
        {
            // An empty id draws nothing, so a text cast stays hidden until an id is set.
            if (TextID.IsEmpty)
                return;
            // Both the text colour and the black second colour are scaled by Alpha, and the
            // cutscene's shake moves the text.
            Renderer.Singleton.DrawTextAligned(Font.GetFontIndex(), RenderPosition(cutscene), TextID.GetString(), Color * Alpha, Color.Black * Alpha, Alignment, 1f, priority);
        }
    }

    /// <summary>A cast that shows lines of dialog, letter by letter.</summary>
    public class DialogCutsceneCast : CutsceneCast
    {
        [Browsable(false), XmlIgnore]
        public Dialog Dialog { get; } = new Dialog();

        public SoundID TextSound
        {
            get { return Dialog.TextSound; }
            set { Dialog.TextSound = value; }
        }

        public bool TextSoundEnabled
        {
            get { return Dialog.TextSoundEnabled; }
            set { Dialog.TextSoundEnabled = value; }
        }

        /// <summary>The dialog's box, its text's padding and its line spacing, as the cutscene's content gives them.</summary>
        public Vector2 BoxSize { get { return Dialog.BoxSize; } set { Dialog.BoxSize = value; } }
        public Vector2 TextOffset { get { return Dialog.TextOffset; } set { Dialog.TextOffset = value; } }
        public Vector2 LineOffset { get { return Dialog.LineOffset; } set { Dialog.LineOffset = value; } }

        public override void Init(Cutscene cutscene)
        {
            base.Init(cutscene);
            Dialog.Init();
        }

        public void Play(string text, float duration)
        {
            Dialog.Play(text, duration);
        }

        public override void Tick(Cutscene cutscene, float deltaTime)
        {
            base.Tick(cutscene, deltaTime);
            // The position is set in Tick, before the dialog ticks, so Render draws the dialog
            // where the last Tick placed it, including any follow and shake.
            Dialog.Position = RenderPosition(cutscene);
            Dialog.Tick(deltaTime);
        }

        public override void Render(Cutscene cutscene, float priority)
        {
            Dialog.Render();
        }
    }
}
