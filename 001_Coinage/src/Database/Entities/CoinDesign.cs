using ProtoBuf;

namespace Coinage.Database.Entities
{
    /// <summary>
    /// A coin picture: a square grid of cells as CoinShape keeps its outline.
    /// </summary>
    [ProtoContract]
    public class CoinDesign
    {
        [ProtoMember(1)]
        public long Id { get; set; }

        [ProtoMember(2)]
        public string Name { get; set; }

        [ProtoMember(3)]
        public string CreatedBy { get; set; }

        [ProtoMember(4)]
        public string Picture { get; set; }
    }
}
