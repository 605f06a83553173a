/*
 * Describes one playfield tile by its numeric ID and sprite flip, and derives its collision
 * behaviour from lookup tables indexed by that ID. Mask, MaskWithFlip and Modifier read those
 * tables, and CollidableWithTile tests a mask against the tile. GetIntersectionDepth calls the
 * static GetTileIntersectionDepth to get a box-versus-tile push-back. For diagonal tiles it then
 * replaces that depth with the distance to the slope line. TestCollision checks a ray against the
 * tile's edges, choosing the edges by ray direction and fall-through rules. Only TileID and Effect
 * are written to XML.
 */
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using CalteRia.Graphics;
using CalteRia;
using System.Xml.Serialization;
using CalteRia.Physic;
using CalteRia.Helper;

namespace CalteRia.Graphics.Playfield
{
    public class Tile
    {
        /// <summary>
        /// Parameterless constructor that XmlSerializer needs to create tiles before it sets TileID
        /// and Effect.
        /// </summary>
        public Tile()
        {

        }
        public Tile(int id)
        {
            this.TileID = id;
        }
        /// <summary>
        /// A TileID of 0 or less means an empty tile: Mask returns NONE, Modifier returns Pass and
        /// CollidableWithTile returns false.
        /// </summary>
        public int TileID { get; set; }
        /// <summary>
        /// Only the FlipHorizontally bit affects collision, through MaskWithFlip; other flip bits
        /// are ignored there.
        /// </summary>
        public SpriteEffects Effect { get; set; }

        /// <summary>
        /// Excluded from XML, so after deserialization it keeps the int default of 0 until code
        /// sets it.
        /// </summary>
        [XmlIgnore]
        public int TextureID { get; set; }
        /// <summary>
        /// Collsion mask defined for the tile
        /// </summary>
        [XmlIgnore]
        public PlayfieldFlag Mask
        {
            get
            {
                // TileID is one-based: ID 1 reads table entry 0, and IDs outside 1 to the table
                // length fall back to NONE instead of throwing.
                if (TileID <= 0 || TileID > CollisionMaskData.TILE_COLLISION_MASK.Length)
                    return PlayfieldFlag.NONE;

                return CollisionMaskData.TILE_COLLISION_MASK[TileID - 1];
            }
        }

        [XmlIgnore]
        public PlayfieldFlag MaskWithFlip
        {
            get
            {
                PlayfieldFlag result = this.Mask;
                // A horizontal mirror turns a top-left-to-bottom-right slope into a
                // top-right-to-bottom-left one and back, so the two diagonal bits are swapped and
                // all other bits are kept; vertical flip leaves the mask unchanged.
                if ((this.Effect & SpriteEffects.FlipHorizontally) != 0)
                {
                    if (result.HasFlag(PlayfieldFlag.DIAGONAL_TL_BR))
                    {
                        result &= ~PlayfieldFlag.DIAGONAL_TL_BR;
                        result |= PlayfieldFlag.DIAGONAL_TR_BL;
                    }
                    else if (result.HasFlag(PlayfieldFlag.DIAGONAL_TR_BL))
                    {
                        result &= ~PlayfieldFlag.DIAGONAL_TR_BL;
                        result |= PlayfieldFlag.DIAGONAL_TL_BR;
                    }
                }
                return result;
            }
        }

        [XmlIgnore]
        public SpeedModifer Modifier
        {
            get
            {
                // Uses the same one-based lookup as Mask, with Pass as the fallback for empty or
                // unknown IDs.
                if (TileID <= 0 || TileID > CollisionMaskData.TILE_SPEED_MODIFIERS.Length)
                    return SpeedModifer.Pass;

                return CollisionMaskData.TILE_SPEED_MODIFIERS[TileID - 1];
            }
        }

        public object Clone()
        {
            // MemberwiseClone makes a shallow copy, and every stored member of Tile is a value
            // type, so the copy shares no state with the original.
            return MemberwiseClone();
        }

        /// <summary>
        /// Returns is tile has specified directional collisions
        /// </summary>
        /// <param name="mask">Directional collisions</param>
        public bool CollidableWithTile(PlayfieldFlag mask)
        {
            // True when the tile is not empty and shares at least one flag with mask; a single
            // matching bit is enough.
            return TileID > 0 && (Mask & mask) != 0;
        }

        /// <summary>
        /// Returns the depth of intersection between the specified rectangle and the specified tile at a specified point.
        /// </summary>
        /// <param name="posA">X/Y world position of the body</param>
        /// <param name="rectA">Body rect</param>
        /// <param name="tileBound">Bounding rect of the tile to check collision</param>
        /// <param name="offset">Predicted movement offset for body</param>
        /// <param name="intersectPos">Intersection position</param>
        public static Vector2 GetTileIntersectionDepth(Vector2 posA, Rectangle rectA, Rectangle tileBound, Vector2 offset, out Vector2 intersectPos)
        {
            // Each axis is handled only when the offset on that axis is nonzero, and only the
            // body's leading edge is compared with the tile's facing side; overlap on the other
            // axis is not checked here. A zero on an axis means no push-back on that axis.
            intersectPos = Vector2.Zero;
            Vector2 intersectDepth = Vector2.Zero;

            if (offset.X != 0)
            {
                if (offset.X > 0)
                {
                    // Moving right compares the body's right edge with the tile's left side and
                    // gives a negative depth. For example, a body right edge of 20 and a tile Left
                    // of 16 give a depth of -4.
                    float left1 = posA.X + rectA.X + rectA.Width;
                    if (left1 > tileBound.Left)
                    {
                        intersectDepth.X = (tileBound.Left - left1);
                        intersectPos.X = left1;
                    }
                }
                else
                {
                    // Moving left compares the body's left edge with the tile's right side and
                    // gives a positive depth.
                    float right1 = posA.X + rectA.X;
                    if (right1 < tileBound.Right)
                    {
                        intersectDepth.X = (tileBound.Right - right1);
                        intersectPos.X = right1;
                    }
                }

                if (intersectDepth.X != 0)
                {
                    float top1 = posA.Y + rectA.Y;
                    float bot1 = top1 + rectA.Height;

                    // Picks whichever vertical edge of the body is nearer the tile as the contact
                    // Y. For example, a tile spanning Y 0..16 and a body spanning 10..26 give
                    // absTop 6 and absBot 26, so the top edge, 10, is used.
                    float absTop = tileBound.Bottom - top1;
                    float absBot = bot1 - tileBound.Top;
                    if (absTop < absBot)
                    {
                        intersectPos.Y = top1;
                    }
                    else
                    {
                        intersectPos.Y = bot1;
                    }
                }

            }

            // When both offsets are nonzero, this block overwrites the contact point that the
            // horizontal block set.
            if (offset.Y != 0)
            {
                if (offset.Y > 0)
                {
                    float top1 = posA.Y + rectA.Y + rectA.Height;
                    if (top1 > tileBound.Top)
                    {
                        // Moving down gives a negative depth from the body's bottom edge to the
                        // tile top, and moving up gives a positive depth from its top edge to the
                        // tile bottom. The comparisons are strict, so edges that only touch give
                        // zero.
                        intersectDepth.Y = (tileBound.Top - top1);
                        intersectPos.X = posA.X;
                        intersectPos.Y = top1;
                    }
                }
                else
                {
                    float bot1 = posA.Y + rectA.Y;
                    if (bot1 < tileBound.Bottom)
                    {
                        intersectDepth.Y = (tileBound.Bottom - bot1);
                        intersectPos.X = posA.X;
                        intersectPos.Y = bot1;
                    }
                }

                if (intersectDepth.Y != 0)
                {
                    float left1 = posA.X + rectA.X;
                    float right1 = left1 + rectA.Width;

                    // Makes the same nearest-edge choice as above on X: the body's left or right
                    // edge becomes the contact X and replaces posA.X.
                    float absLeft = tileBound.Right - left1;
                    float absRight = right1 - tileBound.Left;
                    if (absLeft < absRight)
                    {
                        intersectPos.X = left1;
                    }
                    else
                    {
                        intersectPos.X = right1;
                    }
                }
            }

            return intersectDepth;
        }

        /// <summary>
        /// Returns the depth of intersection between the specified rectangle and the specified tile.
        /// </summary>
        /// <param name="bodyPosition">X/Y world position of the body</param>
        /// <param name="bodyRect">Body rect</param>
        /// <param name="movementOffset">Predicted movement offset for body</param>
        /// <param name="tileBounds">Bounding rect of the tile to check collision</param>
        /// <param name="info">Optional heightmap info whose diagonal flags replace the tile's own</param>
        public Vector2 GetIntersectionDepth(Vector2 bodyPosition, Rectangle bodyRect, Vector2 movementOffset, Rectangle tileBounds, HeightmapInfo info = null)
        {
            // Starts from the flip-adjusted mask so that mirrored slope tiles resolve against the
            // mirrored diagonal.
            PlayfieldFlag thisMask = MaskWithFlip;

            Vector2 intersectPos = Vector2.Zero;
            Vector2 intersection = GetTileIntersectionDepth(bodyPosition, bodyRect, tileBounds, movementOffset, out intersectPos);

            // When moving horizontally with heightmap info, the tile's diagonal bits are replaced
            // by the diagonal bits of info.Flag and its other bits are kept.
            if (info != null && movementOffset.X != 0)
            {
                PlayfieldFlag hmMask = (PlayfieldFlag.DIAGONAL_TL_BR | PlayfieldFlag.DIAGONAL_TR_BL);

                PlayfieldFlag oldDirectionMask = info.Flag & hmMask;
                PlayfieldFlag newDirectionMask = info.Flag & hmMask;

                thisMask &= ~hmMask; // Clear diagonal flags
                thisMask |= (newDirectionMask & oldDirectionMask); // Add diagonal flags from the heightmap info
            }

            // For slope tiles, the box depth on the moving axis is replaced by the distance from
            // the contact point to the diagonal line; non-slope tiles keep the box depth.
            if (intersection != Vector2.Zero)
            {
                if ((thisMask & PlayfieldFlag.DIAGONAL_TL_BR) != 0)
                {
                    Vector2 dpA = new Vector2(tileBounds.Left, tileBounds.Top);
                    Vector2 dp = new Vector2(tileBounds.Right, tileBounds.Bottom) - dpA;
                    if (movementOffset.X != 0)
                    {
                        // Finds the X of the top-left to bottom-right diagonal at the contact Y.
                        // For example, tile (0,0,16,16) and contact (10,4) give z = 4, so the
                        // depth is -6.
                        float z = (intersectPos.Y - dpA.Y) / dp.Y * dp.X + dpA.X;
                        intersection.X = z - intersectPos.X;
                    }
                    else
                    {
                        // For vertical movement, computes the diagonal's Y at the contact X. With
                        // the same tile, contact X 4 gives a Y of 4, so the depth is 4 minus the
                        // contact Y.
                        float x = (intersectPos.X - dpA.X) / dp.X * dp.Y + dpA.Y;
                        intersection.Y = x - intersectPos.Y;
                    }
                }
                else if ((thisMask & PlayfieldFlag.DIAGONAL_TR_BL) != 0)
                {
                    // The base point is the bottom-left corner and dp.Y is negative, so the line
                    // rises to the right. For example, tile (0,0,16,16) and contact X 4 give a
                    // line Y of 12.
                    Vector2 dpA = new Vector2(tileBounds.Left, tileBounds.Bottom);
                    Vector2 dp = new Vector2(tileBounds.Right, tileBounds.Top) - dpA;
                    if (movementOffset.X != 0)
                    {
                        float z = (intersectPos.Y - dpA.Y) / dp.Y * dp.X + dpA.X;
                        intersection.X = z - intersectPos.X;
                    }
                    else
                    {
                        float x = (intersectPos.X - dpA.X) / dp.X * dp.Y + dpA.Y;
                        intersection.Y = x - intersectPos.Y;
                    }
                }
            }

            return intersection;
        }

        /// <summary>
        /// Tests a raycast against a specific tile to see if it collides with tile
        /// </summary>
        public bool TestCollision(RayCastInfo ray, Vector2 tileCorner, float tileSize, out Vector2 intersection)
        {
            intersection = Vector2.Zero;
            // Fall-through tiles are tested only as floors, because the ceiling and side checks
            // below skip them. When the ray asks to ignore fall-through, such tiles are skipped
            // entirely.
            bool tileFallthru = this.CollidableWithTile(PlayfieldFlag.FALLTHRU);

            if (this.CollidableWithTile(ray.TileMask) && !(ray.IgnoreFallThru && tileFallthru))
            {
                // Raycast is in a direction where it may hit, do ray test and see
                Vector2 rayDir = ray.End - ray.Start;
                // A downward ray with Floor testing is checked against the tile's top edge, which
                // assumes Y grows downward. Tests run in the order floor, ceiling, side, and the
                // first hit is returned.
                if (rayDir.Y > 0 && (ray.TestMask & DirectionTests.Floor) != 0)
                {
                    Vector2 hitP = Vector2.Zero;
                    if (SyrirenMath.Intersects(ray.Start, ray.End, tileCorner, tileCorner + new Vector2(tileSize, 0), out hitP))
                    {
                        intersection = hitP;
                        return true;
                    }
                }
                if (!tileFallthru)
                {
                    // An upward ray with Ceiling testing is checked against the tile's bottom
                    // edge.
                    if (rayDir.Y < 0 && (ray.TestMask & DirectionTests.Ceiling) != 0)
                    {
                        Vector2 hitP = Vector2.Zero;
                        if (SyrirenMath.Intersects(ray.Start, ray.End, tileCorner + new Vector2(0, tileSize), tileCorner + new Vector2(tileSize, tileSize), out hitP))
                        {
                            intersection = hitP;
                            return true;
                        }
                    }
                    // A ray moving right meets the tile's left edge and one moving left meets its
                    // right edge; a purely vertical ray tests neither.
                    if (rayDir.X > 0 && (ray.TestMask & DirectionTests.Left) != 0)
                    {
                        Vector2 hitP = Vector2.Zero;
                        if (SyrirenMath.Intersects(ray.Start, ray.End, tileCorner + new Vector2(0, 0), tileCorner + new Vector2(0, tileSize), out hitP))
                        {
                            intersection = hitP;
                            return true;
                        }
                    }
                    else if (rayDir.X < 0 && (ray.TestMask & DirectionTests.Right) != 0)
                    {
                        Vector2 hitP = Vector2.Zero;
                        if (SyrirenMath.Intersects(ray.Start, ray.End, tileCorner + new Vector2(tileSize, 0), tileCorner + new Vector2(tileSize, tileSize), out hitP))
                        {
                            intersection = hitP;
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }


}
