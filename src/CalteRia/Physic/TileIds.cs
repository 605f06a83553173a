/*
 * Tile id values are sparse; numbers such as 1 or 3 have no named member.
 */
namespace CalteRia.Physic
{
    public enum TileIds
    {
        Empty = 0,
        SolidBox = 2,
        SolidWall = 5,
        Fallthrough = 9,
        Quicksand = 10,
        ConveyorLeft = 11,
        ConveyorRight = 12
    }
}
