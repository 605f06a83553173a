using CalteRia.Attributes;
using NLog;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Graphics.Shaders;
using CalteRia.Helper;
using CalteRia.Utilities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CalteRia.Graphics.Animations
{
    /// <summary>
    /// Holder for 2D sprite-based animations and their props such as frames, hitboxes, assets, etc.
    /// To be serialized from XML.
    /// </summary>
    [SyrirenSerializable]
    public class AnimatedObject2dData
    {
        /// <summary>
        /// Additional information about a specific hit box inside a frame.
        /// </summary>
        public class HitBox
        {
            /// <summary>
            /// The name of the box.
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// The actual bounds of the box. Relative to the frame's position and scale.
            /// </summary>
            public Rectangle Box { get; set; }
        }
        /// <summary>
        /// Additional information about a specific anchor point inside a frame.
        /// </summary>
        public class AnchorPoint
        {
            /// <summary>
            /// The name of the point.
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// The actual position of the point. Relative to the frame's position and scale.
            /// </summary>
            public Vector2 Point { get; set; }
        }
        /// <summary>
        /// Information of a single frame within the animation.
        /// </summary>
        public class Frame
        {
            /// <summary>
            /// Set by the first Init call, so the name lookups below are built once per frame
            /// instance.
            /// </summary>
            private bool _initialized = false;
            /// <summary>
            /// Whether the frame can be 'frozen' with <see cref="CalteRia.Game.Entities.Entity.FreezeAnimation(string, bool, bool)"/>
            /// </summary>
            public bool Freezable { get; set; }
            /// <summary>
            /// The position of the frame. The origin along the bounds which determines where the entity "stands".
            /// </summary>
            public Vector2 Pos { get; set; }
            /// <summary>
            /// Bounds that define what part of the SpriteSheet to draw.
            /// </summary>
            public Rectangle Rect { get; set; }
            /// <summary>
            /// The ID of texture to draw. For example, a value of '1' can mean that 1 should be added to the Anim Texture type provided to AnimationManager.
            /// </summary>
            public byte TextureID { get; set; }
            /// <summary>
            /// The duration of the frame in seconds.
            /// </summary>
            public float Duration { get; set; }
            /// <summary>
            /// The collection of tagged attack boxes within the frame.
            /// </summary>
            public List<HitBox> AttackBoxes { get; set; } = new List<HitBox>();
            /// <summary>
            /// The collection of tagged vulnerability boxes within the frame.
            /// </summary>
            public List<HitBox> VulnerabilityBoxes { get; set; } = new List<HitBox>();
            /// <summary>
            /// The collection of tagged anchor points within the frame.
            /// </summary>
            public List<AnchorPoint> AnchorPoints { get; set; } = new List<AnchorPoint>();
            /// <summary>
            /// The collection of messages that should be triggered if this frame is the current frame.
            /// </summary>
            public List<AnimationMessage> Messages { get; set; } = new List<AnimationMessage>();
            /// <summary>
            /// A dictionary of the attack boxes, associated with their name.
            /// </summary>
            [XmlIgnore]
            public Dictionary<string, HitBox> AttackBoxesByName { get; } = new Dictionary<string, HitBox>();
            /// <summary>
            /// A dictionary of the vulnerability boxes, associated with their name.
            /// </summary>
            [XmlIgnore]
            public Dictionary<string, HitBox> VulnerabilityBoxesByName { get; } = new Dictionary<string, HitBox>();
            /// <summary>
            /// A dictionary of the anchor points, associated with their name.
            /// </summary>
            [XmlIgnore]
            public Dictionary<string, AnchorPoint> AnchorPointsByName { get; } = new Dictionary<string, AnchorPoint>();
            /// <summary>
            /// Initializes the frame so that the animation's attack boxes can be accessed by name, such as <see cref="AttackBoxesByName"/>
            /// </summary>
            public void Init()
            {
                // Later calls do nothing, so boxes or points added to the lists after the first
                // Init never reach the lookups.
                if (!_initialized)
                {
                    _initialized = true;
                    foreach (HitBox box in AttackBoxes)
                    {
                        // The indexer is used rather than Add, so a repeated name replaces the
                        // earlier entry and the last box with that name wins. A null name still
                        // throws, as Dictionary does not accept null keys.
                        AttackBoxesByName[box.Name] = box;
                    }
                    foreach (HitBox box in VulnerabilityBoxes)
                    {
                        // Same rule as the attack boxes: duplicate names keep the last box.
                        VulnerabilityBoxesByName[box.Name] = box;
                    }
                    foreach (AnchorPoint point in AnchorPoints)
                    {
                        // Same rule for anchor points: duplicate names keep the last point.
                        AnchorPointsByName[point.Name] = point;
                    }
                }
            }
        }
        /// <summary>
        /// Data for an animation that consists of a collection of <see cref="Frame"/> objects as well as information on playback.
        /// </summary>
        public class Animation
        {
            /// <summary>
            /// Guards Init so each frame's Init is reached only through the first call on this
            /// animation.
            /// </summary>
            private bool _initialized = false;
            /// <summary>
            /// Whether the animation simply staying on its last frame once it's reached, rather than resetting.
            /// </summary>
            public bool CycleOnLastFrame { get; set; }
            /// <summary>
            /// If <see cref="CalteRia.Game.Entities.Entity.FreezeAnimation(string, bool, bool)"/> gets called, the animation will only stop on frames allowed to freeze <see cref="Frame.Freezable"/>
            /// </summary>
            public bool FreezeOnAllowedFrames { get; set; }
            /// <summary>
            /// The name of the animation that can be referred to by reference.
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// The collection of frames.
            /// </summary>
            public List<Frame> Frames { get; set; } = new List<Frame>();
            /// <summary>
            /// Initializes the animation so that the animation's frames can have frames processed with <see cref="Frame.Init"/>
            /// </summary>
            public void Init()
            {
                if (!_initialized)
                {
                    _initialized = true;
                    foreach (Frame frame in Frames)
                    {
                        frame.Init();
                    }
                }
            }
        }
        /// <summary>
        /// The collection of animations.
        /// </summary>
        public List<Animation> Animations { get; set; } = new List<Animation>();
        /// <summary>
        /// The paths of the sprite sheet texture filenames/image paths.
        /// You may only need one (one textures path). If there are multiple, it's likely that the <see cref="Frame.TextureID"/> values will be multiplied by a certain value so that different textures are used for different characters.
        /// </summary>
        public List<string> TextureFilenames { get; set; } = new List<string>();
        /// <summary>
        /// Whether shader palettes are enabled.
        /// </summary>
        [XmlIgnore]
        public bool IsShaderPaletteEnabled { get; set; } = true;
        /// <summary>
        /// Internal use. List of the loaded sprite sheets.
        /// </summary>
        [XmlIgnore]
        public List<Texture2D> Textures { get; set; } = new List<Texture2D>();
        /// <summary>
        /// Internal use. Path to the animation data's original file.
        /// </summary>
        [XmlIgnore]
        public string Path { get; set; } = "";
        /// <summary>
        /// Dictionary of the animation indexes for easy lookup by name.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, int> AnimationIndexesByName { get; } = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set by the first Init; Render also reports it in its error messages to help trace bad
        /// indexes.
        /// </summary>
        private bool _initialized = false;
        private static Logger _log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The number of textures that a single color palette (index) is linked to in the <see cref="Textures"/> list.
        /// The <see cref="Frame.TextureID"/> is multiplied by the Base Texture Count.
        /// To clarify more, if the total number of textures (<see cref="Textures"/>.Count) is 20, but this value is 4,
        /// then that means there are 5 color palettes with 4 sprite sheets. Thus, <see cref="Frame.TextureID"/> * <see cref="BaseTextureCount"/> + [index of palette] must be written.
        /// </summary>
        public int BaseTextureCount { get; set; }
        /// <summary>
        /// Name of the texture that contains the colors used by the shader.
        /// </summary>
        public string ShaderPalette { get; set; }
        /// <summary>
        /// Illustrates what indexed palette each pixel should be using.
        /// </summary>
        [XmlIgnore]
        public short[][] IndexedTexture { get; set; }
        /// <summary>
        /// List of all the palettes that can be referenced by the shader.
        /// </summary>
        [XmlIgnore]
        public Color[][] IndexedPalette { get; set; }
        /// <summary>
        /// Texture containing the color palette.
        /// </summary>
        [XmlIgnore]
        public Texture2D PaletteTexture { get; private set; }
        /// <summary>
        /// Created only in LoadTextures, together with PaletteTexture, when ShaderPalette names a
        /// file. HasIndexedShader is true only after that.
        /// </summary>
        private IndexedShaderData _indexedShaderData;
        /// <summary>
        /// If the palette texture is set up.
        /// </summary>
        [XmlIgnore]
        public bool HasIndexedShader => _indexedShaderData != null;
        /// <summary>
        /// True only while this object has a state pushed on the renderer, so StopShaderEffect pops
        /// only what StartShaderEffect pushed.
        /// </summary>
        private bool _shaderStarted = false;
        /// <summary>
        /// Sets up animations so that they are formatted and can have their frames accessed by code.
        /// </summary>
        public void Init()
        {
            if (!_initialized)
            {
                _initialized = true;
                // The lookup compares names with OrdinalIgnoreCase, so names that differ only in
                // case share a key and the later animation's index wins.
                AnimationIndexesByName.Clear();
                for (int i = 0; i < Animations.Count; i++)
                {
                    Animation anim = Animations[i];
                    anim.Init();
                    AnimationIndexesByName[anim.Name] = i;
                }
            }
        }
        /// <summary>
        /// Removes the animations from memory so that it does not need to be cached. Assumes that the poolers and systems in which the animation data was used in have been removed and cleaned up, too.
        /// </summary>
        public void Uninit()
        {
        }
        /// <summary>
        /// Loads an animation and loads each of the textures in the data.
        /// </summary>
        /// <param name="path">Location of animation.</param>
        /// <returns>The loaded animation.</returns>
        public static AnimatedObject2dData Load(string path)
        {
            // While the context is serializing, only the XML data is loaded and textures are
            // skipped.
            AnimatedObject2dData data = ContextManager.Singleton.LoadContent<AnimatedObject2dData>(path);
            if (!ContextManager.Singleton.Serializing)
            {
                // A texture failure is logged and the data is still returned. Textures then holds
                // only those loaded before the failure, and the palette is not loaded.
                try
                {
                    data.LoadTextures(PathManager.GetFolderSafe(path));
                }
                catch (Exception ex)
                {
                    _log.Error("Could not load animation '{0}': {1}", path, ex.Message);
                }
            }
            return data;
        }
        /// <summary>
        /// Loads the textures.
        /// </summary>
        /// <param name="path">The folder containing the textures.</param>
        public void LoadTextures(string path)
        {
            // Path is joined to each filename by plain concatenation, so it must already end with
            // a folder separator.
            Path = path;
            if (TextureFilenames != null)
            {
                // Starting at Textures.Count means a second call only loads filenames added since
                // the last one. Index i in Textures keeps matching index i in TextureFilenames.
                for (int i = Textures.Count; i < TextureFilenames.Count; i++)
                {
                    Textures.Add(ContextManager.Singleton.LoadContent<Texture2D>(Path + TextureFilenames[i]));
                }
            }
            // The null check loads the palette only once, so a later call with a changed
            // ShaderPalette keeps the first palette.
            if (!String.IsNullOrEmpty(ShaderPalette) && PaletteTexture == null)
            {
                PaletteTexture = ContextManager.Singleton.LoadContent<Texture2D>(Path + ShaderPalette);
                _indexedShaderData = new IndexedShaderData();
                _indexedShaderData.PaletteTexture = PaletteTexture;
            }
        }
        /// <summary>
        /// Starts using the indexed shader for rendering.
        /// </summary>
        /// <param name="paletteID">The palette to use.</param>
        public void StartShaderEffect(int paletteID)
        {
            // Pushes only when a palette is named and enabled, and LoadTextures has already
            // created _indexedShaderData for that palette.
            if (!String.IsNullOrEmpty(ShaderPalette) && IsShaderPaletteEnabled && HasIndexedShader)
            {
                _indexedShaderData.PaletteID = paletteID;
                _shaderStarted = true;
                Renderer renderer = Renderer.Singleton;
                // The pushed state repeats the renderer's current position, viewport, scale,
                // render target and projection, and adds the indexed shader with this palette
                // data.
                renderer.Push(clearStack: false, renderer.CurrentPos, renderer.CurrentViewport, renderer.CurrentScale, true, renderer.CurrentRenderTarget, renderer.CurrentProjection, renderer.IndexedShader, _indexedShaderData);
            }
        }
        /// <summary>
        /// Stops using the indexed shader for rendering.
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
        /// Gets the arguments needed to draw the specified animation.
        /// </summary>
        /// <param name="animation">Animation ID.</param>
        /// <param name="frame">Frame ID.</param>
        /// <param name="animationTexture">Animation Texture ID.</param>
        /// <param name="horizontalFlipped">If the animation is to be flipped horizontally.</param>
        /// <param name="verticalFlipped">If the animation is to be flipped vertically</param>
        /// <param name="rotation">Input rotation (in radians).</param>
        /// <param name="texture">Output texture.</param>
        /// <param name="frameRect">Output area of texture.</param>
        /// <param name="frameOffset">Result offset.</param>
        /// <param name="spriteEffects">Result flipping.</param>
        /// <returns>Whether any content will be rendered and calculations made.</returns>
        public bool GetDrawArguments(int animation, int frame, int animationTexture, bool horizontalFlipped, bool verticalFlipped, ref float rotation, out Texture2D texture, out Rectangle frameRect, out Vector2 frameOffset, out SpriteEffects spriteEffects)
        {
            // The animation index must be in [0, Animations.Count) for the lookups below.
            if (animation < 0 || animation >= Animations.Count)
            {
                Assert.Throw(false, String.Format("Bad animation index: {0} (count={1})", animation, Animations.Count));
            }
            // A frame index past the end is clamped to the last frame. For example, frame 9 of a
            // 4-frame animation draws frame 3.
            Frame currentFrame = Animations[animation].Frames[Math.Min(frame, Animations[animation].Frames.Count - 1)];
            // Textures are grouped by palette. With BaseTextureCount 4, palette 2 and TextureID 1,
            // the index is 2 * 4 + 1 = 9.
            animationTexture = animationTexture * BaseTextureCount + currentFrame.TextureID;
            if (animationTexture < 0)
            {
                Assert.Throw(false, String.Format("Bad texture index: {0} (count={1})", animationTexture, Textures.Count));
            }
            // An index at or past Textures.Count draws texture 0 rather than throwing.
            texture = Textures[animationTexture >= Textures.Count ? 0 : animationTexture];
            frameRect = currentFrame.Rect;
            spriteEffects = SpriteEffects.None;
            // A frame whose rect has no positive width draws nothing: the offset is zero and false
            // is returned.
            if (frameRect.Width > 0)
            {
                // The negated frame origin makes Pos the point that lands on the draw position.
                frameOffset = -currentFrame.Pos;
                if (horizontalFlipped)
                {
                    spriteEffects |= SpriteEffects.FlipHorizontally;
                    // The origin is mirrored within the rect. With Width 40 and Pos.X 10, X goes
                    // from -10 to 40 - (-10) = 50.
                    frameOffset.X = currentFrame.Rect.Width - frameOffset.X;
                    // The caller's rotation changes too, because it is passed by ref.
                    rotation = -rotation;
                }
                if (verticalFlipped)
                {
                    spriteEffects |= SpriteEffects.FlipVertically;
                    // A vertical flip mirrors Y the same way but leaves rotation unchanged.
                    frameOffset.Y = currentFrame.Rect.Height - frameOffset.Y;
                }
                return true;
            }
            frameOffset = Vector2.Zero;
            return false;
        }
        /// <summary>
        /// Draws an animation from the animation data.
        /// </summary>
        /// <param name="pos">The position, applied to the frame's pos. The origin along the bounds which determines where the entity "stands".</param>
        /// <param name="animation">The index of the animation to draw.</param>
        /// <param name="frame">The index frame to draw within the animation. </param>
        /// <param name="animationTexture">The texture index. For example, a value of '1' can mean that 1 should be added to the Anim Texture type provided to AnimationManager.</param>
        /// <param name="horizontalFlipped">If the animation is to be flipped horizontally.</param>
        /// <param name="verticalFlipped">If the animation is to be flipped vertically</param>
        /// <param name="rotation">The rotation to be applied (in radians).</param>
        /// <param name="priority">Z order. 1.0f is the back. 0.0f is the front.</param>
        /// <param name="scale">Multiplier.</param>
        /// <param name="color">The color to be displayed as an overlay to the sprite.</param>
        /// <param name="size">The size of the destination rectangle.</param>
        /// <param name="overrideTexture">A texture drawn instead of the sprite sheet when the texture index is 0.</param>
        public void Render(Vector2 pos, int animation, int frame, int animationTexture, bool horizontalFlipped, bool verticalFlipped, float rotation, float priority, float scale, Color color, Vector2? size, Texture2D overrideTexture)
        {
            if (animation < 0 || animation >= Animations.Count)
            {
                Fail.Throw(String.Format("Bad animation index: {0} (count={1}) in anim data with path {2} (initialized={3})", animation, Animations.Count, Path, _initialized));
                return;
            }
            // The unclamped value is kept: it picks the shader palette, goes to GetDrawArguments
            // to be multiplied by BaseTextureCount, and decides whether overrideTexture applies.
            int originalAnimationTexture = animationTexture;
            // Indexes at or past Textures.Count are folded to 0 only for this check. Negative
            // indexes still fail it, and with no textures loaded every index fails.
            animationTexture = animationTexture >= Textures.Count ? 0 : animationTexture;
            if (animationTexture < 0 || animationTexture >= Textures.Count)
            {
                Fail.Throw(String.Format("Bad texture index: {0} (original={1}, count={2}) in anim data with path {3} (initialized={4})", originalAnimationTexture, animationTexture, Textures.Count, Path, _initialized));
                return;
            }
            // Start and Stop bracket the draw, so the pushed shader state is popped even when the
            // frame draws nothing.
            StartShaderEffect(originalAnimationTexture);
            if (GetDrawArguments(animation, frame, originalAnimationTexture, horizontalFlipped, verticalFlipped, ref rotation, out Texture2D texture, out Rectangle frameRect, out Vector2 frameOffset, out SpriteEffects spriteEffects))
            {
                // overrideTexture replaces the sprite sheet only when the texture index is 0.
                texture = overrideTexture != null && originalAnimationTexture == 0 ? overrideTexture : texture;
                if (size != null)
                {
                    frameRect = SyrirenMath.Resize(frameRect, SyrirenMath.ToPoint(size.Value));
                }
                Renderer.Singleton.DrawTexture(texture, frameRect, pos, frameOffset, rotation, scale, spriteEffects, color, priority);
            }
            StopShaderEffect();
        }
    }
}
