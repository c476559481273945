/*
 * Checks that Game.Start fills the MetaDatabase tables: level addons with their gabe flag, tips
 * keyed by level number and by level name, style names and freshness values, resources and the
 * terminal. It also checks that save slot 10 switches ProjectProphet.gabeOn on and slot 0 switches
 * it off.
 */
using System.Linq;
using Xunit;

namespace ProjectProphet.Tests
{
    public class StartTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so Game.Start runs before each one.
        /// </summary>
        public StartTests()
        {
            Game.Start();
        }

        [Fact]
        public void StartRegistersAddonsTipsStylesAndPatches()
        {
            // Sorting by key makes the comparison independent of dictionary order. In the expected
            // list, levels 1 to 5 have gabe set and the 50s and 62 do not.
            var addons = MetaDatabase.levelNumberToAddon.OrderBy(p => p.Key).Select(p => (p.Key, p.Value.gabe)).ToArray();
            Assert.Equal(new[] { (1, true), (2, true), (3, true), (5, true), (51, false), (52, false), (53, false), (62, false) }, addons);
            Assert.Equal(new[] { 2, 3, 4, 5, 11 }, MetaDatabase.levelNumberToTip.Keys.OrderBy(k => k));
            Assert.Equal(new[] { "Endless" }, MetaDatabase.levelNameToTip.Keys);
            Assert.Contains("JUSTICE", MetaDatabase.levelNameToTip["Endless"].GetTipOfTheDay());
            Assert.Contains(MetaDatabase.styleKVPs, p => p.Key == "gabriel.divineslice" && p.Value == "DIVINE SLICE");
            Assert.Contains(MetaDatabase.freshnessKVPs, p => p.Key == "justice.pierce" && p.Value == 0.9f);
            Assert.NotNull(MetaDatabase.resources);
            Assert.NotNull(MetaDatabase.terminal);

            // gabeOn follows the most recent SetSlot call, so the test ends back on slot 0.
            GameProgressSaver.SetSlot(10);
            Assert.True(ProjectProphet.gabeOn);
            GameProgressSaver.SetSlot(0);
            Assert.False(ProjectProphet.gabeOn);
        }
    }
}
