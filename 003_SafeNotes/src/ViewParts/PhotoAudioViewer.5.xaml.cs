using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.ViewParts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoAudioViewer : ContentView
    {
        /// <summary>
        /// Code-behind only loads the XAML; bindings expect a context exposing Audios.
        /// </summary>
        public PhotoAudioViewer()
        {
            // Builds the list template; commands come from the parent BindingContext.
            InitializeComponent();
        }
    }
}
