using Xamarin.Forms;

namespace SafeNotes.Interfaces
{
    /// <summary>
    /// What a BasePage needs of its view model: the page and its navigation, and the page events.
    /// </summary>
    public interface IBaseViewModel
    {
        ContentPage Page { get; set; }
        INavigation Navigation { get; set; }
        void OnAppearing();
        void OnDisappearing();
        bool OnBackButtonPressed();
        void SizeChanged(double width, double height);
    }
}
