namespace globalreports
{
    /// <summary>The product's resource texts that the reports read by name.</summary>
    internal static class AppResources
    {
        /// <summary>The key alphabet of the field decryption: the plain characters, taken as a 59-character window from the place of the message's first character.</summary>
        internal const string UserTexts = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789abcdefghijklmnopqrstuvwxyz";
    }
}
