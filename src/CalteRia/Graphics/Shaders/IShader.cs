using Microsoft.Xna.Framework.Graphics;

namespace CalteRia.Graphics.Shaders
{
	/// <summary>
	/// Shader contains basic shader information, to allow relaying fairly
	/// universal data to objects unaware of the shader it's actively using.
	/// This allows any shader to contain it, allowing the flexibility they
	/// have while still having generic setting parameters.
	/// </summary>
	/// <remarks>
	/// This interface has the intent to promote being a generic container,
	/// so that users do not have to cast it. "Effect" is the closest
	/// they'll need to get to cast for modifying its true representation,
	/// and only in very specific scenarios.
	/// </remarks>
	public interface IShader
	{
		Effect Effect { get; }

		void Load();

		/// <summary>
		/// CreateData builds the matching data object. Pass it back to ApplyData on the same
		/// shader, because another shader may expect a different data type.
		/// </summary>
		IShaderData CreateData();
		void ApplyData(Renderer renderer, IShaderData data);
	}
}
