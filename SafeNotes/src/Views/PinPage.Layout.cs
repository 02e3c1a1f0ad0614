/*
 * Builds the PIN screen in code. A header holds the title, the info text and MyStack2, an empty
 * row above a divider. Below it is an eight-row, three-column keypad. Digit, C and OK keys all
 * share ButtonPressedCommand, with the key text as the parameter. Cancel, fingerprint and
 * forgot-password each bind their own command and visibility. The root stack turns horizontal in
 * landscape. Colours and styles are resolved once, when the page is built.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.Extensions.DependencyInjection;
using SafeNotes.Helpers;
using SafeNotes.ViewModels;
using SafeNotes.ViewModels.Popups;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views
{
    public partial class PinPage : BasePage
    {
        /// <summary>
        /// Kept as a field, unlike the other views, so the row stays reachable after construction;
        /// it starts empty here.
        /// </summary>
        private StackLayout MyStack2;

        /// <summary>
        /// Digit d goes to column (d-1)%3 and row (d-1)/3, so 7 lands at column 0, row 2. Row 3
        /// holds C, 0 and OK. Cancel spans row 4, the fingerprint sits in row 5, column 1,
        /// forgot-password spans row 6 and the version spans row 7.
        /// </summary>
        private void InitializeComponent()
        {
            Visual = VisualMarker.Default;
            BackgroundColor = (Color)FindStaticResource("Primary");
            Padding = new Thickness(0, 20, 0, 0);

            var titleLabel = new Label
            {
                Text = "Safe Notes",
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)FindStaticResource("OffWhite")
            };
            titleLabel.SetDynamicResource(Label.FontSizeProperty, "Size35");
            titleLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsTitleVisible"));

            var infoLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = (Color)FindStaticResource("OffWhite")
            };
            infoLabel.SetBinding(Label.TextProperty, new Binding("InfoText"));
            infoLabel.SetDynamicResource(Label.FontSizeProperty, "Size16");
            infoLabel.SetDynamicResource(View.MarginProperty, "Size5");

            MyStack2 = new StackLayout
            {
                StyleId = "MyStack2",
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };
            MyStack2.SetDynamicResource(VisualElement.HeightRequestProperty, "Size30");
            MyStack2.SetDynamicResource(VisualElement.MinimumHeightRequestProperty, "Size50");

            var divider = new BoxView
            {
                HeightRequest = 1,
                Color = (Color)FindStaticResource("DividerColor")
            };
            divider.SetDynamicResource(VisualElement.WidthRequestProperty, "Size200");

            var pinStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = { MyStack2, divider }
            };

            var headerStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = { titleLabel, infoLabel, pinStack }
            };

            var keypad = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                RowSpacing = 0
            };
            for (int row = 0; row < 8; row++)
                keypad.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            for (int column = 0; column < 3; column++)
                keypad.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            for (int digit = 1; digit <= 9; digit++)
                keypad.Children.Add(CreateKeyButton(digit.ToString()), (digit - 1) % 3, (digit - 1) / 3);

            var clearButton = CreateKeyButton("C");
            clearButton.TextColor = (Color)FindStaticResource("MyRed");
            keypad.Children.Add(clearButton, 0, 3);

            keypad.Children.Add(CreateKeyButton("0"), 1, 3);

            var okButton = CreateKeyButton("OK");
            okButton.TextColor = (Color)FindStaticResource("MyGreen");
            keypad.Children.Add(okButton, 2, 3);

            var cancelButton = new Button
            {
                Style = (Style)FindStaticResource("KeyboardButton"),
                TextColor = (Color)FindStaticResource("MyRed")
            };
            cancelButton.SetBinding(Button.TextProperty, Translate("Cancel"));
            cancelButton.SetBinding(Button.CommandProperty, new Binding("CancelActionCommand", BindingMode.OneTime));
            cancelButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCancelVisible"));
            Grid.SetRow(cancelButton, 4);
            Grid.SetColumnSpan(cancelButton, 3);
            keypad.Children.Add(cancelButton);

            var fingerprintLabel = new Label
            {
                Text = "\uF577",
                FontFamily = "FAS",
                TextColor = (Color)FindStaticResource("OffWhite"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            fingerprintLabel.SetDynamicResource(Label.FontSizeProperty, "Size26");
            fingerprintLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFingerprintVisible"));
            var fingerprintTap = new TapGestureRecognizer();
            fingerprintTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("UseFingerprintCommand", BindingMode.OneTime));
            fingerprintLabel.GestureRecognizers.Add(fingerprintTap);
            keypad.Children.Add(fingerprintLabel, 1, 5);

            var forgotLabel = new Label
            {
                TextColor = (Color)FindStaticResource("OffWhite"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            forgotLabel.SetBinding(Label.TextProperty, Translate("ForgotYourPassword"));
            forgotLabel.SetDynamicResource(Label.FontSizeProperty, "Size12");
            forgotLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ChangePassWord", converter: new InvertedBoolConverter()));
            var forgotTap = new TapGestureRecognizer();
            forgotTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ForgotPasswordCommand", BindingMode.OneTime));
            forgotLabel.GestureRecognizers.Add(forgotTap);
            Grid.SetRow(forgotLabel, 6);
            Grid.SetColumnSpan(forgotLabel, 3);
            keypad.Children.Add(forgotLabel);

            var versionLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            versionLabel.SetBinding(Label.TextProperty, new Binding("AppVersion"));
            versionLabel.SetDynamicResource(View.MarginProperty, "Size10");
            Grid.SetRow(versionLabel, 7);
            Grid.SetColumnSpan(versionLabel, 3);
            keypad.Children.Add(versionLabel);

            var rootStack = new StackLayout { Orientation = StackOrientation.Vertical };
            rootStack.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("IsLandScape", BindingMode.OneWay),
                Value = "True",
                Setters =
                {
                    new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Horizontal }
                }
            });
            rootStack.Children.Add(headerStack);
            rootStack.Children.Add(keypad);

            Content = rootStack;
        }

        private Button CreateKeyButton(string key)
        {
            var button = new Button
            {
                Text = key,
                Style = (Style)FindStaticResource("KeyboardButton"),
                CommandParameter = key
            };
            // The key text doubles as the command parameter, so one shared command receives
            // "0"–"9", "C" or "OK".
            button.SetBinding(Button.CommandProperty, new Binding("ButtonPressedCommand", BindingMode.OneTime));
            return button;
        }

        private object FindStaticResource(string key)
        {
            // Resources is checked first, so a key defined on the page overrides the one in the
            // application dictionary.
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            // Falls back to the application-wide dictionary when the page has no such key; a key
            // missing from both makes the indexer throw rather than return null, so the casts at
            // the call sites never see null.
            return Application.Current.Resources[key];
        }

        private static BindingBase Translate(string text)
        {
            // Calls the extension directly with a null service provider to get a binding outside
            // XAML.
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = text }).ProvideValue(null);
        }
    }
}
