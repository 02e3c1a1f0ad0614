/*
 * Builds the view for one tag in the menu list. It is a rounded frame whose background comes from
 * the bound item's color string, and it holds a check glyph and the item's name side by side.
 * Tapping the frame hands the bound item to a command on the enclosing MenuViewModel. The glyph is
 * shown only while the item's IsSelected is true.
 */
using SafeNotes.Converters;
using SafeNotes.ViewModels;
using Xamarin.Forms;

namespace SafeNotes.Views
{
    public partial class MenuMasterPage : BasePage
    {
        private sealed partial class TagItemTemplate
        {
            internal object LoadDataTemplate()
            {
                var frame = new Frame
                {
                    CornerRadius = 10f,
                    Margin = new Thickness(3d),
                    Padding = new Thickness(6d)
                };

                frame.SetOnAppTheme(
                    Frame.BorderColorProperty,
                    Application.Current.Resources["PrimaryTextColor"],
                    Application.Current.Resources["DarkPrimary"]);

                // The item stores its color as a string, so StringToColorConverter turns it into
                // the Color this property needs.
                frame.SetBinding(
                    VisualElement.BackgroundColorProperty,
                    new Binding("BackgroundColor", converter: new StringToColorConverter()));

                var tapGesture = new TapGestureRecognizer();
                // The item itself has no such command, so the binding looks up the nearest
                // ancestor whose binding context is a MenuViewModel. OneTime reads the command
                // once, when it is resolved.
                tapGesture.SetBinding(
                    TapGestureRecognizer.CommandProperty,
                    new Binding(
                        "ChangeSelectedTagsCommand",
                        BindingMode.OneTime,
                        source: new RelativeBindingSource(
                            RelativeBindingSourceMode.FindAncestorBindingContext,
                            typeof(MenuViewModel))));
                // The "." path passes the whole bound item as the command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                frame.GestureRecognizers.Add(tapGesture);

                var stack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };

                var checkLabel = new Label
                {
                    Text = "\uE5CA",
                    FontFamily = "MIOR",
                    FontSize = 20,
                    VerticalTextAlignment = TextAlignment.Center
                };
                checkLabel.SetBinding(Label.TextColorProperty, new Binding("InverseColor"));
                // An invisible label takes no space, so unselected names sit at the row's left.
                checkLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));
                stack.Children.Add(checkLabel);

                var nameLabel = new Label
                {
                    FontSize = 12,
                    VerticalTextAlignment = TextAlignment.Center
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                nameLabel.SetBinding(Label.TextColorProperty, new Binding("InverseColor"));
                stack.Children.Add(nameLabel);

                frame.Content = stack;
                return frame;
            }
        }
    }
}
