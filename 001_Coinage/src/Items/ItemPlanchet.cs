/*
 * Defines the planchet, a metal disc whose look comes from a coin shape kept as the "coinShape"
 * attribute on its stack. OnLoaded fills the creative tabs with six preset shape ids. Stacks merge
 * only when they carry the same shape id, and the tooltip lists the shape's details. GenMesh
 * builds a flat, shiny coin mesh through the shared mesh cache; when a stack has no shape, it
 * picks a preset shape from the size at the end of the item code. GetMeshCacheKey keys that cache
 * by code, shape id and whether the shape resolved.
 */
using Coinage.Classes;
using Coinage.Database.Entities;
using Coinage.Extensions;
using Coinage.Gui;
using Coinage.Inventory;
using Coinage.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace Coinage.Items
{
    internal sealed class ItemPlanchet : ItemShapableMetalDisc
    {
        public const string Identifier = "planchet";
        public ItemPlanchet() : base(Identifier)
        {

        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            List<JsonItemStack> jsonStacks = new();
            // Each id becomes one creative stack carrying it as coinShape; GenMesh's size fallback
            // uses -6, -5 and -4 from this same set.
            foreach (long coinShapeId in new long[] { -6, -5, -4, -3, -2, -1, })
            {
                JsonItemStack stack = new JsonItemStack
                {
                    Code = Code,
                    Type = EnumItemClass.Item,
                    Attributes = new JsonObject(Newtonsoft.Json.Linq.JToken.Parse($"{{\"coinShape\":{coinShapeId}}}"))
                };
                // Resolve turns the JSON description into a usable ItemStack; the text names the
                // source in any resolve warning.
                stack.Resolve(api.World, Code + " shape", true);
                jsonStacks.Add(stack);
            }
            // Replaces the item's creative-tab stacks with these six, listed under the general and
            // coinage tabs.
            CreativeInventoryStacks = new CreativeTabAndStackList[] { new CreativeTabAndStackList { Stacks = jsonStacks.ToArray(), Tabs = new string[] { "general", "coinage" } } };
        }

        public override void TryMergeStacks(ItemStackMergeOperation op)
        {
            ItemStack sourceStack = op.SourceSlot.Itemstack;
            ItemStack targetStack = op.SinkSlot.Itemstack;

            // Returning early skips base.TryMergeStacks, so no items move between these stacks.
            if (op.SourceSlot.Empty || op.SinkSlot.Empty) return;
            if (sourceStack?.Item?.GetType() != targetStack?.Item?.GetType()) return;

            long? sourceCoinShapeId = sourceStack.GetCoinShapeId();
            long? targetCoinShapeId = targetStack.GetCoinShapeId();
            // Equal ids allow a merge, and two stacks with no shape id also compare equal (null ==
            // null).
            if (sourceCoinShapeId != targetCoinShapeId) return;

            base.TryMergeStacks(op);
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            ItemStack itemStack = inSlot.Itemstack;
            CoinShape shapeData = itemStack.GetCoinShape();
            if (shapeData != null)
            {
                dsc.AppendLine(LangUtils.Get("name-{0}", shapeData.Name));

                if (!string.IsNullOrEmpty(shapeData.CreatedBy))
                    dsc.AppendLine("shaped-by-{0}".Get(shapeData.CreatedBy).Colorize("#ca70e0"));

                // The item code's last part, for example "sm", becomes the lang key "size-sm", and
                // its translated text fills the size line.
                string coinSizeStr = ("size-" + itemStack.Collectible.LastCodePart()).Get();
                dsc.AppendLine(("size-{0}".Get(coinSizeStr)));

                dsc.AppendLine("shape-id-{0}".Get(shapeData.Id).Colorize("#aaaaaa"));
            }

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        internal override GenMeshResult GenMesh(ItemStack itemstack, ITextureAtlasAPI targetAtlas, ITexPositionSource texPositionSourceOverride = null)
        {
            CoinShape shapeData = itemstack.GetCoinShape();
            bool isCustomMesh = true;
            if (shapeData == null)
            {
                // The clone keeps the coinShape attribute written below off the caller's stack.
                itemstack = itemstack.Clone();
                // For example, a shapeless "md" planchet is drawn with shape -5; any other code
                // ending throws.
                long coinShapeId = itemstack.Collectible.LastCodePart() switch
                {
                    "sm" => -6L,
                    "md" => -5L,
                    "lg" => -4L,
                    _ => throw new NotImplementedException(),
                };
                itemstack.Attributes.SetLong("coinShape", coinShapeId);

                shapeData = itemstack.GetCoinShape();
                // false tells callers the mesh comes from the size default, not from a shape
                // stored on the stack.
                isCustomMesh = false;
            }

            TesselationMetaData tesselationMeta = new TesselationMetaData
            {
                TexSource = texPositionSourceOverride ?? _capi.Tesselator.GetTextureSource(this)
            };

            // The atlas type name is appended so meshes built for different texture atlases get
            // distinct cache keys.
            MeshData meshData = _meshCacheSystem.GetOrCreateMesh(GetMeshCacheKey(itemstack) + "-" + targetAtlas.GetType().Name, key =>
            {
                // Thickness is left out and scaling is on, giving a flat disc.
                MeshUtils.TesselateCoinShape(tesselationMeta, shapeData, out MeshData mesh, includeThickness: false, scale: true);
                MeshUtils.MakeMeshShiny(mesh, EnumReflectiveMode.Medium);
                return mesh;
            });

            return new GenMeshResult
            {
                MeshData = meshData,
                IsCustomMesh = isCustomMesh
            };
        }

        public override string GetMeshCacheKey(ItemStack itemstack)
        {
            bool hasShape = itemstack.GetCoinShape() != null;
            // With shape id 12, the key ends in "-12-0" while the shape is unresolved and in
            // "-12-1" once it resolves, so a mesh built without the shape is not reused
            // afterwards.
            return $"{Code}-{itemstack.GetCoinShapeId()}-{(hasShape ? '1' : '0')}";
        }
    }
}
