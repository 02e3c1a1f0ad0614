using SafeNotes.Models;
using SafeNotes.ViewModels;
using Xamarin.Forms;

namespace SafeNotes.Views
{
    /// <summary>
    /// The tags: a name entry to add one, and each tag with its switch for the note and a delete
    /// button.
    /// </summary>
    public class ManageTagsPage : BasePage
    {
        public ManageTagsPage(ManageTagsViewModel context) : base(context)
        {
            Title = "Tags";
            var entry = new Entry { Placeholder = "New tag", HorizontalOptions = LayoutOptions.FillAndExpand };
            entry.SetBinding(Entry.TextProperty, nameof(ManageTagsViewModel.NewTagName));
            var addButton = new Button { Text = "+", Command = context.AddTagCommand };
            var tags = new StackLayout();
            BindableLayout.SetItemsSource(tags, context.Tags);
            BindableLayout.SetItemTemplate(tags, new DataTemplate(() =>
            {
                var name = new Label { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
                name.SetBinding(Label.TextProperty, nameof(Tags.Name));
                var associated = new Switch { IsVisible = context.IsForNote, InputTransparent = true };
                associated.SetBinding(Switch.IsToggledProperty, nameof(Tags.IsAssociated));
                var associate = new TapGestureRecognizer { Command = context.ChangeAssociationCommand };
                associate.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                var delete = new Button { Text = "X", Command = context.DeleteTagCommand };
                delete.SetBinding(Button.CommandParameterProperty, ".");
                var row = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { name, associated, delete } };
                row.GestureRecognizers.Add(associate);
                return row;
            }));
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = 10,
                    Children = { new StackLayout { Orientation = StackOrientation.Horizontal, Children = { entry, addButton } }, tags }
                }
            };
        }
    }
}
