/*
 * Shows an integer as a row of MaxValue points: the first Value of them are active, the rest
 * grayed, with optional arrows on both sides while focused. Left and right presses step Value by
 * one, between zero and the smaller of MaxValue and HiddenMaxValue, and OnValueChanged fires only
 * when the value actually changes. Three animators, one each for active points, grayed points and
 * arrows, share the set named by AnimationPath; Init and Tick drive them, and both Init and the
 * path setter bind the animation IDs to them. With no path set, plain 8 by 8 boxes are drawn
 * instead.
 */
using CalteRia.Attributes;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using Microsoft.Xna.Framework;
using System;
using System.ComponentModel;
using static CalteRia.Attributes.GameObjectAttributes;

namespace CalteRia.Menu.Control
{
    public class PointMenuControl : MenuObject
    {
        public delegate void ValueChanged(int newValue);
        /// <summary>
        /// Not clamped when set directly; only the press handlers keep it within range.
        /// </summary>
        public int Value { get; set; } = 0;
        public ValueChanged OnValueChanged { get; set; }
        [GameObjectAttributes(PropertyScope.Instance), Category("Instance"), Description("Max number of points")]
        public int MaxValue { get; set; } = 5;
        /// <summary>
        /// Caps how far PressedRight can raise Value without changing how many points are drawn:
        /// MaxValue 5 with HiddenMaxValue 3 stops at 3 and leaves two grayed points.
        /// </summary>
        public int HiddenMaxValue { get; set; } = int.MaxValue;
        [GameObjectAttributes(PropertyScope.Instance), Category("Instance"), Description("Should or not draw arrows when selected")]
        public bool DrawArrow { get; set; } = true;
        [GameObjectAttributes(PropertyScope.Instance), Category("Instance"), Description("Visual offset between points")]
        public int PointOffset { get; set; } = 0;
        [GameObjectAttributes(PropertyScope.Instance), Category("Instance"), Description("Visual offset for the arrows")]
        public int ArrowOffset { get; set; } = 0;
        [GameObjectAttributes(PropertyScope.Instance), Category("Instance"), Description("Active animation ID.")]
        public AnimationID ActiveAnimation { get; set; } = new AnimationID();
        [GameObjectAttributes(PropertyScope.Instance), Category("Instance"), Description("Grayed animation ID. Not drawn if not set.")]
        public AnimationID GrayedAnimation { get; set; } = new AnimationID();
        [GameObjectAttributes(PropertyScope.Instance), Category("Instance"), Description("Arrow animation ID. Not drawn if not set.")]
        public AnimationID ArrowAnimation { get; set; } = new AnimationID();

        public Animator2d ActiveAnimator { get; } = new Animator2d();
        public Animator2d GrayedAnimator { get; } = new Animator2d();
        public Animator2d ArrowAnimator { get; } = new Animator2d();

        [GameObjectAttributes(PropertyScope.Instance), Category("Instance"), Description("Animation set for the points."), Attributes.AnimationPath()]
        public string AnimationPath { get => ActiveAnimator.AnimationSetPath; set
            {
                ActiveAnimator.AnimationSetPath = value;
                GrayedAnimator.AnimationSetPath = value;
                ArrowAnimator.AnimationSetPath = value;
                ActiveAnimation.Source = ActiveAnimator;
                GrayedAnimation.Source = GrayedAnimator;
                ArrowAnimation.Source = ArrowAnimator;
            } }

        public override void Init()
        {
            base.Init();
            ActiveAnimator.Init();
            GrayedAnimator.Init();
            ArrowAnimator.Init();
            ActiveAnimation.Source = ActiveAnimator;
            GrayedAnimation.Source = GrayedAnimator;
            ArrowAnimation.Source = ArrowAnimator;
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            ActiveAnimator.Tick(deltaTime);
            GrayedAnimator.Tick(deltaTime);
            ArrowAnimator.Tick(deltaTime);
        }

        public override void PressedLeft()
        {
            base.PressedLeft();
            int prevValue = Value;
            // Clamped at zero; at zero a further press leaves Value unchanged and skips the
            // callback.
            Value = Math.Max(Value - 1, 0);
            if (Value != prevValue && OnValueChanged != null)
                OnValueChanged(Value);
        }

        public override void PressedRight()
        {
            base.PressedRight();
            int prevValue = Value;
            int localMax = Math.Min(MaxValue, HiddenMaxValue);
            Value = Math.Min(Value + 1, localMax);
            if (Value != prevValue && OnValueChanged != null)
                OnValueChanged(Value);
        }

        public override Rectangle GetSelectionZone()
        {
            // With an animation set, the width covers all points with PointOffset between them,
            // plus room for both arrows. Frame width 6, offset 2, MaxValue 5 and an arrow 4 wide
            // with ArrowOffset 1 give (6 + 2) * 5 - 2 + 5 * 2 = 48. Height follows the active
            // frame.
            if (AnimationPath.Length > 0)
            {
                Animator2dData.Frame frameData = ActiveAnimator.CurrentFrame;
                int extraSize = 0;
                if (DrawArrow && !ArrowAnimation.IsEmpty)
                {
                    extraSize = ArrowAnimator.CurrentFrame.Rect.Width;
                    extraSize += ArrowOffset;
                }
                return new Rectangle((int)Position2D.X, (int)Position2D.Y, (frameData.Rect.Width + PointOffset) * MaxValue - PointOffset + extraSize * 2, frameData.Rect.Height);
            }
            // Matches the 8 pixel boxes that Render draws, counting a PointOffset after every
            // point: offset 2 and MaxValue 5 give 50.
            return new Rectangle((int)Position2D.X, (int)Position2D.Y, (8 + PointOffset) * MaxValue, 8);
        }

        public override void Render()
        {
            base.Render();
            int displayValue = Value;
            bool forceDraw = ContextManager.Singleton.EditorMode;
            if (forceDraw)
            {
                // In editor mode about half the points show as active, so both active and grayed
                // points appear: MaxValue 5 gives the ceiling of 2.5, which is 3.
                displayValue = (int)Math.Ceiling(MaxValue * 0.5f) ;
            }

            Renderer renderer = Renderer.Singleton;
            Vector2 pos = (Position2D);

            bool animationSet = AnimationPath.Length > 0;
            if (DrawArrow && !ArrowAnimation.IsEmpty && animationSet)
            {
                if (forceDraw || IsMenuFocus)
                    ArrowAnimator.Render(pos, GetRenderPriority(), ArrowAnimation.GetAnimID(), ArrowAnimator.CurrentFrameID);
                // The left arrow's space is reserved even when the arrow is not drawn, so the
                // points keep the same position whether or not the control has focus.
                pos.X += ArrowOffset + ArrowAnimator.CurrentFrame.Rect.Width;
            }

            for (int i = 0; i < MaxValue; i++)
            {
                bool active = i < displayValue;
                if (animationSet)
                {
                    if (active)
                    {
                        ActiveAnimator.Render(pos, GetRenderPriority(), ActiveAnimation.GetAnimID(), ActiveAnimator.CurrentFrameID);
                        pos.X += ActiveAnimator.CurrentFrame.Rect.Width;
                    }
                    else if (!GrayedAnimation.IsEmpty)
                    {
                        GrayedAnimator.Render(pos, GetRenderPriority(), GrayedAnimation.GetAnimID(), ActiveAnimator.CurrentFrameID);
                        pos.X += GrayedAnimator.CurrentFrame.Rect.Width;
                    }
                    // No offset follows the last point, matching the - PointOffset in
                    // GetSelectionZone. When GrayedAnimation is empty, inactive points draw
                    // nothing and add only this offset.
                    if (i < MaxValue - 1)
                        pos.X += PointOffset;
                }
                else
                {
                    // Without an animation set, active points are red and the rest gray, and each
                    // box advances by 8 plus PointOffset.
                    renderer.DrawBox(new Rectangle((int)pos.X, (int)pos.Y, 8, 8), active ? Color.Red : Color.Gray, GetRenderPriority());
                    pos.X += 8 + PointOffset;
                }
            }
            

            if (DrawArrow && !ArrowAnimation.IsEmpty && animationSet)
            {
                if (forceDraw || IsMenuFocus)
                {
                    // The right arrow is placed a further ArrowOffset plus arrow width past the
                    // end of the last point and drawn horizontally flipped; its other render
                    // settings are copied from the animator.
                    pos.X += ArrowOffset + ArrowAnimator.CurrentFrame.Rect.Width;

                    ArrowAnimator.Render(pos, GetRenderPriority(), ArrowAnimation.GetAnimID(), ArrowAnimator.CurrentFrameID, ArrowAnimator.CurrentAnimationTextureID, ArrowAnimator.CurrentShaderPaletteIndex, horizontalFlip: true, verticalFlip: ArrowAnimator.VerticalFlipped, color: ArrowAnimator.AnimColor);
                }
            }
        }

        public override void RenderEditor()
        {
            // Reuses Render, whose editor-mode branch forces the arrows and a half-filled row, so
            // the control shows in the editor.
            Render();
            base.RenderEditor();
        }
    }
}
