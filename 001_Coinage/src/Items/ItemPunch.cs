/*
 * Defines the punch, a tool that carries a coin shape id. On the client, right-clicking a
 * shapeless punch without sneaking opens the coin shaper dialog if the mod system lets the player
 * create coins; otherwise it posts an error chat message. Name, tooltip and crafting checks all
 * read the shape from the stack. Grid recipes that have attributes accept only punches whose shape
 * size matches the recipe's "coinSize". Rendering uses a cached mesh that joins a shrunken coin
 * shape to the default punch model.
 */
using Coinage.Classes;
using Coinage.Classes.Enums;
using Coinage.Database.Entities;
using Coinage.Extensions;
using Coinage.Gui;
using Coinage.Util;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace Coinage.Items
{
    internal sealed class ItemPunch : ItemShapable
    {
        public const string Identifier = "punch";
        /// <summary>
        /// Only the latest shaper dialog is kept; opening a new one disposes the previous one.
        /// </summary>
        private GuiCoinShaper _dialog;

        public ItemPunch() : base(Identifier)
        {

        }

        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot) 
            => base.GetHeldInteractionHelp(inSlot).Append(new WorldInteraction
            {
                MouseButton = EnumMouseButton.Right,
                ActionLangCode = "coinage:itemhelp-create-shape",
                ShouldApply = (wi, blockSelection, entitySelection) => inSlot.Itemstack.GetCoinShapeId() == null
            });

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            IPlayer byPlayer = (byEntity as EntityPlayer)?.Player;
            // Sneaking skips the dialog, so a sneak right-click goes straight to the base
            // behaviour.
            if (api.IsClientSide() && !byEntity.Controls.Sneak)
            {
                long? shapeId = slot.Itemstack.GetCoinShapeId();
                if (shapeId == null && byPlayer != null)
                {
                    CoinageModSystem modSystem = api.ModLoader.GetModSystem<CoinageModSystem>();
                    if (modSystem.CanPlayerCreateCoin(byPlayer))
                    {
                        _dialog?.Dispose();
                        _dialog = new GuiCoinShaper(api as ICoreClientAPI);
                        _dialog.TryOpen();
                    }
                    else 
                        (api as ICoreClientAPI).ShowChatMessage("no-coin-permission".Get().Colorize(GuiStyle.ErrorTextColorHex));

                    // Handling is set both when the dialog opens and when permission is refused; a
                    // punch that already has a shape leaves handling as passed in.
                    handling = EnumHandHandling.PreventDefault;
                }
            }

            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
        }

        public override string GetHeldItemName(ItemStack itemStack)
        {
            long? shapeId = itemStack.GetCoinShapeId();
            if (shapeId == null)
                return "punch-blank".Get();

            CoinShape shapeData = itemStack.GetCoinShape();
            // A shape id whose shape data is missing or unnamed shows the loading text instead of
            // a name.
            if (!string.IsNullOrEmpty(shapeData?.Name))
                return base.GetHeldItemName(itemStack) + " (" + shapeData.Name + ")";
            else
                return "loading-shape".Get();
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            CoinShape shapeData = inSlot.Itemstack.GetCoinShape();
            if (shapeData != null)
            {
                if (!string.IsNullOrEmpty(shapeData.CreatedBy))
                    dsc.AppendLine("shaped-by-{0}".Get(shapeData.CreatedBy).Colorize("#ca70e0"));

                // The size's short form, for example "md", selects the lang key "size-md", and
                // that text fills the size line.
                dsc.AppendLine("size-{0}".Get($"size-{shapeData.Size.AsShortString()}".Get()));

                dsc.AppendLine("shape-id-{0}".Get(shapeData.Id).Colorize("#aaaaaa"));
            }

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override bool MatchesForCrafting(ItemStack inputStack, GridRecipe gridRecipe, CraftingRecipeIngredient ingredient)
        {
            // Only attribute-less recipes use the normal ingredient check; recipes with attributes
            // never reach base.MatchesForCrafting.
            if (gridRecipe.Attributes == null)
                return base.MatchesForCrafting(inputStack, gridRecipe, ingredient);

            string coinSizeString = gridRecipe.Attributes["coinSize"].AsString();
            // A missing or unknown coinSize rejects the punch.
            if (coinSizeString is null or not ("lg" or "md" or "sm"))
                return false;

            CoinShape shapeData = inputStack.GetCoinShape();
            if (shapeData == null)
                return false;
    
            // For example, a recipe with coinSize "lg" accepts only a punch whose shape size short
            // string is "lg".
            if (shapeData.Size.AsShortString().Equals(coinSizeString)) 
                return true;

            return false;
        }

        public override void OnCreatedByCrafting(ItemSlot[] allInputslots, ItemSlot outputSlot, GridRecipe byRecipe)
        {
            base.OnCreatedByCrafting(allInputslots, outputSlot, byRecipe);

            if (outputSlot is DummySlot) // Do nothing in JEI or memorized recipe
                return;

            // Any recipe whose path contains "repair" sets the output to the maximum durability
            // reported for that stack.
            if (byRecipe.Name.Path.Contains("repair"))
            {
                int max = outputSlot.Itemstack.Collectible.GetMaxDurability(outputSlot.Itemstack);
                outputSlot.Itemstack.Collectible.SetDurability(outputSlot.Itemstack, max);
            }
        }

        public override void OnBeforeRender(ICoreClientAPI capi, ItemStack itemstack, EnumItemRenderTarget target, ref ItemRenderInfo renderinfo)
        {
            // If this punch has a valid shape selected, override the default mesh and render it
            long? shapeId = itemstack.GetCoinShapeId();
            // Only punches with a shape id get a cached or freshly built mesh here; the others
            // keep the model from the base class.
            if (shapeId != null)
            {
                string renderCacheKey = GetMeshCacheKey(itemstack);
                if (_meshCacheSystem.TryGetMeshRef(renderCacheKey, out MultiTextureMeshRef rotatableRef))
                {
                    renderinfo.ModelRef = rotatableRef;
                }
                else
                {
                    GenMeshResult result = GenMesh(itemstack, capi.ItemTextureAtlas);
                    MultiTextureMeshRef meshRef = capi.Render.UploadMultiTextureMesh(result.MeshData);
                    renderinfo.ModelRef = meshRef;
                    // The uploaded ref is stored under the key, so later frames with the same
                    // stack reuse it instead of uploading again.
                    _meshCacheSystem.SetMeshRef(renderCacheKey, meshRef);
                }
            }

            // The base here is ItemShapable.OnBeforeRender, which looks up the same key again. For
            // a shapeless punch, it builds and caches the default item mesh through GenMesh.
            base.OnBeforeRender(capi, itemstack, target, ref renderinfo);
        }

        public override string GetMeshCacheKey(ItemStack itemstack)
        {
            bool hasShape = itemstack.GetCoinShape() != null;
            // Same format as the planchet key: code, shape id, and 1 or 0 for whether the shape
            // resolved.
            return $"{Code}-{itemstack.GetCoinShapeId()}-{(hasShape ? '1' : '0')}";
        }

        internal override GenMeshResult GenMesh(ItemStack itemstack, ITextureAtlasAPI targetAtlas, ITexPositionSource texPositionSourceOverride = null)
        {
            CoinShape shapeData = itemstack.GetCoinShape();

            TesselationMetaData tesselationMeta = new TesselationMetaData
            {
                TexSource = texPositionSourceOverride ?? _capi.Tesselator.GetTextureSource(this)
            };

            if (shapeData == null) // Make the punch use its default item mesh when it has no shape
            {
                // This default mesh bypasses the mesh cache and is flagged as not custom.
                _capi.Tesselator.TesselateItem(this, out MeshData meshData, tesselationMeta.TexSource);
                return new GenMeshResult { MeshData = meshData, IsCustomMesh = false };
            }


            // The atlas type name keeps meshes for different texture atlases under separate keys.
            return new GenMeshResult
            {
                MeshData = _meshCacheSystem.GetOrCreateMesh(GetMeshCacheKey(itemstack) + "-" + targetAtlas.GetType().Name, key =>
                {
                    // So that the die still looks 3D, copy the default item mesh and use it as the handle
                    _capi.Tesselator.TesselateItem(this, out MeshData handleMesh, tesselationMeta.TexSource);

                    // Gen the coin shape mesh
                    MeshUtils.TesselateCoinShape(tesselationMeta, shapeData, out MeshData shapeMesh, includeThickness: true, scale: false);
                    // The punch face uses weak reflection, while the planchet uses medium.
                    MeshUtils.MakeMeshShiny(shapeMesh, EnumReflectiveMode.Weak);

                    // Shrink the coin mesh
                    float handleScale = 0.2f;
                    // Around the centre (0.5, 0.5, 0.5), x and y shrink to 0.2 and z to 0.5. The
                    // quarter turn about x then lays the face over, and the -0.71 shift moves it
                    // down along y next to the handle.
                    shapeMesh.Scale(new Vec3f(0.5f, 0.5f, 0.5f), handleScale, handleScale, 0.5f);
                    shapeMesh.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), GameMath.PIHALF, 0, 0);
                    shapeMesh.Translate(0, -0.71f, 0);

                    // Combine meshes
                    shapeMesh.AddMeshData(handleMesh);
                    // The handle mesh was appended into shapeMesh, so this one mesh holds both
                    // parts.
                    return shapeMesh;
                }),
                IsCustomMesh = true
            };
        }
    }
}
