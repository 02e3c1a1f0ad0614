/*
 * Page for the file manager's backup list, bound to a FileManagerViewModel unless another context
 * is passed, with methods that let callers get the list, swipe an item or reset swipes.
 */
using SafeNotes.Interfaces;
using SafeNotes.Models;
using SafeNotes.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FileManagerPage : BasePage
    {
        public FileManagerPage(IBaseViewModel context = null)
            : base(context ?? new FileManagerViewModel())
        {
            InitializeComponent();
        }

        public View GetBackupList() => MyBackupList;

        public void DoSwipe(Backup item)
        {
            // Swipes the item to -150, then back to 0, so it ends where it started.
            MyBackupList.SwipeItem(item, -150);
            MyBackupList.SwipeItem(item, 0);
        }

        internal void ResetSwipe()
        {
            MyBackupList.ResetSwipe(false);
        }
    }
}
