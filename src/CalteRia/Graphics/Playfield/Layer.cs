/*
 * Provides the base for playfield layers: a hidden flag, a description that also serves as its
 * name, and empty virtual hooks for the init, tick, reset and render passes that subclasses
 * override. The nested reader and writer store the description and hidden flag in binary content.
 */
using Microsoft.Xna.Framework;
using CalteRia.BinaryContent;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace CalteRia.Graphics.Playfield
{
	public abstract class Layer : ILayer
	{
		public class LayerReadWriter : BinaryReadWriter
		{
			public override void Read(BinaryReader reader, ref object obj)
			{
				Layer layer = (Layer)obj;
				layer.Description = reader.ReadString();
				layer.Hidden = reader.ReadBoolean();
			}

			public override void Write(BinaryWriter writer, object obj, bool writeType)
			{
				// The base write runs first, then the description and hidden flag in the order
				// Read reads them back.
				base.Write(writer, obj, writeType);
				Layer layer = (Layer)obj;
				writer.Write(layer.Description);
				writer.Write(layer.Hidden);
			}
		}

		[Browsable(false)]
		public bool Hidden { get; set; }

		[XmlIgnore]
		[Browsable(false)]
		public bool ForceHidden { get; set; }

		[XmlIgnore]
		[Browsable(false)]
		public string Name => Description;

		[XmlIgnore]
		[Browsable(false)]
		public Color? ForcedTint { get; set; }

		public bool CanRenderFlat => false;

		[Browsable(false)]
		public abstract Type ContentType { get; }

		[Browsable(false)]
		public abstract IEnumerable<ISubLayer> SubLayers { get; }

		[Category("General")]
		public string Description { get; set; } = "";

		public Layer()
		{
		}

		public Layer(Layer referenceLayer)
		{
		}

		public virtual void Init()
		{
		}

		public virtual void Load()
		{
		}

		public virtual void Tick(float deltaTime)
		{
		}

		public virtual void TickFreezeFrame(float deltaTime)
		{
		}

		public virtual void PostTick(float deltaTime)
		{
		}

		public virtual void Uninit()
		{
		}

		public virtual void Reset()
		{
			// A forced hide lasts only until the next reset, while Hidden persists.
			ForceHidden = false;
		}

		public virtual bool ShouldRender()
		{
			// Renders only when neither the saved nor the forced hide is set.
			return !Hidden && !ForceHidden;
		}

		public virtual float GetRenderPriority()
		{
			return 1f;
		}

		public virtual float GetRenderFlatPriority()
		{
			return 1f;
		}

		public virtual void RenderMinimap(Rectangle zone, float ratio)
		{
		}

		public virtual void Render()
		{
		}

		public virtual void RenderFlat()
		{
		}

		public virtual void RenderShadow()
		{
		}

		public virtual void RenderOverlay()
		{
		}

		public virtual void RenderDebug()
		{
		}

		public virtual void RenderDebugMultiplayer()
		{
		}

		public virtual void RenderEditor()
		{
		}
	}
}
