// Stand-in for Xamarin.CommunityToolkit.UI.Views.Shield (not served here): a badge showing a subject and a status side by side.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class Shield : ContentView
    {
        public static readonly BindableProperty SubjectProperty =
            BindableProperty.Create(nameof(Subject), typeof(string), typeof(Shield), null,
                propertyChanged: (b, o, n) => ((Shield)b).subjectLabel.Text = (string)n);

        public static readonly BindableProperty StatusProperty =
            BindableProperty.Create(nameof(Status), typeof(string), typeof(Shield), null,
                propertyChanged: (b, o, n) => ((Shield)b).statusLabel.Text = (string)n);

        /// <summary>
        /// The label colors are fixed here, whereas the toolkit's Shield takes the subject and
        /// status background and text colors as bindable properties.
        /// </summary>
        private readonly Label subjectLabel = new Label { Padding = new Thickness(4, 2), BackgroundColor = Color.FromHex("#555555"), TextColor = Color.White };
        private readonly Label statusLabel = new Label { Padding = new Thickness(4, 2), BackgroundColor = Color.FromHex("#4CAF50"), TextColor = Color.White };

        public Shield()
        {
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children = { subjectLabel, statusLabel }
            };
        }

        public string Subject
        {
            get => (string)GetValue(SubjectProperty);
            set => SetValue(SubjectProperty, value);
        }

        public string Status
        {
            get => (string)GetValue(StatusProperty);
            set => SetValue(StatusProperty, value);
        }
    }
}
