namespace CalteRia.Networking
{
    /// <summary>The packets of the game built on the engine, numbered after the engine's own.</summary>
    public enum SyrirenPacket
    {
        CutsceneLock = PacketType.Custom
    }
}
