using SafeNotes.Models;

namespace SafeNotes.Views
{
    /// <summary>
    /// The calls NoteViewModel makes on its page, whether NotePage or NotePageCompat.
    /// </summary>
    public interface INotePage
    {
        void ResizeExpander();
        void ResizeCompleteItemsExpander();
        void ScrollUnCompletedItemListToEnd(int count);
        void ScrollUnCompletedItemListToItem(NoteItem item);
        void SetSliderMax(double sliderMaximumValue);
        void StartAnimation();
    }
}
