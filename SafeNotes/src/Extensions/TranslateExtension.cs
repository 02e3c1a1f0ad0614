/*
 * XAML markup extension that turns a resource key in Text into a one-way binding to the
 * localization resource manager, so the target shows the translated string.
 */
using SafeNotes.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Extensions
{
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension<BindingBase>
    {
        public string Text { get; set; }

        object IMarkupExtension.ProvideValue(System.IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }

        public BindingBase ProvideValue(System.IServiceProvider serviceProvider)
        {
            // Text "Save" gives the indexer path "[Save]", looked up on
            // LocalizationResourceManager.Current.
            var binding = new Binding
            {
                Mode = BindingMode.OneWay,
                Path = $"[{Text}]",
                Source = Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current
            };
            return binding;
        }
    }
}
