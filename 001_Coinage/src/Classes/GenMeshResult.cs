using Vintagestory.API.Client;

namespace Coinage.Classes
{
    /// <summary>
    /// A generated mesh, and whether it is drawn from the stack's own data rather than a fallback.
    /// </summary>
    internal sealed class GenMeshResult
    {
        public MeshData MeshData { get; set; }
        public bool IsCustomMesh { get; set; }
    }
}
