/*
 * Picks a data template for each MyColor item: custom colors get the auto or pick template, and
 * all others get the classic one.
 */
using SafeNotes.Models;

using Xamarin.Forms;

namespace SafeNotes.TemplateSelector
{
    public class ColorTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ClassicColorTemplate { get; set; }

        public DataTemplate PickColorTemplate { get; set; }
        public DataTemplate AutoColorTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Any item that is not a MyColor makes this cast throw.
            MyColor mc = (MyColor)item;

            if (mc.IsCustom)
                if (mc.IsAuto)
                    return AutoColorTemplate;
                else
                    return PickColorTemplate;

            return ClassicColorTemplate;
        }
    }
}
