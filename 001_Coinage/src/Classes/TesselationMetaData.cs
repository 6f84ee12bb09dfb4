using Vintagestory.API.Client;

namespace Coinage.Classes
{
    /// <summary>
    /// What tesselating a coin shape needs beside the shape: where its texture comes from.
    /// </summary>
    internal sealed class TesselationMetaData
    {
        public ITexPositionSource TexSource { get; set; }
    }
}
