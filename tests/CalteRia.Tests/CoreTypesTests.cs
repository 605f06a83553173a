/*
 * Tests two helpers with no graphics needs. The first checks that MersenneTwister reproduces the
 * standard MT19937 output and that equal seeds give equal sequences. The second checks that
 * LocManager lookups fall back to the first language, and that an unknown id returns itself.
 */
using System.Collections.Generic;
using CalteRia.Helper;
using CalteRia.Localisation;
using Xunit;

namespace CalteRia.Tests
{
    public class MersenneTwisterTests
    {
        [Fact]
        public void Seed_GivesTheMt19937Sequence_AndRepeatsIt()
        {
            var first = new MersenneTwister(5489);
            // These are the first two outputs of the standard MT19937 generator for seed 5489.
            Assert.Equal(3499211612u, first.NextUInt32());
            Assert.Equal(581869302u, first.NextUInt32());

            var a = new MersenneTwister(42);
            var b = new MersenneTwister(42);
            for (int i = 0; i < 1000; i++)
            {
                int value = a.Next(3, 9);
                Assert.Equal(value, b.Next(3, 9));
                // Next(3, 9) only ever gives 3 to 8 over these 1000 draws, so the upper bound is
                // exclusive.
                Assert.InRange(value, 3, 8);
            }
        }
    }

    public class LocalisationTests
    {
        [Fact]
        public void Lookup_FallsBackToFirstLanguage_AndShowsAMissingId()
        {
            var loc = new LocManager();
            loc.AddLanguage("en", new Dictionary<string, string> { ["mnuConfirm"] = "Confirm", ["mnuBack"] = "Back" });
            loc.AddLanguage("fr", new Dictionary<string, string> { ["mnuConfirm"] = "Valider" });
            // Languages are indexed in the order they were added, so 1 selects "fr".
            loc.CurrentLanguage = 1;

            // LocID is never handed loc, so these lookups only pass if they reach the manager
            // created here.
            Assert.Equal("Valider", new LocID("mnuConfirm").GetString());
            Assert.Equal("Back", new LocID("mnuBack").GetString());
            // "mnuBack" is absent from "fr" and comes from "en". "mnuMissing" is in neither, so
            // its text is the id itself and its Index is -1.
            Assert.Equal("mnuMissing", new LocID("mnuMissing").GetString());
            Assert.Equal(-1, new LocID("mnuMissing").Index);
            Assert.Equal(loc.GetIndex("mnuBack"), new LocID("mnuBack").Index);
        }
    }
}
