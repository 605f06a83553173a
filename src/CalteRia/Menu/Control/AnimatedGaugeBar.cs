/*
 * Draws a horizontal gauge from seven Animator2d instances: left, middle and right background
 * pieces, plus a bar made of left cap, tiled middle, right cap and a tip. Init loads every
 * animator from AnimationPath and binds the AnimationID properties to them. Reset then applies
 * texture, palette and tint, chooses animations, lays out positions and replays. UpdateBar picks
 * the normal or highlighted bar animations, and UpdatePositions derives piece offsets and middle
 * widths from Width or from frame widths. SetRatio sets a target fill ratio, Tick eases the
 * current ratio toward it, and RenderInner clips the bar to that ratio. In editor mode, several
 * setters and RenderEditor rerun loading and layout so edits show immediately.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CalteRia.Attributes;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Helper;
using Microsoft.Xna.Framework;
using CalteRia.Utilities;

namespace CalteRia.Menu.Control
{
    /// <summary>
    /// Menu object that renders an animated gauge bar
    /// </summary>
    public class AnimatedGaugeBar : MenuObject
    {
        #region Enums

        /// <summary>
        /// Easing that Tick applies to the progress t before interpolating. Linear keeps t, and
        /// Cubic uses t*t*t, which starts slowly and speeds up; at half time Cubic has covered
        /// 0.125 of the distance.
        /// </summary>
        public enum AnimationMethod
        {
            Linear,
            Cubic
        }

        #endregion

        #region Properties

        //// ANIMATIONS /////////////////////

        /// <summary>
        /// AnimationSet
        /// </summary>
        [AnimationPath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Animation set.")]
        public string AnimationPath
        {
            get { return _animationPath; }
            set
            {
                _animationPath = value;
                // Outside editor mode only the field is stored, and the animators read it the next
                // time Init runs.
                if (ContextManager.Singleton.EditorMode)
                {
                    // Load the animations
                    _animatorBackgroundLeft.AnimationSetPath = _animationPath;
                    _animatorBackgroundLeft.Init();
                    // Only the three background animators get a tint here, and it is
                    // BackgroundColor rather than the override-aware CurrentBackgroundColor.
                    _animatorBackgroundLeft.AnimColor = BackgroundColor;
                    BackgroundLeftAnim.Source = _animatorBackgroundLeft;

                    _animatorBackgroundMiddle.AnimationSetPath = _animationPath;
                    _animatorBackgroundMiddle.Init();
                    _animatorBackgroundMiddle.AnimColor = BackgroundColor;
                    BackgroundMiddleAnim.Source = _animatorBackgroundMiddle;

                    _animatorBackgroundRight.AnimationSetPath = _animationPath;
                    _animatorBackgroundRight.Init();
                    _animatorBackgroundRight.AnimColor = BackgroundColor;
                    BackgroundRightAnim.Source = _animatorBackgroundRight;

                    _animatorBarLeft.AnimationSetPath = _animationPath;
                    _animatorBarLeft.Init();
                    BarLeftAnim.Source = _animatorBarLeft;
                    // The normal and highlighted IDs of each bar piece share one animator;
                    // UpdateBar switches that animator's current animation instead of using a
                    // second animator.
                    BarLeftAnimHighlighted.Source = _animatorBarLeft;

                    _animatorBar.AnimationSetPath = _animationPath;
                    _animatorBar.Init();
                    BarAnim.Source = _animatorBar;
                    BarAnimHighlighted.Source = _animatorBar;

                    _animatorBarRight.AnimationSetPath = _animationPath;
                    _animatorBarRight.Init();
                    BarRightAnim.Source = _animatorBarRight;
                    BarRightAnimHighlighted.Source = _animatorBarRight;

                    _animatorBarTip.AnimationSetPath = _animationPath;
                    _animatorBarTip.Init();
                    BarTipAnim.Source = _animatorBarTip;
                    BarTipAnimHighlighted.Source = _animatorBarTip;

                    // UpdateBar runs first so that UpdatePositions measures frames of the bar
                    // animations just selected.
                    UpdateBar();
                    UpdatePositions();
                }
            }
        }

        //// BACKGROUND /////////////////////

        /// <summary>
        /// Background color
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Animation set.")]
        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                _backgroundColor = value;
                // At runtime the new color shows only after the next Reset, which reapplies
                // CurrentBackgroundColor.
                if (ContextManager.Singleton.EditorMode)
                    ApplyBackgroundColor(CurrentBackgroundColor);
            }
        }

        /// <summary>
        /// Left background enabled
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Is background left animation used?")]
        public bool BackgroundLeftEnabled { get; set; } = true;

        /// <summary>
        /// Animation to use background at left
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Background left animation ID.")]
        public AnimationID BackgroundLeftAnim { get; set; } = new AnimationID();

        /// <summary>
        /// Animation to use background at middle
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Background middle animation ID.")]
        public AnimationID BackgroundMiddleAnim { get; set; } = new AnimationID();

        /// <summary>
        /// Right background enabled
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Is background right animation used?")]
        public bool BackgroundRightEnabled { get; set; } = true;

        /// <summary>
        /// Animation to use background at right
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Background right animation ID.")]
        public AnimationID BackgroundRightAnim { get; set; } = new AnimationID();

        /// <summary>
        /// Background color (pallet override)
        /// </summary>
        public Color? OverrideBackgroundColor
        {
            get { return _overrideBackgroundColor; }
            set
            {
                _overrideBackgroundColor = value;
                // Unlike BackgroundColor, the override is applied in every mode. Assigning null
                // makes CurrentBackgroundColor fall back to BackgroundColor.
                ApplyBackgroundColor(CurrentBackgroundColor);
            }
        }

        /// <summary>
        /// Background color
        /// </summary>
        public Color CurrentBackgroundColor => OverrideBackgroundColor ?? BackgroundColor;

        /// <summary>
        /// Is background visible?
        /// </summary>
        public bool BackgroundVisible { get; set; }

        /// <summary>
        /// Start visible?
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Is background visible at start?")]
        public bool BackgroundStartVisible { get; set; } = true;

        //// BAR /////////////////////

        /// <summary>
        /// Should the bar left be enabled
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Bar animation ID.")]
        public bool BarLeftEnabled { get; set; } = true;

        /// <summary>
        /// Animation override to use gauge at left
        /// </summary>
        public bool? OverrideBarLeftEnabled { get; set; }

        /// <summary>
        /// Is the left bar enabled?
        /// </summary>
        public bool CurrentBarLeftEnabled => OverrideBarLeftEnabled ?? BarLeftEnabled;

        /// <summary>
        /// Animation to use bar at left
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Bar animation ID.")]
        public AnimationID BarLeftAnim { get; set; } = new AnimationID();

        /// <summary>
        /// Animation to use bar at left when highlighted
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Bar animation ID when highlighted.")]
        public AnimationID BarLeftAnimHighlighted { get; set; } = new AnimationID();

        /// <summary>
        /// Animation to use gauge repeatedly in the middle
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Bar animation ID.")]
        public AnimationID BarAnim { get; set; } = new AnimationID();

        /// <summary>
        /// Should the bar right be enabled
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Is background right animation used?")]
        public bool BarRightEnabled { get; set; } = true;

        /// <summary>
        /// Animation override to use gauge at right
        /// </summary>
        public bool? OverrideBarRightEnabled { get; set; }

        /// <summary>
        /// Is the right bar enabled?
        /// </summary>
        public bool CurrentBarRightEnabled => OverrideBarRightEnabled ?? BarRightEnabled;

        /// <summary>
        /// Animation to use gauge at right
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Background right animation ID.")]
        public AnimationID BarRightAnim { get; set; } = new AnimationID();

        /// <summary>
        /// Animation to use gauge at right when highlighted
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Bar animation ID when highlighted.")]
        public AnimationID BarRightAnimHighlighted { get; set; } = new AnimationID();

        /// <summary>
        /// Animation to use gauge repeatedly in the middle when highlighted
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Bar animation ID when highlighted.")]
        public AnimationID BarAnimHighlighted { get; set; } = new AnimationID();

        /// <summary>
        /// Is the bar highlight state supported?
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Is bar highlight animation used?")]
        public bool BarAnimHighlightSupported { get; set; } = true;

        /// <summary>
        /// Animation to use gauge tip
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Bar tip (terminates bar to the right) animation ID.")]
        public AnimationID BarTipAnim { get; set; } = new AnimationID();

        /// <summary>
        /// Animation to use gauge tip when highlighted
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Bar tip (terminates bar to the right) animation ID when highlighted.")]
        public AnimationID BarTipAnimHighlighted { get; set; } = new AnimationID();

        /// <summary>
        /// Start visible?
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Is bar visible at start?")]
        public bool BarStartVisible
        {
            get { return _barStartVisible; }
            set
            {
                _barStartVisible = value;
                // At runtime BarVisible picks up this value when Reset copies it; in the editor it
                // follows immediately.
                if (ContextManager.Singleton.EditorMode)
                    BarVisible = value;
            }
        }

        /// <summary>
        /// Is bar visible?
        /// </summary>
        public bool BarVisible { get; set; }

        /// <summary>
        /// Animation texture ID
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Animation texture ID")]
        public AnimationTextureID AnimationTexture { get; set; } = new AnimationTextureID();

        /// <summary>
        /// Width of the entire gauge bar. 0 = use largest possible size.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Entired gauge width")]
        public int Width
        {
            get { return _width; }
            set
            {
                _width = value;
                // UpdatePositions reads animator frames that Init loads, so relayout waits until
                // the object is initialized. A value of 0 or less makes layout use frame widths
                // instead.
                if (Initialized)
                    UpdatePositions();
            }
        }

        /// <summary>
        /// Draw offset in the X axis
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Horizontal drawing offset for bar over background (does not affect bar width).")]
        public int BarDrawOffsetX { get; set; } = 0;

        /// <summary>
        /// Draw offset in the Y axis
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Vertical drawing offset for bar over background (does not affect bar height).")]
        public int BarDrawOffsetY { get; set; } = 0;

        /// <summary>
        /// Reduction in bar width at the ends
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Width offset for bar over background at both ends")]
        public int BarOffsetWidth { get; set; } = 0;

        /// <summary>
        /// Reduction in bar height
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Height offset for bar over background")]
        public int BarOffsetHeight { get; set; } = 0;

        /// <summary>
        /// Should the bar apppear in the highlighted state
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Show gauge highlighted")]
        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                _isHighlighted = value; 
                // Until both the middle bar and tip animators report Ready, only the flag is
                // stored; Reset or RenderEditor later call UpdateBar and pick it up.
                if (_animatorBar.Ready && _animatorBarTip.Ready)
                    UpdateBar();
            }
        }

        //// GAUGE /////////////////////

        /// <summary>
        /// Editor only, no effect on the game
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Editor"), Description("Ratio to display in the editor. Editor only.")]
        public float EditorRatio
        {
            get { return _currentRatio; }
            // Writing goes through SetRatio with no animation, so the value is clamped to 0..1 and
            // current, previous and target all jump to it. Reading returns the current ratio,
            // which can be mid-animation.
            set { SetRatio(value); }
        }

        /// <summary>
        /// Pushed to the animators only by ApplyShaderPaletteIndex, which Reset and RenderEditor
        /// call, so a change appears after one of those runs.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Shader palette index")]
        public int ShaderPaletteIndex { get; set; }

        /// <summary>
        /// Tint that should be applied regardless of WithinRectangle or other status.
        /// </summary>
        public Color? ForcedTintColor { get; set; }

        #region MenuObject

        // Position
        public override Vector3 Position
        {
            get { return base.Position; }
            set
            {
                base.Position = value;
                // Every animator keeps an absolute position derived from Position2D plus
                // RenderOffset, so moving the object requires a full relayout.
                UpdatePositions();
            }
        }
        public override Vector2 RenderOffset
        {
            get { return base.RenderOffset; }
            set
            {
                // RenderOffset is part of the layout origin, so it also triggers a relayout.
                base.RenderOffset = value;
                UpdatePositions();
            }
        }

        #endregion

        /// <summary>
        /// Is the background appearing animation (including fade in) finished?
        /// </summary>
        public bool IsBackgroundAppearFinished => _animatorBackgroundMiddle.Finished;

        /// <summary>
        /// Animation percent finished of our ratio transition animation
        /// </summary>
        public float RatioAnimationProgress =>
            _animationDuration <= 0 ? 1.0f : SyrirenMath.Clamp(_animationTimer / _animationDuration, 0.0f, 1.0f);

        /// <summary>
        /// Current ratio
        /// </summary>
        public float CurrentRatio => _currentRatio;

        /// <summary>
        /// Target ratio
        /// </summary>
        public float TargetRatio => _targetRatio;

        /// <summary>
        /// Access animator for bar
        /// </summary>
        public Animator2d AnimatorBar => _animatorBar;

        /// <summary>
        /// Returns a zone that selects this menu object in the editor
        /// </summary>
        public override Rectangle GetSelectionZone()
        {
            // The bar and background frame rects are merged into the editor hit area. Either part
            // may be missing, in which case the other is used alone.
            Rectangle barRect = Rectangle.Empty;
            // Normal bar
            if (!BarAnimHighlightSupported || !IsHighlighted)
            {
                // When both caps are set, their union already spans the middle. Otherwise barRect
                // is still empty, so the middle frame's rect is taken as it is.
                if (!BarLeftAnim.IsEmpty && !BarRightAnim.IsEmpty)
                    barRect = Rectangle.Union(_animatorBarLeft.GetCurrentFrameRect(true), _animatorBarRight.GetCurrentFrameRect(true));
                else if (!BarAnim.IsEmpty)
                    barRect = barRect.IsEmpty ? _animatorBar.GetCurrentFrameRect(true) : Rectangle.Union(barRect, _animatorBar.GetCurrentFrameRect(true));
            }
            // Highlighted bar
            else if (BarAnimHighlightSupported && IsHighlighted)
            {
                // Mirrors the normal case but tests the highlighted IDs. The same animators are
                // measured because UpdateBar has switched them to the highlighted animations.
                if (!BarLeftAnimHighlighted.IsEmpty && !BarRightAnimHighlighted.IsEmpty)
                    barRect = Rectangle.Union(_animatorBarLeft.GetCurrentFrameRect(true), _animatorBarRight.GetCurrentFrameRect(true));
                else if (!BarAnimHighlighted.IsEmpty)
                    barRect = barRect.IsEmpty ? _animatorBar.GetCurrentFrameRect(true) : Rectangle.Union(barRect, _animatorBar.GetCurrentFrameRect(true));
            }
            // The width is forced to _barMaxWidth, so the hit area covers the full bar whatever
            // the current ratio. With Width 200 and BarOffsetWidth 5 it is 190 wide, and X keeps
            // its value.
            if (!barRect.IsEmpty)
                barRect.Width = _barMaxWidth;

            Rectangle backgroundRect = Rectangle.Empty;
            // Background caps are merged first, and the middle piece is then added, or used alone
            // when there are no caps.
            if (!BackgroundLeftAnim.IsEmpty && !BackgroundRightAnim.IsEmpty)
                backgroundRect = Rectangle.Union(_animatorBackgroundLeft.GetCurrentFrameRect(true), _animatorBackgroundRight.GetCurrentFrameRect(true));
            if (!BackgroundMiddleAnim.IsEmpty)
                backgroundRect = backgroundRect.IsEmpty ? _animatorBackgroundMiddle.GetCurrentFrameRect(true) : Rectangle.Union(backgroundRect, _animatorBackgroundMiddle.GetCurrentFrameRect(true));

            Rectangle rect;
            // Falls back to whichever part is non-empty, and merges them when both exist.
            if (barRect.IsEmpty) rect = backgroundRect;
            else if (backgroundRect.IsEmpty) rect = barRect;
            else rect = Rectangle.Union(barRect, backgroundRect);

            // HACK: If the rect is still not a size, just return a little square at the position
            if (rect.Width <= 2)
            {
                // Create the small rect of position of our character
                rect.X = (int)this.Position.X;
                rect.Y = (int)this.Position.Y;
                rect.Width = 10;
                rect.Height = 10;
            }

            return rect;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Animators come from field initializers; loading happens in Init, not here.
        /// </summary>
        public AnimatedGaugeBar()
        {
        }

        #endregion

        #region MenuObject

        /// <summary>
        /// Init
        /// </summary>
        public override void Init()
        {
            base.Init();

            // Load the animations
            _animatorBackgroundLeft.AnimationSetPath = _animationPath;
            // The set path is assigned before each animator's Init so that Init loads from it.
            _animatorBackgroundLeft.Init();
            // Each AnimationID property is bound to the animator that plays it, so its ID refers
            // to that animator's animation set.
            BackgroundLeftAnim.Source = _animatorBackgroundLeft;

            _animatorBackgroundMiddle.AnimationSetPath = _animationPath;
            _animatorBackgroundMiddle.Init();
            BackgroundMiddleAnim.Source = _animatorBackgroundMiddle;

            _animatorBackgroundRight.AnimationSetPath = _animationPath;
            _animatorBackgroundRight.Init();
            BackgroundRightAnim.Source = _animatorBackgroundRight;

            _animatorBarLeft.AnimationSetPath = _animationPath;
            _animatorBarLeft.Init();
            BarLeftAnim.Source = _animatorBarLeft;
            BarLeftAnimHighlighted.Source = _animatorBarLeft;

            _animatorBar.AnimationSetPath = _animationPath;
            _animatorBar.Init();
            BarAnim.Source = _animatorBar;
            BarAnimHighlighted.Source = _animatorBar;

            _animatorBarRight.AnimationSetPath = _animationPath;
            _animatorBarRight.Init();
            BarRightAnim.Source = _animatorBarRight;
            BarRightAnimHighlighted.Source = _animatorBarRight;

            _animatorBarTip.AnimationSetPath = _animationPath;
            _animatorBarTip.Init();
            BarTipAnim.Source = _animatorBarTip;
            BarTipAnimHighlighted.Source = _animatorBarTip;

            // The texture ID is bound to the middle bar animator only, but ApplyAnimationTexture
            // writes the resolved ID into all seven animators.
            AnimationTexture.Source = _animatorBar;

            // At runtime layout waits for Reset, which selects animations first; in the editor it
            // runs at once.
            if (ContextManager.Singleton.EditorMode)
            {
                // Position the anims
                UpdatePositions();
            }
        }

        /// <summary>
        /// Uninit
        /// </summary>
        public override void Uninit()
        {
            base.Uninit();

            _animatorBackgroundLeft.Uninit();
            _animatorBackgroundMiddle.Uninit();
            _animatorBackgroundRight.Uninit();
            _animatorBar.Uninit();
            _animatorBarTip.Uninit();
        }

        /// <summary>
        /// Update the positions of the bar and background anims
        /// NOTE: this is expensive, because it parses the entire animation (data) to determine the maximum width. If possible, avoid calling. 
        /// In any case, is should not be called from Tick() or Render().
        /// </summary>
        private void UpdatePositions()
        {
            #region Background

            // Calculate middle repeat width (or if Width is set, then calculate the distance from the ends)
            int backLeftWidth = BackgroundLeftEnabled ? _animatorBackgroundLeft.GetCurrentFrameRect(true).Width : 0;
            // A disabled cap counts as zero width even if an animation is set for it, so the
            // middle starts at the origin.
            int backRightWidth = BackgroundRightEnabled ? _animatorBackgroundRight.GetCurrentFrameRect(true).Width : 0;
            // With Width unset, this scans every frame of the middle background animation for its
            // widest rect and subtracts the cap widths.
            if (Width <= 0)
            {
                // WARNING: Expensive! Could parse the entire animation (data) sequence
                int maxWidth = 0;
                List<Animator2dData.Frame> frames = _animatorBackgroundMiddle.AnimationData.Animations[_animatorBackgroundMiddle.CurrentAnimationID].Frames;
                for (int i = 0; i < frames.Count; ++i)
                    maxWidth = Math.Max(maxWidth, frames[i].Rect.Width);
                _widthBackgroundMiddle = maxWidth - (backLeftWidth + backRightWidth);
            }
            else // Just use the background 
                _widthBackgroundMiddle = Width - (backLeftWidth + backRightWidth);

            // This is the width used for layout. Without Width it is the current middle frame
            // width minus the caps; with Width it is Width minus the caps. For example, Width 120
            // with caps of 10 and 14 gives a middle of 96.
            _widthBackgroundMiddle = (Width <= 0 ? _animatorBackgroundMiddle.GetCurrentFrameRect(true).Width : Width) - (backLeftWidth + backRightWidth);

            // The left cap sits at the origin, the middle just after it, and the right cap after
            // the middle span. With origin x 50, left cap 10 and middle 96, the middle is at 60
            // and the right cap at 156.
            _animatorBackgroundLeft.SetPosition(Position2D + RenderOffset);
            _animatorBackgroundMiddle.SetPosition(_animatorBackgroundLeft.Position2D + new Vector2(backLeftWidth, 0.0f));
            _animatorBackgroundRight.SetPosition(_animatorBackgroundLeft.Position2D + new Vector2(backLeftWidth + _widthBackgroundMiddle, 0.0f));

            #endregion Background

            #region Bar

            // Calculate middle repeat width (or if Width is set, then calculate the distance from the ends)
            int barLeftWidth = CurrentBarLeftEnabled ? _animatorBarLeft.GetCurrentFrameRect(true).Width : 0;
            // The caps use the Current flags, so runtime overrides change layout only when this
            // method runs again.
            int barRightWidth = CurrentBarRightEnabled ? _animatorBarRight.GetCurrentFrameRect(true).Width : 0;
            if (Width <= 0)
            {
                // WARNING: Expensive! Could parse the entire animation (data) sequence
                int maxWidth = 0;
                List<Animator2dData.Frame> frames = _animatorBar.AnimationData.Animations[_animatorBar.CurrentAnimationID].Frames;
                for (int i = 0; i < frames.Count; ++i)
                    maxWidth = Math.Max(maxWidth, frames[i].Rect.Width);
                _widthBarMiddle = maxWidth - (barLeftWidth + barRightWidth);
            }
            else // Just use the background 
                _widthBarMiddle = Width - (barLeftWidth + barRightWidth);

            // Same rule as the background, measured on the middle bar animator. _barMaxWidth then
            // takes the same base minus BarOffsetWidth at both ends: Width 200 with offset 4 gives
            // 192, which RenderInner scales by the ratio.
            _widthBarMiddle = (Width <= 0 ? _animatorBar.GetCurrentFrameRect(true).Width : Width) - (barLeftWidth + barRightWidth);

            // The maximum width of the bar (ignoring animated width)
            _barMaxWidth = (Width <= 0 ? _animatorBar.GetCurrentFrameRect(true).Width : Width) - BarOffsetWidth * 2;

            // The bar uses the same origin as the background, and its pieces are chained left to
            // right in the same way.
            _animatorBarLeft.SetPosition(Position2D + RenderOffset);
            _animatorBar.SetPosition(_animatorBarLeft.Position2D + new Vector2(barLeftWidth, 0.0f));
            _animatorBarRight.SetPosition(_animatorBarLeft.Position2D + new Vector2(barLeftWidth + _widthBarMiddle, 0.0f));

            #endregion Bar
        }

        /// <summary>
        /// Ensure bar updated
        /// </summary>
        private void UpdateBar()
        {
            #region HighLight

            // Setup End bar animations
            if (IsHighlighted && BarAnimHighlightSupported && !BarAnimHighlighted.IsEmpty)
            {
                // A missing highlighted cap hides that animator; a present one shows it again.
                _animatorBarLeft.Visible = true;
                if (BarLeftAnimHighlighted.IsEmpty) _animatorBarLeft.Visible = false;
                else _animatorBarLeft.CurrentAnimationID = BarLeftAnimHighlighted.GetAnimID();

                // The branch is chosen on the middle highlighted ID alone. A cap whose highlighted
                // ID is empty is hidden rather than falling back to its normal animation.
                _animatorBar.Visible = true;
                _animatorBar.CurrentAnimationID = BarAnimHighlighted.GetAnimID();

                _animatorBarRight.Visible = true;
                if (BarRightAnimHighlighted.IsEmpty) _animatorBarRight.Visible = false;
                else _animatorBarRight.CurrentAnimationID = BarRightAnimHighlighted.GetAnimID();
            }
            // Setup Regular anim
            else if (BarAnim.IsValid)
            {
                // Entered only when BarAnim is valid. Otherwise all three bar pieces are hidden,
                // even when cap animations are set.
                _animatorBarLeft.Visible = true;
                if (BarLeftAnim.IsEmpty) _animatorBarLeft.Visible = false;
                else _animatorBarLeft.CurrentAnimationID = BarLeftAnim.GetAnimID();

                _animatorBar.Visible = true;
                _animatorBar.CurrentAnimationID = BarAnim.GetAnimID();

                _animatorBarRight.Visible = true;
                if (BarRightAnim.IsEmpty) _animatorBarRight.Visible = false;
                else _animatorBarRight.CurrentAnimationID = BarRightAnim.GetAnimID();
            }
            // No anim
            else
            {
                // Hiding the middle animator makes RenderInner skip the tiled fill and the tip,
                // because both sit inside its Visible check.
                _animatorBarLeft.Visible = false;
                _animatorBar.Visible = false;
                _animatorBarRight.Visible = false;
            }

            #endregion HighLight

            #region Tip

            // Setup End bar tip animations
            if (IsHighlighted && BarAnimHighlightSupported && !BarTipAnimHighlighted.IsEmpty)
            {
                // The tip is chosen independently of the bar pieces: the highlighted tip if set,
                // otherwise the normal tip, otherwise hidden.
                _animatorBarTip.Visible = true;
                _animatorBarTip.CurrentAnimationID = BarTipAnimHighlighted.GetAnimID();
            }
            // Setup bar tip animation
            else if (!BarTipAnim.IsEmpty)
            {
                _animatorBarTip.Visible = true;
                _animatorBarTip.CurrentAnimationID = BarTipAnim.GetAnimID();
            }
            // No anim
            else
            {
                _animatorBarTip.Visible = false;
            }

            #endregion Tip
        }

        /// <summary>
        /// Apply a tint ot the background color (all parts)
        /// </summary>
        public void ApplyBackgroundColor(Color color)
        {
            // Tints only the three background animators; the bar pieces and tip are not touched.
            if (_animatorBackgroundLeft != null) _animatorBackgroundLeft.AnimColor = color;
            if (_animatorBackgroundMiddle != null) _animatorBackgroundMiddle.AnimColor = color;
            if (_animatorBackgroundRight != null) _animatorBackgroundRight.AnimColor = color;
        }

        /// <summary>
        /// Reset
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            // Animators are reset first and configured afterwards, so the texture, palette, tint
            // and animation choices below are the values that last.
            _animatorBackgroundLeft.Reset();
            _animatorBackgroundMiddle.Reset();
            _animatorBackgroundRight.Reset();
            // Clearing the override returns the background to BackgroundColor on every reset.
            _overrideBackgroundColor = null;
            ApplyBackgroundColor(CurrentBackgroundColor);
            _animatorBarLeft.Reset();
            _animatorBar.Reset();
            _animatorBarRight.Reset();
            _animatorBarTip.Reset();
            ApplyAnimationTexture();
            ApplyShaderPaletteIndex();

            BackgroundVisible = BackgroundStartVisible;
            BarVisible = BarStartVisible;

            // Clearing the cap overrides lets the configured flags drive the layout computed
            // below.
            OverrideBarRightEnabled = OverrideBarLeftEnabled = null;

            // Setup the background animations
            if (BackgroundLeftEnabled && !BackgroundLeftAnim.IsEmpty)
                _animatorBackgroundLeft.CurrentAnimationID = BackgroundLeftAnim.GetAnimID();
            // Background animations are chosen before UpdatePositions, which measures their
            // frames. A disabled cap keeps whatever animation it had.
            if (!BackgroundMiddleAnim.IsEmpty) _animatorBackgroundMiddle.CurrentAnimationID = BackgroundMiddleAnim.GetAnimID();
            if (BackgroundRightEnabled && !BackgroundRightAnim.IsEmpty)
                _animatorBackgroundRight.CurrentAnimationID = BackgroundRightAnim.GetAnimID();

            // The timer is zeroed, and the duration is cleared at the end, so a pending ratio
            // animation stops. The current ratio stays at whatever value it had reached.
            _animationTimer = 0.0f;
            // UpdateBar selects the bar animations before UpdatePositions measures them.
            UpdateBar();

            UpdatePositions();

            // Replay animations
            if (!ContextManager.Singleton.EditorMode)
                ReplayAnimations();

            _animationDuration = 0.0f;
        }

        /// <summary>
        /// Apply texture index to all animations
        /// </summary>
        private void ApplyAnimationTexture()
        {
            // Assign the Animation Texture to each animator made
            int texId = AnimationTexture.GetTextureID();
            // One texture ID is written to every animator, so all pieces draw from the same
            // texture.
            _animatorBackgroundLeft.CurrentAnimationTextureID = texId;
            _animatorBackgroundMiddle.CurrentAnimationTextureID = texId;
            _animatorBackgroundRight.CurrentAnimationTextureID = texId;
            _animatorBarLeft.CurrentAnimationTextureID = texId;
            _animatorBar.CurrentAnimationTextureID = texId;
            _animatorBarRight.CurrentAnimationTextureID = texId;
            _animatorBarTip.CurrentAnimationTextureID = texId;
        }

        /// <summary>
        /// Apply the current shader palette index to all animations
        /// </summary>

        private void ApplyShaderPaletteIndex()
        {
            // The same palette index is written to every animator.
            _animatorBackgroundLeft.CurrentShaderPaletteIndex = ShaderPaletteIndex;
            _animatorBackgroundMiddle.CurrentShaderPaletteIndex = ShaderPaletteIndex;
            _animatorBackgroundRight.CurrentShaderPaletteIndex = ShaderPaletteIndex;
            _animatorBarLeft.CurrentShaderPaletteIndex = ShaderPaletteIndex;
            _animatorBar.CurrentShaderPaletteIndex = ShaderPaletteIndex;
            _animatorBarRight.CurrentShaderPaletteIndex = ShaderPaletteIndex;
            _animatorBarTip.CurrentShaderPaletteIndex = ShaderPaletteIndex;
        }
        
        /// <summary>
        /// Replay currently enabled animations on this component (background/bar background)
        /// </summary>
        public void ReplayAnimations()
        {
            // Replay the entire bar with no current animation (needed for synced tick)
            _animatorBackgroundLeft.Replay(false);
            // Each listed animator restarts from its start with Replay(false), so the pieces begin
            // in step before the next Tick.
            _animatorBackgroundMiddle.Replay(false);
            _animatorBackgroundRight.Replay(false);
            _animatorBar.Replay(false);
            _animatorBarTip.Replay(false);
        }

        /// <summary>
        /// Advance time during movement
        /// </summary>
        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            // The animators advance every tick, whether or not a ratio animation is running.
            _animatorBackgroundLeft.Tick(deltaTime);
            _animatorBackgroundMiddle.Tick(deltaTime);
            _animatorBackgroundRight.Tick(deltaTime);
            _animatorBar.Tick(deltaTime);
            _animatorBarTip.Tick(deltaTime);

            // A positive duration marks an active ratio animation. SetRatio with a non-zero
            // animate sets it, and Reset clears it.
            if (_animationDuration > 0.0)
            {
                _animationTimer += deltaTime;

                float t = RatioAnimationProgress;
                // At full progress the ratio snaps to the target. Previous is updated too, so the
                // next animation starts from the value shown.
                if (t >= 1.0f)
                {
                    _previousRatio = _currentRatio = _targetRatio;
                    return;
                }

                switch (this._animationMethod)
                {
                    case AnimationMethod.Linear:
                        break;
                    case AnimationMethod.Cubic:
                        // With duration 0.5 and timer 0.25, t is 0.5, and Cubic turns it into
                        // 0.125. Going from 0.2 to 1.0, that gives 0.2 + 0.8 × 0.125 = 0.3.
                        t = t * t * t;
                        break;
                }

                // Interpolation starts from _previousRatio, the ratio when the animation began,
                // not from the value of the last frame.
                _currentRatio = SyrirenMath.Lerp(_previousRatio, _targetRatio, t);
            }
        }

        /// <summary>
        /// Set the ratio
        /// </summary>
        public void SetRatio(float ratio, float animate = 0.0f, AnimationMethod method = AnimationMethod.Cubic)
        {
            Assert.Throw(!(ratio == float.NaN), "Bad ratio");
            // A NaN ratio becomes 0 before clamping.
            if (float.IsNaN(ratio))
                ratio = 0;

            // Clamps the ratio to 0..1, so 1.3 becomes 1.0 and -0.2 becomes 0.
            ratio = SyrirenMath.Clamp(ratio, 0.0f, 1.0f);

            // No animation
            if (animate == 0.0f) _targetRatio = _currentRatio = _previousRatio = ratio;
            // New ratio target
            else if (_targetRatio != ratio)
            {
                // A new animation starts only when the target changes, so asking again for the
                // same target keeps the running timing. Starting from _currentRatio lets a
                // retarget in mid-animation continue from the value on screen.
                _animationMethod = method;
                _animationTimer = 0.0f;
                _animationDuration = animate;
                _previousRatio = _currentRatio;
                _targetRatio = ratio;
            }
        }

        /// <summary>
        /// Stop any active animations
        /// </summary>
        public void StopAnimation()
        {
            // With no animation, the current ratio jumps to the target. Previous also becomes the
            // target, so any remaining Tick interpolation yields the same value.
            SetRatio(_targetRatio);
        }

        private void RenderInner()
        {
            Renderer renderer = Renderer.Singleton;
            Color? currentForcedTint = renderer.ForcedTint;
            renderer.ForcedTint = ForcedTintColor;
            // One priority is used for every piece drawn below.
            float priority = GetRenderPriority();

            #region Background

            if (BackgroundVisible)
            {
                // Render left background bar (if any)
                if (BackgroundLeftEnabled && !BackgroundLeftAnim.IsEmpty)
                {
                    _animatorBackgroundLeft.Render(priority);
                }

                // Render middle background bar (if any)
                if (!BackgroundMiddleAnim.IsEmpty)
                {
                    // With Width set, the middle may be wider than one frame, so the frame is
                    // tiled. The last copy is drawn at the size that remains.
                    if (this.Width > 0)
                    {
                        Rectangle frameRect = _animatorBackgroundMiddle.CurrentFrame.Rect;
                        if (frameRect.Width > 0)
                        {
                            int back = _widthBackgroundMiddle;
                            // With a middle of 96 and frames 40 wide, full copies go at offsets 0
                            // and 40, and a final 16-wide copy at 80. With a middle of 80, the
                            // test is strictly greater, so the last frame is still drawn as 40.
                            while (back > frameRect.Width)
                            {
                                Vector2 pos = _animatorBackgroundMiddle.Position2D + new Vector2(_widthBackgroundMiddle - back, 0);
                                _animatorBackgroundMiddle.Render(pos, priority);
                                back -= frameRect.Width;
                            }

                            // Render the remaning size of the bar
                            Vector2 posFinal = _animatorBackgroundMiddle.Position2D + new Vector2(_widthBackgroundMiddle - back, 0);
                            _animatorBackgroundMiddle.Render(posFinal, priority, new Vector2(back, frameRect.Height));
                        }
                    }
                    else
                    {
                        // Without Width, layout sized the middle from its own frame, so one plain
                        // draw fills it.
                        _animatorBackgroundMiddle.Render(priority);
                    }
                }

                // Render right background bar (if any)
                if (BackgroundRightEnabled && !BackgroundRightAnim.IsEmpty)
                {
                    _animatorBackgroundRight.Render(priority);
                }
            }

            #endregion ENDBackground

            #region Bar

            if (BarVisible)
            {
                // The filled width is the full bar width scaled by the ratio: 192 × 0.5 = 96.
                float barRatioWidth = _barMaxWidth * _currentRatio;
                float barWidth = 0.0f;

                // Calculate the start X position of the bar based on Left/Right and if the left end bar is there
                float barStartX = CurrentBarLeftEnabled && !BarLeftAnim.IsEmpty ? _animatorBarLeft.Position2D.X : _animatorBar.Position2D.X;
                // The right cap's width is reserved at the end of the bar. The middle stops tiling
                // when it reaches that reserved area.
                float barEndWidth = CurrentBarRightEnabled && !BarRightAnim.IsEmpty ? _animatorBarRight.CurrentFrame.Rect.Width : 0;

                // Render left bar (if any)
                if (CurrentBarLeftEnabled && !BarLeftAnim.IsEmpty)
                {
                    _animatorBarLeft.Render(priority);

                    barWidth += _animatorBarLeft.CurrentFrame.Rect.Width;
                }

                // If the left cap alone is wider than the fill, nothing else is drawn. For
                // example, at ratio 0 an 8-wide cap stops rendering here, so the middle, tip and
                // right cap are skipped.
                if (barWidth > barRatioWidth) return;

                // Render middle bar (repetitively)
                if (_animatorBar.Visible)
                {
                    Rectangle barFrameRect = _animatorBar.CurrentFrame.Rect;
                    if (barFrameRect.Width > 0)
                    {
                        // Full tiles are drawn while the next one fits inside the fill. With the
                        // left cap at 8, tiles 20 wide and a fill of 96, tiles go at 8, 28, 48 and
                        // 68, and barWidth ends at 88.
                        while (barWidth + barFrameRect.Width < barRatioWidth)
                        {
                            Vector2 pos = new Vector2(barStartX + barWidth, _animatorBar.Position2D.Y);
                            _animatorBar.Render(pos, priority);
                            barWidth += barFrameRect.Width;
                            // Tiling stops early once it reaches the area reserved for the right
                            // cap.
                            if (barWidth >= _barMaxWidth - barEndWidth)
                                break;
                        }

                        // Render the remaning size of the bar
                        if (barWidth < _barMaxWidth - barEndWidth)
                        {
                            Vector2 pos = new Vector2(barStartX + barWidth, _animatorBar.Position2D.Y);
                            // Continuing the example, 88 is below 192 - 8, so a partial tile 8
                            // wide closes the fill at 96. The return means the tip and right cap
                            // appear only when the fill reaches the end area.
                            _animatorBar.Render(pos, priority, new Vector2(barRatioWidth - barWidth, barFrameRect.Height));
                            return;
                        }
                        // Render the bar-tip ending bit over the end
                        else if (_currentRatio > 0.0f && !BarTipAnim.IsEmpty)
                        {
                            // The tip is moved every frame to the end of the middle span, one
                            // pixel before it, so that it overlaps the last tile.
                            _animatorBarTip.SetPosition(_animatorBar.Position2D + new Vector2(_widthBarMiddle - 1, 0));
                            _animatorBarTip.Render(priority);
                        }
                    }
                }

                // Render right bar (if any)
                if (CurrentBarRightEnabled && !BarRightAnim.IsEmpty)
                {
                    Rectangle barRightFrameRect = _animatorBarRight.CurrentFrame.Rect;
                    // The right cap is reached only when the fill got into the end area, or when
                    // the middle is hidden. Its width is cut down to whatever fill remains.
                    float leftOverRatioWidth = barRatioWidth - barWidth;
                    if (leftOverRatioWidth > 0)
                    {
                        // Ensure we are using the width of the bar adjusted for our ratio
                        Vector2 size = SyrirenMath.WithX(SyrirenMath.Size(barRightFrameRect), leftOverRatioWidth);
                        _animatorBarRight.Render(priority, size);
                    }
                }
            }

            #endregion Bar
        }

        /// <summary>
        /// Render only when visible
        /// </summary>
        public override void Render()
        {
            Renderer renderer = Renderer.Singleton;

            if (Visible)
            {
                Color? currentForcedTint = renderer.ForcedTint;
                // The renderer's tint is saved and restored around drawing, so the forced tint
                // applies only to this gauge.
                renderer.ForcedTint = ForcedTintColor;

                RenderInner();

                renderer.ForcedTint = currentForcedTint;
            }

            // The base render runs whether or not the gauge is visible.
            base.Render();
        }

        /// <summary>
        /// Editor only render
        /// </summary>
        public override void RenderEditor()
        {
            base.RenderEditor();

            // Texture and palette are reapplied on every editor frame, so property edits show
            // without a Reset.
            ApplyAnimationTexture();
            ApplyShaderPaletteIndex();

            BackgroundVisible = BackgroundStartVisible;

            // Ensure an animation is selected
            if (BackgroundLeftEnabled && !BackgroundLeftAnim.IsEmpty && _animatorBackgroundLeft.CurrentAnimationName != BackgroundLeftAnim.ID)
                _animatorBackgroundLeft.CurrentAnimationID = BackgroundLeftAnim.GetAnimID();
            // An animation is reselected only when the current name differs from the configured
            // ID, which avoids restarting it on every frame.
            if (!BackgroundMiddleAnim.IsEmpty && _animatorBackgroundMiddle.CurrentAnimationName != BackgroundMiddleAnim.ID)
                _animatorBackgroundMiddle.CurrentAnimationID = BackgroundMiddleAnim.GetAnimID();
            if (BackgroundRightEnabled && !BackgroundRightAnim.IsEmpty && _animatorBackgroundRight.CurrentAnimationName != BackgroundRightAnim.ID)
                _animatorBackgroundRight.CurrentAnimationID = BackgroundRightAnim.GetAnimID();

            // Bar selection and layout are recomputed each editor frame so that changes to IDs,
            // highlight or offsets appear immediately.
            UpdateBar();

            UpdatePositions();
        }

        #endregion

        #region Fields

        // ANIMATONS
        private readonly Animator2d _animatorBackgroundLeft = new Animator2d();
        /// <summary>
        /// The animators are readonly and created with the object; Init loads them and Uninit
        /// releases them.
        /// </summary>
        private readonly Animator2d _animatorBackgroundMiddle = new Animator2d();
        private readonly Animator2d _animatorBackgroundRight = new Animator2d();
        private readonly Animator2d _animatorBarLeft = new Animator2d();
        private readonly Animator2d _animatorBar = new Animator2d();
        private readonly Animator2d _animatorBarRight = new Animator2d();
        private readonly Animator2d _animatorBarTip = new Animator2d();

        // RENDERING
        private int _width = 100;
        /// <summary>
        /// Holds 100 until UpdatePositions computes it from Width or the frame widths.
        /// </summary>
        private int _barMaxWidth = 100;

        // ANIMATION
        private int _widthBackgroundMiddle;
        private int _widthBarMiddle;
        private float _animationTimer;
        /// <summary>
        /// A duration of 0 or less means no ratio animation is running; see RatioAnimationProgress
        /// and Tick.
        /// </summary>
        private float _animationDuration;
        private string _animationPath;
        private bool _isHighlighted = false;

        // RATIO
        private AnimationMethod _animationMethod = AnimationMethod.Cubic;
        /// <summary>
        /// All three ratios start at 1.0, so a new gauge shows full until SetRatio is called.
        /// </summary>
        private float _currentRatio = 1.0f;
        private float _previousRatio = 1.0f;
        private float _targetRatio = 1.0f;

        // TINT / COLOR
        private Color _backgroundColor = Color.White;
        /// <summary>
        /// The override starts as White rather than null, so BackgroundColor has no effect until
        /// Reset clears the override.
        /// </summary>
        private Color? _overrideBackgroundColor = Color.White;
        private bool _barStartVisible = true;

        #endregion
    }
}
