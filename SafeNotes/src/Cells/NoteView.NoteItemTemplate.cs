/*
 * Builds the visual row for one note item in code: a two-column grid holding a check icon and a
 * single-line text label. Both labels react to the item's IsCompleted flag through data triggers.
 * Their colors bind to an element named "MyBS", which FindReference locates in the name scopes of
 * parentValues. That array must be filled before LoadDataTemplate runs.
 */
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using SafeNotes.Models;
using SafeNotes.Services;
using SafeNotes.Helpers;
using Xamarin.Essentials;
using SafeNotes.ViewModels;
using Microsoft.AppCenter.Crashes;
using Plugin.AudioRecorder;
using Plugin.SimpleAudioPlayer;

namespace SafeNotes.Cells
{
    public partial class NoteView : ContentView
    {
        private sealed partial class NoteItemTemplate
        {
            internal NoteView root;
            /// <summary>
            /// Scanned in array order by FindReference. When null, every lookup returns null.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var grid = new Grid();
                // A fresh name scope keeps names registered inside this row separate from those of
                // the enclosing view.
                NameScope.SetNameScope(grid, new NameScope());
                // Column 0 sizes to the icon and column 1 takes the remaining width, so long text
                // is truncated rather than pushing the icon aside.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var checkLabel = new Label
                {
                    Text = FontAwesomeIcons.Square,
                    FontFamily = "FAR",
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The color comes from the BindingContext of the "MyBS" element, not from the note
                // item, so every row shares that InverseColor.
                checkLabel.SetBinding(Label.TextColorProperty, new Binding("BindingContext.InverseColor", source: FindReference("MyBS")));
                checkLabel.SetDynamicResource(Label.FontSizeProperty, "Size10");

                // While IsCompleted matches, the setter swaps the empty-square glyph for the
                // checked one. When the condition stops matching, the trigger restores the Text
                // set above.
                var checkTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsCompleted"),
                    Value = "True"
                };
                checkTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = FontAwesomeIcons.SquareCheck });
                checkLabel.Triggers.Add(checkTrigger);
                grid.Children.Add(checkLabel);

                var textLabel = new Label
                {
                    Margin = new Thickness(0),
                    VerticalOptions = LayoutOptions.Center,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // checkLabel is never assigned a column, so it stays in column 0.
                Grid.SetColumn(textLabel, 1);
                textLabel.SetBinding(Label.TextColorProperty, new Binding("BindingContext.InverseColor", source: FindReference("MyBS")));
                textLabel.SetBinding(Label.TextProperty, "Text");
                textLabel.SetDynamicResource(Label.FontSizeProperty, "Size12");

                var strikeTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsCompleted"),
                    Value = "True"
                };
                strikeTrigger.Setters.Add(new Setter { Property = Label.TextDecorationsProperty, Value = TextDecorations.Strikethrough });
                textLabel.Triggers.Add(strikeTrigger);

                // Binds to the nearest ancestor whose BindingContext is a NotesViewModel. While
                // its IncreaseFontSizeForNotes matches, the text uses Size16 instead of Size12.
                var fontSizeTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IncreaseFontSizeForNotes",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NotesViewModel))),
                    Value = "True"
                };
                fontSizeTrigger.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = new DynamicResource("Size16") });
                textLabel.Triggers.Add(fontSizeTrigger);
                grid.Children.Add(textLabel);

                return grid;
            }

            /// <summary>
            /// Returns the first non-null match across parentValues, in order. Entries that aren't
            /// BindableObject, or have no name scope, are skipped; null means no match.
            /// </summary>
            private object FindReference(string name)
            {
                if (parentValues == null)
                    return null;

                foreach (var value in parentValues)
                {
                    if (value is BindableObject bindable)
                    {
                        var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }

                return null;
            }
        }
    }
}
