namespace SafeNotes.Helpers
{
    /// <summary>
    /// Font Awesome glyphs under the names the about page uses.
    /// </summary>
    public static class Icons
    {
        public const string star = "\uf005";
    }
}
