/*
 * Defines an empty context class with no state and only a parameterless constructor.
 */
namespace CalteRia.Scene
{
    public class SceneContext
    {
        public SceneContext()
        {

        }

    }
}
