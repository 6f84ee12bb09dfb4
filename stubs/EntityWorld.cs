// Stand-in for the game itself: the entity types a side knows, entity and behaviour classes, spawning
// through the game, and a client's texture atlases for entities, items and displays.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace Stubs
{
    public partial class GameSide : IClassRegistryAPI
    {
        public readonly List<EntityProperties> EntityTypes = new List<EntityProperties>();
        public TextureAtlas Atlas, ItemAtlas, DisplayAtlas;
        public ITextureAtlasAPI EntityTextureAtlas => Atlas;
        public ITextureAtlasAPI ItemTextureAtlas => ItemAtlas;
        public IClassRegistryAPI ClassRegistry => this;

        public void RegisterEntity(string className, Type entity) => classes["entity:" + className] = entity;
        public void RegisterEntityBehaviorClass(string className, Type entityBehavior) => classes["entitybehavior:" + className] = entityBehavior;
        public void RegisterCollectibleBehaviorClass(string className, Type collectibleBehavior) => classes["collectiblebehavior:" + className] = collectibleBehavior;
        /// <summary>
        /// Empty body: the mountable instancer is dropped, unlike the game, which registers it
        /// under that class name.
        /// </summary>
        public void RegisterMountable(string className, GetMountableDelegate mountableInstancer) { }

        internal Type EntityBehaviorClass(string code) =>
            classes.TryGetValue("entitybehavior:" + code, out var type) ? type : throw new InvalidOperationException($"no entity behaviour {code} is registered");

        CollectibleBehavior[] MakeBehaviors(CollectibleObject collectible, JToken behaviors) =>
            (behaviors ?? new JArray()).Select(b => (string)b["name"]).Where(name =>
            {
                if (classes.ContainsKey("collectiblebehavior:" + name)) return true;
                Logger.Error($"{collectible.Code}: no collectible behaviour {name} is registered");
                return false;
            }).Select(name => (CollectibleBehavior)Activator.CreateInstance(classes["collectiblebehavior:" + name], collectible)).ToArray();

        /// <summary>
        /// Reads only code, class, attributes, behaviors and client textures; variant groups,
        /// shapes and the rest of the asset are ignored, unlike the game.
        /// </summary>
        void LoadEntityType(string domain, string file)
        {
            var json = JObject.Parse(File.ReadAllText(file));
            var type = new EntityProperties
            {
                Code = new AssetLocation(domain, (string)Prop(json, "code")),
                Class = (string)Prop(json, "class"),
                Attributes = new JsonObject(Prop(json, "attributes")),
                Behaviors = (Prop(json, "behaviors") ?? new JArray()).Select(b => new JsonObject(b)).ToArray()
            };
            foreach (var texture in (JObject)Prop(json, "client")?["textures"] ?? new JObject())
                type.Client.Textures[texture.Key] = texture.Value.ToObject<CompositeTexture>();
            EntityTypes.Add(type);
        }

        public EntityProperties GetEntityType(AssetLocation entityCode) => EntityTypes.FirstOrDefault(t => t.Code == entityCode);

        public Entity CreateEntity(EntityProperties entityType)
        {
            var entity = (Entity)Activator.CreateInstance(classes.TryGetValue("entity:" + entityType.Class, out var type) ? type : typeof(Entity));
            entity.Properties = entityType;
            return entity;
        }

        public void SpawnEntity(Entity entity) => Game.Spawn(entity);

        /// <summary>Makes this client's copy of a server entity, with its watched attributes; the client tesselates it.</summary>
        internal void AddCopy(Entity original)
        {
            Entity copy = original.Properties == null ? new EntityPlayer() : CreateEntity(GetEntityType(original.Code));
            copy.EntityId = original.EntityId;
            copy.Code = original.Code;
            copy.Api = this;
            copy.Pos.SetPos(original.Pos.X, original.Pos.Y, original.Pos.Z);
            copy.Pos.Yaw = original.Pos.Yaw;
            copy.Pos.Pitch = original.Pos.Pitch;
            Entities[copy.EntityId] = copy;
            if (copy is EntityPlayer playerCopy)
            {
                playerCopy.Player = View(((EntityPlayer)original).Player as ServerPlayer);
                return;
            }
            foreach (string key in original.WatchedAttributes.Keys) copy.WatchedAttributes.Receive(key, original.WatchedAttributes.Get(key));
            copy.Initialize(copy.Properties, this);
            copy.MarkShapeModified();
        }

        /// <summary>
        /// Only prints a line; range, volume, pitch and the player argument are ignored, whereas
        /// the game plays the sound to nearby players.
        /// </summary>
        public void PlaySoundAt(AssetLocation location, Entity atEntity, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32, float volume = 1) =>
            Print($"sound {location} at {atEntity.Name}");
    }

    /// <summary>The atlas that display containers draw their contents from.</summary>
    public class BlockTextureAtlas : TextureAtlas
    {
        public BlockTextureAtlas(GameSide side) : base(side, "display") { }
    }

    /// <summary>A client's texture atlas: an id for each texture inserted. The game's own textures
    /// (domain game) count as present; a part's must be a PNG under its assets/DOMAIN/textures/.</summary>
    public class TextureAtlas : ITextureAtlasAPI
    {
        readonly GameSide side;
        public readonly string Name;
        readonly List<AssetLocation> inserted = new List<AssetLocation>();
        public TextureAtlas(GameSide side, string name) { this.side = side; Name = name; }

        public bool GetOrInsertTexture(AssetLocation path, out int textureSubId, out TextureAtlasPosition texPos, float alphaTest = 0)
        {
            textureSubId = inserted.IndexOf(path) + 1;
            if (textureSubId == 0)
            {
                string file = path.Path.EndsWith(".png") ? path.Path : path.Path + ".png";
                if (path.Domain != "game" && !side.Game.Parts.Any(p => File.Exists(Path.Combine(p.Folder, "assets", path.Domain, "textures", file))))
                    throw new FileNotFoundException($"No asset folder holds the texture {path}");
                inserted.Add(path);
                textureSubId = inserted.Count;
                side.Print($"{Name} atlas: {path} inserted as {textureSubId}");
            }
            // A fixed position with atlas id 1 and no coordinates, unlike the game, which gives
            // the texture's real place in the atlas.
            texPos = new TextureAtlasPosition { atlasTextureId = 1 };
            return true;
        }

        public string NameOf(int textureSubId) => textureSubId > 0 ? inserted[textureSubId - 1].ToString() : "none";

        public string NameOf(CompositeTexture texture) =>
            texture.Baked != null && texture.Baked.TextureSubId > 0 ? NameOf(texture.Baked.TextureSubId) : texture.Base?.ToString();
    }
}
