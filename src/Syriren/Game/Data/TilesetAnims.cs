/*
 * Lists tileset animations; Count comes last, so its value, one, equals the entries above it.
 */
using CalteRia.Scene;

namespace Syriren.Game.Data {
    public enum TilesetAnims {
        Tileset05,

        Count
    }
}
