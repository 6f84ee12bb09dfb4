// The example host: loads the four parts into the stand-in game and plays the player actions that it
// reads, one a line, printing what the players and the log would see.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Stubs;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Example
{
    /// <summary>
    /// Wraps one Game and a writer. Do turns a single command line into calls on the game and
    /// prints any result. Run supplies lines with comments and blank space already removed and
    /// calls game.Sync after each one.
    /// </summary>
    public class Host
    {
        readonly Game game;
        readonly TextWriter output;

        public Host(Game game, TextWriter output) { this.game = game; this.output = output; }

        public static void Main(string[] args)
        {
            // With no argument, each run gets a new data folder under the temp path, named with a
            // GUID in "N" format (32 hex digits with no dashes), so runs never reuse the same
            // directory.
            string data = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "example-" + Guid.NewGuid().ToString("N"));
            Run(Console.In, Console.Out, data);
        }

        /// <summary>The parts: each folder beside the solution with a modinfo.json, built beside this host.</summary>
        public static IEnumerable<Part> FindParts()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Mods.sln"))) root = Path.GetDirectoryName(root) ?? throw new DirectoryNotFoundException("Mods.sln");
            // Only sibling folders that contain a modinfo.json count. Ordering by path makes the
            // parts load in the same order on every run.
            foreach (string folder in Directory.GetDirectories(root).Where(d => File.Exists(Path.Combine(d, "modinfo.json"))).OrderBy(d => d))
            {
                // Single throws when a folder has no .csproj or more than one. The DLL is then
                // expected in this host's own output folder, named after that project.
                string project = Path.GetFileNameWithoutExtension(Directory.GetFiles(folder, "*.csproj").Single());
                yield return new Part(folder, Path.Combine(AppContext.BaseDirectory, project + ".dll"));
            }
        }

        public static void Run(TextReader input, TextWriter output, string dataDir)
        {
            // FindParts yields lazily, so folders are searched only when Game enumerates them. The
            // game's log lines go to the same writer as command output.
            var game = new Game(dataDir, FindParts(), output.WriteLine);
            game.Start();
            var host = new Host(game, output);
            string line;
            while ((line = input.ReadLine()) != null)
            {
                int comment = line.IndexOf('#');
                // A '#' starts a comment only at the start of the line or after whitespace, and
                // only the first '#' is checked. For example, "tick 5 # wait" becomes "tick 5",
                // but "give bob a#b" is kept whole.
                if (comment == 0 || comment > 0 && char.IsWhiteSpace(line[comment - 1])) line = line.Substring(0, comment);
                line = line.Trim();
                if (line.Length == 0) continue;
                output.WriteLine("> " + line);
                // A failure in the command or in the sync that follows is printed as "error:" plus
                // the inner exception's message, if there is one. The loop then goes on to the
                // next line.
                try { host.Do(line); game.Sync(); }
                catch (Exception e) { output.WriteLine("error: " + (e.InnerException ?? e).Message); }
            }
            // Stop runs only once the input is exhausted, after every line has been played.
            game.Stop();
        }

        static Vec3d ParsePos(string text)
        {
            // Parsing uses the invariant culture, so "1.5" is read the same whatever the machine's
            // locale. The value must be exactly three comma-separated numbers with no spaces,
            // because a space already splits words.
            double[] xyz = text.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            if (xyz.Length != 3) throw new FormatException($"{text} is not X,Y,Z");
            return new Vec3d(xyz[0], xyz[1], xyz[2]);
        }

        static BlockPos ParseBlockPos(string text)
        {
            Vec3d pos = ParsePos(text);
            // Floor instead of a cast sends negative coordinates to the block below. For example,
            // -0.5 gives block -1, whereas (int)-0.5 would give 0.
            return new BlockPos((int)Math.Floor(pos.X), (int)Math.Floor(pos.Y), (int)Math.Floor(pos.Z));
        }

        /// <summary>
        /// Turns degrees into radians; for example "90" becomes π/2 ≈ 1.5708.
        /// </summary>
        static float Radians(string degrees) => (float)(double.Parse(degrees, CultureInfo.InvariantCulture) * Math.PI / 180);

        public void Do(string line)
        {
            // Splitting drops empty entries, so runs of spaces count as one. Run never passes a
            // blank line, so words[0] exists.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A missing argument throws with the verb and the argument's index, and Run prints
            // that as an error.
            string Arg(int i) => i < words.Length ? words[i] : throw new ArgumentException($"{words[0]}: argument {i} is missing");
            // Rejoins the words from index i with single spaces, so free text such as chat or JSON
            // loses any repeated spaces.
            string Rest(int i) => string.Join(' ', words.Skip(i));
            switch (words[0])
            {
                case "join":
                    game.Join(Arg(1), words.Skip(2).ToArray());
                    break;
                case "give":
                {
                    ServerPlayer player = game.Player(Arg(1));
                    CollectibleObject collectible = game.Server.GetCollectible(new AssetLocation(Arg(2))) ?? throw new ArgumentException($"no item or block {Arg(2)}");
                    // The count is optional and defaults to 1. Anything after it is parsed as a
                    // JSON object for the stack's attributes.
                    var stack = new ItemStack(collectible, words.Length > 3 ? int.Parse(Arg(3)) : 1);
                    if (words.Length > 4) stack.Attributes = new TreeAttribute(JObject.Parse(Rest(4)));
                    // The description is taken before TryGiveItemstack, because that call can
                    // lower stack.StackSize. What remains afterwards is reported as not fitting.
                    string given = stack.ToString();
                    output.WriteLine(player.Inventory.TryGiveItemstack(stack) ? $"gave {given} to {player.PlayerName}"
                        + (stack.StackSize > 0 ? $", {stack.StackSize} did not fit" : "") : $"{player.PlayerName} has no room");
                    break;
                }
                case "select":
                    // This changes the active slot on the server player's inventory. Clients see
                    // the change only after the following Sync.
                    game.Player(Arg(1)).Inventory.ActiveHotbarSlotNumber = int.Parse(Arg(2));
                    break;
                case "at":
                    // Yaw and pitch are optional degrees; each one left out is passed as null.
                    game.Move(game.Player(Arg(1)).Entity.EntityId, ParsePos(Arg(2)), words.Length > 3 ? Radians(Arg(3)) : null, words.Length > 4 ? Radians(Arg(4)) : null);
                    break;
                case "look":
                {
                    var entity = game.Player(Arg(1)).Entity;
                    // The eye sits at the entity's feet position plus LocalEyePos.Y.
                    Vec3d eye = entity.Pos.XYZ.Add(0, entity.LocalEyePos.Y, 0), target;
                    // The target is looked up as a player name first, then as a numeric entity id,
                    // and otherwise read as X,Y,Z. Entity targets are aimed at half their
                    // selection height.
                    var other = game.Players.FirstOrDefault(p => p.PlayerName == Arg(2))?.Entity
                        ?? (long.TryParse(Arg(2), out long id) ? game.Server.Entities[id] : null);
                    target = other != null ? other.Pos.XYZ.Add(0, other.SelectionHeight / 2, 0) : ParsePos(Arg(2));
                    double dx = target.X - eye.X, dy = target.Y - eye.Y, dz = target.Z - eye.Z;
                    // Yaw is atan2(dx, dz) and pitch is atan2(dy, horizontal distance). For
                    // example, a target 3 blocks along +X at eye height gives dx=3, dz=0, so yaw
                    // π/2 and pitch 0. The position itself is unchanged.
                    game.Move(entity.EntityId, entity.Pos.XYZ, (float)Math.Atan2(dx, dz), (float)Math.Atan2(dy, Math.Sqrt(dx * dx + dz * dz)));
                    break;
                }
                case "key":
                    // The key name is parsed case-insensitively. "down" presses the key and any
                    // other third word releases it; the third word must be present.
                    game.Clients[game.Player(Arg(1)).PlayerName].Key(Enum.Parse<GlKeys>(Arg(2), true), Arg(3) == "down");
                    break;
                case "tick":
                    game.Tick(int.Parse(Arg(1)));
                    break;
                case "chat":
                    game.Chat(game.Player(Arg(1)), Rest(2));
                    break;
                case "show":
                {
                    // Reads the client's own copy of the inventory, so it shows what that player
                    // would see after the last sync, not the server's slots.
                    GameSide client = game.Clients[game.Player(Arg(1)).PlayerName];
                    PlayerInventoryManager inventory = client.OwnInventory;
                    for (int i = 0; i < inventory.Hotbar.Length; i++)
                    {
                        ItemSlot slot = inventory.Hotbar[i];
                        // Empty slots are skipped, except the active one, which is always listed
                        // and marked with "*".
                        if (slot.Empty && i != inventory.ActiveHotbarSlotNumber) continue;
                        var info = new StringBuilder();
                        slot.Itemstack?.Collectible.GetHeldItemInfo(slot, info, client, false);
                        output.WriteLine($"{(i == inventory.ActiveHotbarSlotNumber ? "*" : " ")}{i}: {slot.Itemstack?.ToString() ?? "empty"}"
                            + (slot.Empty ? "" : $" \"{slot.Itemstack.Collectible.GetHeldItemName(slot.Itemstack)}\"")
                            + string.Concat(info.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => " | " + l.TrimEnd())));
                    }
                    break;
                }
                case "render":
                {
                    GameSide client = game.Clients[game.Player(Arg(1)).PlayerName];
                    ItemStack stack = client.OwnInventory.ActiveHotbarSlot.Itemstack ?? throw new ArgumentException($"{Arg(1)} holds nothing");
                    // A third word, if given, must be "display"; the word alone selects the
                    // display mesh.
                    if (words.Length > 2 && Arg(2) != "display") throw new ArgumentException($"render: {Arg(2)} is not display");
                    bool display = words.Length > 2;
                    MeshData mesh;
                    string how;
                    if (display)
                    {
                        // The display path needs a collectible that implements
                        // IContainedMeshSource. Its mesh is generated against the display atlas at
                        // block position 0,0,0.
                        var source = stack.Collectible as Vintagestory.GameContent.IContainedMeshSource ?? throw new ArgumentException($"{stack.Collectible.Code} has no display mesh");
                        mesh = source.GenMesh(stack, client.DisplayAtlas, new BlockPos(0, 0, 0));
                        how = "display copy";
                    }
                    else
                    {
                        // The hand path casts to Item, so a block held in hand fails here. The
                        // plain tesselated mesh is wrapped as the starting ModelRef.
                        client.TesselateItem((Item)stack.Collectible, out MeshData plain, client.GetTextureSource((Item)stack.Collectible));
                        var info = new ItemRenderInfo { ModelRef = new MultiTextureMeshRef(plain) };
                        MultiTextureMeshRef before = info.ModelRef;
                        int uploads = client.Uploads;
                        stack.Collectible.OnBeforeRender(client, stack, EnumItemRenderTarget.HandFp, ref info);
                        mesh = info.ModelRef.Mesh;
                        // Compares references and the client's upload counter. An unchanged
                        // ModelRef means the plain item mesh was kept. A new ref with more uploads
                        // is "new upload". A new ref with the same count reused an earlier upload.
                        how = info.ModelRef == before ? "item mesh" : client.Uploads > uploads ? "new upload" : "cached upload";
                    }
                    // DefaultIfEmpty makes a mesh with no vertices report a size of 0 x 0 instead
                    // of Max throwing on an empty list. x and y are read from every third float of
                    // xyz.
                    var xs = Enumerable.Range(0, mesh.VerticesCount).Select(i => mesh.xyz[i * 3]).DefaultIfEmpty().ToList();
                    var ys = Enumerable.Range(0, mesh.VerticesCount).Select(i => mesh.xyz[i * 3 + 1]).DefaultIfEmpty().ToList();
                    // Each vertex's reflective mode is taken from its flags with ReflectiveMask,
                    // shifted down by ReflectiveBitPos; the distinct modes are joined with "+".
                    var modes = mesh.Flags.Take(mesh.VerticesCount).Select(f => (EnumReflectiveMode)((f & MeshData.ReflectiveMask) >> MeshData.ReflectiveBitPos)).Distinct();
                    // Only this first part is formatted with the invariant culture, so the sizes
                    // use a dot, shown with at most three decimals (1 prints as "1", 0.5 as
                    // "0.5").
                    output.WriteLine(FormattableString.Invariant($"{(display ? "display" : "hand")}: {mesh.VerticesCount} vertices, {how}, {xs.Max() - xs.Min():0.###} x {ys.Max() - ys.Min():0.###}, ")
                        + $"reflective {string.Join("+", modes)}, texture {(display ? client.DisplayAtlas : client.ItemAtlas).NameOf(mesh.TextureId)}");
                    break;
                }
                case "craft":
                    output.WriteLine(game.Craft(game.Player(Arg(1)), Arg(2)));
                    break;
                case "merge":
                    // Both slot numbers are required and parsed as integers; the game's result
                    // text is printed as it is.
                    output.WriteLine(game.Merge(game.Player(Arg(1)), int.Parse(Arg(2)), int.Parse(Arg(3))));
                    break;
                case "heat":
                {
                    ItemSlot slot = game.Player(Arg(1)).Inventory.ActiveHotbarSlot;
                    // Sets the temperature of the stack in the server player's active slot; the
                    // value uses the invariant culture.
                    slot.Itemstack.Collectible.SetTemperature(game.Server, slot.Itemstack, float.Parse(Arg(2), CultureInfo.InvariantCulture));
                    break;
                }
                case "drop":
                    // The count defaults to 1.
                    game.Drop(game.Player(Arg(1)), words.Length > 2 ? int.Parse(Arg(2)) : 1);
                    break;
                case "creative":
                    // Prints every stack of every creative list, each one prefixed with that
                    // list's tabs joined by commas.
                    foreach (CreativeTabAndStackList list in game.Server.GetCollectible(new AssetLocation(Arg(1))).CreativeInventoryStacks)
                        foreach (JsonItemStack stack in list.Stacks)
                            output.WriteLine($"{string.Join(",", list.Tabs)}: {stack.ResolvedItemstack}");
                    break;
                case "gui":
                {
                    // Acts on the most recently opened dialog.
                    GuiDialog dialog = game.Clients[game.Player(Arg(1)).PlayerName].Dialogs.LastOrDefault() ?? throw new ArgumentException($"{Arg(1)} has no dialog open");
                    // Two words list the dialog's elements and values. Three words click the named
                    // element. More words set that element to the rest of the line.
                    if (words.Length == 2)
                    {
                        output.WriteLine($"dialog {dialog.SingleComposer.DialogName}");
                        foreach (var (key, element) in dialog.SingleComposer.Elements)
                            output.WriteLine($"  {key}: {element.Value}" + (element.Choices == null ? "" : $" (of {string.Join(", ", element.Choices)})"));
                    }
                    else if (words.Length == 3) dialog.SingleComposer[Arg(2)].Click();
                    else dialog.SingleComposer[Arg(2)].Set(Rest(3));
                    break;
                }
                // These cases are tried in order. A bare "use" acts on nothing. A second word
                // without a comma is an entity id, with an optional third word passed along.
                // Anything else is a block position. For example, "use bob 12" targets entity 12,
                // and "use bob 1,2,3 up" targets the upper face of block 1,2,3.
                case "use" when words.Length == 2:
                    game.Use(game.Player(Arg(1)), (BlockSelection)null);
                    break;
                case "use" when !Arg(2).Contains(','):
                    game.Use(game.Player(Arg(1)), long.Parse(Arg(2)), words.Length > 3 ? Arg(3) : null);
                    break;
                case "use":
                {
                    BlockFacing face = BlockFacing.FromCode(Arg(3)) ?? throw new ArgumentException($"{Arg(3)} is not a face");
                    BlockPos pos = ParseBlockPos(Arg(2));
                    // The hit position is always the block's centre, 0.5,0.5,0.5.
                    game.Use(game.Player(Arg(1)), new BlockSelection { Position = pos, Face = face, HitPosition = new Vec3d(0.5, 0.5, 0.5) });
                    break;
                }
                case "spawn":
                {
                    // An unknown entity type code fails here, before the position is parsed. The
                    // entity is placed at the exact X,Y,Z given, with no flooring.
                    Entity entity = game.Server.CreateEntity(game.Server.GetEntityType(new AssetLocation(Arg(1))) ?? throw new ArgumentException($"no entity type {Arg(1)}"));
                    Vec3d pos = ParsePos(Arg(2));
                    entity.Pos.SetPos(pos.X, pos.Y, pos.Z);
                    game.Spawn(entity);
                    break;
                }
                case "entity":
                {
                    Entity entity = game.Server.Entities[long.Parse(Arg(1))];
                    var attachable = entity.GetBehavior<Vintagestory.GameContent.EntityBehaviorAttachable>();
                    // Attached slots are paired with their names by index. They are shown only
                    // when the entity has the attachable behaviour.
                    output.WriteLine($"{entity.Code} #{entity.EntityId} at {entity.Pos.XYZ} watched {entity.WatchedAttributes}"
                        + (attachable == null ? "" : " attached " + string.Join(", ", attachable.SlotNames.Select((n, i) => $"{n}: {attachable.Slots[i].Itemstack?.ToString() ?? "empty"}"))));
                    break;
                }
                case "attach":
                case "detach":
                    // One game call serves both verbs; the verb itself decides between attaching
                    // and detaching.
                    output.WriteLine(game.Attach(game.Player(Arg(1)), long.Parse(Arg(2)), Arg(3), words[0] == "attach"));
                    break;
                case "setblock":
                {
                    Block block = game.Server.GetBlock(new AssetLocation(Arg(1))) ?? throw new ArgumentException($"no block {Arg(1)}");
                    // The position is floored to a block; the block is set by its numeric id.
                    game.Server.SetBlock(block.BlockId, ParseBlockPos(Arg(2)));
                    break;
                }
                case "block":
                    output.WriteLine(game.Server.GetBlock(ParseBlockPos(Arg(1))).Code);
                    break;
                case "claim":
                    // Records a claim for the named player between two corner blocks, both
                    // floored. The game keeps it in its LandClaims list.
                    game.LandClaims.Add((game.Player(Arg(1)).PlayerName, ParseBlockPos(Arg(2)), ParseBlockPos(Arg(3))));
                    break;
                case "break":
                    game.Break(game.Player(Arg(1)), ParseBlockPos(Arg(2)));
                    break;
                case "pick":
                    // The position is parsed twice, once to find the block and once for
                    // OnPickBlock; both parses give the same block.
                    output.WriteLine($"{Arg(1)} picks {game.Server.GetBlock(ParseBlockPos(Arg(2))).OnPickBlock(game.Server, ParseBlockPos(Arg(2)))}");
                    break;
                case "recipes":
                    // With a domain word, only recipes whose name is in that domain are listed;
                    // without one, every grid recipe is.
                    foreach (GridRecipe recipe in game.Server.GridRecipes.Where(r => words.Length < 2 || r.Name.Domain == Arg(1)))
                        output.WriteLine($"{recipe.Name} {recipe.IngredientPattern} -> {recipe.Output.Quantity}x {recipe.Output.Code}");
                    break;
                default:
                    // Any other first word ends the line with an error, and Run prints it.
                    throw new ArgumentException($"unknown verb {words[0]}");
            }
        }
    }
}
