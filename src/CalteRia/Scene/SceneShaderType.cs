using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CalteRia.Scene {
    /// <summary>
    ///     Currently supported types of shaders.
    /// </summary>
    public enum SceneShaderType {
        /// <summary>
        /// Each value names one shader type a scene can use.
        /// </summary>
        Slowmo,
        Ghost
    }
}
