/*
 * When started, makes every PlayerCast in the attached cutscene re-resolve its player. The
 * cutscene player is supplied through INeedCutscenePlayer, and the action stores no serialized
 * fields of its own.
 */
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace CalteRia.Cutscenes
{
    [DisplayName("Refresh All Players")]
    public class RefreshAllPlayerCastsCutsceneAction : CutsceneAction, INeedCutscenePlayer
    {
        CutscenePlayer _cutscenePlayer;
        [Browsable(false)]
        [XmlIgnore]
        public CutscenePlayer CutscenePlayer
        {
            get { return _cutscenePlayer; }
            set { _cutscenePlayer = value; OnPropertyChanged("CutscenePlayer"); }
        }

        public override string UIDisplay
        {
            get
            {
                return "Refresh All Player Casts";
            }
        }

        public override void Init()
        {
            base.Init();            
        }

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            // OfType keeps only PlayerCast entries from Casting, so other kinds of cast are left
            // untouched.
            foreach (var playerCast in CutscenePlayer.Cutscene.Casting.OfType<PlayerCast>())
            {
                playerCast.ResolvePlayer();
            }
        }
    }
}
