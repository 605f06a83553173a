/*
 * Hide-UI cheat levels, from off to hiding cheat UI, HUD and player.
 */
namespace CalteRia.Menu
{
    public enum HideUICheatValues
    {
        Off,
        HideCheatUI,
        HideCheatUIAndHUD,
        HideCheatUIAndHUDAndPlayer
    }
}
