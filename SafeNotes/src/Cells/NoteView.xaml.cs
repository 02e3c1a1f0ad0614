/*
 * Builds a note card in code: an outer frame whose border and background follow selection and
 * theme, an inner frame in the note's colour, a header with the title and attachment icons, then
 * body text, at most 6 checklist rows, image thumbnails and tag chips. Page-wide flags such as
 * ShowOnlyTitles and EnableImagesPreview come from the nearest NotesViewModel ancestor, not from
 * the note. The checklist rows find MyBS through the name scope registered on this view, which
 * ends each template's parentValues chain.
 */
using SafeNotes.Controls;
using SafeNotes.Converters;
using SafeNotes.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace SafeNotes.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoteView : ContentView
    {
        private Frame outerFrame;
        private Label NoteTitle;
        /// <summary>
        /// Checklist rows look this up by the name "MyBS" and take InverseColor from its binding
        /// context.
        /// </summary>
        private BindableStackLayout MyBS;
        private FlexLayout MyflexLayout;

        public NoteView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each parentValues array runs from the template up to this view, and item rows search it
        /// in that order for a name scope.
        /// </summary>
        private void InitializeComponent()
        {
            Visual = VisualMarker.Material;

            outerFrame = new Frame
            {
                StyleId = "outerFrame",
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HasShadow = false,
                BorderColor = (Color)Application.Current.Resources["DividerColor"]
            };
            outerFrame.SetDynamicResource(Frame.CornerRadiusProperty, "Size10");

            var selectedTrigger = new DataTrigger(typeof(Frame)) { Binding = new Binding("IsSelected"), Value = true };
            var selectedBorderSetter = new Setter { Property = Frame.BorderColorProperty };
            selectedBorderSetter.Value = CreateThemeBinding(selectedBorderSetter, Application.Current.Resources["DarkBackground"], Color.White);
            selectedTrigger.Setters.Add(selectedBorderSetter);
            var selectedBackgroundSetter = new Setter { Property = VisualElement.BackgroundColorProperty };
            selectedBackgroundSetter.Value = CreateThemeBinding(selectedBackgroundSetter, Application.Current.Resources["DarkBackground"], Color.White);
            selectedTrigger.Setters.Add(selectedBackgroundSetter);
            outerFrame.Triggers.Add(selectedTrigger);

            var unselectedTrigger = new DataTrigger(typeof(Frame)) { Binding = new Binding("IsSelected"), Value = false };
            unselectedTrigger.Setters.Add(new Setter { Property = Frame.BorderColorProperty, Value = Application.Current.Resources["DividerColor"] });
            outerFrame.Triggers.Add(unselectedTrigger);

            var noteFrame = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            noteFrame.SetDynamicResource(Frame.CornerRadiusProperty, "Size10");
            noteFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor", converter: new StringToColorConverter()));
            noteFrame.SetBinding(Frame.BorderColorProperty, new Binding("BorderColor", source: outerFrame));
            var selectedMarginTrigger = new DataTrigger(typeof(Frame)) { Binding = new Binding("IsSelected"), Value = true };
            selectedMarginTrigger.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(2) });
            noteFrame.Triggers.Add(selectedMarginTrigger);

            var grid = new Grid();
            var contentLayout = new StackLayout();
            contentLayout.SetDynamicResource(Xamarin.Forms.Layout.PaddingProperty, "Size5");

            var headerLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            NoteTitle = new Label { StyleId = "NoteTitle", FontAttributes = FontAttributes.Bold };
            NoteTitle.SetBinding(Label.TextProperty, "Title");
            NoteTitle.SetBinding(VisualElement.IsVisibleProperty, new Binding("Title", converter: new IsNullToVisibilityConverter()));
            NoteTitle.SetBinding(Label.TextColorProperty, "InverseColor");
            NoteTitle.SetDynamicResource(Label.FontSizeProperty, "Size14");
            NoteTitle.Triggers.Add(CreateLargeFontTrigger("Size18"));
            headerLayout.Children.Add(NoteTitle);

            var iconsLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.EndAndExpand };
            iconsLayout.Children.Add(CreateIcon("\uE412", "HasImages"));
            iconsLayout.Children.Add(CreateIcon("\uE029", "HasAudios"));
            iconsLayout.Children.Add(CreateIcon("\uE897", "IsPrivate"));
            headerLayout.Children.Add(iconsLayout);
            contentLayout.Children.Add(headerLayout);

            var bodyLayout = new StackLayout();
            var titlesOnlyTrigger = new MultiTrigger(typeof(StackLayout));
            titlesOnlyTrigger.Conditions.Add(new BindingCondition { Binding = CreateViewModelBinding("ShowOnlyTitles"), Value = true });
            titlesOnlyTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsTitleAvailable"), Value = true });
            titlesOnlyTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            bodyLayout.Triggers.Add(titlesOnlyTrigger);

            var textLabel = new Label { MaxLines = 10 };
            textLabel.SetBinding(Label.TextProperty, "Text");
            textLabel.SetDynamicResource(Label.FontSizeProperty, "Size12");
            textLabel.SetBinding(Label.TextColorProperty, "InverseColor");
            textLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Text", converter: new IsNullToVisibilityConverter()));
            textLabel.Triggers.Add(CreateLargeFontTrigger("Size16"));
            bodyLayout.Children.Add(textLabel);

            MyBS = new BindableStackLayout
            {
                StyleId = "MyBS",
                Spacing = 0,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            MyBS.SetBinding(BindableStackLayout.ItemsSourceProperty, "NoteItems");
            MyBS.SetValue(BindableStackLayout.MaxItemsProperty, 6);
            MyBS.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSingleText", converter: new BoolInvertConverter()));
            var noteItemTemplate = new DataTemplate();
            ((IDataTemplate)noteItemTemplate).LoadTemplate = new NoteItemTemplate
            {
                root = this,
                parentValues = new object[] { noteItemTemplate, MyBS, bodyLayout, contentLayout, grid, noteFrame, outerFrame, this }
            }.LoadDataTemplate;
            MyBS.SetValue(BindableStackLayout.ItemDataTemplateProperty, noteItemTemplate);
            bodyLayout.Children.Add(MyBS);

            MyflexLayout = new FlexLayout
            {
                StyleId = "MyflexLayout",
                Wrap = FlexWrap.Wrap,
                AlignContent = FlexAlignContent.Start,
                JustifyContent = FlexJustify.Start
            };
            MyflexLayout.SetBinding(VisualElement.IsVisibleProperty, CreateViewModelBinding("EnableImagesPreview"));
            MyflexLayout.SetBinding(BindableLayout.ItemsSourceProperty, "NoteImages");
            var noteImageTemplate = new DataTemplate();
            ((IDataTemplate)noteImageTemplate).LoadTemplate = new NoteImageTemplate
            {
                root = this,
                parentValues = new object[] { noteImageTemplate, MyflexLayout, bodyLayout, contentLayout, grid, noteFrame, outerFrame, this }
            }.LoadDataTemplate;
            BindableLayout.SetItemTemplate(MyflexLayout, noteImageTemplate);
            bodyLayout.Children.Add(MyflexLayout);
            contentLayout.Children.Add(bodyLayout);

            var labelsLayout = new FlexLayout { Wrap = FlexWrap.Wrap, AlignItems = FlexAlignItems.Center };
            Grid.SetRow(labelsLayout, 3);
            Grid.SetColumnSpan(labelsLayout, 2);
            Grid.SetColumn(labelsLayout, 0);
            labelsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "SelectedLabels");
            var labelTemplate = new DataTemplate();
            ((IDataTemplate)labelTemplate).LoadTemplate = new LabelTemplate
            {
                root = this,
                parentValues = new object[] { labelTemplate, labelsLayout, contentLayout, grid, noteFrame, outerFrame, this }
            }.LoadDataTemplate;
            BindableLayout.SetItemTemplate(labelsLayout, labelTemplate);
            contentLayout.Children.Add(labelsLayout);

            grid.Children.Add(contentLayout);
            noteFrame.Content = grid;
            outerFrame.Content = noteFrame;

            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("outerFrame", outerFrame);
            nameScope.RegisterName("NoteTitle", NoteTitle);
            nameScope.RegisterName("MyBS", MyBS);
            nameScope.RegisterName("MyflexLayout", MyflexLayout);

            Content = outerFrame;
        }

        /// <summary>
        /// The icon is visible only while its flag on the note is true, and its size resources
        /// follow later font rescaling.
        /// </summary>
        private static Label CreateIcon(string glyph, string visibilityPath)
        {
            var icon = new Label { Text = glyph, FontFamily = "MIOR" };
            icon.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            icon.SetBinding(Label.TextColorProperty, "InverseColor");
            icon.SetDynamicResource(VisualElement.MinimumWidthRequestProperty, "Size30");
            icon.SetDynamicResource(Label.FontSizeProperty, "Size16");
            return icon;
        }

        /// <summary>
        /// Swaps in a larger font-size resource only while the enclosing NotesViewModel has
        /// IncreaseFontSizeForNotes set; otherwise the label keeps its default size resource.
        /// </summary>
        private static DataTrigger CreateLargeFontTrigger(string fontSizeKey)
        {
            var trigger = new DataTrigger(typeof(Label)) { Binding = CreateViewModelBinding("IncreaseFontSizeForNotes"), Value = true };
            trigger.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = new DynamicResource(fontSizeKey) });
            return trigger;
        }

        /// <summary>
        /// Binds to the nearest ancestor whose BindingContext is a NotesViewModel, so cards read
        /// page-wide settings rather than their own note.
        /// </summary>
        private static Binding CreateViewModelBinding(string path)
        {
            // Cards in lists without a NotesViewModel ancestor get no source here, so these
            // settings stay unset.
            return new Binding(path, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NotesViewModel)));
        }

        /// <summary>
        /// Builds a light/dark binding for a trigger setter outside XAML. The service provider
        /// names the setter and its Value property as the target, so the binding is produced the
        /// way the XAML parser would produce it for that setter.
        /// </summary>
        private static BindingBase CreateThemeBinding(Setter setter, object light, object dark)
        {
            var themeBinding = new AppThemeBindingExtension { Light = light, Dark = dark };
            var serviceProvider = new XamlServiceProvider();
            // The setter and its Value property are given as the target, so the extension yields a
            // binding for the setter.
            serviceProvider.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new object[] { setter }, typeof(Setter).GetProperty("Value"), null));
            return ((IMarkupExtension<BindingBase>)themeBinding).ProvideValue(serviceProvider);
        }

        /// <summary>
        /// A tag chip on the card: the tag's name in its colours, without the remove icon of
        /// TagListView.
        /// </summary>
        private sealed class LabelTemplate
        {
            internal NoteView root;
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var tagLabel = new Label { VerticalOptions = LayoutOptions.Center };
                tagLabel.SetBinding(Label.TextProperty, "Name");
                tagLabel.SetBinding(Label.TextColorProperty, "InverseColor");
                // CornerRadius 15 is fixed, not a size resource, so it is not rescaled with the
                // font setting.
                var tagFrame = new Frame { CornerRadius = 15, Margin = new Thickness(2), Padding = new Thickness(5), HasShadow = false, Content = tagLabel };
                tagFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor", converter: new StringToColorConverter()));
                // Both colours are read from resources once per chip; a missing key throws when
                // the chip is built.
                tagFrame.SetAppThemeColor(Frame.BorderColorProperty, (Color)Application.Current.Resources["PrimaryTextColor"], (Color)Application.Current.Resources["DarkPrimary"]);
                return tagFrame;
            }
        }
    }
}
