/*
 * Clears IsSelected on every given note item and changes nothing else; a null sequence throws when
 * enumerated.
 */
using System.Collections.Generic;
using SafeNotes.Models;

namespace SafeNotes.ClassManagers
{
    public static class ItemManager
    {
        public static void ResetSelection(IEnumerable<NoteItem> items)
        {
            foreach (var item in items)
                item.IsSelected = false;
        }
    }
}
