/*
 * Builds, in code, a bordered frame holding two tappable icon labels, one bound to
 * ImportBackupCommand and one to DeleteBackupCommand on the nearest ancestor OnlineFilesViewModel.
 * Each tap passes the label's own binding context as the command parameter. Colors are read once
 * through FindStaticResource, while margins, padding, spacing and font sizes are dynamic
 * resources.
 */
using SafeNotes.Helpers;
using SafeNotes.ViewModels;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.UI.Views;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views
{
    public partial class OnlineFilesPage : BasePage
    {
        private object CreateSwipeActionsView()
        {
            var frame = new Frame
            {
                HasShadow = false,
                BorderColor = (Color)FindStaticResource("DividerColor")
            };
            // SetDynamicResource keeps following the key, so a later change to "Size5" updates the
            // frame; the colors above are fixed at creation.
            frame.SetDynamicResource(View.MarginProperty, "Size5");
            frame.SetDynamicResource(Xamarin.Forms.Layout.PaddingProperty, "Size5");
            frame.SetDynamicResource(Frame.CornerRadiusProperty, "Size10");

            var stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            stack.SetDynamicResource(StackLayout.SpacingProperty, "Size18");

            var importLabel = new Label
            {
                Text = "\uE2C0",
                FontFamily = "MIOR",
                TextColor = (Color)FindStaticResource("PrimaryTextColor")
            };
            importLabel.SetDynamicResource(Label.FontSizeProperty, "Size16");
            var importTap = new TapGestureRecognizer();
            // OneTime suffices because the command object is read once. The relative source walks
            // up the visual tree to the first binding context of type OnlineFilesViewModel, so the
            // command comes from the page's view model rather than from the item this view is
            // bound to.
            importTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ImportBackupCommand", BindingMode.OneTime,
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(OnlineFilesViewModel))));
            // The "." path hands over the label's inherited binding context, so the command
            // receives the item this view shows.
            importTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            importLabel.GestureRecognizers.Add(importTap);
            stack.Children.Add(importLabel);

            var deleteLabel = new Label
            {
                Text = IconLabels.Delete,
                FontFamily = "MIOR",
                HorizontalOptions = LayoutOptions.End,
                TextColor = (Color)FindStaticResource("PrimaryTextColor")
            };
            deleteLabel.SetDynamicResource(Label.FontSizeProperty, "Size16");
            var deleteTap = new TapGestureRecognizer();
            deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DeleteBackupCommand", BindingMode.OneTime,
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(OnlineFilesViewModel))));
            deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            deleteLabel.GestureRecognizers.Add(deleteTap);
            stack.Children.Add(deleteLabel);

            frame.Content = stack;
            return frame;
        }

        /// <summary>
        /// Page-level resources win over application-level ones. A key in neither reaches the
        /// ResourceDictionary indexer, which throws KeyNotFoundException.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
