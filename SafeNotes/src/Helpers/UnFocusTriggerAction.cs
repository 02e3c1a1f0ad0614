/*
 * Removes focus from the triggering element 600 ms later, posting the work to the main thread so
 * the trigger returns without waiting.
 */
using System;
using Xamarin.Forms;

namespace SafeNotes.Helpers
{
    public class UnFocusTriggerAction : TriggerAction<VisualElement>
    {
        protected override void Invoke(VisualElement visual)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await System.Threading.Tasks.Task.Delay(600);
                visual.Unfocus();
            });
        }
    }
}
