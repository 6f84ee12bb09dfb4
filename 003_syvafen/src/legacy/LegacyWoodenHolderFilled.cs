namespace syvafen.src.legacy
{
    /// <summary>
    /// Legacy filled wall holder, one block for each side. It gives the torch back and turns into
    /// its legacy empty block, as the legacy filled ground holder does.
    /// </summary>
    class LegacyWoodenHolderFilled : LegacyGroundHolderFilled
    {
        protected override string FilledCode => "woodentorchholderfilled";
    }
}
