using System.IO;
using Microsoft.Xna.Framework;
using CalteRia.Messaging;
using CalteRia.Player;
using CalteRia.Scene;
using CalteRia.Stages;

namespace CalteRia.Data
{
    /// <summary>
    /// What the engine asks of the game: the stage being played, the difficulty and mode that
    /// pick a level's object groups, how a player is spawned, and the game's data sent to
    /// joining players. A game derives from it to add its own; this base does the engine's part.
    /// </summary>
    public class GameInfoBase
    {
        public static GameInfoBase Singleton { get; set; }

        /// <summary>Shows the animation debug view of animated objects.</summary>
        public static bool DebugAnims { get; set; }

        /// <summary>Seconds added before a game sync is taken in (a debug aid for slow networks).</summary>
        public static float FakeSyncDelay { get; set; }

        public GameInfoBase()
        {
            Singleton = this;
        }

        public StageData CurrentStageData { get; set; }
        public Difficulty DifficultySetting { get; set; } = Difficulty.Normal;
        public string GameModeName { get; set; } = "";
        public bool IsLevelStartCutsceneDisabled { get; set; }

        /// <summary>The DLC a lobby of this game needs, as flags; none here.</summary>
        public virtual int GetDLCRequirementFlags()
        {
            return 0;
        }

        public virtual void JoinNetworkGame()
        {
        }

        /// <summary>Called when a scene resets, before its players spawn.</summary>
        public virtual void SceneReset()
        {
        }

        /// <summary>Puts the player's actor (its first actor template) in the active scene at position.</summary>
        public virtual void SpawnPlayer(PlayerInfo playerInfo, Vector3 position, bool atSpawnPoint, bool forceSpawn)
        {
            GameObjectPoolManager.Singleton.SpawnObject(playerInfo.GetActorTemplate(0), position);
        }

        /// <summary>The stage, difficulty and mode, sent to a player joining the game.</summary>
        public virtual void WriteJoinGame(BinaryWriter writer)
        {
            writer.Write(CurrentStageData?.Name ?? "");
            writer.Write((int)DifficultySetting);
            writer.Write(GameModeName);
        }

        public virtual bool ReadJoinGame(BinaryReader reader)
        {
            string stage = reader.ReadString();
            DifficultySetting = (Difficulty)reader.ReadInt32();
            GameModeName = reader.ReadString();
            CurrentStageData = stage.Length > 0 ? StageList.Singleton.GetStageDataByName(stage) : null;
            return stage.Length == 0 || CurrentStageData != null;
        }

        public virtual void WriteNetworkGameSync(BinaryWriter writer)
        {
            writer.Write(CurrentStageData?.CurrentLevelIndex ?? 0);
        }

        public virtual bool ReadNetworkGameSync(BinaryReader reader)
        {
            int level = reader.ReadInt32();
            if (CurrentStageData != null)
                CurrentStageData.CurrentLevelIndex = level;
            return true;
        }

        /// <summary>The name of a message type, for the logs.</summary>
        public virtual string GetMessageTypeString(int messageType)
        {
            return System.Enum.IsDefined(typeof(MessageType), messageType) ? ((MessageType)messageType).ToString() : messageType.ToString();
        }
    }
}
