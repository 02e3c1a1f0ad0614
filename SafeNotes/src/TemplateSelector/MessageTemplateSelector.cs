/*
 * Chooses the data template for each message in a list.
 */
using SafeNotes.Helpers;
using SafeNotes.Models;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;

namespace SafeNotes.TemplateSelector
{
    public class MessageTemplateSelector : DataTemplateSelector
    {
        public DataTemplate PersonalMessageTemplate { get; set; }
        public DataTemplate OthersMessageTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Returns OthersMessageTemplate for every item, whatever the item or container.
            return OthersMessageTemplate;
        }
    }
}
