/*
 * Builds the viewer's expandable media section in code and replaces the XAML content with it. The
 * header is a horizontal line with a rounded caption and an arrow that changes with the expanded
 * state. The body holds a horizontal row of images, the audio row taken over from the XAML, and a
 * player frame with a play/pause button, a seek slider and time labels. Everything binds to the
 * inherited BindingContext, and sizes come from the Size* resources.
 */
using SafeNotes.Converters;
using SafeNotes.Models;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.ViewParts
{
    public partial class PhotoAudioViewer : ContentView
    {
        /// <summary>
        /// Kept as a field so code outside this method can reach the expander after construction.
        /// </summary>
        private Expander MyExpander;
        /// <summary>
        /// ImageLayout and MySlider are assigned only in BuildExpander, so they are null before it
        /// runs.
        /// </summary>
        private StackLayout ImageLayout;
        private Slider MySlider;

        /// <summary>
        /// Builds the view in code; bindings resolve against the inherited BindingContext, which
        /// must expose IsExpanded, NoteImages, NoteAudios and CurrentAudio.
        /// </summary>
        private void BuildExpander()
        {
            // With Direction Down, the content opens below the header.
            MyExpander = new Expander
            {
                VerticalOptions = LayoutOptions.End,
                Direction = ExpandDirection.Down
            };
            MyExpander.SetBinding(Expander.IsExpandedProperty, "IsExpanded");
            // The context must also expose HasMediaFiles, Note.BackgroundColor,
            // AudioPlayerTappedCommand, SliderCurrentValue, SliderDragCompletedCommand,
            // CurrentTime and TotalTime for the bindings below.
            MyExpander.SetBinding(VisualElement.IsVisibleProperty, "HasMediaFiles");
            // Dynamic resources follow later changes to the Size* entries, unlike the values read
            // once from Application.Current.Resources below.
            MyExpander.SetDynamicResource(VisualElement.MinimumHeightRequestProperty, "Size180");

            // Header: a line across the width with a rounded caption in the middle
            var headerGrid = new Grid();
            headerGrid.SetDynamicResource(VisualElement.HeightRequestProperty, "Size26");

            var headerLine = new BoxView
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 3)
            };
            // The line's colour comes from the note's BackgroundColor string through
            // StringToInverseColorConverter, as do the caption text and the arrow.
            headerLine.SetBinding(VisualElement.BackgroundColorProperty, "Note.BackgroundColor", converter: new StringToInverseColorConverter());
            // The line and the caption frame are both added to the grid's only cell. The frame is
            // added later, so it sits on top and hides the middle of the line.
            headerGrid.Children.Add(headerLine);

            var headerFrame = new Frame
            {
                Padding = new Thickness(2),
                HorizontalOptions = LayoutOptions.Center,
                BorderColor = Color.DarkGray
            };
            headerFrame.SetDynamicResource(Frame.CornerRadiusProperty, "Size12");
            headerFrame.SetDynamicResource(VisualElement.WidthRequestProperty, "Size120");
            headerFrame.SetDynamicResource(VisualElement.HeightRequestProperty, "Size26");
            headerFrame.SetDynamicResource(VisualElement.MinimumHeightRequestProperty, "Size26");
            // The caption's background comes from the same string through StringToColorConverter.
            headerFrame.SetBinding(VisualElement.BackgroundColorProperty, "Note.BackgroundColor", converter: new StringToColorConverter());

            var headerStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };

            var titleLabel = new Label
            {
                Text = "Photo/Audio",
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            titleLabel.SetDynamicResource(Label.FontSizeProperty, "Size10");
            titleLabel.SetBinding(Label.TextColorProperty, "Note.BackgroundColor", converter: new StringToInverseColorConverter());
            headerStack.Children.Add(titleLabel);

            var arrowLabel = new Label
            {
                Text = "\uE5CF",
                FontFamily = "MIR",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            arrowLabel.SetBinding(Label.TextColorProperty, "Note.BackgroundColor", converter: new StringToInverseColorConverter());
            arrowLabel.SetDynamicResource(Label.FontSizeProperty, "Size18");
            // The trigger binds to the nearest Expander ancestor rather than the binding context,
            // so the arrow follows the expander's own state, including taps on the header.
            var expandedTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsExpanded", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(Expander))),
                Value = "True"
            };
            // While expanded, the arrow's text is replaced. Leaving that state restores the text
            // set above.
            expandedTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = "\uE5CE" });
            arrowLabel.Triggers.Add(expandedTrigger);
            headerStack.Children.Add(arrowLabel);

            headerFrame.Content = headerStack;
            headerGrid.Children.Add(headerFrame);
            MyExpander.Header = headerGrid;

            // Content: images, audios and the player
            var contentLayout = new StackLayout();

            var imageScroll = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                Margin = new Thickness(5, 0)
            };
            ImageLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            ImageLayout.SetBinding(BindableLayout.ItemsSourceProperty, "NoteImages");
            // imageTemplate must already be set when this runs.
            BindableLayout.SetItemTemplate(ImageLayout, imageTemplate);
            imageScroll.Content = ImageLayout;
            contentLayout.Children.Add(imageScroll);

            var audioScroll = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                Margin = new Thickness(5, 0)
            };
            // AudioLayout and its item template come from the XAML; detach it before moving it here.
            Content = null;
            // Only the orientation and the items source change here; the XAML item template stays.
            AudioLayout.Orientation = StackOrientation.Horizontal;
            AudioLayout.SetBinding(BindableLayout.ItemsSourceProperty, "NoteAudios");
            audioScroll.Content = AudioLayout;
            contentLayout.Children.Add(audioScroll);

            var playerFrame = new Frame { Padding = new Thickness(0) };
            playerFrame.SetDynamicResource(View.MarginProperty, "Size5");
            playerFrame.SetDynamicResource(Frame.CornerRadiusProperty, "Size20");
            // The whole player is hidden while CurrentAudio is null or empty.
            playerFrame.SetBinding(VisualElement.IsVisibleProperty, "CurrentAudio", converter: new IsNotNullOrEmptyConverter());
            playerFrame.SetDynamicResource(VisualElement.HeightRequestProperty, "Size50");
            playerFrame.SetDynamicResource(VisualElement.MinimumHeightRequestProperty, "Size50");
            playerFrame.SetBinding(Frame.BorderColorProperty, "Note.BackgroundColor", converter: new StringToInverseColorConverter());

            var playerGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            // The width is read once and unboxed as int, so Size50 must hold an int (a double
            // would throw), and later changes to it are not followed.
            playerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (int)Application.Current.Resources["Size50"] });
            playerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var playButtonFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0)
            };
            // Column 0 is the fixed square holding the button, and the slider's star column takes
            // the rest of the width.
            Grid.SetColumn(playButtonFrame, 0);
            playButtonFrame.SetDynamicResource(Frame.CornerRadiusProperty, "Size15");
            playButtonFrame.SetDynamicResource(VisualElement.WidthRequestProperty, "Size30");
            playButtonFrame.SetDynamicResource(VisualElement.HeightRequestProperty, "Size30");
            playButtonFrame.SetDynamicResource(VisualElement.MinimumHeightRequestProperty, "Size30");
            // SetAppThemeColor takes the light value first: dark gray on the light theme and the
            // page background colour on the dark one.
            playButtonFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                (Color)Application.Current.Resources["DarkGray"],
                (Color)Application.Current.Resources["PageBackGroundColor"]);

            var playLabel = new Label
            {
                Text = "\uF144",
                FontFamily = "FAS",
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            playLabel.SetAppThemeColor(Label.TextColorProperty,
                (Color)Application.Current.Resources["OffWhite"],
                (Color)Application.Current.Resources["DarkPageBackGroundColor"]);
            playLabel.SetDynamicResource(Label.FontSizeProperty, "Size18");
            // While CurrentAudio.IsPlaying is true, the button shows the second glyph; it reverts
            // when playback stops.
            var playingTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("CurrentAudio.IsPlaying"),
                Value = "True"
            };
            playingTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = "\uF04C" });
            playLabel.Triggers.Add(playingTrigger);
            var playTap = new TapGestureRecognizer();
            // With OneTime, the command is read once for each binding context, so it must be set
            // before the context is assigned.
            playTap.SetBinding(TapGestureRecognizer.CommandProperty, "AudioPlayerTappedCommand", BindingMode.OneTime);
            playLabel.GestureRecognizers.Add(playTap);
            playButtonFrame.Content = playLabel;
            playerGrid.Children.Add(playButtonFrame);

            var sliderLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 0,
                Margin = new Thickness(5)
            };
            Grid.SetColumn(sliderLayout, 1);

            // Maximum keeps the Slider default of 1 unless MySlider is changed after construction.
            // Slider coerces Value into the range, so SliderCurrentValue must fit it.
            MySlider = new Slider
            {
                Minimum = 0,
                MinimumTrackColor = (Color)Application.Current.Resources["MyGreen"],
                MaximumTrackColor = Color.Blue,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Slider.Value binds two-way by default, so dragging writes SliderCurrentValue back to
            // the context.
            MySlider.SetBinding(Slider.ValueProperty, "SliderCurrentValue");
            // The command runs once when the user lets go, not on every value change during a
            // drag.
            MySlider.SetBinding(Slider.DragCompletedCommandProperty, "SliderDragCompletedCommand");
            sliderLayout.Children.Add(MySlider);

            var timeLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };

            var currentTimeLabel = new Label
            {
                Margin = new Thickness(15, 0),
                TextColor = (Color)Application.Current.Resources["Primary"]
            };
            currentTimeLabel.SetBinding(Label.TextProperty, "CurrentTime");
            currentTimeLabel.SetDynamicResource(Label.FontSizeProperty, "Size10");
            timeLayout.Children.Add(currentTimeLabel);

            var totalTimeLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(20, 0),
                TextColor = (Color)Application.Current.Resources["Primary"]
            };
            totalTimeLabel.SetBinding(Label.TextProperty, "TotalTime");
            totalTimeLabel.SetDynamicResource(Label.FontSizeProperty, "Size10");
            timeLayout.Children.Add(totalTimeLabel);

            sliderLayout.Children.Add(timeLayout);
            playerGrid.Children.Add(sliderLayout);
            playerFrame.Content = playerGrid;
            contentLayout.Children.Add(playerFrame);

            MyExpander.Content = contentLayout;
            // Assigned last, so the view shows the finished tree in one step.
            Content = MyExpander;
        }
    }
}
