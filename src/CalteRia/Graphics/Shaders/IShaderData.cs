using Microsoft.Xna.Framework;

namespace CalteRia.Graphics.Shaders
{
	/// <summary>
	/// IShaderData contains generic data to implement interop between
	/// an object and its current shader.
	///
	/// Since this is interface, it's not recommended to have methods
	/// for partial assignments. Instead, use structs and provide
	/// methods that just execute simple assignments.
	/// </summary>
	public interface IShaderData
	{
		/// <summary>
		/// Pertains to the matrix used in rendering.
		/// </summary>
		Matrix WorldViewProjection { get; set; }

		/// <summary>
		/// A plain Color that each shader applies in its own way.
		/// </summary>
		Color DiffuseColor { get; set; }

		/// <summary>
		/// Provides a generic form of timekeeping for a shader's data.
		/// </summary>
		float Timer { get; set; }
	}
}
