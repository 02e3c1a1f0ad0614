using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace SafeNotes.Views.Popups
{
    /// <summary>
    /// A popup that shows one view; a tap on the background does not close it.
    /// </summary>
    public class MyPopupPage : PopupPage
    {
        public MyPopupPage(View content)
        {
            Content = content;
            CloseWhenBackgroundIsClicked = false;
        }
    }

    /// <summary>
    /// A popup that shows one view and closes on a tap on the background.
    /// </summary>
    public class MyPopupPageClickable : PopupPage
    {
        public MyPopupPageClickable(View content)
        {
            Content = content;
        }
    }
}
