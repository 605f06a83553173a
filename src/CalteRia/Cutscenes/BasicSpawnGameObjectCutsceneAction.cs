/*
 * Base class for cutscene actions that spawn something. Start works out a position and then calls
 * the abstract Spawn that each subclass supplies. The position is the fixed SpawnTargetPosition,
 * unless SpawnTargetCastID names a cast; then that cast's current position is used instead.
 * UIDisplay builds an editor label from the same two fields plus the subclass's SpawnDescription.
 * Read and Write store both fields after the base data.
 */
using CalteRia.Attributes;
using CalteRia.Context;
using CalteRia.Scene;
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using CalteRia.Helper;
using Microsoft.Xna.Framework;

namespace CalteRia.Cutscenes
{
    public abstract class BasicSpawnGameObjectCutsceneAction : CutsceneAction, INeedCutscenePlayer
    {
        Vector3 _spawnTargetPosition;
        [Browsable(false)]
        [XmlIgnore]
        public CutscenePlayer CutscenePlayer
        {
            get { return _cutscenePlayer; }
            // Setting the player also raises UIDisplay, because the label can only show a target
            // cast's name once a player is there to look it up.
            set { _cutscenePlayer = value; OnPropertyChanged("UIDisplay"); OnPropertyChanged("CutscenePlayer"); }
        }

        [Category("Specific")]
        public Vector3 SpawnTargetPosition
        {
            get { return _spawnTargetPosition; }
            set { _spawnTargetPosition = value; OnPropertyChanged("UIDisplay"); OnPropertyChanged("SpawnTargetPosition"); updateUIDisplay(); }
        }

        Guid _spawnTargetCastID;
        [Category("Specific")]
        public Guid SpawnTargetCastID
        {
            get { return _spawnTargetCastID; }
            set { _spawnTargetCastID = value; OnPropertyChanged("UIDisplay"); OnPropertyChanged("SpawnTargetCastID"); updateUIDisplay(); }
        }

        protected abstract void Spawn(CutsceneCast cast, Vector3 spawnPosition);

        CutscenePlayer _cutscenePlayer;

        public override string UIDisplay
        {
            get
            {
                string spawnTargetPosition = "";
                // A non-empty cast ID wins over the stored position. When no CutscenePlayer is
                // set, the target part of the label stays empty.
                if (SpawnTargetCastID != Guid.Empty)
                {
                    if (CutscenePlayer != null)
                    {
                        spawnTargetPosition = CutscenePlayer.Cutscene.CastNameForId(SpawnTargetCastID);
                    }
                }
                else
                {
                    spawnTargetPosition = SpawnTargetPosition.ToString();
                }

                // The "and assign to" suffix appears only when CastName is non-empty, so a
                // nameless spawn ends right after the quoted target.
                return "Spawn " + SpawnDescription + " at '" + spawnTargetPosition + "'" + (!String.IsNullOrEmpty(CastName) ? " and assign to '" + CastName + "'" : "");
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        protected abstract string SpawnDescription { get; }

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            // Nothing spawns in editor mode or while fast-forwarding, so skipping through a
            // cutscene creates no objects.
            if (!ContextManager.Singleton.EditorMode && !fastforward)
            {
                Vector3 spawnPosition = SpawnTargetPosition;
                if (CutscenePlayer != null)
                {
                    if (SpawnTargetCastID != Guid.Empty)
                    {
                        CutsceneCast targetCast = CutscenePlayer.Cutscene.GetCastInstance(SpawnTargetCastID);
                        // If the target cast ID does not resolve to an instance, the fixed
                        // SpawnTargetPosition is kept as the fallback.
                        if (targetCast != null)
                        {
                            spawnPosition = targetCast.Position;
                        }
                    }

                    // Spawn is reached only when a CutscenePlayer has been set; without one the
                    // action does nothing beyond the base Start.
                    Spawn(cast, spawnPosition);
                }
               
            }
        }

        #region Serialization

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // Fields are read in the order Write emits them. Assigning through the properties also
            // refreshes the editor label.
            SpawnTargetPosition = NetworkHelper.ReadVector3(reader);
            SpawnTargetCastID = NetworkHelper.ReadGuid(reader);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            NetworkHelper.Write(writer, SpawnTargetPosition);
            NetworkHelper.Write(writer, SpawnTargetCastID);
        }

        #endregion
    }
}
