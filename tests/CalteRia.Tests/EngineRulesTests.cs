/*
 * Tests small engine helpers that need no device: the FSM state machine, AllocationPool reuse,
 * RateLimiter timing, zlib packing, the JSON Color converter, and the Syriren binary writer and
 * reader. Each test builds its own objects, and there is no shared state between them.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using CalteRia;
using CalteRia.Networking;
using CalteRia.Serializer;
using CalteRia.Utilities;
using Assert = Xunit.Assert;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using Xunit;

namespace CalteRia.Tests
{
    public class FsmTests
    {
        [Fact]
        public void ChangeState_RunsOldDestructorThenNewConstructor_AndIgnoresUnknownStates()
        {
            var calls = new List<string>();
            var fsm = new FSM();
            bool changingInside = false;
            // States are indexed in the order added: A is 0 and B is 1. Each callback records its
            // step, so the log shows the order in which steps ran.
            fsm.AddState((step, dt) => calls.Add("A:" + step));
            // IsChanging is captured inside B's constructor. The asserts below show it is true
            // during the switch and false afterwards.
            fsm.AddState((step, dt) => { calls.Add("B:" + step); if (step == FSM.StateStep.Constructor) changingInside = fsm.IsChanging; });

            fsm.SetState(0);
            fsm.ChangeState(1);
            fsm.Tick(0.016f);

            // Leaving A runs its destructor before B's constructor, and the Tick reaches only B.
            Assert.Equal(new[] { "A:Constructor", "A:Destructor", "B:Constructor", "B:Tick" }, calls);
            Assert.Equal(0, fsm.PreviousState);
            Assert.True(changingInside);
            Assert.False(fsm.IsChanging);

            fsm.ChangeState(7);
            // Index 7 was never added, so the request is ignored and state 1 stays current.
            Assert.Equal(1, fsm.CurrentState);
        }
    }

    public class AllocationPoolTests
    {
        class Item : IPoolable
        {
            public bool Active { get; set; }
            public bool ShouldRelease { get; set; }
            /// <summary>
            /// Release only clears Active.
            /// </summary>
            public void Release() { Active = false; }
        }

        [Fact]
        public void Pool_ReusesReleasedObjects_AndGrowsWhenFull()
        {
            var pool = new AllocationPool<Item>();
            var handedOut = new HashSet<Item>();
            // Nine CreateObject calls each return a distinct object, since Add on the set would
            // return false for a repeat.
            for (int i = 0; i < 9; i++)
                Assert.True(handedOut.Add(pool.CreateObject()));

            pool.ReleasePool();
            // After ReleasePool, the next object handed out is one of the earlier nine rather than
            // a new one.
            Assert.Contains(pool.CreateObject(), handedOut);
        }
    }

    public class RateLimiterTests
    {
        [Fact]
        public void Limiter_WaitsTheDelayOfOneQuery_AfterEachIncrement()
        {
            var limiter = new RateLimiter(4, 1f);
            Assert.True(limiter.Tick(0.1f));
            limiter.Increment();
            // Right after Increment the limiter is not ready. The next two ticks (0.2 s, then 0.3
            // s in total) still report false, and it is ready again only once 0.4 s have passed.
            Assert.False(limiter.Ready);
            Assert.False(limiter.Tick(0.2f));
            Assert.False(limiter.Tick(0.1f));
            Assert.True(limiter.Tick(0.1f));
        }
    }

    public class DataEncodingTests
    {
        [Fact]
        public void ZlibData_RoundTrips()
        {
            byte[] input = Encoding.UTF8.GetBytes(new string('x', 500) + "end");
            // The flag selects direction, as these two calls show: true packs and false unpacks.
            // Five hundred repeated characters pack smaller than the input.
            byte[] packed = ZlibData.GetStream(input, true).ToArray();
            Assert.True(packed.Length < input.Length);
            Assert.Equal(input, ZlibData.GetStream(packed, false).ToArray());
        }

        [Fact]
        public void ColorConverter_ReadsWhatItWrites_AndFallsBackToWhite()
        {
            var converter = new ColorConverter();
            var color = new Color(255, 128, 0, 64);
            string json = JsonConvert.SerializeObject(color, converter);
            Assert.Equal(color, JsonConvert.DeserializeObject<Color>(json, converter));
            // A string with only two numbers does not make a colour, and the converter returns
            // White.
            Assert.Equal(Color.White, converter.FromString("12, 34", typeof(Color)));
        }

        [Fact]
        public void SyrirenBinaryWriter_IsReadBackByTheReader()
        {
            var ms = new MemoryStream();
            var writer = new SyrirenBinaryWriter(ms);
            writer.Write("player");
            writer.Write(42);
            writer.Write(1.5f);
            // Reader and writer share the stream, so it is rewound before reading. Values must be
            // read back in the order and types they were written.
            ms.Position = 0;
            var reader = new SyrirenBinaryReader(ms);
            Assert.Equal("player", reader.ReadString());
            Assert.Equal(42, reader.ReadInt32());
            Assert.Equal(1.5f, reader.ReadSingle());
        }
    }
}
