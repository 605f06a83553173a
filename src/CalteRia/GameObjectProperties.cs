using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace CalteRia
{
    /// <summary>
    /// The XmlInclude entries let XmlSerializer handle these value types when they appear inside
    /// PropertyData values typed as object.
    /// </summary>
    [Serializable]
    [XmlRootAttribute("ClassPropertyInfo")]
    [XmlInclude(typeof(Vector3))]
    [XmlInclude(typeof(Rectangle))]
    [XmlInclude(typeof(List<Vector2>))]
    [XmlInclude(typeof(List<Vector3>))]
    [XmlInclude(typeof(List<Rectangle>))]
    [XmlInclude(typeof(List<Types.PropertyVector2>))]
    public class ClassPropertyInfo
    {
        [XmlElement("ClassOptions")]
        public List<PropertyData> ClassOptions = new List<PropertyData>();
        /// <summary>
        /// This allocates the list a second time, after the field initialiser; either one alone
        /// leaves ClassOptions non-null after deserialisation.
        /// </summary>
        public ClassPropertyInfo()
        {
            ClassOptions = new List<PropertyData>();
        }
    }


    #region Animation Messages
    /// <summary>
    /// Represents a message that will be editable in the animator, and sent into the 
    /// animation events when the respective key is reached.
    /// </summary>
    [SyrirenSerializable]
    public abstract class AnimationMessage
    {
        protected AnimationMessage() { }
    }

    public class AnimationStringMessage : AnimationMessage
    {
        public string Data { get; set; } = "";
    }

    public class AnimationAudioMessage : AnimationMessage
    {
        /// <summary>
        /// Only the filename is serialised; SoundID is rebuilt from it through the SoundFilename
        /// setter.
        /// </summary>
        [XmlIgnore]
        public CalteRia.Audio.SoundID SndID { get { return _sndID; } }
        /// <summary>
        /// This reads and writes the ID of the single SoundID instance that this message holds.
        /// </summary>
        public string SoundFilename { get { return _sndID.ID; } set { _sndID.ID = value; } }
        CalteRia.Audio.SoundID _sndID = new Audio.SoundID();
    }

    #endregion
}
