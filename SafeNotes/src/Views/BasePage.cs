using System;
using SafeNotes.Interfaces;
using Xamarin.Forms;

namespace SafeNotes.Views
{
    /// <summary>
    /// A page whose binding context is its view model: the view model gets the page and its
    /// navigation, and hears appearing, disappearing, the back button and size changes.
    /// </summary>
    public class BasePage : ContentPage
    {
        public BasePage()
        {
            SizeChanged += BasePage_SizeChanged;
        }

        public BasePage(IBaseViewModel context) : this()
        {
            BindingContext = context;
        }

        IBaseViewModel ViewModel => BindingContext as IBaseViewModel;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (ViewModel != null)
            {
                ViewModel.Page = this;
                ViewModel.Navigation = Navigation;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel?.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel?.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            return ViewModel?.OnBackButtonPressed() ?? base.OnBackButtonPressed();
        }

        public virtual void BasePage_SizeChanged(object sender, EventArgs e)
        {
            ViewModel?.SizeChanged(Width, Height);
        }
    }
}
