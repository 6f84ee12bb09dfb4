/*
 * Checks the meshes built on the client for coinage items. A script plays the game, each "render"
 * step prints a summary line, and the tests compare those lines: the vertex count, whether the
 * upload was new, cached or a display copy, the width and height, the reflective mode and the
 * texture. Every script but one starts from Plus, which leaves a saved shape with id 1 on alice's
 * first punch.
 */
using System.Linq;
using Xunit;


namespace Tests
{
    public class CoinageMeshTests
    {
        /// <summary>
        /// Keeps only the hand and display summaries in the order they were printed, so index 0 is
        /// the first render step and index 1 the second.
        /// </summary>
        static string[] Renders(string output) => output.Split('\n').Where(l => l.StartsWith("hand:") || l.StartsWith("display:")).ToArray();

        // A plus of 20 cells whose outline has 24 edges, made "Plus" (small, id 1) on alice's punch in slot 0.
        const string Plus = "join alice createcoin\ngive alice coinage:punch\nuse alice\n"
            + "gui alice cells ......../...xx.../...xx.../.xxxxxx./.xxxxxx./...xx.../...xx.../........\ngui alice size sm\ngui alice name Plus\ngui alice save\ntick 50\n";

        [Fact]
        public void APlanchetIsDrawnFromItsOutlineScaledToItsSizeShinyAndCached()
        {
            // The planchet sits in slot 1, behind the shaped punch. Rendering it twice shows the
            // mesh is built once and then reused. 160 is 8 vertices for each of the 20 cells.
            string output = Play.Run(Plus + "give alice coinage:planchet-lg 1 {\"coinShape\": 1}\nselect alice 1\nrender alice\nrender alice\n");
            Assert.Equal(new[] { "hand: 160 vertices, new upload, 0.375 x 0.375, reflective Medium, texture coinage:item/metal",
                "hand: 160 vertices, cached upload, 0.375 x 0.375, reflective Medium, texture coinage:item/metal" }, Renders(output));
        }

        [Fact]
        public void APlanchetWithoutAShapeUsesTheBuiltInOutlineOfItsSize()
        {
            string output = Play.Run("join alice\ngive alice coinage:planchet-sm\ngive alice coinage:planchet-lg\nrender alice\nselect alice 1\nrender alice\n");
            Assert.Equal(new[] { "hand: 416 vertices, new upload, 0.5 x 0.5, reflective Medium, texture coinage:item/metal",
                "hand: 416 vertices, new upload, 1 x 1, reflective Medium, texture coinage:item/metal" }, Renders(output));
        }

        [Fact]
        public void APunchWithAShapeAddsItsOutlineWithEdgesToTheHandle()
        {
            // Worked: 8 + 20 × 8 + 24 × 4 = 8 + 160 + 96 = 264. The second punch is blank, sits in
            // slot 1 and has only the 8 handle vertices.
            string output = Play.Run(Plus + "render alice\ngive alice coinage:punch\nselect alice 1\nrender alice\n");
            // 8 for the handle, 8 a cell for its faces, 4 an outline edge.
            Assert.Equal(new[] { "hand: 264 vertices, new upload, 1 x 1.226, reflective Weak+None, texture coinage:item/metal",
                "hand: 8 vertices, new upload, 1 x 1, reflective None, texture coinage:item/metal" }, Renders(output));
        }

        [Fact]
        public void APunchIsDrawnAgainWhenItsShapeArrives()
        {
            // bob's client first draws the handle alone, 8 vertices, and then the full 264 once
            // the shape reaches it within 50 ticks. After splitting a line on spaces, field 1 is
            // the count.
            string output = Play.Run(Plus + "join bob\ngive bob coinage:punch 1 {\"coinShape\": 1}\nrender bob\ntick 50\nrender bob\n");
            Assert.Equal(new[] { 8, 264 }, Renders(output).Select(l => int.Parse(l.Split(' ')[1])));
        }

        [Fact]
        public void ADisplayGetsItsOwnCopyTexturedFromTheDisplayAtlas()
        {
            // Index 1 is the display render, since the hand render is printed first.
            string output = Play.Run(Plus + "render alice\nrender alice display\n");
            Assert.Contains("[client alice] display atlas: coinage:item/metal inserted as 1", output);
            Assert.Equal("display: 264 vertices, display copy, 1 x 1.226, reflective Weak+None, texture coinage:item/metal", Renders(output)[1]);
        }
    }
}
