/*
 * Lets players recolor a boat's sail with the artisan brush. The server steps an integer index,
 * stored in the boat's watched attributes, through a fixed list of cloth textures, and each client
 * redraws the sail when that index arrives. The brush calls AdvanceColor on the server, and
 * SetColorByKeyword sets an index by name, also only on the server. The synced attribute fires a
 * listener registered in Initialize, which marks the shape modified so OnTesselation runs again.
 * OnTesselation resolves the index to an entity-atlas position through a lock-guarded cache shared
 * by every boat, then points the shape's "plain" texture at it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace shipwright
{
    public class ModSystemSailSwap : ModSystem
    {
        /// <summary>
        /// Registers the brush item, the sail behavior and a texture-swapping collectible behavior
        /// under the class names that assets use to refer to them.
        /// </summary>
        public override void Start(ICoreAPI api)
        {
            api.RegisterItemClass("ItemArtisanBrush", typeof(ItemArtisanBrush));
            api.RegisterEntityBehaviorClass("boatsailrecolor", typeof(BehSailRecolor));
            api.RegisterCollectibleBehaviorClass("TextureSwapper", typeof(CollectibleBehaviorTextureSwapper));
        }

        public class ItemArtisanBrush : Item
        {
            public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
            {
                // Only the first event of a held interaction counts, so holding the button steps
                // the color once rather than repeatedly.
                if (!firstEvent) return;

                // Acts only when aiming at an entity that carries the sail behavior; otherwise the
                // normal held interaction proceeds untouched.
                if (entitySel?.Entity is not { } entity) return;

                if (entity.GetBehavior<BehSailRecolor>() is not { } sailRecolor) return;

                // Set on both sides so that client and server agree the interaction was consumed.
                handling = EnumHandHandling.PreventDefaultAnimation;

                // Only the server changes the index; clients receive the new value through
                // watched-attribute sync.
                if (byEntity.World.Side == EnumAppSide.Server)
                {
                    sailRecolor.AdvanceColor();
                }
            }
        }

        /// <summary>
        /// Keeps the chosen sail texture as an index into Cycle under the watched attribute
        /// AttrKey, so the value persists with the entity and syncs to clients.
        /// </summary>
        public class BehSailRecolor : EntityBehavior
        {
            public const string AttrKey = "boat-sailtex-idx";
            private ICoreClientAPI capi;
            /// <summary>
            /// Last index this client reacted to; it is -1 until Initialize reads the real value.
            /// </summary>
            private int lastKnownIndex = -1;

            /// <summary>
            /// Order matters: AdvanceColor steps through these entries in order and wraps around,
            /// and SetColorByKeyword takes the first path that contains the keyword. There are 25
            /// entries, indices 0 to 24.
            /// </summary>
            private static readonly AssetLocation[] Cycle = new[]
            {
                new AssetLocation("game:block/cloth/linen/plain.png"),
                new AssetLocation("game:block/cloth/linen/black.png"),
                new AssetLocation("game:block/cloth/linen/blue.png"),
                new AssetLocation("game:block/cloth/linen/brown.png"),
                new AssetLocation("game:block/cloth/linen/gray.png"),
                new AssetLocation("game:block/cloth/linen/green.png"),
                new AssetLocation("game:block/cloth/linen/orange.png"),
                new AssetLocation("game:block/cloth/linen/pink.png"),
                new AssetLocation("game:block/cloth/linen/purple.png"),
                new AssetLocation("game:block/cloth/linen/red.png"),
                new AssetLocation("game:block/cloth/linen/white.png"),
                new AssetLocation("game:block/cloth/linen/yellow.png"),
                new AssetLocation("shipwright:block/stripedsail/stripedblack.png"),
                new AssetLocation("shipwright:block/stripedsail/stripedblue.png"),
                new AssetLocation("shipwright:block/stripedsail/stripedbrown.png"),
                new AssetLocation("shipwright:block/stripedsail/stripedgray.png"),
                new AssetLocation("shipwright:block/stripedsail/stripedgreen.png"),
                new AssetLocation("shipwright:block/stripedsail/stripedorange.png"),
                new AssetLocation("shipwright:block/stripedsail/stripedpink.png"),
                new AssetLocation("shipwright:block/stripedsail/stripedpurple.png"),
                new AssetLocation("shipwright:block/stripedsail/stripedred.png"),
                new AssetLocation("shipwright:block/stripedsail/stripedwhite.png"),
                new AssetLocation("shipwright:block/stripedsail/stripedyellow.png"),
                new AssetLocation("shipwright:block/stripedsail/stripeddarkred.png"),
                new AssetLocation("shipwright:block/stripedsail/stripedroyal.png")
            };

            /// <summary>
            /// Result of inserting one Cycle texture into the entity atlas, cached per index.
            /// </summary>
            private sealed class BakedTexture
            {
                public int AtlasTextureId;
                public TextureAtlasPosition AtlasPos;
            }

            /// <summary>
            /// These statics form one process-wide cache shared by every boat and keyed by Cycle
            /// index, and the lock serializes access to it. LastAtlasRef remembers which atlas
            /// instance the cached ids belong to.
            /// </summary>
            private static readonly object BakeLock = new object();
            private static readonly Dictionary<int, BakedTexture> GlobalBakedByIndex = new Dictionary<int, BakedTexture>();
            private static readonly HashSet<int> GlobalBakeFailed = new HashSet<int>();
            private static object LastAtlasRef;

            /// <summary>
            /// Returns the atlas placement for Cycle[idx], inserting the texture on first use. Both
            /// successes and failures are cached, so a texture that threw is not retried until the
            /// atlas instance changes. idx must already lie within Cycle's range, which is why
            /// callers clamp it.
            /// </summary>
            private static bool TryGetOrBake(ICoreClientAPI capi, int idx, out BakedTexture baked)
            {
                baked = null;
                lock (BakeLock)
                {
                    // A different atlas object means the cached ids may refer to the old atlas, so
                    // both caches are dropped and then refilled lazily.
                    if (!ReferenceEquals(LastAtlasRef, capi.EntityTextureAtlas))
                    {
                        GlobalBakedByIndex.Clear();
                        GlobalBakeFailed.Clear();
                        LastAtlasRef = capi.EntityTextureAtlas;
                        ShipwrightTextureDebug.Log(EnumAppSide.Client, "AtlasChanged", "Entity texture atlas instance changed, cleared Shipwright sail cache",
                            new Dictionary<string, object> { { "atlasRefHash", capi.EntityTextureAtlas?.GetHashCode() ?? 0 } });
                    }

                    if (GlobalBakedByIndex.TryGetValue(idx, out baked))
                    {
                        ShipwrightTextureDebug.Log(EnumAppSide.Client, "AtlasCacheHit", $"Cache hit for sail idx {idx}",
                            new Dictionary<string, object> { { "idx", idx }, { "tex", Cycle[idx]?.ToString() }, { "texId", baked?.AtlasTextureId ?? -1 } });
                        return true;
                    }
                    if (GlobalBakeFailed.Contains(idx))
                    {
                        ShipwrightTextureDebug.Log(EnumAppSide.Client, "AtlasCacheFailed", $"Previously failed bake for sail idx {idx}, skipping",
                            new Dictionary<string, object> { { "idx", idx }, { "tex", Cycle[idx]?.ToString() } });
                        return false;
                    }

                    try
                    {
                        AssetLocation loc = Cycle[idx];
                        capi.EntityTextureAtlas.GetOrInsertTexture(loc, out var atlasTextureId, out var atlasPos);

                        baked = new BakedTexture
                        {
                            AtlasTextureId = atlasTextureId,
                            AtlasPos = atlasPos
                        };

                        GlobalBakedByIndex[idx] = baked;
                        ShipwrightTextureDebug.Log(EnumAppSide.Client, "AtlasBake", $"Baked/inserted sail texture idx {idx} into entity atlas",
                            new Dictionary<string, object> { { "idx", idx }, { "tex", loc?.ToString() }, { "texId", atlasTextureId }, { "atlasRefHash", capi.EntityTextureAtlas?.GetHashCode() ?? 0 } });

                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Recording the failed index stops every later tesselation from retrying
                        // the bake and logging the same error again.
                        GlobalBakeFailed.Add(idx);
                        capi.Logger.Warning($"[shipwright] Failed to bake sail texture {Cycle[idx]} (idx {idx}): {ex.Message}");
                        ShipwrightTextureDebug.Log(EnumAppSide.Client, "AtlasBakeError", $"Failed bake for idx {idx}: {ex.Message}",
                            new Dictionary<string, object> { { "idx", idx }, { "tex", Cycle[idx]?.ToString() }, { "error", ex.ToString() } });
                        return false;
                    }
                }
            }

            public BehSailRecolor(Entity entity) : base(entity) { }

            public override void Initialize(EntityProperties properties, JsonObject attributes)
            {
                base.Initialize(properties, attributes);

                // Seeds index 0, the plain linen, for boats that have never been recolored, so
                // that reads on both sides agree.
                if (!entity.WatchedAttributes.HasAttribute(AttrKey))
                {
                    entity.WatchedAttributes.SetInt(AttrKey, 0);
                }

                if (entity.Api is ICoreClientAPI ccapi)
                {
                    capi = ccapi;
                    lastKnownIndex = entity.WatchedAttributes.GetInt(AttrKey, 0);

                    // Runs when a synced value arrives. The comparison with lastKnownIndex skips
                    // re-tesselation when the attribute is reported modified but its value is
                    // unchanged. MarkShapeModified makes the engine rebuild the shape, which calls
                    // OnTesselation with the new index.
                    entity.WatchedAttributes.RegisterModifiedListener(AttrKey, () =>
                    {
                        int newIdx = entity.WatchedAttributes.GetInt(AttrKey, 0);
                        if (newIdx != lastKnownIndex)
                        {
                            lastKnownIndex = newIdx;
                            // The index is clamped here only so the log lookup cannot run past
                            // Cycle.
                            ShipwrightTextureDebug.Log(EnumAppSide.Client, "WatchedAttrChanged", $"Sail texture index changed -> {newIdx}",
                                new Dictionary<string, object> { 
                                    { "idx", newIdx }, 
                                    { "tex", Cycle[GameMath.Clamp(newIdx, 0, Cycle.Length - 1)]?.ToString() },
                                    { "entityId", entity.EntityId },
                                    { "entityCode", entity.Code?.ToString() }
                                });
                            entity.MarkShapeModified();
                        }
                    });
                }
            }

            public void AdvanceColor()
            {
                // Runs only on the server; a call on a client returns without any effect.
                if (entity.Api?.Side != EnumAppSide.Server) return;

                var wa = entity.WatchedAttributes;
                int idx = wa.GetInt(AttrKey, 0);
                // Wraps around at the end of the list: with 25 entries, index 24 becomes (24 + 1)
                // % 25 = 0.
                idx = (idx + 1) % Cycle.Length;

                wa.SetInt(AttrKey, idx);
                // Marking the path dirty sends the new value to clients, whose listener then
                // redraws the sail.
                wa.MarkPathDirty(AttrKey);
                
                ShipwrightTextureDebug.Log(EnumAppSide.Server, "ServerSetSailIdx", $"AdvanceColor -> {idx}", 
                    new Dictionary<string, object> { 
                        { "idx", idx }, 
                        { "tex", Cycle[idx]?.ToString() },
                        { "entityId", entity.EntityId },
                        { "entityCode", entity.Code?.ToString() }
                    });
            }

            /// <summary>
            /// Picks the first Cycle entry whose path contains the keyword, ignoring case. For
            /// example, "blue" matches linen blue at index 2 before striped blue at index 13. A
            /// keyword that matches nothing leaves the index unchanged and logs a warning.
            /// </summary>
            public void SetColorByKeyword(string keyword)
            {
                if (entity.Api?.Side != EnumAppSide.Server) return;

                var wa = entity.WatchedAttributes;
                // A null keyword becomes empty, and surrounding whitespace is removed before
                // matching.
                keyword = keyword ?? string.Empty;
                keyword = keyword.Trim();

                int foundIdx = Array.FindIndex(Cycle, loc => loc.Path.Contains(keyword, StringComparison.OrdinalIgnoreCase));

                if (foundIdx >= 0)
                {
                    wa.SetInt(AttrKey, foundIdx);
                    wa.MarkPathDirty(AttrKey);

                    ShipwrightTextureDebug.Log(EnumAppSide.Server, "ServerSetSailIdx", $"SetColorByKeyword('{keyword}') -> {foundIdx}", 
                        new Dictionary<string, object> { 
                            { "idx", foundIdx }, 
                            { "tex", Cycle[foundIdx]?.ToString() },
                            { "keyword", keyword },
                            { "entityId", entity.EntityId },
                            { "entityCode", entity.Code?.ToString() }
                        });
                }
                else
                {
                    entity.Api?.Logger.Warning($"[shipwright] SetColorByKeyword: Keyword '{keyword}' not found in Cycle array!");
                    ShipwrightTextureDebug.Log(EnumAppSide.Server, "ServerSetSailIdxError", $"Keyword '{keyword}' not found in Cycle array", 
                        new Dictionary<string, object> { 
                            { "keyword", keyword },
                            { "entityId", entity.EntityId },
                            { "entityCode", entity.Code?.ToString() }
                        });
                }
            }

            /// <summary>
            /// In effect this runs only on the client, since capi is set only there. It replaces
            /// the sub-id of the entity's "plain" texture with the atlas id for the current index.
            /// If the texture entry or the bake is missing, the shape keeps its existing texture.
            /// </summary>
            public override void OnTesselation(ref Shape entityShape, string forStep, ref bool shapeIsCloned, ref string[] glowTexturePaths)
            {
                if (capi == null) return;

                var textures = entity.Properties?.Client?.Textures;
                if (textures == null) return;
                if (!textures.TryGetValue("plain", out CompositeTexture composite) || composite == null) return;

                // Clamping keeps a stored value outside 0 to 24 from indexing past Cycle; for
                // example, a stored 30 is drawn as index 24.
                int idx = GameMath.Clamp(entity.WatchedAttributes.GetInt(AttrKey, 0), 0, Cycle.Length - 1);
                if (!TryGetOrBake(capi, idx, out var baked) || baked == null) return;

                // Created when no baked form exists yet, so that the sub-id has somewhere to go.
                if (composite.Baked == null)
                    composite.Baked = new BakedCompositeTexture();

                composite.Baked.TextureSubId = baked.AtlasTextureId;

                ShipwrightTextureDebug.Log(EnumAppSide.Client, "TesselationApplied", $"Applied sail idx {idx} (subId {baked.AtlasTextureId})",
                    new Dictionary<string, object> { 
                        { "idx", idx }, 
                        { "tex", Cycle[idx]?.ToString() }, 
                        { "texId", baked.AtlasTextureId },
                        { "entityId", entity.EntityId },
                        { "entityCode", entity.Code?.ToString() },
                        { "step", forStep }
                    });
            }

            public override string PropertyName() => "boatsailrecolor";
        }
    }
}
