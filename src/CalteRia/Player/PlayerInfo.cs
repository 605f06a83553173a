using System.IO;
using CalteRia.Controller;
using CalteRia.Input;
using CalteRia.Networking;
using CalteRia.Save;

namespace CalteRia.Player
{
    /// <summary>
    /// One player of the game, local or over the network: its id, controller, save and network
    /// user, and the context it is ready in. Games derive from it (PlayerManager.PlayerInfoType)
    /// for their own per-player data.
    /// </summary>
    public class PlayerInfo
    {
        public PlayerInfo(SyrirenInputType inputType, byte playerID, MainController controller, PlayerSave save)
        {
            PlayerID = playerID;
            Controller = controller;
            Save = save;
        }

        public byte PlayerID { get; private set; }
        public MainController Controller { get; private set; }
        public PlayerSave Save { get; set; }
        public NetworkUserInfo NetInfo { get; set; }

        public bool IsLocalPlayer => Save == null || Save.IsLocal;
        public bool IsNetworkPlayer => !IsLocalPlayer;

        /// <summary>Set when the player's save arrived from its machine.</summary>
        public bool NetworkUpdated { get; set; }

        /// <summary>Whether the player is ready, and in which context.</summary>
        public bool Ready { get; private set; }
        public string ReadyContext { get; private set; } = "";

        public virtual bool IsReadyForStartingCutscene => Ready;
        public virtual bool CanCurrentlySpawn => true;

        public void SetReady(string context)
        {
            Ready = true;
            ReadyContext = context ?? "";
        }

        public void ResetReady()
        {
            Ready = false;
            ReadyContext = "";
        }

        public void ForcePlayerID(byte playerID)
        {
            PlayerID = playerID;
        }

        /// <summary>Gives the player another input device.</summary>
        public void Reassign(SyrirenInputType inputType, ulong handle)
        {
            Controller?.SetInputType(inputType, handle);
        }

        /// <summary>The actor file the player's character number index is spawned from; none here.</summary>
        public virtual string GetActorTemplate(int index)
        {
            return "";
        }

        /// <summary>Whether the player plays the character of that name (a dialog speaker).</summary>
        public virtual bool IsCharacterActive(string characterName)
        {
            return false;
        }

        public virtual void Reset()
        {
        }

        public virtual void ResetInBetweenLevels()
        {
        }

        public virtual void StartGame()
        {
        }

        public virtual void JoinNetworkGame()
        {
        }

        public virtual void Tick(float deltaTime)
        {
            Controller?.Tick(deltaTime);
        }

        public virtual void WritePacket(BinaryWriter writer)
        {
            writer.Write(PlayerID);
        }

        public virtual void ReadPacket(BinaryReader reader)
        {
            PlayerID = reader.ReadByte();
        }

        public virtual void Dispose()
        {
            Controller = null;
            NetInfo = null;
        }
    }
}
