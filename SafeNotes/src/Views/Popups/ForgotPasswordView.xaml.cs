/*
 * Builds the forgot-password popup content from compiled XAML and binds it to the supplied view
 * model.
 */
using Rg.Plugins.Popup.Extensions;
using SafeNotes.Services;
using SafeNotes.ViewModels.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views.Popups
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ForgotPasswordView : ContentView
	{
		public ForgotPasswordView(ForgotPasswordViewModel context)
		{
			InitializeComponent();
			// XAML-created child elements inherit this context for their bindings.
			BindingContext = context;
		}
	}
}
