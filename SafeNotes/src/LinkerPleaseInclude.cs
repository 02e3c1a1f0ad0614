using System.Globalization;

namespace SafeNotes
{
    /// <summary>
    /// Uses the calendars that the cultures of the app's languages need, so the linker keeps them.
    /// </summary>
    public static class LinkerPleaseInclude
    {
        public static void AddGlobalization()
        {
            _ = new GregorianCalendar();
            _ = new HijriCalendar();
            _ = new UmAlQuraCalendar();
            _ = new ThaiBuddhistCalendar();
        }
    }
}
