/*
 * Nested render unit with its own sublayers, 3D, flat and shadow render calls, and priorities.
 */
using System.Collections.Generic;

namespace CalteRia.Graphics.Playfield
{
	public interface ISubLayer
	{
		IEnumerable<ISubLayer> SubLayers { get; }
		
		bool CanRenderFlat { get; }
		
		float GetRenderPriority();
		float GetRenderFlatPriority();
		
		void Render();
		void RenderFlat();
		void RenderShadow();
	}
}
