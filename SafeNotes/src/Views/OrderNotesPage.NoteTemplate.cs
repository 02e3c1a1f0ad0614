/*
 * Builds the visual tree for one note row in code: a bordered frame whose background follows the
 * bound note's BackgroundColor string, holding a two-column grid with the note's title, text and
 * items on the left and a drag handle on the right. Every label takes its text colour from that
 * same BackgroundColor value through StringToInverseColorConverter, so text colour changes along
 * with the background. The drag handle is given the page's listView field when the row is built,
 * so that field must already be set when this runs.
 */
using Rg.Plugins.Popup.Services;
using SafeNotes.Controls;
using SafeNotes.Converters;
using SafeNotes.Helpers;
using SafeNotes.Models;
using SafeNotes.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views
{
    public partial class OrderNotesPage : BasePage
    {
        /// <summary>
        /// Each call returns a new Frame, and its bindings resolve against whatever note object
        /// becomes the frame's BindingContext.
        /// </summary>
        private object LoadNoteTemplate()
        {
            var frame = new Frame
            {
                Margin = new Thickness(1d),
                HasShadow = false,
                BorderColor = (Color)Application.Current.Resources["DividerColor"]
            };
            // Dynamic resources keep padding and corner radius linked to the Size5 and Size10
            // keys, so changing those resources later restyles rows that already exist.
            frame.SetDynamicResource(Xamarin.Forms.Layout.PaddingProperty, "Size5");
            frame.SetDynamicResource(Frame.CornerRadiusProperty, "Size10");
            frame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor", converter: new StringToColorConverter()));

            var grid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The star column takes whatever width is left after the auto column has sized itself
            // to the drag handle.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var content = new StackLayout();

            var titleLabel = new Label { FontAttributes = FontAttributes.Bold };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            titleLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Title", converter: new IsNullToVisibilityConverter()));
            titleLabel.SetBinding(Label.TextColorProperty, new Binding("BackgroundColor", converter: new StringToInverseColorConverter()));
            titleLabel.SetDynamicResource(Label.FontSizeProperty, "Size12");
            content.Children.Add(titleLabel);

            var textLabel = new Label();
            textLabel.SetBinding(Label.TextProperty, "Text");
            textLabel.SetDynamicResource(Label.FontSizeProperty, "Size12");
            textLabel.SetBinding(Label.TextColorProperty, new Binding("BackgroundColor", converter: new StringToInverseColorConverter()));
            // Limits the text preview to two lines, however long the note is.
            textLabel.MaxLines = 2;
            textLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Text", converter: new IsNullToVisibilityConverter()));
            content.Children.Add(textLabel);

            var itemsLayout = new BindableStackLayout { StyleId = "MyBS" };
            itemsLayout.SetBinding(BindableStackLayout.ItemsSourceProperty, "NoteItems");
            itemsLayout.SetValue(BindableStackLayout.MaxItemsProperty, 3);
            itemsLayout.SetValue(StackLayout.SpacingProperty, 0d);
            // IsSingleText passes through BoolInvertConverter before it sets whether the item list
            // is visible.
            itemsLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSingleText", converter: new BoolInvertConverter()));
            itemsLayout.SetValue(BindableStackLayout.ItemDataTemplateProperty, CreateNoteItemTemplate());
            content.Children.Add(itemsLayout);

            // No column is set, so the content sits in column 0, the star column.
            grid.Children.Add(content);

            var dragIndicator = new DragIndicatorView();
            Grid.SetColumn(dragIndicator, 1);
            // This copies the reference held at build time, so a later change to listView does not
            // reach rows that already exist.
            dragIndicator.ListView = listView;
            dragIndicator.HorizontalOptions = LayoutOptions.Center;
            dragIndicator.SetDynamicResource(View.MarginProperty, "Size5");
            dragIndicator.VerticalOptions = LayoutOptions.Center;

            var dragLabel = new Label
            {
                Text = "\uE945",
                FontFamily = "MIOR"
            };
            // The binding source is itemsLayout, whose BindingContext is the row's note, so the
            // handle colour uses the same BackgroundColor as the labels above.
            dragLabel.SetBinding(Label.TextColorProperty, new Binding("BindingContext.BackgroundColor", converter: new StringToInverseColorConverter(), source: itemsLayout));
            dragLabel.SetDynamicResource(Label.FontSizeProperty, "Size16");
            dragIndicator.Content = dragLabel;

            grid.Children.Add(dragIndicator);
            frame.Content = grid;
            return frame;
        }
    }
}
