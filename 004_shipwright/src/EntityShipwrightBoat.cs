using Vintagestory.GameContent;

namespace shipwright
{
    /// <summary>
    /// The boat. Its entity type gives it its seats, its attachment slots and the sail recolour
    /// behaviour; the class adds nothing of its own.
    /// </summary>
    public class EntityShipwrightBoat : EntityBoat
    {
    }
}
