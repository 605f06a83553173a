/*
 * Pairs a channel name with its byte channel number; ToString prints the number in brackets before
 * the name, e.g. "[3] Name".
 */
namespace CalteRia.Networking
{
    public class NetworkChannelInfo
    {
        public string Name { get; set; } = "";
        public byte Channel { get; set; }

        public override string ToString()
        {
            return $"[{Channel}] {Name}";
        }
    }
}
