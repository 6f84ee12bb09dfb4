/*
 * Sets up the mod. Before the other start-up steps, it stores the API, logger and mod id in static
 * properties and applies every Harmony patch in the assembly under the mod id. It then registers
 * the roller item, the construction and boat entities, the attachment behavior and the boat's
 * mountable seat. Dispose removes those patches and clears the statics.
 */
using HarmonyLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.CommandAbbr;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.API.Config;
using Vintagestory.GameContent;

namespace shipwright
{
    public class shipwrightCore : ModSystem
    {
        // Provide centralized access if needed
        public static ILogger Logger { get; private set; }
        public static string ModId { get; private set; }
        public static ICoreAPI Api { get; private set; }
        public static Harmony HarmonyInstance { get; private set; }

        public override void StartPre(ICoreAPI api)
        {
            base.StartPre(api);
            Api = api;
            Logger = Mod.Logger;
            ModId = Mod.Info.ModID;

            // Using the mod id as the Harmony id lets Dispose remove these patches by that same
            // id.
            HarmonyInstance = new Harmony(ModId);
            HarmonyInstance.PatchAll();
        }

        public override void Start(ICoreAPI api)
        {
            base.Start(api);

            api.RegisterItemClass("ItemShipwrightRoller", typeof(ItemShipwrightRoller));
            api.RegisterEntity("EntityShipwrightConstruction", typeof(EntityShipwrightConstruction));
            api.RegisterCollectibleBehaviorClass("InteractibleAttachment", typeof(CollectibleBehaviorInteractibleAttachment));
            
            api.RegisterEntity("EntityShipwrightBoat", typeof(EntityShipwrightBoat));
            // Mount data under the code "shipwrightboat" is resolved to seats through
            // EntityRideableSeat.GetMountable.
            api.RegisterMountable("shipwrightboat", EntityRideableSeat.GetMountable);

        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            base.StartClientSide(api);
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            base.StartServerSide(api);
        }

        public override void Dispose()
        {
            // The null-conditional call covers a Dispose that runs without StartPre having created
            // the Harmony instance; the statics are cleared afterwards.
            HarmonyInstance?.UnpatchAll(ModId);
            HarmonyInstance = null;
            Logger = null;
            ModId = null;
            Api = null;
            base.Dispose();
        }
    }
}
