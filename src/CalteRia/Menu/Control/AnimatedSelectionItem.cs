/*
 * Draws a menu selection item through an Animator2d, which Tick advances by the frame time after
 * the base update. Render picks an animation for the item's state, then draws it at the item's
 * offset position, and the selection zone comes from the current frame.
 */
using Microsoft.Xna.Framework;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using static CalteRia.Graphics.Renderer;

namespace CalteRia.Menu.Control {
    public class AnimatedSelectionItem : SelectionItem {
        private int _selectedAnimID;
        private int _unselectedAnimID;
        private int _disabledAnimID;
        /// <summary>
        /// When true, Render keeps the current animation, so one set from outside through Animator
        /// is not replaced.
        /// </summary>
        private bool _stayOnAnim;

        public Animator2d Animator { get; } = new Animator2d();

        public AnimatedSelectionItem(string path, int selectedAnimID, int unselectedAnimID, int disabledAnimID) {
            Animator.AnimationSetPath = path;
            _selectedAnimID = selectedAnimID;
            _unselectedAnimID = unselectedAnimID;
            _disabledAnimID = disabledAnimID;
        }

        public bool StayOnAnim {
            get => _stayOnAnim;
            set => _stayOnAnim = value;
        }

        public override void Tick(bool selected, bool hovered, float deltaTime) {
            base.Tick(selected, hovered, deltaTime);
            Animator.Tick(deltaTime);
        }

        public override void Render(Vector2 pos, bool selected, Alignment alignment, float renderPriority) {
            base.Render(pos, selected, alignment, renderPriority);
            if(!Hidden) {
                if(!_stayOnAnim) {
                    // Disabled comes before selected: a disabled item that is also selected gets
                    // the disabled animation, and hover plays no part.
                    int curAnim = _unselectedAnimID;
                    if(Disabled)
                        curAnim = _disabledAnimID;
                    else if(selected)
                        curAnim = _selectedAnimID;
                    // The ID is assigned only when it differs, so it is not set again each frame.
                    if(Animator.CurrentAnimationID != curAnim)
                        Animator.CurrentAnimationID = curAnim;
                }

                // The given position is shifted by the item's own Position2D.
                Animator.SetPosition(pos + Position2D);
                Animator.Render(renderPriority);
            }
        }

        public override Rectangle GetSelectionZone(Vector2 pos, Alignment alignment) {
            // The zone is the animator's current frame rectangle, so it follows whichever
            // animation Render last chose.
            return Animator.GetCurrentFrameRect(true);
        }
    }
}
