/*
 * Player object combining body component, game object and animation contracts, with a byte player
 * index, PlayerInfo, cutscene readiness and collision flags, spawning through SpawnIn, and a
 * Removed call.
 */
using Microsoft.Xna.Framework;
using CalteRia.Physic;
using CalteRia.Player;
using CalteRia.Types;

namespace CalteRia.GameObject
{
    public interface IPlayer : IObjectWithBodyComponent, IGameObject, IAnimatedGameObject
	{
        byte PlayerIndex { get; set; }
		PlayerInfo PlayerInfo { get; }

		bool IsReadyForCutsceneLock { get; }
        bool CutsceneCollisionsEnabled { get; set; }
        bool CanDoCutsceneActions { get; }
		bool IsActivePlayerObject { get; }
        void SpawnIn(PlayerInfo playerInfo, bool spawnAtStart, bool forced);
		void Removed();
	}
}
