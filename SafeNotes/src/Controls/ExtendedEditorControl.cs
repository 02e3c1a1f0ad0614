/*
 * Editor subclass with no members or behaviour beyond those of Editor.
 */
using Xamarin.Forms;

namespace SafeNotes.Controls
{
    public class ExtendedEditorControl : Editor
    {
        public ExtendedEditorControl()
        {

        }
    }
}
