/*
 * Builds the data template for colour items on the settings page: each item becomes a fixed-size
 * frame inside a stack layout, with its background bound to the item's Name string through a
 * converter. Border colour and visual come from resource lookups that check the page's own
 * resources before the application's.
 */
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using SafeNotes.ViewModels;
using SafeNotes.Models;
using SafeNotes.Services;
using Syncfusion.XForms.Buttons;
using Microsoft.Extensions.DependencyInjection;
using System.Security.Cryptography;
using Syncfusion.SfPicker.XForms;
using SafeNotes.Converters;

namespace SafeNotes.Views
{
    public partial class SettingsPage : BasePage
    {
        private DataTemplate CreateColorItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    WidthRequest = 100d,
                    HeightRequest = 50d,
                    CornerRadius = 3f,
                    HorizontalOptions = LayoutOptions.Center,
                    BorderColor = (Color)FindResourceValue("DividerColor"),
                    Margin = new Thickness(2d),
                    Padding = new Thickness(0d),
                    HasShadow = false,
                    Visual = (IVisual)FindResourceValue("MyVisualValue")
                };
                // Name is read from each item's binding context, and StringToColorConverter turns
                // that string into the frame's background Color.
                frame.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding(nameof(MyColor.Name), converter: new StringToColorConverter()));

                var layout = new StackLayout();
                layout.Children.Add(frame);
                return layout;
            });
        }

        /// <summary>
        /// Page resources take precedence; when Resources is null or lacks the key, the application
        /// dictionary's indexer is used instead, which throws KeyNotFoundException if the key is
        /// missing there too.
        /// </summary>
        private object FindResourceValue(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }
	}
}
