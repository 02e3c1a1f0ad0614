/*
 * Page that hands its view model to the base page, builds its XAML layout, and lets callers reset
 * swiping on MyList.
 */
using SafeNotes.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OnlineFilesPage : BasePage
	{
        public OnlineFilesPage(IBaseViewModel baseViewModel) : base(baseViewModel)
		{
			// Creates the XAML controls, including MyList, so ResetSwipe works only after this
			// constructor finishes.
			InitializeComponent();
        }

        internal void ResetSwipe()
        {
            MyList.ResetSwipe(false);
        }
    }
}
