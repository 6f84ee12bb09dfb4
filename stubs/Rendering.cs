// Stand-in for the game's modding API: Vec3f (Vintagestory.API.MathTools), meshes, the tesselator, texture
// atlases and mesh upload (Vintagestory.API.Client), and the display-container mesh contract (Vintagestory.GameContent).
// No rendering: a mesh is real vertex data, an atlas hands out ids, an upload hands out a reference.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Stubs;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.MathTools
{
    public class Vec3f
    {
        public float X, Y, Z;
        public Vec3f(float x, float y, float z) { X = x; Y = y; Z = z; }
    }
}

namespace Vintagestory.API.Client
{
    public enum EnumItemRenderTarget { HandFp }
    public enum EnumReflectiveMode { None, Weak, Medium }

    public interface ITexPositionSource
    {
        TextureAtlasPosition this[string textureCode] { get; }
    }

    /// <summary>Vertices (xyz, uv, flags) and the triangles over them; the transforms do the vertex math.</summary>
    public class MeshData
    {
        /// <summary>Where each vertex's flags keep its reflective mode.</summary>
        public const int ReflectiveBitPos = 11, ReflectiveMask = 0x7 << ReflectiveBitPos;

        public float[] xyz = new float[0];
        public float[] Uv = new float[0];
        public int[] Flags = new int[0];
        public int[] Indices = new int[0];
        public int VerticesCount, IndicesCount;
        public int TextureId;

        public void AddVertex(float x, float y, float z, float u, float v, int flags = 0)
        {
            if (VerticesCount == Flags.Length) { Array.Resize(ref xyz, xyz.Length * 2 + 12); Array.Resize(ref Uv, Uv.Length * 2 + 8); Array.Resize(ref Flags, Flags.Length * 2 + 4); }
            xyz[VerticesCount * 3] = x; xyz[VerticesCount * 3 + 1] = y; xyz[VerticesCount * 3 + 2] = z;
            Uv[VerticesCount * 2] = u; Uv[VerticesCount * 2 + 1] = v;
            Flags[VerticesCount++] = flags;
        }

        public void AddIndex(int index)
        {
            if (IndicesCount == Indices.Length) Array.Resize(ref Indices, Indices.Length * 2 + 6);
            Indices[IndicesCount++] = index;
        }

        void Each(Func<float, float, float, (float, float, float)> move)
        {
            for (int i = 0; i < VerticesCount; i++) (xyz[i * 3], xyz[i * 3 + 1], xyz[i * 3 + 2]) = move(xyz[i * 3], xyz[i * 3 + 1], xyz[i * 3 + 2]);
        }

        public MeshData Translate(float x, float y, float z) { Each((a, b, c) => (a + x, b + y, c + z)); return this; }

        public MeshData Scale(Vec3f origin, float scaleX, float scaleY, float scaleZ)
        {
            Each((a, b, c) => (origin.X + (a - origin.X) * scaleX, origin.Y + (b - origin.Y) * scaleY, origin.Z + (c - origin.Z) * scaleZ));
            return this;
        }

        /// <summary>Turns about the origin: first about X, then Y, then Z, by radians.</summary>
        public MeshData Rotate(Vec3f origin, float radX, float radY, float radZ)
        {
            Each((a, b, c) =>
            {
                double x = a - origin.X, y = b - origin.Y, z = c - origin.Z;
                (y, z) = (y * Math.Cos(radX) - z * Math.Sin(radX), y * Math.Sin(radX) + z * Math.Cos(radX));
                (x, z) = (x * Math.Cos(radY) + z * Math.Sin(radY), -x * Math.Sin(radY) + z * Math.Cos(radY));
                (x, y) = (x * Math.Cos(radZ) - y * Math.Sin(radZ), x * Math.Sin(radZ) + y * Math.Cos(radZ));
                return ((float)x + origin.X, (float)y + origin.Y, (float)z + origin.Z);
            });
            return this;
        }

        public void AddMeshData(MeshData other)
        {
            int offset = VerticesCount;
            for (int i = 0; i < other.VerticesCount; i++)
                AddVertex(other.xyz[i * 3], other.xyz[i * 3 + 1], other.xyz[i * 3 + 2], other.Uv[i * 2], other.Uv[i * 2 + 1], other.Flags[i]);
            for (int i = 0; i < other.IndicesCount; i++) AddIndex(other.Indices[i] + offset);
        }

        public MeshData Clone()
        {
            var copy = new MeshData { TextureId = TextureId };
            copy.AddMeshData(this);
            return copy;
        }

        /// <summary>Trims the buffers to what is used.</summary>
        public void CompactBuffers()
        {
            Array.Resize(ref xyz, VerticesCount * 3);
            Array.Resize(ref Uv, VerticesCount * 2);
            Array.Resize(ref Flags, VerticesCount);
            Array.Resize(ref Indices, IndicesCount);
        }
    }

    /// <summary>An uploaded mesh.</summary>
    public class MultiTextureMeshRef : IDisposable
    {
        public readonly MeshData Mesh;
        public MultiTextureMeshRef(MeshData mesh) { Mesh = mesh; }
        /// <summary>
        /// Frees nothing here, whereas the game's reference releases the mesh it uploaded to the
        /// graphics card.
        /// </summary>
        public void Dispose() { }
    }

    public class ItemRenderInfo
    {
        public MultiTextureMeshRef ModelRef;
    }

    public interface IRenderAPI
    {
        MultiTextureMeshRef UploadMultiTextureMesh(MeshData data);
    }

    public interface ITesselatorAPI
    {
        ITexPositionSource GetTextureSource(Item item);
        void TesselateItem(Item item, out MeshData modeldata, ITexPositionSource texSource);
    }

    /// <summary>The textures of one item in one atlas, inserted as asked for.</summary>
    public class AtlasTextureSource : ITexPositionSource
    {
        readonly ITextureAtlasAPI atlas;
        readonly Dictionary<string, AssetLocation> textures;
        public AtlasTextureSource(ITextureAtlasAPI atlas, Dictionary<string, AssetLocation> textures) { this.atlas = atlas; this.textures = textures; }

        public TextureAtlasPosition this[string textureCode]
        {
            get
            {
                AssetLocation path = textures.TryGetValue(textureCode, out var found) ? found : textures.Values.FirstOrDefault();
                if (path == null) return null;
                atlas.GetOrInsertTexture(path, out int id, out var pos);
                // Only the atlas id is set and the inserted position is dropped, so the texture's
                // UV bounds, which the game's atlas position carries, stay at their defaults.
                return new TextureAtlasPosition { atlasTextureId = id };
            }
        }
    }
}

namespace Vintagestory.GameContent
{
    using Vintagestory.API.Client;

    public interface IContainedMeshSource
    {
        MeshData GenMesh(ItemStack itemstack, ITextureAtlasAPI targetAtlas, BlockPos atBlockPos);
    }

    public class ContainedTextureSource : AtlasTextureSource
    {
        /// <summary>
        /// capi and sourceForErrorLogging go unused, and all lookups and insertions are done by
        /// AtlasTextureSource, unlike the game's class, which works through capi.
        /// </summary>
        public ContainedTextureSource(ICoreClientAPI capi, ITextureAtlasAPI targetAtlas, Dictionary<string, AssetLocation> textures, string sourceForErrorLogging)
            : base(targetAtlas, textures) { }
    }
}
