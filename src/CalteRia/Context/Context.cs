/*
 * A base class for game contexts: every lifecycle, input, render and network hook is virtual, and
 * most do nothing until a subclass overrides them. Render fills the screen with ClearColor unless
 * its alpha is zero. Each instance gets a network channel ID named after its concrete type.
 * Context messages are written as an int code followed by any payload, and ReadContextMessage
 * reads that code back into CurrentMessage first.
 */
using System;
using System.ComponentModel;
using System.IO;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using CalteRia.Controller;
using CalteRia.Graphics;
using CalteRia.Input;
using CalteRia.Messaging;
using CalteRia.Networking;
using Syriren.Game;

namespace CalteRia.Context
{
	public class Context : IDisposable
	{
		public static Type DefaultValidationLogType { get; set; } = typeof(DebugContextValidateLog);

		protected enum ContextMessage
		{
			Custom = 0,
			// Declare enums per context as (int)ContextMessage.Custom + X
		}

		private NetworkChannelID _channelID = new NetworkChannelID();

		protected ContextMessage CurrentMessage { get; private set; }

		public Context()
		{
			// Uses the runtime subclass name rather than "Context", so each derived context type
			// gets its own channel ID.
			_channelID.ID = GetType().Name;
		}

		~Context()
		{
			// Passes false so that overrides of Dispose(bool) can skip managed cleanup on the
			// finalizer thread.
			Dispose(false);
		}

		public virtual void Init()
		{
		}
		public virtual void PreloadedInit()
		{
		}

		public virtual void Dispose()
		{
			Dispose(true);
			// Stops the finalizer from running Dispose(false) again after an explicit Dispose.
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool dispose)
		{
		}

		public virtual void Load()
		{

		}

		public virtual void Reset()
		{

		}

		public virtual void ContextFadeIn()
		{

		}

		public virtual void Tick(float deltaTime)
		{
		}

		public virtual void Uninit()
		{
			NetworkManagerBase.Singleton.SetChannel(255);
		}

		public virtual void ProcessMessage(SyrirenObject sender, int messageType, MessageExtraInfo param)
		{
		}

		public virtual void Render()
		{
			var r = Renderer.Singleton;

			// A context that overrides ClearColor with alpha 0 draws no fill at all. The default
			// Black is opaque, so the base class always fills.
			if (ClearColor.A > 0)
			{
				r.DrawBox(new Rectangle(0, 0, (int)r.ScreenSize.X, (int)r.ScreenSize.Y), ClearColor, 0f);
			}
		}

		public virtual void RegainFocus()
		{
		}

		public virtual void LoseFocus()
		{
		}

		public virtual Color ClearColor => Color.Black;
		public virtual bool SustainCurrentLoopingSounds => false;
		public virtual bool HasCustomRenderPass => false;
		public virtual bool IsReadyToGameSync => true;

		[Browsable(false), System.Xml.Serialization.XmlIgnore]
		public virtual byte NetworkChannel
		{
			get
			{
				return _channelID.GetChannel();
			}
		}

		public virtual void ValidateSetup(ContextValidator validator)
		{
		}

		public virtual void RenderOverDrapes()
		{
		}

		public virtual void WriteNetworkGameSync(BinaryWriter packetWriter)
		{
		}

		public virtual bool ReadNetworkGameSync(BinaryReader packetReader)
		{
			return true;
		}

		protected BinaryWriter CreateContextMessage(ContextMessage message)
		{
			// The caller owns the returned writer and its MemoryStream. The message code goes
			// first so that ReadContextMessage finds it at the same offset.
			var packetWriter = new BinaryWriter(new MemoryStream());
			packetWriter.Write((int)message);
			return packetWriter;
		}

		public virtual bool ReadContextMessage(BinaryReader packetReader)
		{
			// This runs before any subclass reads its payload, which matches the layout written by
			// CreateContextMessage.
			CurrentMessage = (ContextMessage)packetReader.ReadInt32();
			return true;
		}

		public virtual void Pause(MenuController controller)
		{
		}
		public virtual void AddCrossSaveError(SyrirenNetworkErrorMessage message)
		{
		}
	}
}
