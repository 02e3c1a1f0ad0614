/*
 * Builds, in code, the list row template that shows each Microsoft Graph DriveItem as a bordered
 * card: the name on top, and below it a row with a glyph and the formatted size on the left and
 * the last-modified time on the right. Colors come from FindColor, which looks in the page's own
 * resources before the application's. Margins, padding, corner radius and font sizes use dynamic
 * resources instead.
 */
using Microsoft.Graph;
using Rg.Plugins.Popup.Services;
using SafeNotes.Converters;
using SafeNotes.Interfaces;
using SafeNotes.Models;
using SafeNotes.Services;
using SafeNotes.ViewModels;
using Syncfusion.SfImageEditor.XForms;
using Syncfusion.SfPdfViewer.XForms;
using Syncfusion.ListView.XForms;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views
{
    public partial class OnlineFilesPage : BasePage
    {
        private DataTemplate CreateFileItemTemplate()
        {
            // The factory runs once for each cell the list creates, so every cell gets its own
            // controls and bindings. Each cell's binding context is the DriveItem it shows.
            return new DataTemplate(() =>
            {
                // Colors from FindColor are read once, when the cell is built, so they stay fixed.
                // The SetDynamicResource values below follow later changes to their resources.
                var frame = new Frame
                {
                    HasShadow = false,
                    BorderColor = FindColor("DividerColor")
                };
                frame.SetDynamicResource(View.MarginProperty, "Size5");
                frame.SetDynamicResource(Xamarin.Forms.Layout.PaddingProperty, "Size5");
                frame.SetDynamicResource(Frame.CornerRadiusProperty, "Size10");

                var content = new StackLayout();

                var nameLabel = new Label
                {
                    TextColor = FindColor("PrimaryTextColor")
                };
                nameLabel.SetBinding(Label.TextProperty, nameof(DriveItem.Name));
                content.Children.Add(nameLabel);

                var detailsLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };

                var iconSpan = new Span
                {
                    Text = "\uE623",
                    FontFamily = "MIOR",
                    TextColor = FindColor("PrimaryTextColor")
                };
                iconSpan.SetDynamicResource(Span.FontSizeProperty, "Size12");

                var sizeSpan = new Span
                {
                    TextColor = FindColor("PrimaryTextColor")
                };
                // The byte count goes through SizeToStringConverter first, then " {0}" adds a
                // leading space so the text sits apart from the glyph inside the same label.
                sizeSpan.SetBinding(Span.TextProperty, new Binding(nameof(DriveItem.Size), converter: new SizeToStringConverter(), stringFormat: " {0}"));
                sizeSpan.SetDynamicResource(Span.FontSizeProperty, "Size12");

                var formattedSize = new FormattedString();
                formattedSize.Spans.Add(iconSpan);
                formattedSize.Spans.Add(sizeSpan);

                var sizeLabel = new Label
                {
                    FormattedText = formattedSize
                };
                detailsLayout.Children.Add(sizeLabel);

                var modifiedLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = FindColor("PrimaryTextColor")
                };
                // StringFormat is applied to the converter's output, after conversion.
                modifiedLabel.SetBinding(Label.TextProperty, new Binding(nameof(DriveItem.LastModifiedDateTime), converter: new DateTimeOffsetConverter(), stringFormat: "{0:dd MMM yyyy HH:mm}"));
                modifiedLabel.SetDynamicResource(Label.FontSizeProperty, "Size12");
                detailsLayout.Children.Add(modifiedLabel);

                content.Children.Add(detailsLayout);
                frame.Content = content;
                return frame;
            });
        }

        private Color FindColor(string key)
        {
            // A value on the page wins over one with the same key at application level; the cast
            // expects a Color.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Color)value;
            // There is no further fallback, so a key missing here, or a value that is not a Color,
            // ends in an exception.
            return (Color)Xamarin.Forms.Application.Current.Resources[key];
        }
    }
}
