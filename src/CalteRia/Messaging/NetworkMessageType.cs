/*
 * Network message numbering starts at 32 with RoomExit; Count is 33, equal to Custom.
 */
namespace CalteRia.Messaging
{
    public enum NetworkMessageType
    {
        RoomExit = 32,
        Count = RoomExit + 1,
        Custom = Count,
    }
}
