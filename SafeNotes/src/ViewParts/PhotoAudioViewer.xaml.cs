/*
 * Code-behind for a compiled XAML view that lets callers re-measure its expander and change its
 * slider's range.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.ViewParts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoAudioViewer : ContentView
    {
        internal void ForceExpanderUpdate()
        {
            MyExpander.ForceUpdateSize();
        }

        public void SetSliderMax(double sliderMaximumValue)
        {
            // An out-of-range position is reset before Maximum is changed, so it restarts at 0:
            // value 90 with a new maximum of 60 becomes 0.
            if (MySlider.Value > sliderMaximumValue)
            {
                MySlider.Value = 0;
            }

            MySlider.Maximum = sliderMaximumValue;

        }
    }
}
