namespace SafeNotes.Helpers
{
    /// <summary>
    /// Code points of the Material Icons font ("MIOR").
    /// </summary>
    public static class IconLabels
    {
        public const string Share = "\uE80D";
        public const string Add = "\uE145";
        public const string Delete = "\uE872";
    }
}
