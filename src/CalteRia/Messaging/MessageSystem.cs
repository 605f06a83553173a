/*
 * Routes messages by type to linked receivers, held in one map guarded by a single lock.
 * SendMessage either delivers at once to a snapshot of the receivers or queues the message for
 * Tick, which re-sends it through SendMessage or SendMessageTo. A network copy, when asked for,
 * goes into a second queue that only SendQueuedNetworkMessages drains into packets. Each delivery
 * passes through Deliver, where the receiver may decline the message before it is processed.
 */
using System;
using System.Collections.Generic;

namespace CalteRia.Messaging
{
    /// <summary>
    /// The engine's message bus. An object links itself to the message types it wants; a message
    /// sent to all reaches every object linked to its type, a message sent to one object reaches
    /// that object alone. A message that is not immediate waits for the next Tick, so other
    /// threads (audio callbacks) can send safely.
    /// </summary>
    public class MessageSystem
    {
        /// <summary>
        /// A message held until Tick; a null Recipient means it goes to every receiver linked to
        /// its type.
        /// </summary>
        struct QueuedMessage
        {
            public SyrirenObject Sender;
            public SyrirenObject Recipient;
            public int MessageType;
            public MessageExtraInfo Param;
        }

        static MessageSystem _singleton;

        readonly object _lock = new object();
        /// <summary>
        /// Message type to its receivers; Link keeps each receiver at most once per type, so a
        /// repeated Link does not double delivery.
        /// </summary>
        readonly Dictionary<int, List<SyrirenObject>> _links = new Dictionary<int, List<SyrirenObject>>();
        readonly Queue<QueuedMessage> _queued = new Queue<QueuedMessage>();
        /// <summary>
        /// Packet infos waiting for SendQueuedNetworkMessages, each paired with its reliable flag.
        /// </summary>
        readonly Queue<KeyValuePair<Networking.PacketMessageInfo, bool>> _network = new Queue<KeyValuePair<Networking.PacketMessageInfo, bool>>();

        public static MessageSystem Singleton
        {
            get
            {
                if (_singleton == null)
                {
                    _singleton = new MessageSystem();
                }
                return _singleton;
            }
        }

        public void Link(int messageType, SyrirenObject receiver)
        {
            lock (_lock)
            {
                if (!_links.TryGetValue(messageType, out List<SyrirenObject> receivers))
                {
                    receivers = new List<SyrirenObject>();
                    _links[messageType] = receivers;
                }
                if (!receivers.Contains(receiver))
                {
                    receivers.Add(receiver);
                }
            }
        }

        public void Unlink(int messageType, SyrirenObject receiver)
        {
            lock (_lock)
            {
                if (_links.TryGetValue(messageType, out List<SyrirenObject> receivers))
                {
                    receivers.Remove(receiver);
                }
            }
        }

        public void UnlinkAll(SyrirenObject receiver)
        {
            lock (_lock)
            {
                foreach (List<SyrirenObject> receivers in _links.Values)
                {
                    receivers.Remove(receiver);
                }
            }
        }

        /// <summary>Sends to every object linked to the message type.</summary>
        public void SendMessage(SyrirenObject sender, int messageType, MessageExtraInfo param = null, bool sendOverNetwork = false, bool reliable = false, bool immediate = true)
        {
            // The network copy is queued before local handling, whether the local send is
            // immediate or deferred.
            if (sendOverNetwork)
                EnqueueNetwork(sender, null, messageType, param, reliable);
            if (!immediate)
            {
                // Tick later calls SendMessage with its defaults (immediate, no network), so the
                // message is neither queued again nor sent over the network a second time.
                Enqueue(sender, null, messageType, param);
                return;
            }

            SyrirenObject[] receivers;
            lock (_lock)
            {
                // With no receiver linked, nothing happens locally; any network copy is already
                // queued.
                if (!_links.TryGetValue(messageType, out List<SyrirenObject> linked))
                    return;
                // Delivering from a copy lets receivers Link or Unlink while handling the message,
                // and keeps the lock released during ProcessMessage.
                receivers = linked.ToArray();
            }

            foreach (SyrirenObject receiver in receivers)
            {
                Deliver(sender, receiver, messageType, param);
            }
        }

        /// <summary>Sends to one object, whether or not it is linked to the message type.</summary>
        public void SendMessageTo(SyrirenObject sender, SyrirenObject recipient, int messageType, MessageExtraInfo param = null, bool sendOverNetwork = false, bool reliable = false)
        {
            if (sendOverNetwork)
                EnqueueNetwork(sender, recipient, messageType, param, reliable);
            // A null recipient leaves only the network copy, if one was asked for.
            if (recipient != null)
            {
                Deliver(sender, recipient, messageType, param);
            }
        }

        /// <summary>Delivers the messages that were sent as not immediate, in the order they were sent.</summary>
        public void Tick()
        {
            while (true)
            {
                QueuedMessage message;
                // Each message is dequeued under the lock but delivered outside it. A receiver
                // that queues a new deferred message while handling one gets it delivered before
                // this Tick returns.
                lock (_lock)
                {
                    if (_queued.Count == 0)
                        return;
                    message = _queued.Dequeue();
                }

                if (message.Recipient != null)
                    SendMessageTo(message.Sender, message.Recipient, message.MessageType, message.Param);
                else
                    SendMessage(message.Sender, message.MessageType, message.Param);
            }
        }

        /// <summary>Keeps a message for the other players; it goes out with SendQueuedNetworkMessages.</summary>
        void EnqueueNetwork(SyrirenObject sender, SyrirenObject recipient, int messageType, MessageExtraInfo param, bool reliable)
        {
            // Without remote players the network copy is dropped rather than kept.
            if (Networking.NetworkManagerBase.Singleton == null || !Networking.NetworkManagerBase.Singleton.HasRemotePlayers)
                return;
            // A sender or recipient that is not a GameObject2d, or extra info that is not network
            // extra info, becomes null in the packet info.
            var info = new Networking.PacketMessageInfo(sender as GameObject2d, recipient as GameObject2d, messageType, param as NetworkMessageExtraInfo);
            lock (_lock)
                _network.Enqueue(new KeyValuePair<Networking.PacketMessageInfo, bool>(info, reliable));
        }

        /// <summary>Writes the messages kept for the other players into message packets.</summary>
        public void SendQueuedNetworkMessages()
        {
            while (true)
            {
                KeyValuePair<Networking.PacketMessageInfo, bool> message;
                lock (_lock)
                {
                    if (_network.Count == 0)
                        return;
                    message = _network.Dequeue();
                }
                // message.Value is the reliable flag given to SendMessage or SendMessageTo.
                Networking.NetworkManagerBase.Singleton.PacketMan.Write(Networking.PacketType.Message, message.Key, message.Value);
            }
        }

        void Enqueue(SyrirenObject sender, SyrirenObject recipient, int messageType, MessageExtraInfo param)
        {
            lock (_lock)
            {
                _queued.Enqueue(new QueuedMessage { Sender = sender, Recipient = recipient, MessageType = messageType, Param = param });
            }
        }

        static void Deliver(SyrirenObject sender, SyrirenObject receiver, int messageType, MessageExtraInfo param)
        {
            // The receiver can refuse a message here; ProcessMessage runs only when
            // ShouldProcessMessage returns true.
            if (receiver.ShouldProcessMessage(sender, messageType, param))
            {
                receiver.ProcessMessage(sender, messageType, param);
            }
        }
    }
}
