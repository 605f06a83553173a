/*
 * Limits how many sound effects share a channel at once. PlaySFX registers each SFX as a user and,
 * once active users reach MaxSounds, mutes or stops the extra ones according to their cut-off
 * type. Removing a user lets one muted user sound again. Tick drops users that have finished on
 * their own.
 */
using NLog;
using CalteRia.Attributes;
using CalteRia.Data;
using CalteRia.Helper;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace CalteRia.Audio
{
    public class SFXChannel
    {
        public enum PlayRule
        {
            AlwaysPlay,
            PlayOnlyIfFree
        }


        static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();


        public string Name { get; private set; }
        public int MaxSounds { get; private set; }

        public float Volume { get; private set; }

        public PlayRule PlayType { get; private set; }

        List<SFX> _users = new List<SFX>();

        public SFXChannel(string name, int maxSounds, float volume, PlayRule type)
        {
            Name = name;
            MaxSounds = maxSounds;
            Volume = volume;
            PlayType = type;
        }

        /// <summary>
        /// Only PlayOnlyIfFree can refuse, when registered users already number MaxSounds or more;
        /// AlwaysPlay always allows.
        /// </summary>
        public bool CanAllowSFXToPlay(SFX sfx)
        {
            switch (PlayType)
            {
                case PlayRule.AlwaysPlay:
                    break;
                case PlayRule.PlayOnlyIfFree:
                    {
                        return _users.Count < MaxSounds;
                    }
            }
            return true;
        }

        public void CleanupInactiveUsers()
        {
            // Walks backwards so RemoveAt keeps the remaining indexes valid. Each removal unmutes
            // at most one user, the first muted MuteUntilChannelFree user that is still playing.
            for (int i = _users.Count - 1; i >= 0; i--)
            {
                var sfx = _users[i];
                if (!sfx.IsPlaying && !sfx.WantsToPlay)
                {
                    _users.RemoveAt(i);

                    foreach (var user in _users)
                    {
                        if (user.CutOff == SoundCutOffType.MuteUntilChannelFree && user.IsMuted && user.IsPlaying)
                        {
                            user.IsMuted = false;
                            break;
                        }
                    }

                }
            }
        }

        public void Tick(float deltaTime)
        {
            CleanupInactiveUsers();
        }

        public void PlaySFX(SFX sfx)
        {
            int soundsPlaying = 0;
            // Users are scanned newest first, counting active, unmuted ones that allow cut-off;
            // the incoming sfx itself is not counted. Once the count reaches MaxSounds, each
            // further user is handled: it is muted if it is MuteUntilChannelFree; otherwise the
            // incoming sfx is muted if it is; otherwise the user is stopped. With MaxSounds 2 and
            // three such users, the newest counts 1, and the other two reach the limit and are
            // handled. The sfx is registered even when muted.
            foreach (var user in Helpers.FastReverse(_users))
            {
                if (user != sfx && !user.IsMuted)
                {
                    if (user.IsPlaying || user.WantsToPlay)
                    {
                        if (user.CutOff != SoundCutOffType.NoCutOff)
                        {
                            soundsPlaying++;
                            if (soundsPlaying >= MaxSounds)
                            {
                                if (user.CutOff == SoundCutOffType.MuteUntilChannelFree)
                                {
                                    user.IsMuted = true;
                                }
                                else if (sfx.CutOff == SoundCutOffType.MuteUntilChannelFree)
                                {
                                    sfx.IsMuted = true;
                                }
                                else
                                {
                                    user.Stop(true);
                                }
                            }
                        }
                    }
                }
            }

            _users.Add(sfx);
        }

        public void StopSFX(SFX sfx)
        {
            CleanUpSFX(sfx);

            // Unlike CleanupInactiveUsers, this unmutes the first muted MuteUntilChannelFree user
            // without checking that it is playing.
            foreach (var user in _users)
            {
                if (user.CutOff == SoundCutOffType.MuteUntilChannelFree && user.IsMuted)
                {
                    user.IsMuted = false;
                    break;
                }
            }
        }


        public void CleanUpSFX(SFX sfx)
        {
            if (sfx.IsMuted) { sfx.IsMuted = false; };

            _users.Remove(sfx);
        }

    }
}
