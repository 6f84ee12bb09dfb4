using System;
using System.IO;
using System.IO.Enumeration;
using System.ComponentModel.Design;
using Vintagestory.API.Datastructures;
using System.Reflection.Metadata;
using Vintagestory.API.Common;
using Vintagestory.API;
using System.Security.Cryptography.X509Certificates;
using Vintagestory.API.MathTools;
using Vintagestory.API.Client;
using Vintagestory.API.Server;
using System.Security.Cryptography;

namespace syvafen
{
    /// <summary>
    /// Mod entry point. It loads the settings, trims the crafting recipes to one variant and
    /// registers every holder class under the mod's ID.
    /// </summary>
    public class syvafenModSystem : ModSystem
    {
        /// <summary>
        /// Static so that the settings read in StartPre are still there when the recipes are trimmed.
        /// </summary>
        public static HolderConfig Config;

        /// <summary>
        /// StartPre runs first, so Config is already set when AssetsFinalize reads HolderRecipeType.
        /// </summary>
        public override void StartPre(ICoreAPI api)
        {
            string modFolder = "NDLTorchHolders";
            string configName = "syvafen.json";

            // Ensure mod config folder exists
            string configPath = Path.Combine(api.GetOrCreateDataPath("ModConfig"), modFolder);
            // The folder is created first so that the default file written below has a place to
            // go.
            if (!Directory.Exists(configPath))
            {
                Directory.CreateDirectory(configPath);
            }

            // Set full config path (relative to ModConfig folder)
            string fullConfigPath = Path.Combine(modFolder, configName);
            // The path is relative to the ModConfig folder, so it resolves to
            // ModConfig/NDLTorchHolders/syvafen.json.
            Config = api.LoadModConfig<HolderConfig>(fullConfigPath);

            // A null result means there is no config file yet. Defaults are used and written out
            // so the player can edit them.
            if (Config == null)
            {
                Config = new HolderConfig(); // Defaults will apply
                api.StoreModConfig(Config, fullConfigPath);
            }
        }

        public override void Start(ICoreAPI api)
        {
            base.Start(api);

            // Register item class
            api.RegisterItemClass(Mod.Info.ModID + ".WoodenHolder", typeof(src.legacy.WoodenHolder));

            // Register all block classes
            api.RegisterBlockClass(Mod.Info.ModID + ".WallEmpty", typeof(src.legacy.WallEmpty));
            api.RegisterBlockClass(Mod.Info.ModID + ".WallFilled", typeof(src.legacy.WallFilled));
            api.RegisterBlockClass(Mod.Info.ModID + ".GroundEmpty", typeof(src.legacy.GroundEmpty));
            api.RegisterBlockClass(Mod.Info.ModID + ".GroundFilled", typeof(src.legacy.GroundFilled));
            api.RegisterBlockClass(Mod.Info.ModID + ".HangingEmpty", typeof(src.legacy.HangingEmpty));
            api.RegisterBlockClass(Mod.Info.ModID + ".HangingFilled", typeof(src.legacy.HangingFilled));

            // The Legacy classes are registered separately from the newer ones, so blocks already
            // placed under the legacy codes still resolve.
            api.RegisterItemClass(Mod.Info.ModID + ".LegacyBaseWoodenHolder", typeof(syvafen.src.legacy.LegacyBaseWoodenHolder));
            api.RegisterBlockClass(Mod.Info.ModID + ".LegacyWoodenHolderEmpty", typeof(syvafen.src.legacy.LegacyWoodenHolderEmpty));
            api.RegisterBlockClass(Mod.Info.ModID + ".LegacyWoodenHolderFilled", typeof(syvafen.src.legacy.LegacyWoodenHolderFilled));
            api.RegisterBlockClass(Mod.Info.ModID + ".LegacyGroundHolderEmpty", typeof(syvafen.src.legacy.LegacyGroundHolderEmpty));
            api.RegisterBlockClass(Mod.Info.ModID + ".LegacyGroundHolderFilled", typeof(syvafen.src.legacy.LegacyGroundHolderFilled));
            api.RegisterBlockClass(Mod.Info.ModID + ".LegacyHangingHolderEmpty", typeof(syvafen.src.legacy.LegacyHangingHolderEmpty));
            api.RegisterBlockClass(Mod.Info.ModID + ".LegacyHangingHolderFilled", typeof(syvafen.src.legacy.LegacyHangingHolderFilled));
        }

        /// <summary>
        /// Grid recipes load in the asset phase, after every mod's Start, so they are trimmed here,
        /// once they are there.
        /// </summary>
        public override void AssetsFinalize(ICoreAPI api)
        {
            // Normalize and validate the recipe type
            string selected = Config.HolderRecipeType?.Trim().ToLowerInvariant();

            // The value is logged after trimming and lowercasing, so " Clay " shows up here as
            // "clay".
            api.World.Logger.Notification($"NDLTorchholders: Selected recipe = {selected}");

            // Remove the OPPOSITE recipe group
            int removed = api.World.GridRecipes.RemoveAll(r =>
                r.Name != null &&
                r.Name.Domain == "syvafen" &&
                (
                    (selected == "default" && r.IngredientPattern != "ST") ||
                    (selected == "clay" && r.IngredientPattern != "NST")
                )
            );
            // Only the values "default" and "clay" remove anything. Any other value, or a null
            // one, leaves every syvafen recipe in place and logs 0.
            api.World.Logger.Notification($"NDLTorchholders: Removed {removed} recipes");
        }

        /// <summary>
        /// This is serialized to and from syvafen.json. The property name is the JSON key.
        /// </summary>
        public class HolderConfig
        {
            public string HolderRecipeType { get; set; } = "default";
        }
    }
}
