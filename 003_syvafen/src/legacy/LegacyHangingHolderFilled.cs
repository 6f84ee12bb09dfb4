namespace syvafen.src.legacy
{
    /// <summary>
    /// Legacy filled hanging holder. It gives the torch back and turns into
    /// its legacy empty block, as the legacy filled ground holder does.
    /// </summary>
    class LegacyHangingHolderFilled : LegacyGroundHolderFilled
    {
        protected override string FilledCode => "hangingwoodenholderfilled";
    }
}
