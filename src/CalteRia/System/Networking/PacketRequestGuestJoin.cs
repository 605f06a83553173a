/*
 * Requests and grants a join slot for an extra local guest. Writing a Join request records its
 * time, so CanRequestJoin stays false for 10 seconds. The host, on reading any request while not
 * full, queues a slot save for the sender with the guest's input and handle. A non-host reading
 * HostAccept adds the local guest and clears the cooldown.
 */
using CalteRia.Data.Asset;
using Syriren.System.Input;
using System;
using System.IO;

namespace CalteRia.System.Networking {
    public class PacketRequestGuestJoin : PacketBase {
        public class RequestJoinInfo {
            public SyrirenInputType Input { get; set; }
            public ulong Handle { get; set; }
            public GuestRequestType Request { get; set; }

            public RequestJoinInfo() { }

            public RequestJoinInfo(SyrirenInputType input, ulong handle, GuestRequestType request) {
                Input = input;
                Request = request;
                Handle = handle;
            }
        }

        public enum GuestRequestType {
            Join = 0,
            HostAccept = 1,
        }

        /// <summary>
        /// Starts at static initialization, so the first request also waits 10 seconds.
        /// </summary>
        public static DateTime LastRequest { get; set; } = DateTime.Now;

        public static bool CanRequestJoin() {
            // Example: a Join written at time t allows the next one from t+10 s.
            return (DateTime.Now - LastRequest).TotalSeconds >= 10;
        }

        public override void Write(BinaryWriter packetWriter, object data) {
            base.Write(packetWriter, data);

            RequestJoinInfo request = (RequestJoinInfo) data;

            if (request.Request == GuestRequestType.Join)
                LastRequest = DateTime.Now; // Reset the last request

            // The layout is request byte, input byte, then the 8-byte handle; Read takes them in
            // the same order.
            packetWriter.Write((byte) request.Request);
            packetWriter.Write((byte) request.Input);
            packetWriter.Write(request.Handle);
        }

        public override bool Read(BinaryReader packetReader) {
            NetworkManager Network = NetworkManagerBase.Singleton;
            RequestJoinInfo request = new RequestJoinInfo();
            request.Request = (GuestRequestType) packetReader.ReadByte();
            request.Input = (SyrirenInputType) packetReader.ReadByte();
            request.Handle = packetReader.ReadUInt64();

            // Only move forward with the request if we aren't full
            if (!Network.IsFull) {
                // As a host, queue a request to save the pending slot and the input for the specific user
                if (Network.IsHost)
                    Network.QueueSlotSave(Network.CurrentSender, request.Input, request.Handle);
                else if (request.Request == GuestRequestType.HostAccept) {
                    Network.AddLocalGuest(request.Input, request.Handle);
                    // Moving the timestamp a day back makes CanRequestJoin true at once, so
                    // another guest can ask right away.
                    LastRequest = LastRequest.AddDays(-1);
                }
            }

            // Returns true even when the request was dropped because the game is full.
            return true;
        }
    }
}
