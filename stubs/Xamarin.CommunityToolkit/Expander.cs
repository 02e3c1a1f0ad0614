// Stand-in for Xamarin.CommunityToolkit.UI.Views.Expander (not served here): a header that shows or hides its content when tapped.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public enum ExpandDirection
    {
        Down
    }

    /// <summary>
    /// Header above Content; Content is visible only while IsExpanded. A tap on the header toggles IsExpanded
    /// (the header's first gesture recognizer is a TapGestureRecognizer whose Command does it).
    /// </summary>
    public class Expander : StackLayout
    {
        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((Expander)b).UpdateContent());

        public static readonly BindableProperty DirectionProperty =
            BindableProperty.Create(nameof(Direction), typeof(ExpandDirection), typeof(Expander), ExpandDirection.Down);

        private readonly TapGestureRecognizer headerTap;
        private View header;
        private View content;

        public Expander()
        {
            Spacing = 0;
            headerTap = new TapGestureRecognizer { Command = new Command(() => IsExpanded = !IsExpanded) };
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public ExpandDirection Direction
        {
            get => (ExpandDirection)GetValue(DirectionProperty);
            set => SetValue(DirectionProperty, value);
        }

        public View Header
        {
            get => header;
            set
            {
                if (header != null)
                {
                    header.GestureRecognizers.Remove(headerTap);
                    Children.Remove(header);
                }

                header = value;
                if (header != null)
                {
                    header.GestureRecognizers.Insert(0, headerTap);
                    Children.Insert(0, header);
                }

                OnPropertyChanged();
            }
        }

        public View Content
        {
            get => content;
            set
            {
                if (content != null)
                {
                    Children.Remove(content);
                }

                content = value;
                if (content != null)
                {
                    Children.Add(content);
                    UpdateContent();
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Measures and lays the expander out again (after its content changed size).
        /// </summary>
        public void ForceUpdateSize()
        {
            InvalidateMeasure();
            ForceLayout();
        }

        private void UpdateContent()
        {
            if (content != null)
            {
                content.IsVisible = IsExpanded;
            }
        }
    }
}
