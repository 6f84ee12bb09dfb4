namespace Coinage.Classes.Enums
{
    public enum CoinSize
    {
        Small,
        Medium,
        Large
    }

    public static class CoinSizeExtensions
    {
        /// <summary>
        /// The short form used in item codes, lang keys and recipe attributes: sm, md or lg.
        /// </summary>
        public static string AsShortString(this CoinSize size) => size switch
        {
            CoinSize.Small => "sm",
            CoinSize.Medium => "md",
            _ => "lg"
        };
    }
}
