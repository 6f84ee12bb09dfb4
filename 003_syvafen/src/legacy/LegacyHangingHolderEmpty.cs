namespace syvafen.src.legacy
{
    /// <summary>
    /// Legacy empty hanging holder. A lit torch fills it into the legacy filled hanging holder.
    /// </summary>
    class LegacyHangingHolderEmpty : LegacyWoodenHolderEmpty
    {
        protected override string EmptyCode => "hangingwoodenholderempty";
    }
}
