/*
 * Picks a data template per bound item: notes flagged as ads get AdsTemplate, all others
 * StandardTemplate.
 */
using Xamarin.Forms;

namespace SafeNotes.TemplateSelector
{
    public class NoteTemplateSelector : DataTemplateSelector
    {
        public DataTemplate StandardTemplate { get; set; }
        public DataTemplate AdsTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Items that aren't Note make this cast throw; a null item throws at IsAds.
            var note = (Models.Note)item;
            if (note.IsAds)
            {
                return AdsTemplate;
            }
            return StandardTemplate;
        }
    }
}
