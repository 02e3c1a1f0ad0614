/*
 * Popup content view, compiled from XAML, whose bindings read from the notification view model
 * passed in.
 */
using SafeNotes.ViewModels.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationView : ContentView
    {
        public NotificationView(NotificationViewModel context)
        {
            InitializeComponent();
            // Set after InitializeComponent so the XAML-created children inherit this context.
            BindingContext = context;
        }
    }
}
