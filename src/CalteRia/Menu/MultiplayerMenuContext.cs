/*
 * Routes menu input from each local player to per-player virtual handlers, so a shared menu can
 * react to every player separately. Each tick runs the base tick first, then polls every local
 * player's controller for accept, cancel and movement. Subclasses override the handlers, whose
 * defaults do nothing.
 */
namespace CalteRia.Menu;

using CalteRia.Controller;
using CalteRia.Menu.Control;
using CalteRia.Player;

public class MultiplayerMenuContext : MenuBase
{
    public MultiplayerMenuContext(MenuButtons activeButtons, string menu) : base(activeButtons, menu) { }

    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);
        foreach (PlayerInfo player in PlayerManager.Singleton.Players)
        {
            if (player.IsLocalPlayer)
            {
                MainController controller = player.Controller;
                var type = controller.GetControllerType();
                // Accept is checked before cancel, so only one of them fires per player per tick,
                // and the handled input is then reset.
                if (controller.MenuAccept.IsJustTriggered(type))
                {
                    Accept(player);
                    controller.MenuAccept.Reset();
                }
                else if (controller.MenuCancel.IsJustTriggered(type))
                {
                    Cancel(player);
                    controller.MenuCancel.Reset();
                }

                Microsoft.Xna.Framework.Vector2 direction = controller.GetDirection(controller.MenuMove, true, false);
                // Axes are tested independently: a diagonal such as (-1, 1) calls both PressedUp
                // and PressedLeft in one tick.
                if (direction.Y > 0)
                {
                    PressedUp(player);
                }
                else if (direction.Y < 0)
                {
                    PressedDown(player);
                }

                if (direction.X < 0)
                {
                    PressedLeft(player);
                }
                else if (direction.X > 0)
                {
                    PressedRight(player);
                }
            }
        }
    }

    /// <summary>
    /// Tick ignores the returned result.
    /// </summary>
    public virtual bool Accept(PlayerInfo player) { return false; }

    public virtual bool Cancel(PlayerInfo player) { return false; }

    public virtual void PressedUp(PlayerInfo player) { }

    public virtual void PressedDown(PlayerInfo player) { }

    public virtual void PressedLeft(PlayerInfo player) { }

    public virtual void PressedRight(PlayerInfo player) { }
}
