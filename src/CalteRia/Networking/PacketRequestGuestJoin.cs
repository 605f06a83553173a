/*
 * Carries a request to add a local guest player, identified by an input type and a handle, between
 * client and host. A client sending Join stamps LastRequest, and CanRequestJoin allows the next
 * one only 10 seconds later. On receipt in a session that is not full, the host queues a slot save
 * for the sender, while a client receiving HostAccept adds the guest locally and moves LastRequest
 * back a day so the cooldown no longer blocks.
 */
using System;
using System.IO;
using CalteRia.Input;

namespace CalteRia.Networking
{
    public class PacketRequestGuestJoin : PacketBase
    {
        /// <summary>
        /// Starts at the time the type is initialised, so CanRequestJoin returns false for the
        /// first 10 seconds.
        /// </summary>
        public static DateTime LastRequest { get; set; } = DateTime.Now;

        public static bool CanRequestJoin()
        {
            // Example: a Join sent 4 seconds ago gives false; 10 or more seconds gives true.
            return (DateTime.Now - LastRequest).TotalSeconds >= 10;
        }

        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);
            var joinInfo = (RequestJoinInfo)data;
            if (joinInfo.Request == GuestRequestType.Join)
            {
                LastRequest = DateTime.Now;
            }
            packetWriter.Write((byte)joinInfo.Request);
            packetWriter.Write((byte)joinInfo.Input);
            // Request, input and handle go out in the order Read expects them.
            packetWriter.Write((ulong)joinInfo.Handle);
        }
        public override bool Read(BinaryReader packetReader)
        {
            NetworkManager network = NetworkManager.Singleton;

            RequestJoinInfo joinInfo = new RequestJoinInfo();    
            joinInfo.Request = (GuestRequestType)packetReader.ReadByte();
            joinInfo.Input = (SyrirenInputType)packetReader.ReadByte();
            joinInfo.Handle = packetReader.ReadUInt64();

            if (!network.IsFull)
            {
                if (network.IsHost)
                {
                    // The host does not check the request type; any request arriving while not
                    // full queues a slot for the sender.
                    network.QueueSlotSave(network.CurrentSender, joinInfo.Input, joinInfo.Handle);
                }
                else if (joinInfo.Request == GuestRequestType.HostAccept)
                {
                    network.AddLocalGuest(joinInfo.Input, joinInfo.Handle);
                    LastRequest = LastRequest.AddDays(-1);
                }
            }

            return true;
        }

        public enum GuestRequestType
        {
            Join,
            HostAccept
        }

        public class RequestJoinInfo
        {
            public SyrirenInputType Input { get; set; }
            public UInt64 Handle { get; set; }
            public GuestRequestType Request { get; set; }

            public RequestJoinInfo() { }
            public RequestJoinInfo(SyrirenInputType input, UInt64 handle, GuestRequestType request)
            {
                Input = input;
                Request = request;
                Handle = handle;
            }
        }
    }
}
