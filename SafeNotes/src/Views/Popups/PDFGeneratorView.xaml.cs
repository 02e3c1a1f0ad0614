/*
 * A popup view that binds to the view model passed to its constructor and asks that model to check
 * the font size whenever an entry loses focus.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SafeNotes.ViewModels.Popups;

namespace SafeNotes.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PDFGeneratorView : ContentView
    {
        public PDFGeneratorView (PDFGeneratorViewModel context)
		{
			InitializeComponent ();

            this.BindingContext = context;
		}

        /// <summary>
        /// The as-cast with ?. makes this do nothing if the binding context is null or not a
        /// PDFGeneratorViewModel.
        /// </summary>
        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            (this.BindingContext as PDFGeneratorViewModel)?.CheckFontSize();
        }
    }
}
