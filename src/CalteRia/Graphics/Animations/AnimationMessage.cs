/*
 * Defines the kinds of message an animation frame can carry (sound, plain string, or typed custom
 * message) and the base class for the payloads that custom messages turn into. A custom message
 * stores only its type and raw value. GetData asks the animation message system to build a typed
 * payload from them.
 */
using CalteRia.Audio;
using System.Xml.Serialization;
using CalteRia.Attributes;

namespace CalteRia.Graphics.Animations
{
	//-- Base class.
	[SyrirenSerializable]
	public abstract class AnimationMessage
	{
		#region Properties

		public bool OnlyTriggerOnce { get; set; }

		#endregion
	}

	//-- Sound message.
	public class AnimationAudioMessage : AnimationMessage
	{
		#region Properties

		[XmlIgnore] public SoundID SndID => _sndID;

		/// <summary>
		/// Path relative to the LevelPath.
		/// </summary>
		public string SoundFilename
		{
			// The path lives in the owned SoundID, so SndID and SoundFilename read the same value.
			get => _sndID.ID;
			set => _sndID.ID = value;
		}

		private SoundID _sndID = new SoundID();

		#endregion
	}

	//-- String message.
	public class AnimationStringMessage : AnimationMessage
	{
		#region Properties

		public string Data { get; set; } = "";

		#endregion
	}

	//-- Custom message.
	public class AnimationCustomMessage : AnimationMessage
	{
		#region Properties

		public CustomMessageTypes Type { get; set; } = CustomMessageTypes.Count;
		public string Value { get; set; } = "";

		#endregion

		public T GetData<T>() where T : AnimationCustomMessageData
		{
			// Type and Value are handed to the message system, which returns the payload typed as
			// T.
			return AnimationMessageSystem.Singleton.GetCustomMessageData<T>(Type, Value);
		}
	}

	public abstract class AnimationCustomMessageData
	{
		/// <summary>
		/// Receives positional pieces; each subclass chooses its own fallback for pieces that are
		/// absent or unreadable.
		/// </summary>
		public abstract void Parse(string[] pieces);
	}

	/// <summary>
	/// Useful for the editor, that field is a specific type.
	/// </summary>
	[System.AttributeUsage(System.AttributeTargets.Property)]
	public class AnimationCustomMessageFieldTypeAttribute : System.Attribute
	{
		public AnimationCustomMessageFieldTypeAttribute(string data)
		{
			FieldType = data;
		}

		public string FieldType { get; }
	}
}
