namespace SafeNotes.ViewParts
{
    using Xamarin.CommunityToolkit.Extensions;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// A view part which represents the footer frame of a note.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoteFooterView : ContentView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NoteFooterView"/> class.
        /// </summary>
        public NoteFooterView()
        {
            // Builds the XAML tree; its bindings use the inherited BindingContext, and OneTime
            // command bindings ignore later command changes.
            this.InitializeComponent();
        }
    }
}
