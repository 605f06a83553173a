/*
 * Checks four parts of the scene object model: the id registry, message delivery, property listing
 * by scope, and reset with child links. Listener is a GameObject2d that subscribes to
 * LanguageChange and records each message it processes with its sender. The tests read that record
 * to check what arrived, in what order and from whom. The message test goes through the shared
 * MessageSystem singleton. It brackets its work with Init and Uninit, so the listener stops
 * receiving once the test ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalteRia.Attributes;
using CalteRia.Messaging;
using CalteRia.Scene;
using Xunit;
using Assert = Xunit.Assert;

namespace CalteRia.Tests
{
    public class ObjectModelTests
    {
        /// <summary>
        /// Minimal game object that also listens for LanguageChange and keeps a log of every
        /// message it handles.
        /// </summary>
        class Listener : GameObject2d
        {
            /// <summary>
            /// Entries are appended in delivery order, and Sender may be null when a message is
            /// sent without one.
            /// </summary>
            public readonly List<(int Type, SyrirenObject Sender)> Received = new List<(int, SyrirenObject)>();

            /// <summary>
            /// Marked with Template scope, so the test expects it under Template and not under
            /// Instance.
            /// </summary>
            [GameObjectAttributes(GameObjectAttributes.PropertyScope.Template)]
            public int Speed { get; set; } = 3;

            protected override void AddMessageLinks()
            {
                // The base links come first so inherited subscriptions are kept. Cheat is never
                // linked, so a Cheat broadcast does not reach this object.
                base.AddMessageLinks();
                LinkMessage((int)MessageType.LanguageChange);
            }

            public override void ProcessMessage(SyrirenObject sender, int messageType, MessageExtraInfo param)
            {
                Received.Add((messageType, sender));
            }
        }

        [Fact]
        public void Registry_FindsObjectsById_AndForgetsOnlyTheOneRegistered()
        {
            var registry = new GameObjectRegistry();
            var first = new Listener();
            // Both objects share one id, so the registry holds two entries under the same key.
            var second = new Listener { Id = first.Id };
            registry.Register(first);
            Assert.Same(first, registry.Resolve(first.Id));

            registry.Register(second);
            // The test expects Unregister to remove only the entry for this object instance, which
            // leaves second resolvable under the shared id.
            registry.Unregister(first);
            Assert.Same(second, registry.Resolve(first.Id));

            registry.ClearAll();
            Assert.Null(registry.Resolve(first.Id));
        }

        [Fact]
        public void Messages_ReachLinkedObjects_AndQueuedOnesArriveInOrderOnTick()
        {
            var listener = new Listener();
            var other = new Listener();
            listener.Init();
            try
            {
                // Immediate broadcasts: LanguageChange is linked and arrives at once, while Cheat
                // is not linked and is dropped, so the log holds one entry.
                MessageSystem.Singleton.SendMessage(other, (int)MessageType.LanguageChange);
                MessageSystem.Singleton.SendMessage(other, (int)MessageType.Cheat);
                Assert.Equal(new[] { (int)MessageType.LanguageChange }, listener.Received.Select(r => r.Type));
                Assert.Same(other, listener.Received[0].Sender);

                // A direct send reaches the listener even though Cheat is not linked, which brings
                // the log to 2 entries.
                MessageSystem.Singleton.SendMessageTo(other, listener, (int)MessageType.Cheat);
                // Sends with immediate false are queued and the log stays at 2 until Tick delivers
                // them. They then arrive in send order: index 2 has a null sender and index 3 is
                // from other.
                MessageSystem.Singleton.SendMessage(null, (int)MessageType.LanguageChange, null, immediate: false);
                MessageSystem.Singleton.SendMessage(other, (int)MessageType.LanguageChange, null, immediate: false);
                Assert.Equal(2, listener.Received.Count);
                MessageSystem.Singleton.Tick();
                Assert.Equal(4, listener.Received.Count);
                Assert.Null(listener.Received[2].Sender);
                Assert.Same(other, listener.Received[3].Sender);
            }
            finally
            {
                // Runs in finally so the listener is unlinked from the singleton even if an
                // assertion fails.
                listener.Uninit();
            }
            // After Uninit a linked broadcast no longer arrives, so the count stays at 4.
            MessageSystem.Singleton.SendMessage(other, (int)MessageType.LanguageChange);
            Assert.Equal(4, listener.Received.Count);
        }

        [Fact]
        public void Properties_AreListedByScope_AndInitPropertiesCopiesThem()
        {
            var source = new Listener { Name = "Torch", Speed = 7 };
            // Instance scope lists Name but not Speed, because Speed carries the Template scope.
            var names = source.GetProperties(GameObjectAttributes.PropertyScope.Instance, true).Select(p => p.Name).ToList();
            Assert.Contains("Name", names);
            Assert.DoesNotContain("Speed", names);
            Assert.Contains("Speed", source.GetProperties(GameObjectAttributes.PropertyScope.Template, true).Select(p => p.Name));

            var copy = new Listener();
            // All scope includes both Name and Speed, so InitProperties copies "Torch" and 7 onto
            // the fresh object.
            copy.InitProperties(source.GetProperties(GameObjectAttributes.PropertyScope.All, true));
            Assert.Equal("Torch", copy.Name);
            Assert.Equal(7, copy.Speed);
        }

        [Fact]
        public void ResetPutsTheObjectBackWhereItStarted_AndLinksFollowTheirTarget()
        {
            var leader = new GameObject2d { Position = new Microsoft.Xna.Framework.Vector3(10, 0, 0) };
            // The position (1,2,3) and StartActive false are set before Init, and the test expects
            // Reset to return to both.
            var follower = new GameObject2d { Position = new Microsoft.Xna.Framework.Vector3(1, 2, 3), StartActive = false };
            leader.Init();
            follower.Init();
            follower.Position = new Microsoft.Xna.Framework.Vector3(50, 50, 0);
            // After Reset the move to (50,50,0) is undone and Active follows StartActive.
            follower.Reset();
            Assert.Equal(new Microsoft.Xna.Framework.Vector3(1, 2, 3), follower.Position);
            Assert.False(follower.Active);

            follower.Link = leader;
            follower.LinkAttachmentOffset = new Microsoft.Xna.Framework.Vector3(0, 0, 4);
            // While the leader is alive, UpdateChildLink returns false and places the follower at
            // the leader's position plus the offset: (10,0,0) + (0,0,4) = (10,0,4).
            Assert.False(follower.UpdateChildLink());
            Assert.Equal(new Microsoft.Xna.Framework.Vector3(10, 0, 4), follower.Position);
            // Once the target is disposed, UpdateChildLink returns true and clears Link.
            leader.Disposed = true;
            Assert.True(follower.UpdateChildLink());
            Assert.Null(follower.Link);
        }
    }
}
