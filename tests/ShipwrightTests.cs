/*
 * Tests the shipwright boat parts by playing scripts and reading the printed entity, sound,
 * tesselation and log lines. One test instead reads the mod system through reflection. Entity
 * lines end with watched attributes, and several tests cut out the text between the first '{' and
 * '}' to compare boat-sailtex-idx. Most scripts start from Boat, which spawns a sailboat for
 * alice, who has controlserver. Debug dumps go to ModData/Shipwright inside the data directory.
 */
using System.IO;
using System.Linq;
using Example;
using Stubs;
using Xunit;

namespace Tests
{
    public class ShipwrightTests
    {
        // The boat is entity 2: alice joins first, as entity 1.
        const string Boat = "join alice controlserver\nspawn shipwright:sailboat 0,0,0\n";

        [Fact]
        public void HarmonyIsKeyedByTheModIdAndDisposeClearsIt()
        {
            // The mod system is found by its full type name and read through reflection, using its
            // static HarmonyInstance and ModId properties.
            var game = new Game(Play.NewDataDir(), Host.FindParts(), _ => { });
            game.Start();
            var core = game.Server.Systems.Single(s => s.GetType().FullName == "shipwright.shipwrightCore").GetType();
            object harmony = core.GetProperty("HarmonyInstance").GetValue(null);
            // The Harmony instance's Id equals the mod id, and after Stop both statics read null.
            Assert.Equal("shipwright", harmony.GetType().GetProperty("Id").GetValue(harmony));
            game.Stop();
            Assert.Null(core.GetProperty("HarmonyInstance").GetValue(null));
            Assert.Null(core.GetProperty("ModId").GetValue(null));
        }

        [Fact]
        public void RollersAConstructionItsStagesAndTheBoat()
        {
            // Rollers are used on the top of a granite block twice, first with 4 and then with 2
            // more. Sticks from slot 1 and planks from slot 2 then go onto entity 2, and sticks
            // once more after the stage check.
            string output = Play.Run("join alice\nsetblock game:rock-granite 0,0,0\ngive alice shipwright:roller 4\nuse alice 0,0,0 up\n"
                + "give alice shipwright:roller 2\nuse alice 0,0,0 up\nshow alice\ngive alice game:stick 8\nselect alice 1\nuse alice 2\n"
                + "give alice game:planks-oak 4\nselect alice 2\nuse alice 2\nentity 2\nselect alice 1\nuse alice 2\nentity 3\n");
            // Only one construction spawns across both roller uses, and one of the six rollers is
            // left.
            Assert.Equal(1, Play.Count(output, "[server] entity shipwright:construction #2 spawned at 0.5,1,0.5"));
            Assert.Contains("*0: 1x shipwright:roller", output);
            Assert.Contains("shipwright:construction #2 at 0.5,1,0.5 watched {\"stage\":1}", output);
            // The sailboat takes the next entity id, 3, at the construction's position, and the
            // construction is removed.
            Assert.Contains("[server] entity shipwright:sailboat #3 spawned at 0.5,1,0.5", output);
            Assert.Contains("[server] entity shipwright:construction #2 is gone", output);
            Assert.Contains("shipwright:sailboat #3 at 0.5,1,0.5 watched {\"boat-sailtex-idx\":0}", output);
        }

        [Fact]
        public void TheBrushAdvancesTheSailAndWrapsToPlain()
        {
            // The uses on entity 2, in order: the brush, the brush with the striped cloth attached
            // as sail, the brush again after debug is on, and then the item in slot 1.
            string output = Play.Run(Boat + "join bob\ngive alice shipwright:artisanbrush\nuse alice 2\ntick 50\nentity 2\n"
                + "give alice shipwright:sailcloth-stripedroyal\nselect alice 1\nattach alice 2 sail\nselect alice 0\nuse alice 2\ntick 50\nentity 2\n"
                + "chat alice /shipwright texturedebug on\ntick 50\nuse alice 2\ntick 50\nuse alice 1\ntick 50\nentity 2\n");
            // The index goes 1, 0, 1: the second brush use wraps back to plain.
            Assert.Equal(new[] { "{\"boat-sailtex-idx\":1}", "{\"boat-sailtex-idx\":0}", "{\"boat-sailtex-idx\":1}" },
                Play.After(output, "entity 2").Select(l => l.Substring(l.IndexOf('{'), l.IndexOf('}') - l.IndexOf('{') + 1)));
            // Both clients tesselate the plain sail with the black linen texture twice.
            foreach (string client in new[] { "alice", "bob" })
                Assert.Equal(2, Play.Count(output, $"[client {client}] shipwright:sailboat #2 tesselated: plain = game:block/cloth/linen/black.png"));
            // A cache hit for sail index 1 is logged.
            Assert.Contains("AtlasCacheHit: Cache hit for sail idx 1", output);
        }

        [Fact]
        public void SailClothSetsTheSailByItsKeywordAndDetachingResetsIt()
        {
            // Black cloth on the sail sets index 1, and detaching it sets 0. Striped black then
            // goes on the bow and tartan on the sail. Finally the sail is detached from the
            // sailboat and something is attached to the rowboat spawned as entity 3.
            string output = Play.Run(Boat + "give alice shipwright:sailcloth-black\nattach alice 2 sail\ntick 50\nentity 2\ndetach alice 2 sail\ntick 50\nentity 2\n"
                + "give alice shipwright:sailcloth-stripedblack\nselect alice 1\nattach alice 2 bow\ntick 50\n"
                + "give alice shipwright:sailcloth-tartan\nattach alice 2 sail\n"
                + "spawn shipwright:rowboat 3,0,0\ndetach alice 2 sail\nattach alice 3 bow\n");
            Assert.Equal(new[] { "{\"boat-sailtex-idx\":1}", "{\"boat-sailtex-idx\":0}" },
                Play.After(output, "entity 2").Select(l => l.Substring(l.IndexOf('{'), l.IndexOf('}') - l.IndexOf('{') + 1)));
            Assert.Contains("[client alice] shipwright:sailboat #2 tesselated: plain = shipwright:block/stripedsail/stripedblack.png", output);
            // tartan has no entry in the keyword cycle, and the server reports this as a warning.
            Assert.Contains("[server] warning: [shipwright] SetColorByKeyword: Keyword 'tartan' not found in Cycle array!", output);
            // One of the final steps reaches an entity without the behavior, which shows as a
            // server notification.
            Assert.Contains("[server] notification: [Shipwright] Behavior not found on entity!", output);
        }

        [Fact]
        public void ALanternCyclesItsStateAndPlaysItsSound()
        {
            // The lantern on the bow is used four times, the last time with ControlLeft down, with
            // 1100 ticks before the second and third uses.
            string output = Play.Run(Boat + "give alice shipwright:lantern-off\nattach alice 2 bow\nuse alice 2 bow\nentity 2\ntick 1100\nuse alice 2 bow\nentity 2\n"
                + "tick 1100\nuse alice 2 bow\nkey alice ControlLeft down\nuse alice 2 bow\nentity 2\n");
            // The last word of each entity line is the lantern code: on, then off, then off again
            // after the last two uses.
            Assert.Equal(new[] { "shipwright:lantern-on", "shipwright:lantern-off", "shipwright:lantern-off" },
                Play.After(output, "entity 2").Select(l => l.Substring(l.LastIndexOf(' ') + 1)));
            // Four uses give three latch sounds, all on alice's client and none on the server.
            Assert.Equal(3, Play.Count(output, "[client alice] sound game:sounds/effect/latch at alice"));
            Assert.DoesNotContain("[server] sound", output);
        }

        [Fact]
        public void TheUseSoundWaitsMoreThanItsInterval()
        {
            // The second use, exactly 2000 ticks after the first, prints nothing before the next
            // step. The third, 10 ticks later, plays the sound again, so the count is 2.
            string output = Play.Run(Boat + "give alice shipwright:bell\nattach alice 2 bow\nuse alice 2 bow\ntick 2000\nuse alice 2 bow\ntick 10\nuse alice 2 bow\n");
            Assert.Equal(2, Play.Count(output, "[client alice] sound game:sounds/effect/bell at alice"));
            Assert.Equal(new[] { "[client alice] sound game:sounds/effect/bell at alice", "> tick 10" }, Play.After(output, "use alice 2 bow").Take(2));
        }

        [Fact]
        public void TextureDebugTogglesBothSidesAndDumpsWhatWasLogged()
        {
            string data = Play.NewDataDir();
            // bob has chat but not controlserver, so only alice's command takes effect. She uses
            // the brush twice, dumps, turns debug off and uses the brush a third time.
            string output = Play.Run(Boat + "join bob chat\nchat bob /shipwright texturedebug on\nchat alice /shipwright texturedebug on\ntick 50\n"
                + "give alice shipwright:artisanbrush\nuse alice 2\nuse alice 2\ntick 50\nchat alice /shipwright texturedebug dump\ntick 50\n"
                + "chat alice /shipwright texturedebug off\ntick 50\nuse alice 2\ntick 50\n", data);
            // bob's command is refused because he lacks controlserver.
            Assert.Contains("[chat bob] You don't have the privilege controlserver", output);
            Assert.Contains("[chat alice] [shipwright] texturedebug ON (server). Client enable requested.", output);
            // Turning debug off reaches alice's client through a server command.
            Assert.Contains("[client alice] notification: [shipwright:Client] TextureDebug: Disabled (client) via server command.", output);
            // The third brush use comes after debug is off, and no AdvanceColor -> 3 line is
            // printed.
            Assert.DoesNotContain("AdvanceColor -> 3", output);
            // The dump writes exactly two files: one ending in _Server.json and one in
            // _Client.json.
            string[] dumps = Directory.GetFiles(Path.Combine(data, "ModData", "Shipwright")).OrderBy(f => f).ToArray();
            Assert.Equal(2, dumps.Length);
            string server = File.ReadAllText(dumps.Single(f => f.EndsWith("_Server.json")));
            string client = File.ReadAllText(dumps.Single(f => f.EndsWith("_Client.json")));
            // The server file records the index set to 2 after two brush uses and an event count
            // of 2. The client file records AtlasBake and ClientControl counts of 2 and 1.
            Assert.Contains("\"ServerSetSailIdx\": 2", server);
            Assert.Contains("\"eventCount\": 2", server);
            Assert.Contains("\"AtlasBake\": 2", client);
            Assert.Contains("\"ClientControl\": 1", client);
        }
    }
}
