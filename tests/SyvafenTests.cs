/*
 * Tests a torch holder mod by running scripted play sessions and checking their text output for
 * block names, inventory lines and server notifications. Each test builds a command script and
 * passes it to Play.Run, sometimes with a data directory from Play.NewDataDir. The config tests
 * write or read a JSON file under ModConfig/NDLTorchHolders in that directory. The other tests
 * start from Setup or from a holder block set directly at the origin.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class SyvafenTests
    {
        /// <summary>
        /// Joins alice and puts a granite block at the origin, so the use commands that follow
        /// click its faces.
        /// </summary>
        const string Setup = "join alice\nsetblock game:rock-granite 0,0,0\n";

        /// <summary>
        /// Writes the config into a fresh data directory before the run, then lists the recipes.
        /// The recipe type goes into the JSON unescaped, so it must not contain quote characters.
        /// </summary>
        static string WithConfig(string recipeType)
        {
            string data = Play.NewDataDir();
            Directory.CreateDirectory(Path.Combine(data, "ModConfig", "NDLTorchHolders"));
            // The doubled braces are literal braces in the interpolated string, giving {
            // "HolderRecipeType": "..." }.
            File.WriteAllText(Path.Combine(data, "ModConfig", "NDLTorchHolders", "syvafen.json"), $"{{ \"HolderRecipeType\": \"{recipeType}\" }}");
            return Play.Run("recipes syvafen\n", data);
        }

        [Fact]
        public void ConfigIsWrittenWithTheDefaultsAndTheSelectedValueLogged()
        {
            string data = Play.NewDataDir();
            // An empty script against a new directory with no config file is enough for the config
            // to be written with the default value and for both notifications to appear.
            string output = Play.Run("", data);
            Assert.Contains("\"HolderRecipeType\": \"default\"", File.ReadAllText(Path.Combine(data, "ModConfig", "NDLTorchHolders", "syvafen.json")));
            Assert.Contains("[server] notification: NDLTorchholders: Selected recipe = default", output);
            Assert.Contains("[server] notification: NDLTorchholders: Removed 2 recipes", output);
        }

        [Fact]
        public void TheConfigChoosesTheRecipesThatStay()
        {
            // The padded, capitalised value is expected to be logged as "default", so the value is
            // matched after trimming and lowercasing. The default type keeps two ST recipes and
            // removes the two NST ones.
            string output = WithConfig(" Default ");
            Assert.Contains("Selected recipe = default", output);
            Assert.Contains("[server] notification: NDLTorchholders: Removed 2 recipes", output);
            Assert.Equal(2, Play.Count(output, " ST -> "));
            Assert.Equal(0, Play.Count(output, " NST -> "));

            // With "clay" the kept recipes are the reverse: two NST and no ST.
            output = WithConfig("clay");
            Assert.Equal(0, Play.Count(output, " ST -> "));
            Assert.Equal(2, Play.Count(output, " NST -> "));

            // This value removes nothing, so all four grid recipes stay listed.
            output = WithConfig("torchholder-default");
            Assert.Contains("[server] notification: NDLTorchholders: Removed 0 recipes", output);
            Assert.Equal(4, Play.Count(output, "syvafen:recipes/grid/"));
        }

        [Fact]
        public void TheClickedFaceDecidesTheHolderAndWhereItGoes()
        {
            // Four of the five holders are used, leaving 1x. Up gives a ground holder above, down
            // gives a hanging holder below, and east or north gives a wall holder beside the block
            // on that side.
            string output = Play.Run(Setup + "give alice syvafen:woodenholder-birch 5\n"
                + "use alice 0,0,0 up\nuse alice 0,0,0 down\nuse alice 0,0,0 east\nuse alice 0,0,0 north\n"
                + "block 0,1,0\nblock 0,-1,0\nblock 1,0,0\nblock 0,0,-1\nshow alice\n");
            Assert.Contains("> block 0,1,0\nsyvafen:groundempty-birch", output);
            Assert.Contains("> block 0,-1,0\nsyvafen:hangingempty-birch", output);
            Assert.Contains("> block 1,0,0\nsyvafen:wallempty-birch", output);
            Assert.Contains("> block 0,0,-1\nsyvafen:wallempty-birch", output);
            Assert.Contains("*0: 1x syvafen:woodenholder-birch", output);
        }

        [Fact]
        public void ANonSolidFaceAnOccupiedSpotOrClaimedLandPlacesNothing()
        {
            // Of three holders only the first is placed. The second click hits the holder's top,
            // which is not solid. The third targets 0,1,0, which is already taken. After the
            // origin becomes air, the west click fails too, so 2x remain.
            string output = Play.Run(Setup + "give alice syvafen:woodenholder-oak 3\nuse alice 0,0,0 up\nuse alice 0,1,0 up\nuse alice 0,0,0 up\n"
                + "setblock game:air 0,0,0\nuse alice 0,0,0 west\nblock 0,2,0\nblock -1,0,0\nshow alice\n");
            Assert.Contains("Cannot attach to syvafen:groundempty-oak, the up side is not solid.", output);
            Assert.Contains("Cannot place Holder: syvafen:groundempty-oak. Position 0, 1, 0 is occupied.", output);
            Assert.Contains("Cannot attach to game:air, the west side is not solid.", output);
            Assert.Contains("> block 0,2,0\ngame:air", output);
            Assert.Contains("> block -1,0,0\ngame:air", output);
            Assert.Contains("*0: 2x syvafen:woodenholder-oak", output);

            // Bob's claim covers 0,1,0, so both placements are refused and each item count stays
            // at one. The asterisk marks the selected slot, which is 1 after the select command.
            output = Play.Run(Setup + "join bob\nclaim bob -1,1,-1 1,1,1\ngive alice syvafen:woodenholder-oak\ngive alice syvafen:woodentorchholder\n"
                + "use alice 0,0,0 up\nselect alice 1\nuse alice 0,0,0 up\nblock 0,1,0\nshow alice\n");
            Assert.Equal(2, Play.Count(output, "[server] alice may not BuildOrBreak at 0,1,0: the land is claimed by bob"));
            Assert.Contains("> block 0,1,0\ngame:air", output);
            Assert.Contains(" 0: 1x syvafen:woodenholder-oak", output);
            Assert.Contains("*1: 1x syvafen:woodentorchholder", output);
        }

        [Fact]
        public void TheLegacyItemPlacesTheLegacyHolders()
        {
            // The legacy item uses its own block names. A south click places at 0,0,1 with a
            // -north suffix.
            string output = Play.Run(Setup + "give alice syvafen:woodentorchholder 3\nuse alice 0,0,0 up\nuse alice 0,0,0 down\nuse alice 0,0,0 south\n"
                + "block 0,1,0\nblock 0,-1,0\nblock 0,0,1\n");
            Assert.Contains("> block 0,1,0\nsyvafen:groundholderempty", output);
            Assert.Contains("> block 0,-1,0\nsyvafen:hangingwoodenholderempty", output);
            Assert.Contains("> block 0,0,1\nsyvafen:woodentorchholderempty-north", output);
        }

        [Theory]
        [InlineData("groundempty-oak", "groundfilled-oak")]
        [InlineData("wallempty-birch", "wallfilled-birch")]
        [InlineData("hangingempty-oak", "hangingfilled-oak")]
        [InlineData("woodentorchholderempty-east", "woodentorchholderfilled-east")]
        [InlineData("groundholderempty", "groundholderfilled")]
        public void ALitTorchFillsAnEmptyHolderAndComesBackOut(string empty, string filled)
        {
            // The stick in slot 0 leaves the holder unchanged. The lit torch in slot 1 fills it,
            // and using the now-empty slot 1 takes the torch back.
            string output = Play.Run($"join alice\nsetblock syvafen:{empty} 0,0,0\ngive alice game:stick\nuse alice 0,0,0 up\nblock 0,0,0\n"
                + "give alice game:torch-basic-lit-up\nselect alice 1\nuse alice 0,0,0 up\nblock 0,0,0\nshow alice\n"
                + "use alice 0,0,0 up\nblock 0,0,0\nshow alice\n");
            Assert.Equal(new[] { $"syvafen:{empty}", $"syvafen:{filled}", $"syvafen:{empty}" }, Play.After(output, "block 0,0,0"));
            Assert.Contains("*1: empty", output);
            Assert.Contains("*1: 1x game:torch-basic-lit-up", output);
        }

        [Fact]
        public void WithNoRoomTheTorchFallsAtTheHolder()
        {
            // The test expects the 640 sticks to leave no slot free, so the removed torch is
            // dropped as an item entity while the holder still turns empty.
            string output = Play.Run("join alice\nsetblock syvafen:wallfilled-oak 0,0,0\ngive alice game:stick 640\nuse alice 0,0,0 up\nblock 0,0,0\n");
            Assert.Contains("[server] item entity 1x game:torch-basic-lit-up dropped at 0,0,0", output);
            Assert.Contains("syvafen:wallempty-oak", output);
        }

        [Fact]
        public void PickAndBreakGiveTheHolderItemOfThePlankAndTheTorch()
        {
            // Pick and break give the holder item with the block's wood. A filled holder also
            // gives a lit torch, the legacy holders give the oak holder, and the empty one gives
            // nothing more.
            string output = Play.Run("join alice\nsetblock syvafen:hangingfilled-birch 0,0,0\nsetblock syvafen:woodentorchholderfilled-west 1,0,0\n"
                + "setblock syvafen:groundholderempty 2,0,0\npick alice 0,0,0\nbreak alice 0,0,0\nbreak alice 1,0,0\nbreak alice 2,0,0\nblock 0,0,0\n");
            Assert.Contains("alice picks 1x syvafen:woodenholder-birch", output);
            Assert.Contains("> break alice 0,0,0\nalice gets 1x syvafen:woodenholder-birch\nalice gets 1x game:torch-basic-lit-up", output);
            Assert.Contains("> break alice 1,0,0\nalice gets 1x syvafen:woodenholder-oak\nalice gets 1x game:torch-basic-lit-up", output);
            Assert.Contains("> break alice 2,0,0\nalice gets 1x syvafen:woodenholder-oak\n>", output);
            Assert.Contains("> block 0,0,0\ngame:air", output);
        }
    }
}
