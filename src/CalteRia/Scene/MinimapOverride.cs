/*
 * Pairs a minimap string with the string that overrides it, as a value.
 */
namespace CalteRia.Scene
{
    public struct MinimapOverride
    {
        public string Minimap;
        public string Override;

        public MinimapOverride(string minimap, string overrider)
        {
            Minimap = minimap;
            Override = overrider;
        }
    }
}
