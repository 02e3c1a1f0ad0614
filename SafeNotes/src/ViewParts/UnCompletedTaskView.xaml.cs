/*
 * Code-behind for a view wrapping a Syncfusion list of notes, letting callers scroll it by row
 * index or to a given note.
 */
using Syncfusion.ListView.XForms;
using SafeNotes.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.ViewParts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnCompletedTaskView : ContentView
    {
        public UnCompletedTaskView()
        {
            InitializeComponent();
        }

        internal void ScrollLIstView(int count)
        {
            // Index scrolling happens only with a LinearLayout; other layouts ignore the call.
            if (listView.LayoutManager is LinearLayout linearLayout)
                linearLayout?.ScrollToRowIndex(count, false);
        }
        public void ScrollLIstViewToItem(NoteItem item)
        {
            // Scrolls by item, so no layout check is needed.
            listView.ScrollTo(item);
        }
    }
}
