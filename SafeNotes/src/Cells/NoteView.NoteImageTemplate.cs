/*
 * Builds the view for one image of a note: a square image filled from the item's LazyDataImage
 * bytes and sized by the Size60 resource. Tapping it runs ImageTappedCommand from the nearest
 * ancestor whose binding context is a NotesViewModel. NoteImageTemplate hands out one such view
 * per LoadDataTemplate call.
 */
using System.Runtime.CompilerServices;
using SafeNotes.Converters;
using SafeNotes.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Cells
{
    public partial class NoteView : ContentView
    {
        private static DataTemplate CreateNoteImageTemplate()
        {
            return new DataTemplate(() =>
            {
                var image = new Image
                {
                    Aspect = Aspect.AspectFill,
                    Margin = new Thickness(1d),
                    IsOpaque = true
                };

                // The converter turns the byte array into an image source and receives "60" as its
                // parameter.
                image.SetBinding(Image.SourceProperty,
                    new Binding("LazyDataImage", converter: new ImageFromByteArrayConverter(), converterParameter: "60"));
                // As dynamic resources, a later change to Size60 also resizes images already
                // shown.
                image.SetDynamicResource(VisualElement.HeightRequestProperty, "Size60");
                image.SetDynamicResource(VisualElement.WidthRequestProperty, "Size60");

                var tapGesture = new TapGestureRecognizer();
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("ImageTappedCommand", BindingMode.OneTime,
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NotesViewModel))));
                // "." passes this item's own binding context, the NoteImage, as the command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty,
                    new Binding(".", BindingMode.OneTime));
                image.GestureRecognizers.Add(tapGesture);

                return image;
            });
        }

        private sealed class NoteImageTemplate
        {
            internal NoteView root;
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                // Each call builds a new template, and CreateContent runs its factory, so every
                // call returns a separate Image.
                return CreateNoteImageTemplate().CreateContent();
            }
        }
    }
}
