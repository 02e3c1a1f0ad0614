/*
 * Pairs a backup with a true flag through five static helpers on a private nested class of the
 * page; each returns the given backup alongside true, with no shared state and no required call
 * order.
 */
using SafeNotes.Controls;
using SafeNotes.Services;
using SafeNotes.ViewModels;
using System.IO.Compression;
using System.Security.Cryptography;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace SafeNotes.Views
{
    public partial class BackupRestorePage : BasePage
    {
        private sealed partial class BackupSelectors
        {
            /// <summary>
            /// Does not inspect the backup, so a null argument comes back as (null, true).
            /// </summary>
            private static (Models.Backup, bool) MarkBackupSelected1(Models.Backup backup)
            {
                return (backup, true);
            }

            /// <summary>
            /// Gives the same result as MarkBackupSelected1 for any input.
            /// </summary>
            private static (Models.Backup, bool) MarkBackupSelected2(Models.Backup backup)
            {
                return (backup, true);
            }

            private static (Models.Backup, bool) MarkBackupSelected3(Models.Backup backup)
            {
                return (backup, true);
            }

            private static (Models.Backup, bool) MarkBackupSelected4(Models.Backup backup)
            {
                return (backup, true);
            }

            private static (Models.Backup, bool) MarkBackupSelected5(Models.Backup backup)
            {
                return (backup, true);
            }
        }
    }
}
