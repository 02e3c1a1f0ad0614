/*
 * Builds the help screen in code. The localized help text and a continue button sit in a padded
 * stack inside a ScrollView, so long text can scroll. The button's command is looked up by name on
 * the page's binding context.
 */
using SafeNotes.Interfaces;
using SafeNotes.Resources;
using SafeNotes.ViewModels;
using Xamarin.Forms;

namespace SafeNotes.Views
{
    /// <summary>
    /// The help text and a button to go on.
    /// </summary>
    public class HelpPage : BasePage
    {
        public HelpPage(IBaseViewModel context) : base(context)
        {
            Title = AppResources.Help;
            var continueButton = new Button { Text = AppResources.Continue };
            // This is a path binding, not a direct assignment. If the binding context has no
            // ContinueCommand, the binding fails silently and the button does nothing.
            continueButton.SetBinding(Button.CommandProperty, nameof(HelpViewModel.ContinueCommand));
            var layout = new StackLayout { Children = { new Label { Text = AppResources.HelpText }, continueButton } };
            layout.SetDynamicResource(Xamarin.Forms.Layout.PaddingProperty, "Size20");
            Content = new ScrollView { Content = layout };
        }
    }
}
