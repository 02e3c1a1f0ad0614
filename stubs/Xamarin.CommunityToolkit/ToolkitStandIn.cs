// Stand-in control for the Xamarin.CommunityToolkit stand-in: taps a TouchEffect element and renews the shared localization manager.
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit
{
    public static class ToolkitStandIn
    {
        /// <summary>
        /// A tap on an element carrying TouchEffect.Command: runs the command with TouchEffect.CommandParameter when the
        /// element is enabled and the command can execute. Returns whether it ran.
        /// </summary>
        public static bool Tap(BindableObject element)
        {
            var command = TouchEffect.GetCommand(element);
            var parameter = TouchEffect.GetCommandParameter(element);
            if (command == null || (element is VisualElement visual && !visual.IsEnabled) || !command.CanExecute(parameter))
            {
                return false;
            }

            command.Execute(parameter);
            return true;
        }
    }
}
