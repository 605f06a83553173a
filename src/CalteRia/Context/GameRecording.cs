/*
 * Records input frames together with the starting state of the active scene, and restores that
 * state for playback. The constructor captures a random seed, the current context path, the local
 * host player's save, and each scene object's Id, position, active flag and player number.
 * AddFrame appends input frames and merges a frame into the previous one when the input is
 * identical. Playback calls ApplyStartingProperties to reseed the random generator and restore the
 * objects, then reads input with FrameAt. Save and Load write and read the whole instance through
 * a binary formatter that carries Vector3 by its fields.
 */
using CalteRia.Player;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CalteRia.Input;
using CalteRia.Save;
using CalteRia.Scene;
using CalteRia.Helper;
using CalteRia.Graphics.Playfield;
using NLog;

namespace CalteRia.Context
{
	[Serializable()]
	public class GameRecording
	{
		[Serializable()]
		public class InputFrame
		{
			public KeyboardRecorder Keyboard = new KeyboardRecorder();
			public GamePadRecorder GamePad = new GamePadRecorder();
			public float Time;
			public float Duration;

			/// <summary>
			/// Two frames count as the same when their pressed keys match in the same order and
			/// every gamepad stick, trigger, button and d-pad state is equal. Time and Duration are
			/// not compared, which is what lets AddFrame merge frames.
			/// </summary>
			public bool IsSame(InputFrame frame)
			{
				if (Keyboard.GetPressedKeys().SequenceEqual(frame.Keyboard.GetPressedKeys()) == false)
					return false;
				return GamePad.ThumbSticks == frame.GamePad.ThumbSticks && GamePad.Triggers == frame.GamePad.Triggers
					&& GamePad.Buttons == frame.GamePad.Buttons && GamePad.DPad == frame.GamePad.DPad;
			}
		}

		[Serializable()]
		private class GameObjectStartInfo
		{
			public Guid Id;
			public Vector3 Position;
			public bool Active;
			/// <summary>
			/// Holds the player number read from a Player object, or 255 for any other object.
			/// ApplyStartingProperties uses it to find a player whose Id no longer resolves.
			/// </summary>
			public byte PlayerID;
			public GameObject2d Object
			{
				get
				{
					return Scene2d.Active.Registry.Resolve(Id);
				}
			}
		};

		private static NLog.Logger log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Cached sum of all frame durations. A negative value means the sum must be recomputed,
		/// and AddFrame sets it back to -1 after every change.
		/// </summary>
		private float mDuration = -1;
		private List<InputFrame> mFrames = new List<InputFrame>();
		private List<GameObjectStartInfo> mStartingInfos = new List<GameObjectStartInfo>();
		
		public bool UseCompression { get; set; }
		public string LevelPath { get; private set; }
		public int RandomSeed { get; private set; }
		public SaveBase SaveGame { get; private set; }

		public GameRecording()
		{
			UseCompression = true;
			mStartingInfos = new List<GameObjectStartInfo>();
			// The seed comes from the hash of a fresh GUID, so each recording carries its own
			// value, which ApplyStartingProperties later hands to the random generator.
			RandomSeed	= GuidHelper.NewGuid().GetHashCode();
			LevelPath	= ContextManager.Singleton.CurrentContextPath;
			SaveGame	= PlayerManager.Singleton.LocalHostPlayer.Save;
			foreach (GameObject2d ob in Scene2d.Active.GetGameObjectsOfType<GameObject2d>())
			{
				GameObjectStartInfo info	= new GameObjectStartInfo();
				info.Id						= ob.Id;
				info.Active					= ob.Active;
				info.Position				= ob.Position;
				if (ob.GetType().Name == "Player")
				{
					// Objects whose type is named Player must expose a PlayerID property that
					// holds a byte, because the boxed value is unboxed straight to byte.
					info.PlayerID = (byte)ob.GetType().GetProperty("PlayerID").GetValue(ob, null);
				}
				else
				{
					info.PlayerID = 255;
				}
				mStartingInfos.Add(info);
			}
		}

		public float Duration
		{
			get
			{
				if (mDuration < 0)
				{
					mDuration = 0;
					foreach (InputFrame f in mFrames)
						mDuration += f.Duration;
				}
				return mDuration;
			}
		}

		public int FrameCount
		{
			get
			{
				return mFrames.Count;
			}
		}

		public void AddFrame(InputFrame newFrame)
		{
			InputFrame lastFrame = mFrames.LastOrDefault();

			// With compression, a frame identical to the last one only lengthens it. For example,
			// two identical frames of 0.016s become one frame of 0.032s that keeps the first
			// frame's Time.
			if (lastFrame == null || UseCompression == false)
			{
				mFrames.Add(newFrame);
			}
			else if (UseCompression)
			{
				if (lastFrame.IsSame(newFrame))
				{
					lastFrame.Duration += newFrame.Duration;
				}
				else
				{
					mFrames.Add(newFrame);
				}
			}
			mDuration = -1;
		}

		public InputFrame FrameAt(float time)
		{
			// Takes frames while their Time is not past the requested time and returns the last of
			// them, so frames must be stored in ascending Time order. A time before the first
			// frame gives null. With frames at 0, 0.5 and 1.0, a time of 0.7 returns the frame at
			// 0.5.
			InputFrame frame = mFrames.TakeWhile(f => time >= f.Time).LastOrDefault();
			return frame;
		}

		public InputFrame FrameAt(int idx)
		{
			if (idx < mFrames.Count)
				return mFrames[idx];
			return null;
		}

		public void ApplyStartingProperties()
		{
			// Restores the random generator to the recorded seed before any object is touched.
			SyrirenMath.Randomize(RandomSeed);
			foreach (GameObjectStartInfo info in mStartingInfos)
			{
				GameObject2d ob = info.Object;
				// If the Id no longer resolves but the object was a player, this falls back to the
				// scene's Player object with the same player number. Other unresolved objects are
				// skipped.
				if (ob == null && info.PlayerID != 255)
				{
					ob = Scene2d.Active.GameObject2dList.Select(x => x.GameObject).Where(x => x != null && x.GetType().Name == "Player" && (byte)x.GetType().GetProperty("PlayerID").GetValue(x, null) == info.PlayerID).FirstOrDefault();
				}

				if (ob != null)
				{
					ob.Active = info.Active;
					ob.Position = info.Position;
				}
			}
		}

		public void Save(string path)
		{
			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);

			// The name holds the current time, the frame count and the total duration, for example
			// "... - 120 Frames - Duration 2.000s.rec".
			string file = string.Format("{0:HH-mm-ss} - {1} Frames - Duration {2:F3}s.rec", DateTime.Now, mFrames.Count, Duration);
			string filePath = Path.Combine(path, file);
			using (Stream stream = File.Open(filePath, FileMode.OpenOrCreate))
			{
				IFormatter formatter = NewFormatter();
				formatter.Serialize(stream, this);
			}
		}

		public static GameRecording Load(string path)
		{
			using (Stream stream = File.Open(path, FileMode.Open))
			{
				IFormatter formatter = NewFormatter();
				// Because of the as cast, a stream holding some other type yields null instead of
				// an exception.
				return formatter.Deserialize(stream) as GameRecording;
			}
		}

		/// <summary>A binary formatter that writes MonoGame's Vector3 (not marked serializable, as XNA's was) by its fields.</summary>
		private static IFormatter NewFormatter()
		{
			var selector = new SurrogateSelector();
			selector.AddSurrogate(typeof(Vector3), new StreamingContext(StreamingContextStates.All), new FieldsSurrogate());
			return new BinaryFormatter { SurrogateSelector = selector };
		}

		/// <summary>
		/// Writes every public field of the value by name. SetObjectData writes them back into the
		/// object it receives and returns that object, which becomes the deserialized value.
		/// </summary>
		private class FieldsSurrogate : ISerializationSurrogate
		{
			public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
			{
				foreach (var field in obj.GetType().GetFields())
					info.AddValue(field.Name, field.GetValue(obj));
			}

			public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
			{
				foreach (var field in obj.GetType().GetFields())
					field.SetValue(obj, info.GetValue(field.Name, field.FieldType));
				return obj;
			}
		}
	}
}
