/*
 * Builds the row template for one checklist item: a two-column grid with a checkbox glyph and the
 * item's text. Both labels take their colour from the enclosing layout's
 * BindingContext.BackgroundColor through an inverse-colour converter. Triggers on the item's
 * IsCompleted switch the glyph to checked and strike the text through.
 */
using MarcTron.Plugin.Controls;
using SafeNotes.Controls;
using SafeNotes.Helpers;
using SafeNotes.Models;
using SafeNotes.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views
{
    public partial class OrderNotesPage : BasePage
    {
        private DataTemplate CreateNoteItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // Colour bindings use the row's enclosing checklist layout (MyBS on the note card) as
                // their source, not the row's item, so they read that layout's BindingContext.
                var bindingSource = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(BindableStackLayout));

                var MyGrid = new Grid();
                MyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                MyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var CheckLabel = new Label();
                var noteText = new Label();

			// The row height is read once from the Size25 resource. The font sizes below use
			// dynamic resources instead, so they follow later changes to their keys.
			var firstRow = new RowDefinition() { Height = new GridLength((int)Application.Current.Resources["Size25"]) };
			MyGrid.RowDefinitions.Add(firstRow);
			CheckLabel.Text = FontAwesomeIcons.Square;
			CheckLabel.SetBinding(Label.TextColorProperty, new Binding("BindingContext.BackgroundColor", converter: new Converters.StringToInverseColorConverter(), source: bindingSource));
			CheckLabel.FontFamily = "FAR";
			CheckLabel.SetDynamicResource(Label.FontSizeProperty, "Size14");
			CheckLabel.VerticalTextAlignment = TextAlignment.Center;
			// While IsCompleted matches, the setter replaces the Square glyph with SquareCheck.
			// When it stops matching, the setter is undone and the glyph set above returns.
			var checkedTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("IsCompleted"), Value = "True" };
			checkedTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = FontAwesomeIcons.SquareCheck });
			CheckLabel.Triggers.Add(checkedTrigger);
			MyGrid.Children.Add(CheckLabel);


			// The star column gives the text whatever width the auto-sized checkbox column leaves.
			// Tail truncation keeps long text within that space.
			Grid.SetColumn(noteText, 1);
			noteText.SetBinding(Label.TextColorProperty, new Binding("BindingContext.BackgroundColor",  converter: new Converters.StringToInverseColorConverter(), source: bindingSource));
			noteText.Margin = new Thickness(0);
			noteText.VerticalOptions = LayoutOptions.Center;
			noteText.SetBinding(Label.TextProperty, "Text");
		    noteText.SetDynamicResource(Label.FontSizeProperty, "Size10");
			noteText.LineBreakMode = LineBreakMode.TailTruncation;
			var completedTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("IsCompleted"), Value = "True" };
			// The converter turns the name "Strikethrough" into a TextDecorations value for the
			// setter.
			completedTrigger.Setters.Add(new Setter { Property = Label.TextDecorationsProperty, Value = new TextDecorationConverter().ConvertFromInvariantString("Strikethrough") });
			noteText.Triggers.Add(completedTrigger);
			MyGrid.Children.Add(noteText);

                return MyGrid;
            });
		}
    }
}
