using System;
using System.Collections.Generic;
using CalteRia.Helper;

namespace CalteRia.Audio
{
    /// <summary>
    /// Class for a sound effect that isn't played multiple times simultaneously and, unless on cooldown, randomly chooses between a set of sound effects to sound.
    /// </summary>
    public class SFXGroup : SFX
    {
        /// <summary>
        /// The list is built in the constructor, so later changes to the passed collection don't
        /// affect the group.
        /// </summary>
        private List<SoundID> _sounds = new List<SoundID>();
        private int _chance = 100;
        /// <summary>
        /// Instantiates the SFX.
        /// </summary>
        /// <param name="soundID">An ID depending on how the game was compiled.</param>
        /// <param name="sounds">The sound effects to be randomly selected.</param>
        /// <param name="cooldown"><inheritdoc cref="Cooldown"/></param>
        /// <param name="chance">The chance (out of 100) that the group plays.</param>
        public SFXGroup(string soundID, SoundIDCollection sounds, float cooldown, int chance)
            : base(soundID, cooldown)
        {
            _chance = chance;
            foreach (SoundID id in sounds)
            {
                _sounds.Add(id);
            }
        }
        /// <summary>
        /// Returns the index of the member with the most recent LastPlayed, or -1 if none has
        /// played. Members that GetSFX cannot find are skipped.
        /// </summary>
        private int GetLastPlayedID()
        {
            int lastPlayed = -1;
            // Now is read once, so every member is measured against the same instant.
            DateTime timeAtThis = DateTime.Now;
            TimeSpan shortestSpan = TimeSpan.MaxValue;
            for (int i = 0; i < _sounds.Count; i++)
            {
                SoundID id = _sounds[i];
                SFX sfx = AudioManager.Singleton.GetSFX(id);
                // DateTime.MinValue marks a member that has never played.
                if (sfx != null && sfx.LastPlayed != DateTime.MinValue)
                {
                    TimeSpan span = timeAtThis - sfx.LastPlayed;
                    if (span < shortestSpan)
                    {
                        lastPlayed = i;
                        shortestSpan = span;
                    }
                }
            }
            return lastPlayed;
        }
        /// <summary>
        /// Plays the SFX.
        /// </summary>
        /// <param name="forcePlay">Restarts the SFX no matter what.</param>
        /// <param name="playerID">The player to play as.</param>
        public override void Play(bool forcePlay, int playerID)
        {
            // Cooldown is checked before the chance roll and before base.Play.
            if (OnCooldown) { return; }
            // A chance of 100 or more always plays. Otherwise the group is skipped when the roll
            // is greater than the chance.
            if (_chance < 100 && _chance < SyrirenMath.GetRandom(0, 100)) { return; }

            base.Play(forcePlay, playerID);
            if (_sounds.Count > 0)
            {
                int index = SyrirenMath.GetRandom(0, _sounds.Count - 1);
                if (index == GetLastPlayedID())
                {
                    // Steps past the member that played most recently to avoid an immediate
                    // repeat. With 3 members, a repeat at index 2 becomes 3 and wraps to 0. With
                    // one member it is always replayed.
                    index++;
                }
                if (index >= _sounds.Count)
                {
                    index = 0;
                }
                AudioManager.Singleton.PlaySound(_sounds[index], playerID);
            }
        }
    }
}
