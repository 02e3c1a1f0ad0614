/*
 * Builds, in code, the item template for the viewer's photo strip: each item becomes a rounded
 * frame holding a cropped image with share and delete icon buttons laid over its top corners.
 * CreateIconButton makes each overlay button, and CreateTapGesture wires each tap, on the image
 * and on both buttons, to a command found on ImageLayout's binding context. Each tap passes the
 * tapped item itself as the command parameter. Sizes come from dynamic resource keys, so they
 * follow later changes to those resources.
 */
using SafeNotes.Converters;
using SafeNotes.Helpers;
using SafeNotes.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.ViewParts
{
    public partial class PhotoAudioViewer : ContentView
    {
        /// <summary>
        /// Factory template: the DataTemplate only stores the lambda, which runs once for each item
        /// as it is created, not here in the constructor.
        /// </summary>
        DataTemplate imageTemplate;
        public PhotoAudioViewer()
        {
            // Built in code before InitializeComponent; BuildExpander assigns it to ImageLayout
            // once it has created that element.
            imageTemplate = new DataTemplate(() =>
            {
                // AspectFill crops the picture to fill the square size request instead of
                // letterboxing it.
                Image image = new Image()
                {
                    Aspect = Aspect.AspectFill,
                    IsOpaque = true,
                    GestureRecognizers =
                    {
                        CreateTapGesture("BindingContext.ImageTappedCommand")
                    }
                };
                // The converter turns the item's LazyDataImage bytes into an image source.
                image.SetBinding(Image.SourceProperty, new Binding("LazyDataImage", converter: new ImageFromByteArrayConverter()));
                image.SetDynamicResource(VisualElement.HeightRequestProperty, "Size70");
                image.SetDynamicResource(VisualElement.WidthRequestProperty, "Size70");

                // All three children share the grid's single cell, so the buttons sit on top of
                // the image, with Start and End placing them at the left and right edges.
                Frame returnContent = new Frame()
                {
                    Padding = 0,
                    Content = new Grid()
                    {
                        Children =
                        {
                            image,
                            CreateIconButton(IconLabels.Share, LayoutOptions.Start, "BindingContext.ShareImageCommand"),
                            CreateIconButton(IconLabels.Delete, LayoutOptions.End, "BindingContext.DeleteImageCommand")
                        }
                    }
                };
                returnContent.SetDynamicResource(Frame.CornerRadiusProperty, "Size10");
                returnContent.SetDynamicResource(VisualElement.HeightRequestProperty, "Size70");
                returnContent.SetDynamicResource(VisualElement.WidthRequestProperty, "Size70");
                returnContent.SetDynamicResource(View.MarginProperty, "Size5");
                return returnContent;
            });
            InitializeComponent();
            BuildExpander();
        }

        TapGestureRecognizer CreateTapGesture(string commandPath)
        {
            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            // The command comes from ImageLayout's binding context, not from the item's, through
            // the BindingContext path; OneTime reads it once when the binding applies.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, BindingMode.OneTime, source: ImageLayout));
            // The "." path binds to the element's own binding context, which inside the template
            // is the tapped item.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(".", BindingMode.OneTime));
            return tapGesture;
        }

        StackLayout CreateIconButton(string icon, LayoutOptions horizontalOptions, string commandPath)
        {
            Label iconLabel = new Label()
            {
                Text = icon,
                FontFamily = "MIOR",
                TextColor = (Color)Application.Current.Resources["OffWhite"],
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            iconLabel.SetDynamicResource(View.MarginProperty, "Size5");
            iconLabel.SetDynamicResource(Label.FontSizeProperty, "Size12");

            StackLayout iconButton = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = horizontalOptions,
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.60),
                GestureRecognizers =
                {
                    CreateTapGesture(commandPath)
                },
                Children =
                {
                    iconLabel
                }
            };
            iconButton.SetDynamicResource(VisualElement.WidthRequestProperty, "Size20");
            iconButton.SetDynamicResource(VisualElement.HeightRequestProperty, "Size20");
            return iconButton;
        }
    }
}
