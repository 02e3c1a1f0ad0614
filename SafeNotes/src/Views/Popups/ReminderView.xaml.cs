/*
 * Code-behind for a popup view that builds its compiled XAML layout and binds it to a reminder
 * view model the caller supplies.
 */
using SafeNotes.ViewModels.Popups;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using SafeNotes.Helpers;

namespace SafeNotes.Views.Popups
{

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReminderView : ContentView
	{
		public ReminderView(ReminderViewModel context)
		{
			InitializeComponent();

			// Data bindings declared in the XAML take their values from this caller-owned view
			// model.
			BindingContext = context;
		}
	}
}
