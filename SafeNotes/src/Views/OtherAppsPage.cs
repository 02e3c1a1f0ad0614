/*
 * Lists MobileApp entries from the view model's Apps. Each entry shows its name and description in
 * a padded stack. Tapping an entry sends that MobileApp to GoToStoreCommand.
 */
using SafeNotes.Models;
using SafeNotes.ViewModels;
using Xamarin.Forms;

namespace SafeNotes.Views
{
    /// <summary>
    /// The maker's other apps; a tap opens the store.
    /// </summary>
    internal class OtherAppsPage : BasePage
    {
        public OtherAppsPage(OtherAppsViewModel context) : base(context)
        {
            var list = new CollectionView
            {
                ItemTemplate = new DataTemplate(() =>
                {
                    var name = new Label();
                    name.SetBinding(Label.TextProperty, nameof(MobileApp.Name));
                    var description = new Label();
                    description.SetBinding(Label.TextProperty, nameof(MobileApp.Description));
                    // The store command comes straight from context and is captured by the
                    // template, so every generated item shares that one instance.
                    var tap = new TapGestureRecognizer { Command = context.GoToStoreCommand };
                    // "." passes the tapped MobileApp itself as the command parameter.
                    tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                    var item = new StackLayout { Children = { name, description } };
                    item.SetDynamicResource(Xamarin.Forms.Layout.PaddingProperty, "Size10");
                    item.GestureRecognizers.Add(tap);
                    return item;
                })
            };
            // Unlike the command, the items are found by path on the binding context. If that
            // context has no Apps, the list shows nothing.
            list.SetBinding(ItemsView.ItemsSourceProperty, nameof(OtherAppsViewModel.Apps));
            Content = list;
        }
    }
}
