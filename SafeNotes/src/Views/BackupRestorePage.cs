/*
 * Shows the backup list page, creating a BackupRestoreViewModel when no context is given, and lets
 * callers reach the list view and move its rows' swipe position from code.
 */
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using SafeNotes.Models;
using SafeNotes.ViewModels;
using SafeNotes.Interfaces;

namespace SafeNotes.Views
{
    public partial class BackupRestorePage : BasePage
    {
        public BackupRestorePage(IBaseViewModel context = null) : base(context ??  new BackupRestoreViewModel())
        {
            InitializeComponent();
        }
        public View GetBackupList()
        {
            return MyBackupList;
        }

        public void DoSwipe(Backup item)
        {
            // Moves the row to offset -150 and straight back to 0, so it briefly swipes and
            // returns.
            MyBackupList.SwipeItem(item, -150);
            MyBackupList.SwipeItem(item, 0);
        }

        internal void ResetSwipe()
        {
            MyBackupList.ResetSwipe(false);
        }
    }
}
