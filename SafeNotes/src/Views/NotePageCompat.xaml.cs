/*
 * Code-behind for a note page that implements INotePage mostly by forwarding layout, scroll and
 * slider calls to its child views: the completed and uncompleted task lists and the photo/audio
 * viewer. The add-item button is animated upward each time the page appears and again whenever
 * StartAnimation is called. While the ad view reports itself open,
 * MyController.ControlledMinimization is held true.
 */
using SafeNotes.Helpers;
using SafeNotes.Interfaces;
using SafeNotes.Models;
using SafeNotes.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Frame = Xamarin.Forms.Frame;

namespace SafeNotes.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotePageCompat : BasePage, INotePage
    {
        public NotePageCompat(IBaseViewModel context) : base(context)
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            AnimationManager.AnimateToUp(AddToDoItemButton, AnimationManager.AnimationSpeed);
        }

        private void MtAdView_AdsClosed(object sender, System.EventArgs e)
        {
            MyController.ControlledMinimization = false;
        }

        private void MtAdView_AdsOpened(object sender, System.EventArgs e)
        {
            // Set true here and reset to false in MtAdView_AdsClosed, so it stays true only
            // between the ad's open and close events.
            MyController.ControlledMinimization = true;
        }

        ~NotePageCompat()
        {
            // The finalizer detaches both ad handlers from mtAdView.
            mtAdView.AdsOpened -= MtAdView_AdsOpened;
            mtAdView.AdsClosed -= MtAdView_AdsClosed;
        }

        public void ResizeExpander()
        {
            PhotoAudioViewer.ForceExpanderUpdate();
        }

        public void ResizeCompleteItemsExpander()
        {
            // Both task lists are laid out again before the viewer's expander is updated.
            CompletedTaskView.ForceLayout();
            UnCompletedTaskView.ForceLayout();
            PhotoAudioViewer.ForceExpanderUpdate();
        }

        public void ScrollCompletedItemListToEnd(int count)
        {
            CompletedTaskView.ScrollLIstView(count);
        }

        public void ScrollCompletedItemListTo(Element item)
        {
            CompletedTaskView.ScrollScrollView(item);
        }

        public void ScrollUnCompletedItemListToEnd(int count)
        {
            UnCompletedTaskView.ScrollLIstView(count);
        }

        public void ScrollUnCompletedItemListToItem(NoteItem item)
        {
            UnCompletedTaskView.ScrollLIstViewToItem(item);
        }

        public void SetSliderMax(double sliderMaximumValue)
        {
            PhotoAudioViewer.SetSliderMax(sliderMaximumValue);
        }

        public void StartAnimation()
        {
            // Runs the same animation as OnAppearing.
            AnimationManager.AnimateToUp(AddToDoItemButton, AnimationManager.AnimationSpeed);
        }
    }
}
