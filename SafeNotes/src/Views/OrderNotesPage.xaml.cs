/*
 * Builds the note-ordering page in code. The title bar holds a sort button bound to the view
 * model's alphabetical command. Note cards and ad banners are registered as templates, and a
 * selector chooses between them for each item. The list binds to Notes, and drag and drop writes
 * the new order back to the source collection.
 */
using SafeNotes.TemplateSelector;
using Syncfusion.ListView.XForms;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views
{
    /// <summary>
    /// This page is used to order the notes
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderNotesPage : BasePage
    {
        /// <summary>
        /// LoadNoteTemplate reads this field for each card's drag handle, so it must be assigned
        /// before any item is realized.
        /// </summary>
        private SfListView listView;

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public OrderNotesPage()
        {
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// Builds the whole page in code, so this method stands in for the generated XAML loader.
        /// </summary>
        private void InitializeComponent()
        {
            SetBinding(TitleProperty, Translate("OrderYourNotes"));

            var titleLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            titleLabel.SetBinding(Label.TextProperty, Translate("OrderYourNotes"));

            var orderAlphabeticallyLabel = new Label
            {
                Text = "\uF15D",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontFamily = "FAS",
                Margin = new Thickness(5d)
            };
            orderAlphabeticallyLabel.SetBinding(TouchEffect.CommandProperty, new Binding("OrderAlphabeticallyASCCommand", BindingMode.OneTime));
            orderAlphabeticallyLabel.SetDynamicResource(WidthRequestProperty, "Size26");
            orderAlphabeticallyLabel.SetDynamicResource(Label.FontSizeProperty, "Size16");

            var titleView = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            titleView.Children.Add(titleLabel);
            titleView.Children.Add(orderAlphabeticallyLabel);
            NavigationPage.SetTitleView(this, titleView);

            Resources.Add("StandardTemplate", new DataTemplate(LoadNoteTemplate));
            Resources.Add("AdsTemplate", CreateAdViewTemplate());
            Resources.Add("NoteTemplateSelector", new NoteTemplateSelector
            {
                StandardTemplate = (DataTemplate)Resources["StandardTemplate"],
                AdsTemplate = (DataTemplate)Resources["AdsTemplate"]
            });

            listView = new SfListView
            {
                AutoFitMode = AutoFitMode.DynamicHeight,
                AllowSwiping = true,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.None,
                Visual = VisualMarker.Default,
                ItemSpacing = new Thickness(4d),
                DragStartMode = DragStartMode.OnHold | DragStartMode.OnDragIndicator,
                SelectionBackgroundColor = Color.Transparent,
                ItemTemplate = (DataTemplate)Resources["NoteTemplateSelector"],
                LayoutManager = new LinearLayout()
            };
            listView.SetOnAppTheme(BackgroundColorProperty,
                Application.Current.Resources["PageBackGroundColor"],
                Application.Current.Resources["DarkPageBackGroundColor"]);
            listView.SetBinding(SfListView.ItemsSourceProperty, new Binding("Notes"));
            listView.DragDropController = new DragDropController { UpdateSource = true };

            Content = listView;
        }

        private static BindingBase Translate(string key)
        {
            // Casting to IMarkupExtension<BindingBase> gets a typed binding from the translate
            // extension outside XAML; null is passed as the service provider because no XAML
            // context exists here.
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
