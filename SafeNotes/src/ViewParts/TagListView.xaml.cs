/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.ViewParts
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class TagListView : ContentView
  {
    public TagListView ()
		{
			// Builds the XAML-declared children of this view.
			InitializeComponent ();
		}
	}
}
