/*
 * Builds the item template for a list of backups: each generated card is a frame holding a
 * three-row grid with the backup's name, its local last-update time, and a stack of
 * icon-plus-value lines for notes, tags, images, audio and size. The template factory runs once
 * per item, so every card gets its own controls, and all bindings resolve against that item's
 * Backup binding context. Spacing and corner sizes come from dynamic resources, so they follow
 * later resource changes. Colours are read once from the application resources when each card is
 * built.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using SafeNotes.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views
{
    public partial class BackupRestorePage : BasePage
    {
        /// <summary>
        /// Returns a template rather than a view. The lambda is the factory the list calls for each
        /// item, so controls must be created inside it and never shared between cards.
        /// </summary>
        private DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                // The border colour is cast from the application resource dictionary when the card
                // is built, so it does not follow a later change to that resource.
                var frame = new Frame
                {
                    BorderColor = (Color)Application.Current.Resources["DividerColor"],
                    HasShadow = false
                };
                // Margin, padding and corner radius use SetDynamicResource, so they update if the
                // "Size5" or "Size10" resources are replaced.
                frame.SetDynamicResource(View.MarginProperty, "Size5");
                frame.SetDynamicResource(Xamarin.Forms.Layout.PaddingProperty, "Size5");
                frame.SetDynamicResource(Frame.CornerRadiusProperty, "Size10");

                // Rows 0 and 1 split the height left after row 2, the Auto row, is sized to the
                // contents stack. Children get no column set, so they all sit in column 0.
                var grid = new Grid
                {
                    RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("*,*, Auto"),
                    ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("*, Auto")
                };
                
                var nameTextLabel = new Label { TextColor =  (Color)Application.Current.Resources["PrimaryTextColor"] };
                Grid.SetRow(nameTextLabel, 0);
                nameTextLabel.SetDynamicResource(Label.FontSizeProperty, "Size12");
                nameTextLabel.SetBinding(Label.TextProperty, new Binding(nameof(Backup.Name)));
                grid.Children.Add(nameTextLabel);
                
                #region Last Updated
                // End alignment pushes the timestamp to the right edge of its row.
                var lastUpdatedLabel = new Label { TextColor = (Color)Application.Current.Resources["PrimaryTextColor"], HorizontalTextAlignment = TextAlignment.End};
                Grid.SetRow(lastUpdatedLabel, 1);
                lastUpdatedLabel.SetDynamicResource(Label.FontSizeProperty, "Size10");
                // The format gives a two-digit day, the abbreviated month name, a four-digit year
                // and 24-hour time.
                lastUpdatedLabel.SetBinding(Label.TextProperty, new Binding(nameof(Backup.UpdatedAtLocalTime)) { StringFormat = "{0:dd MMM yyyy HH:mm}" });
                grid.Children.Add(lastUpdatedLabel);
                #endregion
                
                #region Backup contents
                // Each inner brace block builds one icon line; the blocks only scope the reused
                // variable names.
                var contentsStackLayout = new StackLayout {Orientation = StackOrientation.Vertical, Spacing = 10};
                Grid.SetRow(contentsStackLayout, 2);
                
                {
                    var formattedText = new FormattedString();
                    // The first span is an icon glyph drawn with the "MIOR" font, and the bound
                    // span follows it.
                    formattedText.Spans.Add(new Span { Text = "\uF1FC", TextColor = (Color)Application.Current.Resources["PrimaryTextColor"] , FontFamily= "MIOR"});
                    var countSpan = new Span { TextColor = (Color)Application.Current.Resources["PrimaryTextColor"] };
                    // The leading space in " {0}" separates the count from the icon, so a NumNotes
                    // of 3 renders as the icon followed by " 3".
                    countSpan.SetBinding(Span.TextProperty, new Binding(nameof(Backup.NumNotes), stringFormat: " {0}"));
                    formattedText.Spans.Add(countSpan);
        
                    contentsStackLayout.Children.Add(new Label {FormattedText = formattedText});
                }
                {
                    var formattedText = new FormattedString();
                    formattedText.Spans.Add(new Span { Text = "\uE892", TextColor = (Color)Application.Current.Resources["PrimaryTextColor"] , FontFamily= "MIOR"});
                    var countSpan = new Span { TextColor = (Color)Application.Current.Resources["PrimaryTextColor"] };
                    countSpan.SetBinding(Span.TextProperty, new Binding(nameof(Backup.NumTags), stringFormat: " {0}"));
                    formattedText.Spans.Add(countSpan);
        
                    contentsStackLayout.Children.Add(new Label {FormattedText = formattedText});
                }

                {
                    var formattedText = new FormattedString();
                    formattedText.Spans.Add(new Span { Text = "\uE413", TextColor = (Color)Application.Current.Resources["PrimaryTextColor"] , FontFamily= "MIOR"});
                    var countSpan = new Span { TextColor = (Color)Application.Current.Resources["PrimaryTextColor"] };
                    countSpan.SetBinding(Span.TextProperty, new Binding(nameof(Backup.NumImages), stringFormat: " {0}"));
                    formattedText.Spans.Add(countSpan);
        
                    contentsStackLayout.Children.Add(new Label {FormattedText = formattedText});
                }

                {
                    var formattedText = new FormattedString();
                    formattedText.Spans.Add(new Span { Text = "\uE405", TextColor = (Color)Application.Current.Resources["PrimaryTextColor"] , FontFamily= "MIOR"});
                    var countSpan = new Span { TextColor = (Color)Application.Current.Resources["PrimaryTextColor"] };
                    countSpan.SetBinding(Span.TextProperty, new Binding(nameof(Backup.NumAudio), stringFormat: " {0}"));
                    formattedText.Spans.Add(countSpan);
        
                    contentsStackLayout.Children.Add(new Label {FormattedText = formattedText});
                }

                {
                    // The size line binds the display text SizeText, but the trigger below watches
                    // the raw Size.
                    var formattedText = new FormattedString();
                    formattedText.Spans.Add(new Span { Text = "\uE623", TextColor = (Color)Application.Current.Resources["PrimaryTextColor"] , FontFamily= "MIOR"});
                    var sizeSpan = new Span { TextColor = (Color)Application.Current.Resources["PrimaryTextColor"] };
                    sizeSpan.SetBinding(Span.TextProperty, new Binding(nameof(Backup.SizeText), stringFormat: " {0}"));
                    formattedText.Spans.Add(sizeSpan);

                    var label = new Label { FormattedText = formattedText };
                    // The trigger sets IsVisible to false while the bound Size matches "0", so an
                    // empty backup shows no size line. Once Size differs, the setter is undone and
                    // the label shows again.
                    label.Triggers.Add(new DataTrigger(typeof(Label))
                    {
                        Binding = new Binding(nameof(Backup.Size)),
                        Value = "0",
                        Setters = {new Setter() {Property = VisualElement.IsVisibleProperty, Value = false}}
                    });
                    contentsStackLayout.Children.Add(label);
                }
                #endregion
                
                // The stack is added only after all its lines are built; it was already placed in
                // row 2.
                grid.Children.Add(contentsStackLayout);
                frame.Content = grid;
                // The frame is the item's root view, with the grid as its single content.
                return frame;
            });
        }
    }
}
