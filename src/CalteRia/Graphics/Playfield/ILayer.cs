/*
 * Playfield layer with a content type, child sublayers, an optional forced tint, 3D and flat
 * render priorities, and a render check.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace CalteRia.Graphics.Playfield
{
	public interface ILayer
	{
		Type ContentType { get; }
		IEnumerable<ISubLayer> SubLayers { get; }
		Color? ForcedTint { get; }
		float GetRenderPriority();
		float GetRenderFlatPriority();
		bool ShouldRender();
	}
}
