/*
 * Trigger action that calls a public, parameterless method, chosen by name, on the element that
 * fired the trigger.
 */
using System;
using System.Reflection;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SafeNotes.Helpers
{
    public class CallDataMethod : TriggerAction<VisualElement>
    {
        public string Method { get; set; }

        protected override void Invoke(VisualElement sender)
        {
            // The empty type array matches only an overload taking no arguments; if none exists,
            // nothing is called.
            var methodInfo = sender.GetType().GetRuntimeMethod(this.Method, new Type[] { });
            if (methodInfo != null)
            {
                var parameters = methodInfo.GetParameters();
                if (parameters.Length == 0)
                    methodInfo.Invoke(sender, null);
            }
        }
    }
}
