namespace SafeNotes.Controls
{
    /// <summary>
    /// The note text editor (NotePage.xaml, NotePageCompat.xaml). Has no behaviour beyond
    /// ExtendedEditorControl; it exists only as a distinct type.
    /// </summary>
    public class CustomEditor : ExtendedEditorControl
    {
    }
}
