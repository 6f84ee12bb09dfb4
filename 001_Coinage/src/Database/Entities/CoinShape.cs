using Coinage.Classes.Enums;
using ProtoBuf;

namespace Coinage.Database.Entities
{
    /// <summary>
    /// A coin outline: a square grid of cells, row by row, 'x' for a filled cell and '.' for an
    /// empty one.
    /// </summary>
    [ProtoContract]
    public class CoinShape
    {
        public const int GridSize = 8;

        [ProtoMember(1)]
        public long Id { get; set; }

        [ProtoMember(2)]
        public string Name { get; set; }

        [ProtoMember(3)]
        public string CreatedBy { get; set; }

        [ProtoMember(4)]
        public CoinSize Size { get; set; }

        [ProtoMember(5)]
        public string Outline { get; set; }

        public bool IsFilled(int x, int y) => x >= 0 && y >= 0 && x < GridSize && y < GridSize && Outline[y * GridSize + x] == 'x';
    }
}
