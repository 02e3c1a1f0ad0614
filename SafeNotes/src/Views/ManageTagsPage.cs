/*
 * Builds the tag screen in code. An entry bound to NewTagName and an add button running
 * AddTagCommand sit above a stack that makes one row per item in context.Tags. Each row shows the
 * tag name, a read-only switch for IsAssociated and a delete button. Tapping a row sends that
 * row's Tags item to ChangeAssociationCommand. The delete button sends the same item to
 * DeleteTagCommand.
 */
using SafeNotes.Helpers;
using SafeNotes.Models;
using SafeNotes.Resources;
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
            Title = AppResources.Tags;
            var entry = new Entry { Placeholder = AppResources.New_tag, HorizontalOptions = LayoutOptions.FillAndExpand };
            entry.SetBinding(Entry.TextProperty, nameof(ManageTagsViewModel.NewTagName));
            entry.SetDynamicResource(Entry.FontSizeProperty, "Size16");
            // The command is taken from context once, at construction, not bound. A command the
            // view model replaces later never reaches this button.
            var addButton = new Button { Text = IconLabels.Add, FontFamily = "MIOR", Command = context.AddTagCommand };
            addButton.SetDynamicResource(Button.FontSizeProperty, "IconSize16");
            var tags = new StackLayout();
            // BindableLayout creates one row per item with no virtualization, so every tag is
            // built up front inside the ScrollView.
            BindableLayout.SetItemsSource(tags, context.Tags);
            BindableLayout.SetItemTemplate(tags, new DataTemplate(() =>
            {
                var name = new Label { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
                name.SetBinding(Label.TextProperty, nameof(Tags.Name));
                name.SetDynamicResource(Label.FontSizeProperty, "Size16");
                // IsForNote is read once, when each row is built. InputTransparent lets a tap on
                // the switch reach the row's recognizer instead of toggling it, so the toggle only
                // changes through the IsAssociated binding.
                var associated = new Switch { IsVisible = context.IsForNote, InputTransparent = true };
                associated.SetBinding(Switch.IsToggledProperty, nameof(Tags.IsAssociated));
                var associate = new TapGestureRecognizer { Command = context.ChangeAssociationCommand };
                // "." binds the parameter to the row's own Tags item, so the command knows which
                // tag was tapped.
                associate.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                var delete = new Button { Text = IconLabels.Delete, FontFamily = "MIOR", Command = context.DeleteTagCommand };
                delete.SetBinding(Button.CommandParameterProperty, ".");
                delete.SetDynamicResource(Button.FontSizeProperty, "IconSize16");
                var row = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { name, associated, delete } };
                // The recognizer sits on the whole row, so tapping the name also changes the
                // association.
                row.GestureRecognizers.Add(associate);
                return row;
            }));
            var layout = new StackLayout { Children = { new StackLayout { Orientation = StackOrientation.Horizontal, Children = { entry, addButton } }, tags } };
            layout.SetDynamicResource(Xamarin.Forms.Layout.PaddingProperty, "Size10");
            Content = new ScrollView { Content = layout };
        }
    }
}
