/*
 * Exercises coin shapes, designs and the items that carry them. Most tests play scripts through
 * the host and check the printed chat, inventory and crafting lines; the last one drives the anvil
 * pile inventory directly. Shapes and designs get ids when they are saved through the dialog.
 * Other clients, or a game started again, show their names only after a tick passes. Sun, built
 * from the 8 by 8 Disc grid, is the shared start for the shape tests.
 */
using System.Linq;
using Coinage.Inventory;
using Coinage.Items;
using Example;
using Stubs;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Xunit;

namespace Tests
{
    public class CoinageTests
    {
        /// <summary>
        /// Eight rows split by '/', each eight cells wide, with 'x' marking a filled cell.
        /// </summary>
        const string Disc = "..xxxx../.xxxxxx./xxxxxxxx/xxxxxxxx/xxxxxxxx/xxxxxxxx/.xxxxxx./..xxxx..";
        // alice, who may create coins, shapes "Sun" (large, id 1) onto her punch in slot 0.
        const string Sun = "join alice createcoin\ngive alice coinage:punch\nuse alice\n"
            + "gui alice cells " + Disc + "\ngui alice size lg\ngui alice name Sun\ngui alice save\ntick 50\n";

        [Fact]
        public void APlayerWithoutThePrivilegeGetsARedLineAndNoDialog()
        {
            // bob joins without createcoin, so opening the dialog is refused and the gui step has
            // nothing to act on.
            string output = Play.Run("join bob\ngive bob coinage:trussell-copper\nuse bob\ngui bob\n");
            Assert.Contains("[chat bob] <font color=\"#ff8080\">You are not allowed to create coin shapes or designs.</font>", output);
            Assert.Contains("error: bob has no dialog open", output);
        }

        [Fact]
        public void EachPlanchetOffersTheSixBuiltInShapes()
        {
            // The creative listing for one planchet holds one stack for each built-in shape id
            // from -6 to -1.
            string output = Play.Run("creative coinage:planchet-lg\n");
            foreach (int id in new[] { -6, -5, -4, -3, -2, -1 })
                Assert.Contains($"general,coinage: 1x coinage:planchet-lg {{\"coinShape\":{id}}}", output);
        }

        [Fact]
        public void OnlyPlanchetsOfTheSameShapeMerge()
        {
            // The slots start as shape -5, shape -4 and no shape. Merging slot 0 into 1 and slot 2
            // into 1 both move nothing. The -5 stack given to slot 3 after the heat step merges
            // its one planchet into slot 0.
            string output = Play.Run("join alice\ngive alice coinage:planchet-md 2 {\"coinShape\": -5}\ngive alice coinage:planchet-md 2 {\"coinShape\": -4}\n"
                + "give alice coinage:planchet-md 2\nmerge alice 0 1\nmerge alice 2 1\nheat alice 600\ngive alice coinage:planchet-md 1 {\"coinShape\": -5}\nmerge alice 3 0\n");
            Assert.Equal(new[] { "merged 0", "merged 0" }, Play.After(output, "merge alice 0 1").Concat(Play.After(output, "merge alice 2 1")));
            Assert.Equal("merged 1", Play.After(output, "merge alice 3 0").Single());
        }

        [Fact]
        public void SavingAShapePutsItOnThePunchAndItsName()
        {
            // The second punch lands in slot 1 and keeps its blank name, so the shape went only
            // onto the punch that was in hand.
            string output = Play.Run(Sun + "show alice\ngive alice coinage:punch\nshow alice\n");
            Assert.Contains("*0: 1x coinage:punch {\"coinShape\":1} \"Coin punch (Sun)\" | <font color=\"#ca70e0\">Shaped by alice</font> | Size: large | <font color=\"#aaaaaa\">Shape id: 1</font>", output);
            Assert.Contains(" 1: 1x coinage:punch \"Blank coin punch\"", output);
        }

        [Fact]
        public void ASavedShapeIsStillThereWhenTheGameStartsAgain()
        {
            // Both runs share one data directory, so the second run starts from what the first one
            // saved.
            string data = Play.NewDataDir();
            Play.Run(Sun, data);
            string output = Play.Run("join bob\ngive bob coinage:punch 1 {\"coinShape\": 1}\nshow bob\ntick 50\nshow bob\n", data);
            // Last() takes the show after the tick, by which time the shape's name has loaded.
            Assert.StartsWith("*0: 1x coinage:punch {\"coinShape\":1} \"Coin punch (Sun)\"", Play.After(output, "show bob").Last());
        }

        [Fact]
        public void AnotherClientShowsLoadingUntilTheShapeArrives()
        {
            // bob's items carry id 1 before his client knows the shape. The first show prints the
            // loading name, and the one after 50 ticks prints Sun.
            string output = Play.Run(Sun + "join bob\ngive bob coinage:punch 1 {\"coinShape\": 1}\ngive bob coinage:planchet-sm 1 {\"coinShape\": 1}\nshow bob\ntick 50\nshow bob\n");
            string[] shown = Play.After(output, "show bob");
            Assert.StartsWith("*0: 1x coinage:punch {\"coinShape\":1} \"Coin punch (loading shape...)\"", shown[0]);
            Assert.StartsWith("*0: 1x coinage:punch {\"coinShape\":1} \"Coin punch (Sun)\"", shown[1]);
            // The planchet's size comes from its code, not from the shape.
            Assert.Contains(" 1: 1x coinage:planchet-sm {\"coinShape\":1} \"Small planchet\" | Name: Sun | <font color=\"#ca70e0\">Shaped by alice</font> | Size: small", output);
        }

        [Fact]
        public void SavingADesignPutsItOnTheTrussellAnEmptyNameIsRefusedAndCancelChangesNothing()
        {
            // Three rounds on the same trussell: save with no name, name then cancel, name then
            // save. Only the last gives it design id 1.
            string output = Play.Run("join alice createcoin\ngive alice coinage:trussell-bronze\nuse alice\ngui alice save\ntick 50\nshow alice\n"
                + "use alice\ngui alice name Cross\ngui alice cancel\ntick 50\nshow alice\nuse alice\ngui alice name Cross\ngui alice save\ntick 50\nshow alice\n");
            Assert.Contains("[chat alice] Give it a name before saving.", output);
            // The blank name shows twice: once after the refused save and once after the cancel.
            Assert.Equal(2, Play.Count(output, "*0: 1x coinage:trussell-bronze \"Blank bronze trussell\""));
            Assert.Contains("*0: 1x coinage:trussell-bronze {\"coinDesign\":1} \"Bronze trussell (Cross)\" | <font color=\"#d48b0d\">Designed by alice</font> | <font color=\"#aaaaaa\">Design id: 1</font>", output);
        }

        [Fact]
        public void ADiscColderThanTheRoomLosesItsTemperature()
        {
            // Substring cuts each show line at the quoted name, leaving the code and attributes.
            // Heating to 300 leaves a temperature attribute, while 24 removes it.
            string output = Play.Run("join alice\ngive alice coinage:planchet-sm\nheat alice 300\nshow alice\nheat alice 24\nshow alice\n");
            Assert.Equal(new[] { "*0: 1x coinage:planchet-sm {\"temperature\":300.0}", "*0: 1x coinage:planchet-sm" },
                Play.After(output, "show alice").Select(l => l.Substring(0, l.IndexOf(" \""))));
        }

        [Fact]
        public void SneakingAdmiresTheDiscAndAUseStopsItUnlessACoinIsHeld()
        {
            // Slot 0 holds the planchet and slot 1 the coin. In the first script alice sneaks
            // twice, uses once while sneaking and then selects slot 2. In the second she uses once
            // and then selects the coin in slot 1.
            string output = Play.Run("join alice\ngive alice coinage:planchet-sm\ngive alice coinage:coin\nkey alice ShiftLeft down\ntick 20\nkey alice ShiftLeft up\ntick 20\n"
                + "key alice ShiftLeft down\ntick 20\nuse alice\nkey alice ShiftLeft up\nselect alice 2\ntick 490\nblock 0,0,0\ntick 20\n");
            // Starts are counted on alice's client and stops on the server, two of each.
            Assert.Equal(2, Play.Count(output, "[client alice] animation admirecoin starts on alice"));
            Assert.Equal(2, Play.Count(output, "[server] animation admirecoin stops on alice"));
            // The second stop is printed only after the block step, later than the key release and
            // the slot change.
            Assert.True(output.LastIndexOf("[server] animation admirecoin stops on alice") > output.IndexOf("> block 0,0,0"));

            // With the coin selected after the use, the animation starts and nothing stops it
            // within 600 ticks.
            output = Play.Run("join alice\ngive alice coinage:planchet-sm\ngive alice coinage:coin\nkey alice ShiftLeft down\ntick 20\nuse alice\nselect alice 1\ntick 600\n");
            Assert.Contains("[client alice] animation admirecoin starts on alice", output);
            Assert.DoesNotContain("stops", output);
        }

        [Fact]
        public void ASizedRecipeTakesOnlyAPunchOfThatSizeAndRepairRestoresIt()
        {
            // Sun is large, so the medium recipe finds no punch and the large one crafts 2
            // planchets. Repair gives back a punch that keeps shape 1, with durability 200.
            string output = Play.Run(Sun + "give alice game:ingot-copper 3\ncraft alice planchet-md\ncraft alice planchet-lg\ncraft alice punch-repair\nshow alice\n");
            Assert.Contains("alice has nothing that coinage:planchet-md takes as coinage:punch", output);
            Assert.Contains("alice crafts 2x coinage:planchet-lg", output);
            Assert.Contains("alice crafts 1x coinage:punch {\"coinShape\":1,\"durability\":200}", output);

            // A punch with no shape is not taken by the small recipe either.
            output = Play.Run("join alice\ngive alice coinage:punch\ngive alice game:ingot-copper\ncraft alice planchet-sm\n");
            Assert.Contains("alice has nothing that coinage:planchet-sm takes as coinage:punch", output);
        }

        [Fact]
        public void TheBlankTrussellNeedsADesignAndMoreDurabilityThanSmoothingTakes()
        {
            // The first craft smooths a copper trussell with design 4. The second craft has a
            // bronze trussell with design 4 and 100 durability, plus a blank copper one.
            string output = Play.Run("join alice\ngive alice coinage:trussell-copper 1 {\"coinDesign\": 4}\ncraft alice trussell-blank\nshow alice\n"
                + "give alice coinage:trussell-bronze 1 {\"coinDesign\": 4, \"durability\": 100}\ngive alice coinage:trussell-copper\ncraft alice trussell-blank\n");
            // Smoothing lowers the durability from its 350 maximum to 250, a cost of 100, and
            // clears the design.
            Assert.Contains("alice crafts 1x coinage:trussell-copper {\"durability\":250}", output);
            Assert.Contains("*0: 1x coinage:trussell-copper {\"durability\":250} \"Blank copper trussell\" | Durability: 250 / 350", output);
            // Last() is the second craft. The bronze trussell holds exactly 100, not more, and the
            // new copper one has no design, so neither qualifies.
            Assert.Equal("alice has nothing that coinage:trussell-blank takes as coinage:trussell-*", Play.After(output, "craft alice trussell-blank").Last());
        }

        [Fact]
        public void TheAnvilPileKeepsADieAndAPlanchetInTheirSlotsAcrossASave()
        {
            // The game is built directly with a fresh data directory, the parts the host finds and
            // a callback that ignores its argument, so inventory code can run without a script.
            var game = new Game(Play.NewDataDir(), Host.FindParts(), _ => { });
            game.Start();
            var pile = new InventoryAnvilPile("anvilpile", game.Server);
            var die = new ItemSlot { Itemstack = new ItemStack(new ItemAnvilDie { Code = new AssetLocation("coinage:anvildie") }) };
            var planchet = new ItemSlot { Itemstack = new ItemStack(new ItemPlanchet { Code = new AssetLocation("coinage:planchet-md") }) };
            // Slot 0 scores higher for the die and slot 1 for the planchet. Only indexes 0 and 1
            // return a slot.
            Assert.True(pile.GetSuitability(die, pile[0], false) > pile.GetSuitability(die, pile[1], false));
            Assert.True(pile.GetSuitability(planchet, pile[1], false) > pile.GetSuitability(planchet, pile[0], false));
            Assert.Null(pile[-1]);
            Assert.Null(pile[2]);

            // Only the planchet slot is filled, with shape -2, before the pile is written to a
            // tree and read into a new pile.
            pile[1].Itemstack = planchet.Itemstack;
            pile[1].Itemstack.Attributes.SetLong("coinShape", -2);
            var tree = new TreeAttribute();
            pile.ToTreeAttributes(tree);
            var loaded = new InventoryAnvilPile("anvilpile", game.Server);
            loaded.FromTreeAttributes(tree);
            Assert.True(loaded.AnvilSlot.Empty);
            Assert.Equal("1x coinage:planchet-md {\"coinShape\":-2}", loaded.PlanchetSlot.Itemstack.ToString());
            // Stopped here because this test started the game itself.
            game.Stop();
        }
    }
}
