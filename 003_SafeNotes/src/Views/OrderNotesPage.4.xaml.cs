using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace SafeNotes.Views
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrderNotesPage : BasePage {
	}
}
