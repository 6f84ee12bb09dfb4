/*
 * Base for items whose mesh depends on data stored on the stack. OnLoaded keeps the client API and
 * the mod's mesh cache system. OnBeforeRender looks up an uploaded mesh by GetMeshCacheKey; on a
 * miss, it builds one through the abstract GenMesh, uploads it and stores the ref. The BlockPos
 * overload serves display containers by building a texture source from the item's own textures.
 * Subclasses must override GetMeshCacheKey, because the base version throws.
 */
using Coinage.Classes;
using Coinage.Database.Entities;
using Coinage.Systems;
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace Coinage.Items
{
    internal abstract class ItemShapable : Item, IContainedMeshSource
    {
        private readonly string _name;
        protected ICoreClientAPI _capi;
        protected CoinageMeshCacheSystem _meshCacheSystem;

        internal abstract GenMeshResult GenMesh(ItemStack itemstack, ITextureAtlasAPI targetAtlas, ITexPositionSource texPositionSourceOverride = null);

        public ItemShapable(string name)
        {
            _name = name;
        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            // On a server this cast gives null, so the mesh paths that use _capi only work on the
            // client.
            _capi = api as ICoreClientAPI;
            _meshCacheSystem = api.ModLoader.GetModSystem<CoinageMeshCacheSystem>();
        }

        public override void OnBeforeRender(ICoreClientAPI capi, ItemStack itemstack, EnumItemRenderTarget target, ref ItemRenderInfo renderinfo)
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
                _meshCacheSystem.SetMeshRef(renderCacheKey, meshRef);
            }

            base.OnBeforeRender(capi, itemstack, target, ref renderinfo);
        }

        public MeshData GenMesh(ItemStack itemstack, ITextureAtlasAPI targetAtlas, BlockPos atBlockPos)
        {
            // Maps each texture code to its base asset, so the container texture source can find
            // the item's textures; the label in the next line names the item in that source.
            Dictionary<string, AssetLocation> textures = Textures.ToDictionary(pair => pair.Key, pair => pair.Value.Base);
            var source = new ContainedTextureSource(_capi, targetAtlas, textures, $"For displayed {_name} {Code}");
            GenMeshResult result = GenMesh(itemstack, targetAtlas, source);
            result.MeshData.CompactBuffers();

            // A clone is returned, so the caller gets its own mesh, separate from one the cache
            // may hold.
            return result.MeshData.Clone();
        }

        public virtual string GetMeshCacheKey(ItemStack itemstack)
        {
            // Every concrete subclass must override this, since both render paths call it.
            throw new NotImplementedException();
        }
    }
}
