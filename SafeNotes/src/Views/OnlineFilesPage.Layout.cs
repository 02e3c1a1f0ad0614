/*
 * Builds the OneDrive backup screen in code. A multi-select, swipeable SfListView shows Items
 * while HasItems is true. An empty view, hidden by a trigger whenever HasItems is true, takes its
 * place otherwise. Its message switches to the no-connection text while IsSignedIn is false.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SafeNotes.ViewModels;
using SafeNotes.Models;
using SafeNotes.Helpers;
using Syncfusion.ListView.XForms;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;

namespace SafeNotes.Views
{
    public partial class OnlineFilesPage : BasePage
    {
        /// <summary>
        /// Built in code rather than XAML; each swipe action acts on its own row's cloud file.
        /// </summary>
        private SfListView MyList;

        /// <summary>
        /// Wraps the translate markup extension so text bound in code follows the same localization
        /// as XAML.
        /// </summary>
        private static BindingBase Translate(string key)
        {
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private void InitializeComponent()
        {
            // Toolbar title
            Title = "Microsoft OneDrive";

            Label ToolbarLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            ToolbarLabel.SetBinding(Label.TextProperty, nameof(OnlineFilesViewModel.ToolbarText));
            ToolbarLabel.SetDynamicResource(Label.FontSizeProperty, "Size16");
            ToolbarLabel.SetBinding(TouchEffect.CommandProperty, nameof(OnlineFilesViewModel.SignInCommand));

            Label ServiceLabel = new Label
            {
                Text = "Microsoft OneDrive",
                VerticalTextAlignment = TextAlignment.Center
            };
            ServiceLabel.SetDynamicResource(Label.FontSizeProperty, "Size16");

            NavigationPage.SetTitleView(this, new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness((int)Application.Current.Resources["Size5"]),
                Children =
                {
                    ServiceLabel,
                    ToolbarLabel
                }
            });

            // Page content
            StackLayout MainStackLayout = new StackLayout();

            // Set background based on theme
            MainStackLayout.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                (Color)Application.Current.Resources["PageBackGroundColor"],
                (Color)Application.Current.Resources["DarkPageBackGroundColor"]);

            Label SwipeLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            SwipeLabel.SetBinding(Label.TextProperty, Translate("SwipeOnEachBackupForActions"));
            SwipeLabel.SetDynamicResource(Label.FontSizeProperty, "Size10");
            SwipeLabel.SetDynamicResource(View.MarginProperty, "Size5");
            MainStackLayout.Children.Add(SwipeLabel);

            MyList = new SfListView
            {
                StyleId = "MyList",
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
                AllowSwiping = true,
                AutoFitMode = AutoFitMode.DynamicHeight
            };
            MyList.SetBinding(SfListView.ItemsSourceProperty, nameof(OnlineFilesViewModel.Items));
            MyList.SetDynamicResource(View.MarginProperty, "Size5");
            MyList.SetBinding(VisualElement.IsVisibleProperty, nameof(OnlineFilesViewModel.HasItems));
            MyList.SetDynamicResource(SfListView.SwipeOffsetProperty, "Size120");

            // Backup actions (import or delete the cloud file)
            MyList.RightSwipeTemplate = new DataTemplate(CreateSwipeActionsView);

            MyList.ItemTemplate = CreateFileItemTemplate();
            MainStackLayout.Children.Add(MyList);

            // Shown while there are no backups to list
            StackLayout emptyView = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand };

            emptyView.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding(nameof(OnlineFilesViewModel.HasItems)),
                Value = true,
                Setters =
                {
                    new Setter()
                    {
                        Property = VisualElement.IsVisibleProperty,
                        Value = false
                    }
                }
            });

            Label NoBackupIcon = new Label
            {
                Text = "\uF0C2",
                FontFamily = "FAS",
                HorizontalTextAlignment = TextAlignment.Center
            };
            NoBackupIcon.SetDynamicResource(Label.FontSizeProperty, "Size60");
            emptyView.Children.Add(NoBackupIcon);

            Label NoBackupLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center
            };
            NoBackupLabel.SetBinding(Label.TextProperty, Translate("NoBackupAvailable"));
            NoBackupLabel.SetDynamicResource(View.MarginProperty, "Size20");

            NoBackupLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsSignedIn"),
                Value = false,
                Setters =
                {
                    new Setter()
                    {
                        Property = Label.TextProperty,
                        Value = Translate("NoOneDriveConnection")
                    }
                }
            });
            emptyView.Children.Add(NoBackupLabel);

            MainStackLayout.Children.Add(emptyView);

            Content = MainStackLayout;
        }
    }
}
