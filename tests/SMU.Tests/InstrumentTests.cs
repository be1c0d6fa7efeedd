/*
 * Tests the lookup and text helpers of the instrument description model: mode lookup on
 * GenericInstrument, unit and level lookup on LookUp, unescaping of XML entities through menus,
 * settings and soft keys, and the splitting of soft key examples. Each test builds its objects in
 * memory and checks the returned values.
 */
using Instrument;
using Xunit;

namespace SMU.Tests
{
    public class InstrumentTests
    {
        [Fact]
        public void GetLookupMatchesModeExactlyOrGivesNull()
        {
            var inst = new GenericInstrument();
            var sv = new LookUp { ModeReturned = "SOURCEVOLT" };
            var svLong = new LookUp { ModeReturned = "SOURCEVOLTAGE" };
            // The longer mode is added first, so returning sv proves the lookup needs an exact
            // match rather than a prefix found in list order.
            inst.ModeLookup.Add(svLong);
            inst.ModeLookup.Add(sv);

            Assert.Same(sv, inst.GetLookup("SOURCEVOLT"));
            // Matching is case-sensitive, and a mere prefix such as SOURCE gives null.
            Assert.Null(inst.GetLookup("sourcevolt"));
            Assert.Null(inst.GetLookup("SOURCE"));
        }

        [Fact]
        public void UnitAndLevelMatchByPrefixInListOrder()
        {
            var lu = new LookUp();
            // VOLT is a prefix of both VOLTage entries, so the first one in the list, unit V,
            // wins.
            lu.MeasureLookup.Add(new MeasureLookup { Measure = "VOLTage", Unit = "V" });
            lu.MeasureLookup.Add(new MeasureLookup { Measure = "VOLTage2", Unit = "V2" });
            lu.MeasureLookup.Add(new MeasureLookup { Measure = "CURRent", Unit = "A" });
            var fixedLevel = new LevelLookup { Mode = "FIXed" };
            lu.LevelLookup.Add(fixedLevel);
            lu.LevelLookup.Add(new LevelLookup { Mode = "FIXed2" });

            Assert.Equal("V", lu.GetUnit("VOLT"));
            Assert.Equal("A", lu.GetUnit("CURR"));
            // A unit with no match gives an empty string, while a level with no match gives null.
            Assert.Equal("", lu.GetUnit("POW"));
            Assert.Same(fixedLevel, lu.GetLevel("FIX"));
            Assert.Null(lu.GetLevel("LIST"));
        }

        [Fact]
        public void UnEscapeStringsReachesNestedMenusAndSoftKeys()
        {
            var inst = new GenericInstrument();
            inst.SoftKeyOne.Label = "V &lt; 5";
            // A command without entities must come through unchanged.
            inst.SoftKeyOne.Command = "SOUR:VOLT {0}";
            var top = new SubMenu { Label = "A &amp; B" };
            var inner = new SubMenu { Label = "&quot;In&quot;" };
            inner.OtherSettings.Add(new SoftKey { Label = "&gt;", Options = new List<string> { "&apos;x&apos;" } });
            top.Menu.Add(inner);
            inst.Menu.Add(top);
            // Settings are walked as well as Menu.
            inst.Settings.Add(new SubMenu { Label = "&lt;S&gt;" });

            inst.UnEscapeStrings();

            Assert.Equal("V < 5", inst.SoftKeyOne.Label);
            Assert.Equal("SOUR:VOLT {0}", inst.SoftKeyOne.Command);
            Assert.Equal("A & B", top.Label);
            Assert.Equal("\"In\"", inner.Label);
            // The soft key in OtherSettings is the inner menu's only child.
            SoftKey key = Assert.IsType<SoftKey>(Assert.Single(inner.Children));
            Assert.Equal(">", key.Label);
            Assert.Equal("'x'", key.Options[0]);
            Assert.Equal("<S>", inst.Settings[0].Label);
        }

        [Fact]
        public void ExamplesSplitIntoCommandAndDescription()
        {
            // The escape sequences are a literal backslash-t, which divides command from
            // description, and a literal backslash-n, which divides examples; an example with no
            // tab has a null description, and entities in descriptions are unescaped.
            var key = new SoftKey { Examples = "A\\tsets &lt;A&gt;\\nB" };

            Assert.Equal(2, key.ExampleList.Count);
            Assert.Equal("A", key.ExampleList[0].Command);
            Assert.Equal("sets <A>", key.ExampleList[0].Description);
            Assert.Equal("B", key.ExampleList[1].Command);
            Assert.Null(key.ExampleList[1].Description);
        }
    }
}
