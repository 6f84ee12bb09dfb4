/*
 * Tests handing an item from one player to another. alice and bob hold the R key, and the item
 * moves from alice's active slot to bob only when both are holding, facing each other and in
 * reach. Cooldowns and refusals are reported in chat. Scripts print chat, animation and inventory
 * lines, and the tests count them. The last test changes the mod's JSON config between runs on one
 * data directory.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class HandToHandTests
    {
        // alice faces bob from two blocks away, with five sticks in hand.
        const string Setup = "join alice\njoin bob\ngive alice game:stick 5\nat alice 0,0,0\nat bob 0,0,2\nlook alice bob\n";
        /// <summary>
        /// bob starts holding 100 ticks before alice, and then both keep holding for 600.
        /// </summary>
        const string BothHold = "key bob R down\ntick 100\nkey alice R down\ntick 600\n";
        const string BothRelease = "key alice R up\nkey bob R up\ntick 100\n";
        const string Received = "[chat bob] alice handed you an item.";

        [Fact]
        public void HoldingTheKeyAnimatesThePlayerOnEveryClient()
        {
            // The animation needs no target: each client prints one start and one stop for alice's
            // single press.
            string output = Play.Run("join alice\njoin bob\nkey alice R down\ntick 100\nkey alice R up\ntick 100\n");
            foreach (string client in new[] { "alice", "bob" })
            {
                Assert.Equal(1, Play.Count(output, $"[client {client}] animation interactstaticlong starts on alice"));
                Assert.Equal(1, Play.Count(output, $"[client {client}] animation interactstaticlong stops on alice"));
            }
        }

        [Fact]
        public void AnEntityThatComesIntoRangeLaterIsCaughtUpByTheReassert()
        {
            // bob stands 500 blocks away while alice holds the key. After he moves within 2 blocks
            // his client prints the start, which alice's own client had already printed before the
            // move.
            string output = Play.Run("join alice\njoin bob\nat bob 0,0,500\nkey alice R down\ntick 1500\nat bob 0,0,2\ntick 1100\n");
            int caughtUp = output.IndexOf("> at bob 0,0,2");
            Assert.True(output.IndexOf("[client bob] animation interactstaticlong starts on alice") > caughtUp);
            Assert.Contains("[client alice] animation interactstaticlong starts on alice", output.Substring(0, caughtUp));
        }

        [Fact]
        public void GivingMovesOneItemOncePerPress()
        {
            // The extra 1500 ticks of holding give nothing more: the 5 sticks become 4 with alice
            // and 1 with bob.
            string output = Play.Run(Setup + BothHold + "tick 1500\nshow alice\nshow bob\n");
            Assert.Equal(1, Play.Count(output, Received));
            Assert.Contains("*0: 4x game:stick", output);
            Assert.Contains("*0: 1x game:stick", output);
        }

        [Fact]
        public void ControlGivesTheWholeStack()
        {
            // ControlLeft is pressed before both hold, and alice's whole stack of 5 moves.
            string output = Play.Run(Setup + "key alice ControlLeft down\n" + BothHold + "show alice\nshow bob\n");
            Assert.Contains("*0: empty", output);
            Assert.Contains("*0: 5x game:stick", output);
        }

        [Fact]
        public void ReleasingResetsThePressSoTheNextPressGivesAgain()
        {
            // After both release and 2000 ticks pass, a second hold gives again, so bob ends with
            // 2 sticks.
            string output = Play.Run(Setup + BothHold + BothRelease + "tick 2000\n" + BothHold + "show bob\n");
            Assert.Equal(2, Play.Count(output, Received));
            Assert.Contains("*0: 2x game:stick", output);
        }

        [Fact]
        public void PairCooldownComesBeforeTheGiversCooldownAndHoldsBothWays()
        {
            // bob turns to give back to alice right after her gift.
            string giveBack = "look bob alice\nkey alice R down\ntick 100\nkey bob R down\ntick 600\n";
            string output = Play.Run(Setup + BothHold + BothRelease + giveBack);
            // bob is told about the pair cooldown, and no second gift arrives.
            Assert.Contains("[chat bob] You and alice traded a moment ago; wait before trading again.", output);
            Assert.Equal(1, Play.Count(output, Received));

            // In the second run alice, after giving to bob, turns to carol and presses twice. Each
            // press gets the giver's cooldown message, and no pair message appears, since carol
            // took no part in the first trade.
            output = Play.Run(Setup + "join carol\nat carol 2,0,0\ngive carol game:stick\n" + BothHold + BothRelease
                + "look alice carol\nkey carol R down\nkey alice R down\ntick 100\nkey alice R up\ntick 50\nkey alice R down\ntick 100\n");
            Assert.Equal(2, Play.Count(output, "[chat alice] You gave an item a moment ago; wait before giving again."));
            Assert.DoesNotContain("traded a moment ago", output);
        }

        [Fact]
        public void RefusalsAreToldOncePerPress()
        {
            // A 1200-tick hold with nobody in reach is reported once; releasing and pressing again
            // reports it a second time.
            string output = Play.Run("join alice\ngive alice game:stick\nkey alice R down\ntick 1200\nkey alice R up\ntick 100\nkey alice R down\ntick 600\n");
            Assert.Equal(2, Play.Count(output, "[chat alice] Nobody within reach to give to."));

            // bob is not holding the key, so each side gets its own prompt once over the 1200
            // ticks.
            output = Play.Run(Setup + "key alice R down\ntick 1200\n");
            Assert.Equal(1, Play.Count(output, "[chat bob] alice wants to give you an item: hold the hand-to-hand key to take it."));
            Assert.Equal(1, Play.Count(output, "[chat alice] Hold the hand-to-hand key to give an item."));
        }

        [Fact]
        public void NoSpaceKeepsTheStackWithTheGiver()
        {
            // 640 torches leave bob no room, so the refusal is reported once and alice keeps all 5
            // sticks.
            string output = Play.Run(Setup + "give bob game:torch-basic-lit-up 640\n" + BothHold + "tick 1000\nshow alice\n");
            Assert.Equal(1, Play.Count(output, "[chat alice] bob has no room for that."));
            Assert.Contains("*0: 5x game:stick", output);

            // With 576 torches and 62 sticks bob has some room. Giving the whole stack leaves
            // alice 3 of her 5, and the refusal is still reported once.
            output = Play.Run(Setup + "give bob game:torch-basic-lit-up 576\ngive bob game:stick 62\nkey alice ControlLeft down\n" + BothHold + "show alice\n");
            Assert.Equal(1, Play.Count(output, "[chat alice] bob has no room for that."));
            Assert.Contains("*0: 3x game:stick", output);
        }

        [Fact]
        public void ConfigIsWrittenWhenMissingReadWhenPresentAndKeptWhenBroken()
        {
            // The first run, with no file present, writes the config with
            // AllowGiveWithoutReceiverHolding false.
            string data = Play.NewDataDir(), file = Path.Combine(data, "ModConfig", "HandToHandConfig.json");
            Play.Run("join alice\n", data);
            Assert.Contains("\"AllowGiveWithoutReceiverHolding\": false", File.ReadAllText(file));

            // With the setting true, bob gets a stick after 6000 ticks without ever holding the
            // key.
            File.WriteAllText(file, "{ \"AllowGiveWithoutReceiverHolding\": true }");
            string output = Play.Run(Setup + "key alice R down\ntick 6000\nshow bob\n", data);
            Assert.Contains("*0: 1x game:stick", output);

            // A file that sets only ShowLogsInChat to false gives a run with no chat lines at all.
            File.WriteAllText(file, "{ \"ShowLogsInChat\": false }");
            Assert.DoesNotContain("[chat", Play.Run(Setup + BothHold, data));

            // With broken JSON the settings from the earlier files no longer apply: bob is again
            // told to hold the key. The file keeps its broken text.
            File.WriteAllText(file, "{ broken");
            output = Play.Run(Setup + "key alice R down\ntick 600\n", data);
            Assert.Contains("[chat bob] alice wants to give you", output);
            Assert.Equal("{ broken", File.ReadAllText(file));
        }
    }
}
