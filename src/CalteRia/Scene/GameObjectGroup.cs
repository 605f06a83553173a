/*
 * Describes a named group of scene objects with a type and a difficulty, and tracks its members by
 * GUID with a per-member optional flag. The clone methods copy the group's settings with or
 * without its members, and the member count checks each GUID against the active scene.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using CalteRia.Data;

namespace CalteRia.Scene
{
    [Newtonsoft.Json.JsonObject]
    [System.Serializable]
    public class GameObjectGroup
    {
        public enum GroupType
        {
            None,
            Activation,
            Difficulty,
            VisibilityActivation,
            GameMode,
            Root,
        }

        [System.Serializable]
        public class GroupMembership
        {
            public bool optional;

            public GroupMembership() { }

            public GroupMembership(bool optional)
            {
                this.optional = optional;
            }
        }

        public string Name { get; set; }
        public GroupType Type { get; set; }
        public Difficulty Difficulty { get; set; } = Difficulty.Normal;
        //Key GUID for Value:Is Optional?

   [Browsable(false)] public Dictionary<Guid, GroupMembership> Members { get; set; }

        public GameObjectGroup()
        {
            this.Members = new Dictionary<Guid, GroupMembership>();
        }

        /// <summary>
        /// Copies Name, Type and Difficulty and gives the clone its own Members dictionary. The
        /// GroupMembership objects inside are still shared with the original, so changing one
        /// changes both.
        /// </summary>
        public GameObjectGroup Clone()
        {
            var clone = (GameObjectGroup) MemberwiseClone();

            clone.Members = new Dictionary<Guid, GroupMembership>(Members);
            return clone;
        }

        public GameObjectGroup CloneWithoutMembers()
        {
            var clone = (GameObjectGroup) MemberwiseClone();
            clone.Members = new Dictionary<Guid, GroupMembership>();

            return clone;
        }

        /// <summary>
        /// Counts only members whose GUID resolves to an object in the active scene's registry, so
        /// members without a live object are left out.
        /// </summary>
        public  int GetValidMemberCount()
        {
            int val = 0;
            foreach (var m in Members)
               if (Scene2d.Active.Registry.Resolve(m.Key) != null){
                  val += 1;
               }

            return val;
        }


    }
}
