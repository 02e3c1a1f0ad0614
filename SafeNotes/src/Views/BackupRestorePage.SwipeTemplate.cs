/*
 * Builds in code the item view for backup entries: a bordered frame holding a horizontal row of
 * tappable icon labels. Each tap runs a command on the nearest ancestor BackupRestoreViewModel and
 * passes the tapped item as the parameter. Colors are read from application resources when a view
 * is created, while sizes follow dynamic resources. The first label appears only for the
 * auto-backup file.
 */
using SafeNotes.Helpers;
using SafeNotes.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views
{
    public partial class BackupRestorePage : BasePage
    {
        /// <summary>
        /// Being static, one template is shared by every page instance, but the factory runs for
        /// each instantiation, so every item gets its own view tree.
        /// </summary>
        private static readonly DataTemplate SwipeActionsTemplate = new DataTemplate(CreateSwipeActionsView);

        private static object CreateSwipeActionsView()
        {
            var frame = new Frame
            {
                HasShadow = false,
                BorderColor = GetColorResource("DividerColor")
            };
            // Dynamic resources keep these sizes linked to their keys and update if the values
            // change, unlike the colors, which are looked up once.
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

            var syncLabel = CreateIconLabel("\uE627", LayoutOptions.EndAndExpand, "SyncBackupCommand");
            // Hidden by default; the trigger below shows it only when the bound item's Name equals
            // BackupHelper.AutoBackupFileName.
            syncLabel.IsVisible = false;
            var autoBackupTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("Name"),
                Value = BackupHelper.AutoBackupFileName
            };
            autoBackupTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            syncLabel.Triggers.Add(autoBackupTrigger);
            stack.Children.Add(syncLabel);

            stack.Children.Add(CreateIconLabel("\uE2C3", LayoutOptions.EndAndExpand, "UploadBackupCommand"));
            stack.Children.Add(CreateIconLabel(IconLabels.Share, LayoutOptions.EndAndExpand, "ShareBackupCommand"));
            stack.Children.Add(CreateIconLabel("\uF05C", LayoutOptions.End, "RestoreBackupCommand"));
            stack.Children.Add(CreateIconLabel(IconLabels.Delete, LayoutOptions.End, "DeleteBackupCommand"));

            frame.Content = stack;
            return frame;
        }

        private static Label CreateIconLabel(string glyph, LayoutOptions horizontalOptions, string commandPath)
        {
            var label = new Label
            {
                Text = glyph,
                FontFamily = "MIOR",
                HorizontalOptions = horizontalOptions,
                TextColor = GetColorResource("PrimaryTextColor")
            };
            label.SetDynamicResource(Label.FontSizeProperty, "IconSize16");

            var tap = new TapGestureRecognizer();
            // The label's own context is the backup item, so the command is looked up one time on
            // the ancestor whose BindingContext is the view model.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(
                commandPath,
                BindingMode.OneTime,
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(BackupRestoreViewModel))));
            // "." binds to the label's own BindingContext, so the command receives the tapped
            // backup item.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            label.GestureRecognizers.Add(tap);

            return label;
        }

        private static Color GetColorResource(string key)
        {
            // Falls back to Color.Default when there is no current Application, the key is
            // missing, or the value isn't a Color.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value) && value is Color color)
            {
                return color;
            }

            return Color.Default;
        }
    }
}
