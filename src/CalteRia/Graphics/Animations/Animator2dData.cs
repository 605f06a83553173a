/*
 * Holds the serialized description of a 2D sprite animator: named animations made of frames, each
 * with a texture rectangle, origin, duration, hit boxes, anchors and messages, plus texture and
 * palette file names. Load deserializes the data through the context manager and then loads
 * textures from the data's folder. Init must run before names can be looked up, since it builds
 * the name-to-index table and the per-frame name dictionaries. Render checks the indexes, pushes
 * the palette shader when one is loaded, computes draw arguments through TryGetDrawArguments,
 * draws, and pops the shader.
 */
using CalteRia.Graphics.Resource;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using NLog;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia;
using CalteRia.Attributes;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Graphics.Shaders;
using CalteRia.Helper;
using CalteRia.Utilities;

namespace CalteRia.Graphics.Animations
{
	/// <summary>
	/// Describes serializable data for an animator.
	/// </summary>
	[SyrirenSerializable]
	public class Animator2dData : IReloadableAsset
	{
		#region Fields

		private static Logger _log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Set by the first Init, so later calls do not rebuild the lookup tables.
		/// </summary>
		private bool _initialized;

		/// <summary>
		/// Records whether StartShaderEffect pushed renderer state, so StopShaderEffect pops only
		/// what was pushed.
		/// </summary>
		private bool _shaderStarted;
		/// <summary>
		/// Created only when a palette texture is loaded; its presence enables the indexed shader
		/// path.
		/// </summary>
		private IndexedShaderData _indexedShaderData;

		#endregion

		#region Properties

		public List<Animation> Animations { get; set; } = new List<Animation>();
		/// <summary>
		/// Number of textures in one texture set; TryGetDrawArguments multiplies the requested set
		/// by it and adds the frame's TextureID.
		/// </summary>
		public int BaseTextureCount { get; set; }
		public List<string> TextureFilenames { get; set; } = new List<string>();
		/// <summary>
		/// When set, LoadTextures loads this file from the Animations folder and enables the
		/// indexed shader.
		/// </summary>
		public string ShaderPaletteFile { get; set; }
		/// <summary>
		/// Runtime switch checked by StartShaderEffect; it is not serialized.
		/// </summary>
		[XmlIgnore] public bool IsShaderPaletteEnabled { get; set; } = true;

		/// <summary>
		/// If shader palette is used, these are the names of the palettes.
		/// Due to the way we use 'and' masking for our sprites, #ffffff = transparent,
		/// and #000000 = black, you can only have 254 palette entries since we're limited to
		/// multiples of 256 as the width of our resource viewer texture.
		/// </summary>
		public List<string> PaletteNames { get; set; } = new List<string>();

		/// <summary>
		/// Filled by LoadTextures in the order of TextureFilenames.
		/// </summary>
		[XmlIgnore] public List<Texture2D> Textures { get; set; } = new List<Texture2D>();
		[XmlIgnore] public Texture2D ShaderPaletteTexture { get; private set; }


		/// <summary>
		/// Path of the animation data relative to BaseDirectory
		/// </summary>
		[XmlIgnore] public string Path { get; set; } = "";

		/// <summary>
		/// Filled by Init. Names match ignoring case, and a repeated name maps to the later
		/// animation.
		/// </summary>
		[XmlIgnore] public Dictionary<string, int> AnimationIndexesByName { get; } = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		[XmlIgnore] public bool HasIndexedShader => _indexedShaderData != null;

		#endregion

		#region Nested Classes/Structs

		/// <summary>
		/// Named rectangle on a frame; the name alone decides its type through Setup.
		/// </summary>
		public class HitBox
		{
			public const string VULNERABILITY_BOX_NAME_SHIELD = "ShieldBox";
			public const string VULNERABILITY_BOX_NAME_BODYSHIELD = "BodyShieldBox";
			public const string VULNERABILITY_BOX_NAME_DODGE = "DodgeBox";
			public const string VULNERABILITY_BOX_NAME_INSTANTKO = "InstantKO";

			public const string ATTACK_BOX_NAME_BODY = "BodyAttackBox";
			public const string ATTACK_BOX_NAME_GRAB = "GrabBox";

			#region Properties

			public string Name { get; set; }
			public HitBoxType BoxType { get; private set; }
			public Rectangle Box { get; set; }

			#endregion

			#region Methods

			/// <summary>
			/// A name matching none of the constants keeps the default Normal type.
			/// </summary>
			public void Setup()
			{
				switch (Name)
				{
					case VULNERABILITY_BOX_NAME_SHIELD:
						BoxType = HitBoxType.Shield;
						break;

					case VULNERABILITY_BOX_NAME_BODYSHIELD:
						BoxType = HitBoxType.BodyShield;
						break;

					case VULNERABILITY_BOX_NAME_DODGE:
						BoxType = HitBoxType.Dodge;
						break;

					case VULNERABILITY_BOX_NAME_INSTANTKO:
						BoxType = HitBoxType.InstantKO;
						break;

					case ATTACK_BOX_NAME_BODY:
						BoxType = HitBoxType.BodyAttack;
						break;

					case ATTACK_BOX_NAME_GRAB:
						BoxType = HitBoxType.Grab;
						break;
				}
			}

			#endregion

			#region Overrides/Operators

			public override string ToString()
			{
				return $"Hitbox ({Name})";
			}

			#endregion

			#region Nested Classes/Structs

			/// <summary>
			/// Each non-normal value is a distinct bit; Normal is zero.
			/// </summary>
			public enum HitBoxType
			{
				Normal = 0,

				Shield = 1 << 1,
				BodyShield = 1 << 2,
				BodyAttack = 1 << 3,
				Grab = 1 << 4,
				Dodge = 1 << 5,
				InstantKO = 1 << 6
			}

			#endregion
		}

		/// <summary>
		/// Named point on a frame, found by name through the frame's AnchorPointsByName.
		/// </summary>
		public class AnchorPoint
		{
			#region Properties

			public string Name { get; set; }
			public Vector2 Point { get; set; }

			#endregion

			#region Overrides/Operators

			public override string ToString()
			{
				return $"AnchorPoint ({Name})";
			}

			#endregion
		}

		/// <summary>
		/// One frame's source rectangle, origin, texture and duration, plus hit boxes, anchors and
		/// messages; the ByName dictionaries stay empty until Init runs.
		/// </summary>
		public class Frame
		{
			#region Fields

			private bool _initialized;

			#endregion

			#region Properties

			public bool Freezable { get; set; }
			public List<HitBox> AttackBoxes { get; set; } = new List<HitBox>();
			public List<HitBox> VulnerabilityBoxes { get; set; } = new List<HitBox>();
			public List<AnchorPoint> AnchorPoints { get; set; } = new List<AnchorPoint>();

			public Vector2 Pos { get; set; }
			public Rectangle Rect { get; set; }
			public byte TextureID { get; set; }
			public float Duration { get; set; }

			public List<AnimationMessage> Messages { get; set; } = new List<AnimationMessage>();

			/// <summary>
			/// Don't use by default (full scan), but use when messaging.
			/// </summary>
			[XmlIgnore] public Dictionary<string, HitBox> AttackBoxesByName { get; } = new Dictionary<string, HitBox>();

			/// <summary>
			/// Don't use by default (full scan), but use when messaging.
			/// </summary>
			[XmlIgnore] public Dictionary<string, HitBox> VulnerabilityBoxesByName { get; } = new Dictionary<string, HitBox>();

			/// <summary>
			/// Don't use by default (full scan), but use when messaging.
			/// </summary>
			[XmlIgnore] public Dictionary<string, AnchorPoint> AnchorPointsByName { get; } = new Dictionary<string, AnchorPoint>();

			#endregion

			#region Methods

			/// <summary>
			/// Runs once per frame object: it sets up every hit box type and fills the name
			/// dictionaries, where a repeated name keeps the last box or anchor.
			/// </summary>
			public void Init()
			{
				if (_initialized == false)
				{
					_initialized = true;

					foreach (var hitboxData in AttackBoxes)
					{
						hitboxData.Setup();
						AttackBoxesByName[hitboxData.Name] = hitboxData;
					}

					foreach (var hitboxData in VulnerabilityBoxes)
					{
						hitboxData.Setup();
						VulnerabilityBoxesByName[hitboxData.Name] = hitboxData;
					}

					foreach (var anchorData in AnchorPoints)
					{
						AnchorPointsByName[anchorData.Name] = anchorData;
					}
				}
			}

			#endregion
		}

		/// <summary>
		/// SpriteEffects starts as None and gains flip flags; FrameOffset is the draw origin after
		/// flipping.
		/// </summary>
		public struct DrawArguments
		{
			#region Fields

			public float Rotation;
			public Texture2D Texture;
			public Rectangle FrameRect;
			public Vector2 FrameOffset;
			public SpriteEffects SpriteEffects;

			#endregion
		}

		/// <summary>
		/// Ordered frames with loop settings; its position in Animations is the index stored in
		/// AnimationIndexesByName.
		/// </summary>
		public class Animation
		{
			#region Fields

			private bool _initialized;

			#endregion

			#region Properties

			public List<Frame> Frames { get; set; } = new List<Frame>();
			public bool CycleOnLastFrame { get; set; }
			public int LoopFrame { get; set; }
			public bool FreezeOnAllowedFrames { get; set; }
			public string Name { get; set; }

			#endregion

			#region Methods

			/// <summary>
			/// Initializes every frame once; later calls do nothing even if Frames has changed.
			/// </summary>
			public void Init()
			{
				if (_initialized == false)
				{
					_initialized = true;

					foreach (var frame in Frames)
					{
						frame.Init();
					}
				}
			}

			#endregion

			#region Overrides/Operators

			public override string ToString()
			{
				return $"Animation ({Name})";
			}

			#endregion
		}

		#endregion

		#region Methods

		/// <summary>
		/// Builds the name-to-index table only once, so animations added after the first call are
		/// not indexed. A repeated name maps to the later index: animations named Idle at 0 and 4
		/// give Idle -&gt; 4.
		/// </summary>
		public void Init()
		{
			if (_initialized == false)
			{
				_initialized = true;

				AnimationIndexesByName.Clear();
				for (int i = 0; i < Animations.Count; ++i)
				{
					var anim = Animations[i];

					anim.Init();

					AnimationIndexesByName[anim.Name] = i;
				}
			}
		}

		public void Uninit()
		{

		}

		/// <summary>
		/// Deserializes the data, then loads its textures from the folder containing path unless
		/// the context is serializing; texture failures are logged and the data is still returned.
		/// </summary>
		public static Animator2dData Load(string path)
		{
			var ad = ContextManager.Singleton.LoadContent<Animator2dData>(path);
			if (!ContextManager.Singleton.Serializing)
			{
				try
				{
					ad.LoadTextures(PathManager.GetFolderSafe(path));
				}
				catch (Exception e)
				{
					_log.Error("Could not load animation '{0}': {1}", path, e.Message);
				}
			}

			return ad;
		}

		/// <summary>
		/// Like Load, but goes through LoadReloadableAsset with the owner and reload flag. Textures
		/// are loaded with isReload false, so existing textures are kept and only missing ones are
		/// added.
		/// </summary>
		public static Animator2dData Load(IReloadableAssetUser owner, string path, bool isReload)
		{
			var ad = ContextManager.Singleton.LoadReloadableAsset<Animator2dData>(owner, path, isReload);
			if (!ContextManager.Singleton.Serializing)
			{
				try
				{
					ad.LoadTextures(PathManager.GetFolderSafe(path), false);
				}
				catch (Exception e)
				{
					_log.Error("Could not load animation '{0}': {1}", path, e.Message);
				}
			}

			return ad;
		}

		public void LoadTextures(string path, bool isReload = false)
		{
			// Path is concatenated directly with each file name below, with no separator added.
			Path = path;

			if (TextureFilenames != null)
			{
				// A reload empties the list so that every texture is loaded again.
				if (isReload)
					Textures.Clear();

				// Starting at the current count loads only textures not yet present; with 3 loaded
				// and 5 names, indexes 3 and 4 are loaded.
				for (int i = Textures.Count; i < TextureFilenames.Count; ++i)
				{
					Textures.Add(ContextManager.Singleton.LoadContent<Texture2D>(Path + TextureFilenames[i],
						ContextManager.Singleton.UseGlobalContentManager, isReload));
				}
			}

			// The palette is loaded at most once per data object, from the Animations folder
			// rather than from Path.
			if (!string.IsNullOrEmpty(ShaderPaletteFile) && ShaderPaletteTexture == null)
			{
				var palTexPath = System.IO.Path.Combine("Animations", ShaderPaletteFile);

				ShaderPaletteTexture = ContextManager.Singleton.LoadContent<Texture2D>(palTexPath);

				// From here HasIndexedShader is true and StartShaderEffect can push the indexed
				// shader.
				_indexedShaderData = new IndexedShaderData();
				_indexedShaderData.PaletteTexture = ShaderPaletteTexture;
			}
		}

		/// <summary>
		/// Pushes a copy of the current renderer state that uses the indexed shader with the chosen
		/// palette; does nothing when palettes are disabled or none is loaded.
		/// </summary>
		public void StartShaderEffect(int paletteID)
		{
			if (IsShaderPaletteEnabled && _indexedShaderData != null)
			{
				_indexedShaderData.PaletteID = paletteID;

				_shaderStarted = true;
				var r = Renderer.Singleton;
				r.Push(false, r.CurrentPos, r.CurrentViewport, r.CurrentScale, true, r.CurrentRenderTarget,
					r.CurrentProjection, r.IndexedShader, _indexedShaderData);
			}
		}

		/// <summary>
		/// Pops only when StartShaderEffect pushed, so a skipped start leaves the renderer stack
		/// untouched.
		/// </summary>
		public void StopShaderEffect()
		{
			if (_shaderStarted)
			{
				_shaderStarted = false;
				Renderer.Singleton.Pop();
			}
		}

		/// <summary>
		/// Calculate common draw arguments between various methods of drawing (both Render methods as well as slot debug drawing).
		/// </summary>
		public bool TryGetDrawArguments(int animation, int frame, int animationTexture, bool horizontalFlipped,
			bool verticalFlipped, float rotation, out DrawArguments result)
		{
			if (animation < 0 || animation >= Animations.Count)
				Assert.Throw(false, $"Bad animation index: {animation} (count={Animations.Count})");

			// Retrieve the current animation frame data.
			var f = Animations[animation].Frames[
				Math.Min(frame, Animations[animation].Frames.Count - 1)];

			// The frame index was clamped above, so frame 9 in a 4-frame animation uses frame 3.
			// The texture index is set * BaseTextureCount + TextureID: set 2, count 3 and
			// TextureID 1 give 7.
			animationTexture = (animationTexture * BaseTextureCount) + f.TextureID;

			if (animationTexture < 0)
				Assert.Throw(false, $"Bad texture index: {animationTexture} (count={Textures.Count})");

			// Retrieve the animation frame rectangle.
			var rect = f.Rect;

			// A zero-width frame rectangle means nothing to draw; the result is default and false
			// is returned.
			if (rect.Width > 0)
			{
				// A texture index past the end falls back to texture 0.
				result = new DrawArguments
				{
					Rotation = rotation,
					Texture = Textures[animationTexture >= Textures.Count ? 0 : animationTexture],
					FrameRect = rect
				};

				// Check if to flip that sprite
				// and modify the frame offset.

				result.FrameOffset = -f.Pos;

				// Horizontal flip mirrors the X origin across the frame width and reverses
				// rotation: width 32 and Pos.X 10 give an offset of -10, then 32 - (-10) = 42.
				if (horizontalFlipped)
				{
					result.SpriteEffects |= SpriteEffects.FlipHorizontally;
					result.FrameOffset.X = f.Rect.Width - result.FrameOffset.X;
					result.Rotation = -rotation;
				}

				// Vertical flip mirrors the Y origin the same way but leaves rotation unchanged.
				if (verticalFlipped)
				{
					result.SpriteEffects |= SpriteEffects.FlipVertically;
					result.FrameOffset.Y = f.Rect.Height - result.FrameOffset.Y;
				}

				return true;
			}
			else
			{
				result = default(DrawArguments);
				return false;
			}
		}

		/// <summary>
		/// Draw the sprite frame.
		/// </summary>
		public void Render(
			Vector2 pos, int animation, int frame, int animationTexture, int shaderPaletteIndex,
			bool horizontalFlipped, bool verticalFlipped, float rotation,
			float priority, float scale, Color color,
			Vector2? size, Texture2D overrideTexture)
		{
			// The return ends the method if Fail.Throw comes back without throwing.
			if (animation < 0 || animation >= Animations.Count)
			{
				Fail.Throw($"Bad animation index: {animation} (count={Animations.Count}) in anim data with path {Path} (initialized={_initialized})");
				return;
			}

			// Indexes past the end map to 0, so only a negative index reaches the check below;
			// with no textures loaded, every index fails it.
			int animationTextureSafe = animationTexture >= Textures.Count ? 0 : animationTexture;

			if (animationTextureSafe < 0 || animationTextureSafe >= Textures.Count)
			{
				Fail.Throw($"Bad texture index: {animationTexture} (original={animationTextureSafe}, count={Textures.Count}) in anim data with path {Path} (initialized={_initialized})");
				return;
			}

			// The shader is pushed before drawing and popped after, whether or not a frame is
			// drawn, which keeps the renderer stack balanced.
			StartShaderEffect(shaderPaletteIndex);

			// Calculate draw arguments.
			DrawArguments args;
			// The unclamped animationTexture is passed on; TryGetDrawArguments combines it with
			// BaseTextureCount itself.
			if (TryGetDrawArguments(animation, frame, animationTexture, horizontalFlipped, verticalFlipped, rotation, out args))
			{
				// Use the override texture if there is one, only for the primary texture.
				Texture2D texDraw = overrideTexture != null && animationTexture == 0 ? overrideTexture : args.Texture;

				// Resize frame.
				Rectangle rectDraw = args.FrameRect;
				// When a size is given, it is applied to the source rectangle through Resize.
				if (size != null)
					rectDraw = rectDraw.Resize(size.Value.ToPoint());

				// Actually draw the thing.
				Renderer.Singleton.DrawTexture(texDraw, rectDraw,
					pos,
					args.FrameOffset,
					args.Rotation,
					scale, args.SpriteEffects, color,
					priority);
			}

			StopShaderEffect();
		}

		#endregion
	}
}
