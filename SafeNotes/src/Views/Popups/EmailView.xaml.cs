/*
 * Compiled XAML view whose bindings all resolve against the view model handed to its constructor.
 */
using Plugin.Media.Abstractions;
using SafeNotes.ViewModels.Popups;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailView : ContentView
    {
        
        public EmailView(EmailViewModel context)
        {
            InitializeComponent();

            // Set after InitializeComponent, so the created child elements inherit this context.
            this.BindingContext = context;

        }
    }
}
