// Stand-in for the game's modding API (Vintagestory.API.Common): only what the parts, the example
// host and the tests call. Written from those calls; the real game is not on any registry.
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory.API
{
    /// <summary>What modinfo.json says of a part.</summary>
    public class ModInfo
    {
        public string ModID { get; set; }
    }
}

namespace Vintagestory.API.Common
{
    public enum EnumAppSide { Server = 1, Client = 2 }
    public enum EnumChatType { Notification, OthersMessage, CommandSuccess, CommandError }
    public delegate bool ActionConsumable<T>(T t1);

    public interface ILogger
    {
        void Log(string level, string message, params object[] args);
        void Notification(string message, params object[] args) => Log("notification", message, args);
        void Warning(string message, params object[] args) => Log("warning", message, args);
        void Error(string message, params object[] args) => Log("error", message, args);
    }

    public class Mod
    {
        public ModInfo Info { get; internal set; }
        public ILogger Logger { get; internal set; }
    }

    public abstract class ModSystem
    {
        public Mod Mod { get; internal set; }
        public virtual bool ShouldLoad(EnumAppSide forSide) => true;
        public virtual void StartPre(ICoreAPI api) { }
        public virtual void Start(ICoreAPI api) { }
        public virtual void AssetsFinalize(ICoreAPI api) { }
        public virtual void StartServerSide(ICoreServerAPI api) { }
        public virtual void StartClientSide(ICoreClientAPI api) { }
        public virtual void Dispose() { }
    }

    public interface IEventAPI
    {
        long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0);
        long RegisterCallback(Action<float> onDelayedCallback, int millisecondDelay);
    }

    public interface ICoreAPI
    {
        EnumAppSide Side { get; }
        IWorldAccessor World { get; }
        ILogger Logger { get; }
        IEventAPI Event { get; }
        string GetOrCreateDataPath(string foldername);
        T LoadModConfig<T>(string filename);
        void StoreModConfig<T>(T jsonSerializeableData, string filename);
        void RegisterItemClass(string className, Type itemType);
        void RegisterBlockClass(string blockClassName, Type blockType);
        IModLoader ModLoader { get; }
        void RegisterEntity(string className, Type entity);
        void RegisterEntityBehaviorClass(string className, Type entityBehavior);
        void RegisterCollectibleBehaviorClass(string className, Type collectibleBehavior);
        void RegisterMountable(string className, Vintagestory.GameContent.GetMountableDelegate mountableInstancer);
    }

    public interface IModLoader
    {
        T GetModSystem<T>() where T : ModSystem;
    }

    public interface IBlockAccessor
    {
        Block GetBlock(BlockPos pos);
        Block GetBlock(AssetLocation code);
        void SetBlock(int blockId, BlockPos pos);
    }

    public interface IWorldAccessor
    {
        EnumAppSide Side { get; }
        ILogger Logger { get; }
        IPlayer[] AllOnlinePlayers { get; }
        long ElapsedMilliseconds { get; }
        void RayTraceForSelection(Vec3d fromPos, Vec3d toPos, ref BlockSelection blockSelection, ref EntitySelection entitySelection);
        IBlockAccessor BlockAccessor { get; }
        List<GridRecipe> GridRecipes { get; }
        Item GetItem(AssetLocation itemCode);
        Block GetBlock(AssetLocation blockCode);
        void SpawnItemEntity(ItemStack itemstack, Vec3d position, Vec3d velocity = null);
        void PlaySoundAt(AssetLocation location, double posx, double posy, double posz, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32, float volume = 1);
        void PlaySoundAt(AssetLocation location, Entity atEntity, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32, float volume = 1);
        IClassRegistryAPI ClassRegistry { get; }
        EntityProperties GetEntityType(AssetLocation entityCode);
        void SpawnEntity(Entity entity);
        void PlaySoundFor(AssetLocation location, IPlayer forPlayer, bool randomizePitch = true, float range = 32, float volume = 1);
        ILandClaimAPI Claims { get; }
    }

    public enum EnumBlockAccessFlags { BuildOrBreak = 1 }

    public interface ILandClaimAPI
    {
        /// <summary>Whether the player may do this at pos; a refusal is printed.</summary>
        bool TryAccess(IPlayer player, BlockPos pos, EnumBlockAccessFlags accessFlag);
    }

    public interface IPlayer
    {
        string PlayerUID { get; }
        string PlayerName { get; }
        EntityPlayer Entity { get; }
        IPlayerInventoryManager InventoryManager { get; }
        bool HasPrivilege(string privilegeCode);
    }

    public interface IPlayerInventoryManager
    {
        ItemSlot ActiveHotbarSlot { get; }
        int ActiveHotbarSlotNumber { get; set; }
        bool TryGiveItemstack(ItemStack itemstack, bool slotNotifyEffect = false);
    }

    public class EntityControls
    {
        public bool Sneak, CtrlKey;
    }

    public class EntityAgent : Entity
    {
        public EntityControls Controls = new EntityControls();
        public virtual ItemSlot ActiveHandItemSlot => null;
    }

    public enum EnumHandling { PassThrough, PreventDefault, PreventSubsequent }
    public enum EnumInteractMode { Interact }
    public class DamageSource { }

    public abstract class CollectibleBehavior
    {
        protected CollectibleObject collObj;
        public CollectibleBehavior(CollectibleObject collObj) { this.collObj = collObj; }
        public virtual void OnLoaded(ICoreAPI api) { }
    }

    public class Shape { }

    public class BakedCompositeTexture
    {
        public int TextureSubId;
    }

    public class CompositeTexture
    {
        [Newtonsoft.Json.JsonConverter(typeof(AssetLocationConverter))] public AssetLocation Base;
        public BakedCompositeTexture Baked;
    }

    public interface IClassRegistryAPI
    {
        Entity CreateEntity(EntityProperties entityType);
    }

    public class EntityPlayer : EntityAgent
    {
        public IPlayer Player { get; internal set; }
        public override ItemSlot ActiveHandItemSlot => Player?.InventoryManager.ActiveHotbarSlot;
    }

    public class BlockSelection
    {
        public BlockPos Position;
        public BlockFacing Face;
        public Vec3d HitPosition;
    }

    public class EntitySelection
    {
        public Entity Entity;
        public Vec3d HitPosition;
    }

    public enum EnumAnimationBlendMode { Add, Average, AddAverage }

    public class AnimationMetaData
    {
        public string Code;
        public string Animation;
        public float Weight = 1;
        public float EaseInSpeed = 10;
        public float EaseOutSpeed = 10;
        public EnumAnimationBlendMode BlendMode;
        public Dictionary<string, float> ElementWeight = new Dictionary<string, float>();
        public Dictionary<string, EnumAnimationBlendMode> ElementBlendMode = new Dictionary<string, EnumAnimationBlendMode>();
        /// <summary>
        /// In this stub Init returns the object unchanged. The game's Init also derives extra
        /// values from the codes before the metadata is used.
        /// </summary>
        public AnimationMetaData Init() => this;
    }

    public interface IAnimationManager
    {
        bool StartAnimation(AnimationMetaData animdata);
        bool StartAnimation(string configCode);
        void StopAnimation(string code);
        bool IsAnimationActive(params string[] anims);
    }

    /// <summary>Records which animations run on an entity and tells the host of each change.</summary>
    public class AnimationManager : IAnimationManager
    {
        internal Entity entity;
        public Dictionary<string, AnimationMetaData> ActiveAnimationsByAnimCode { get; } = new Dictionary<string, AnimationMetaData>();

        public bool StartAnimation(AnimationMetaData animdata)
        {
            string code = animdata.Code ?? animdata.Animation;
            if (ActiveAnimationsByAnimCode.ContainsKey(code)) return false;
            ActiveAnimationsByAnimCode[code] = animdata;
            (entity.Api as GameSide)?.Print($"animation {code} starts on {entity.Name}");
            return true;
        }

        /// <summary>
        /// This stub builds fresh metadata with both codes set to configCode, so any code starts.
        /// The game looks the code up among the entity type's configured animations and returns
        /// false when it finds none.
        /// </summary>
        public bool StartAnimation(string configCode) => StartAnimation(new AnimationMetaData { Code = configCode, Animation = configCode });

        public void StopAnimation(string code)
        {
            if (code != null && ActiveAnimationsByAnimCode.Remove(code)) (entity.Api as GameSide)?.Print($"animation {code} stops on {entity.Name}");
        }

        public bool IsAnimationActive(params string[] anims) => anims.Any(ActiveAnimationsByAnimCode.ContainsKey);
    }
}
