/*
 * Caches client-side coin meshes and their uploaded references under shared string keys. Meshes
 * come from the caller's factory, references are stored as given, and Dispose frees the
 * references.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Coinage.Systems
{
    /// <summary>
    /// The client's meshes of coin items, built once per key, and their uploaded references, which
    /// it disposes with itself.
    /// </summary>
    public class CoinageMeshCacheSystem : ModSystem
    {
        private readonly Dictionary<string, MeshData> _meshes = new();
        private readonly Dictionary<string, MultiTextureMeshRef> _meshRefs = new();

        public override bool ShouldLoad(EnumAppSide forSide) => forSide == EnumAppSide.Client;

        public MeshData GetOrCreateMesh(string key, Func<string, MeshData> factory)
        {
            // The factory runs only on a miss, and whatever it returns, null included, is kept for
            // that key.
            if (!_meshes.TryGetValue(key, out MeshData mesh))
                _meshes[key] = mesh = factory(key);
            return mesh;
        }

        public bool TryGetMeshRef(string key, out MultiTextureMeshRef meshRef) => _meshRefs.TryGetValue(key, out meshRef);

        public void SetMeshRef(string key, MultiTextureMeshRef meshRef) => _meshRefs[key] = meshRef;

        public override void Dispose()
        {
            // Only the uploaded references are disposed; the mesh data is simply dropped.
            foreach (MultiTextureMeshRef meshRef in _meshRefs.Values)
                meshRef.Dispose();
            _meshRefs.Clear();
            _meshes.Clear();
        }
    }
}
