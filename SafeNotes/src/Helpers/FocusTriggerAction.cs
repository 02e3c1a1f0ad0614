using Xamarin.Forms;

namespace SafeNotes.Helpers
{
    public class FocusTriggerAction : TriggerAction<VisualElement>
    {
        /// <summary>
        /// Focuses on the main thread, so the entry can take the keyboard as it appears.
        /// </summary>
        protected override void Invoke(VisualElement visual)
        {
            Device.BeginInvokeOnMainThread(() => visual.Focus());
        }
    }
}
