/*
 * Builds the backup and restore page in code: a title bar with a cloud button, a swipeable
 * multi-select list of backups, an empty-state view and import/create buttons. HasItems triggers
 * show the list or the empty view, never both.
 */
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using SafeNotes.Models;

namespace SafeNotes.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BackupRestorePage : BasePage
    {
        /// <summary>
        /// Stays null until InitializeComponent runs.
        /// </summary>
        private SfListView MyBackupList;

        /// <summary>
        /// The casts unbox resources directly, so "Size5" must be stored as an int, and the page
        /// colors must be stored as Colors.
        /// </summary>
        private void InitializeComponent()
        {
            SetBinding(TitleProperty, Translate("BackupRestore"));

            var titleView = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness((int)StaticResource("Size5"))
            };

            var titleLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center
            };
            titleLabel.SetBinding(Label.TextProperty, Translate("YourLocalBackup"));
            titleLabel.SetDynamicResource(Label.FontSizeProperty, "Size16");
            titleView.Children.Add(titleLabel);

            var cloudIcon = new Label
            {
                Text = "\uEB5A",
                FontFamily = "MIOR",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness((int)StaticResource("Size5"))
            };
            cloudIcon.SetDynamicResource(Label.FontSizeProperty, "IconSize16");
            var openCloudTap = new TapGestureRecognizer();
            openCloudTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenCloudCommand");
            cloudIcon.GestureRecognizers.Add(openCloudTap);
            titleView.Children.Add(cloudIcon);

            NavigationPage.SetTitleView(this, titleView);

            var content = new StackLayout();
            content.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                (Color)StaticResource("PageBackGroundColor"),
                (Color)StaticResource("DarkPageBackGroundColor"));

            var swipeHint = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(5d)
            };
            swipeHint.SetBinding(Label.TextProperty, Translate("SwipeOnEachBackupForActions"));
            swipeHint.SetDynamicResource(Label.FontSizeProperty, "Size10");
            content.Children.Add(swipeHint);

            MyBackupList = new SfListView
            {
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
                AllowSwiping = true,
                AutoFitMode = AutoFitMode.DynamicHeight
            };
            MyBackupList.SetBinding(SfListView.ItemsSourceProperty, "Backups");
            MyBackupList.SetDynamicResource(SfListView.SwipeOffsetProperty, "Size200");

            var listTrigger = new DataTrigger(typeof(SfListView))
            {
                Binding = new Binding("HasItems"),
                Value = false
            };
            listTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            MyBackupList.Triggers.Add(listTrigger);
            MyBackupList.Behaviors.Add(new global::SafeNotes.Behaviors.Behaviors());

            MyBackupList.ItemTemplate = LoadDataTemplate();
            MyBackupList.RightSwipeTemplate = SwipeActionsTemplate;
            content.Children.Add(MyBackupList);

            var emptyView = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var emptyTrigger = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("HasItems"),
                Value = true
            };
            emptyTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            emptyView.Triggers.Add(emptyTrigger);

            var emptyIcon = new Label
            {
                Text = "\uF187",
                FontFamily = "FAS",
                HorizontalTextAlignment = TextAlignment.Center
            };
            emptyIcon.SetDynamicResource(Label.FontSizeProperty, "Size60");
            emptyView.Children.Add(emptyIcon);

            var emptyLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center
            };
            emptyLabel.SetBinding(Label.TextProperty, Translate("NoBackupsAvailable"));
            emptyView.Children.Add(emptyLabel);
            content.Children.Add(emptyView);

            var buttons = new FlexLayout
            {
                Wrap = FlexWrap.Wrap,
                JustifyContent = FlexJustify.SpaceEvenly,
                Direction = FlexDirection.Row,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End
            };
            buttons.SetDynamicResource(View.MarginProperty, "Size10");

            var importButton = new Button();
            importButton.SetBinding(Button.TextProperty, Translate("ImportBackup"));
            importButton.SetBinding(Button.CommandProperty, "ImportBackupCommand");
            importButton.SetDynamicResource(Button.PaddingProperty, "Size5");
            buttons.Children.Add(importButton);

            var backupButton = new Button();
            backupButton.SetBinding(Button.TextProperty, Translate("CreateBackup"));
            backupButton.SetBinding(Button.CommandProperty, "BackupCommand");
            backupButton.SetDynamicResource(Button.PaddingProperty, "Size5");
            buttons.Children.Add(backupButton);

            content.Children.Add(buttons);

            Content = content;
        }

        private static BindingBase Translate(string key)
        {
            // ProvideValue is called with a null service provider, so TranslateExtension must
            // produce its binding from Text alone without needing any XAML context.
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static object StaticResource(string key)
        {
            // Throws KeyNotFoundException if the key is absent from application-level resources;
            // page or merged-local resources are not searched.
            return Application.Current.Resources[key];
        }
    }
}
