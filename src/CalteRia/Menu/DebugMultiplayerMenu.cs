using Microsoft.Xna.Framework.Input;
using CalteRia.Input;
using CalteRia.Networking;

namespace CalteRia.Menu
{
    /// <summary>
    /// The network debug overlay: F4 shows the network manager's state while cheats are enabled;
    /// while it is shown the game is paused.
    /// </summary>
    public class DebugMultiplayerMenu
    {
        private static DebugMultiplayerMenu _singleton;
        public static DebugMultiplayerMenu Singleton => _singleton ?? (_singleton = new DebugMultiplayerMenu());

        public bool Visible { get; private set; }

        public bool PauseGame => Visible;

        public void Tick(float deltaTime)
        {
            if (!CheatManager.Singleton.IsCheatDebugEnabled())
            {
                Visible = false;
                return;
            }
            // The network manager draws its debug state only while its debug settings are on.
            if (InputManagerBase.Singleton.IsKeyJustPressed(Keys.F4))
                DebugSettings.Singleton.Network.Enabled = Visible = !Visible;
        }

        public void Render()
        {
            if (Visible)
                NetworkManagerBase.Singleton.RenderDebug();
        }
    }
}
