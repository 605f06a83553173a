/*
 * Shows a network user as a selectable text entry, optionally preceded by a platform icon. The
 * constructor loads the icon animator through the global content manager and picks its animation
 * from the user's platform. Render draws the icon at the item position, shifts the base text right
 * to make room for it, and in ping debug mode adds the user's latency below the text.
 */
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using CalteRia.Helper;
using CalteRia.Networking;
using Microsoft.Xna.Framework;
using CalteRia.Context;

namespace CalteRia.Menu.Control
{
    public class NetworkUserSelectionItem : TextSelectionItem
    {
        private NetworkUserInfo _user = null;
        public NetworkUserInfo User => _user;

        private Animator2d _platformIcon = null;

        public NetworkUserSelectionItem(NetworkUserInfo user, FontID font, Color selectedColor, Color unselectedColor, Color disabledColor, bool showIcon = false) :
            base("", font, selectedColor, unselectedColor, disabledColor)
        {
            _user = user;
            // The global-content flag is switched on only while the icon animator is created and
            // initialised, then restored to the value the caller had.
            if (showIcon)
            {
                // We need to prevent the creation of the Animator2d using a context
                bool tmp = ContextManager.Singleton.UseGlobalContentManager;
                ContextManager.Singleton.UseGlobalContentManager = true;

                _platformIcon = new Animator2d();
                _platformIcon.AnimationSetPath = "Animations\\Menu\\Common\\PlatformIcons\\PlatformIcons";
                _platformIcon.Init();

                // The Epic platform bit takes precedence over PlatformIconName; a name the
                // animation set lacks hides the icon instead.
                if ((user.Platform & Platforms.Epic) != 0)
                {
                    _platformIcon.CurrentAnimationName = "Epic";
                }
                else if (_platformIcon.HasAnimationByName(user.PlatformIconName))
                {
                    _platformIcon.CurrentAnimationName = user.PlatformIconName;
                }
                else
                {
                    _platformIcon.Visible = false;
                }

                // Put back to original value
                ContextManager.Singleton.UseGlobalContentManager = tmp;
            }
        }

        public override Rectangle GetSelectionZone(Vector2 pos, Renderer.Alignment alignment)
        {
            // The extra width is added whether or not an icon was created.
            Rectangle r = base.GetSelectionZone(pos, alignment);
            // 22 is PlatformIcon width (shift to the right) + its padding
            return r.WithWidth(r.Width + 22);
        }

        public override void Render(Vector2 pos, bool selected, Renderer.Alignment alignment, float renderPriority)
        {
            // Icon rendering
            Vector2 iconOffset = new Vector2(0, -2);
            // The text is always lifted 2 px and moved 22 px right only when an icon exists; the
            // icon itself sits at the unshifted item position.
            if (_platformIcon != null)
            {
                iconOffset.X = 22; // Cross-play shift icon on right
                _platformIcon.SetPosition(pos + this.Position2D);
                _platformIcon.Render();
            }

            // Base rendering
            base.Render(pos + iconOffset, selected, alignment, renderPriority);

            // The ping label appears only with the MPPing cheat active, for remote users with a
            // non-negative ping, 8 px below the shifted text origin.
            if (CheatManager.Singleton.IsActive(EngineCheat.MPPing) && !this.User.IsLocal && this.User.Ping >= 0)
            {
                Renderer.Singleton.DrawText(Renderer.Singleton.DebugFontID, pos + iconOffset + Position2D + new Vector2(0, 8), User.Ping.ToString() + "ms", Color.White, Color.Black);
            }
        }

        public override string ToString()
        {
            return _user.CroppedDisplayName;
        }
    }
}
