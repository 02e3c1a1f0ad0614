/*
 * Groups single-character private-use Unicode strings, shown as icons only when rendered with a
 * font defining those glyphs.
 */
namespace SafeNotes.Helpers
{
    public class FontAwesomeIcons
    {
        public const string Crown = "\uf521";
        public const string Square = "\uf0c8";
        public const string SquareCheck = "\uf14a";
        public const string ChevronUp = "\uf077";
        public const string ChevronDown = "\uf078";
    }
}
