/*
 * On each Reset, after the base Reset has put the object back at its initial position, converts
 * the zone, offset by the object's screen position, into rows and columns of the active scene's
 * collision layer and writes the tile type's number into every tile it covers.
 */
using Microsoft.Xna.Framework;
using CalteRia.Attributes;
using CalteRia.Graphics.Playfield;
using CalteRia.Physic;
using CalteRia.Scene;

namespace CalteRia.GameObject
{
    /// <summary>Fills its zone of the playfield's collision layer with a tile type when the scene starts.</summary>
    [SyrirenSerializable]
    public class AddTileObject : GameObject2d
    {
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public Rectangle Zone { get; set; } = new Rectangle(0, 0, 16, 16);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        public TileIds TileType { get; set; } = TileIds.SolidBox;

        public override void Reset()
        {
            base.Reset();
            TileLayer layer = Scene2d.Active?.Playfield?.CollisionLayer;
            // Without an active scene and a collision tile map nothing is written, and a scale of
            // zero or less would make the divisions below meaningless or throw.
            if (layer?.TileMap == null || layer.TileScale <= 0)
                return;
            int left = (int)(Position2D.X + Zone.X) / layer.TileScale, top = (int)(Position2D.Y + Zone.Y) / layer.TileScale;
            // Right and Bottom lie one past the zone, so 1 is taken off: a 16-wide zone at X 32
            // with scale 16 gives columns 32/16 = 2 to 47/16 = 2, one column.
            int right = (int)(Position2D.X + Zone.Right - 1) / layer.TileScale, bottom = (int)(Position2D.Y + Zone.Bottom - 1) / layer.TileScale;
            // Rows start at 0 or more and stop at the map's end; each row's own length bounds the
            // columns.
            for (int y = System.Math.Max(0, top); y <= bottom && y < layer.TileMap.Length; y++)
            {
                for (int x = System.Math.Max(0, left); x <= right && x < layer.TileMap[y].Length; x++)
                    layer.TileMap[y][x].TileID = (ushort)TileType;
            }
        }
    }
}
