// Stand-in for Rg.Plugins.Popup (not served here): popups are real pages on a stack, with Appearing/Disappearing.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>Called by the Android head with its Activity; nothing to attach to here.</summary>
        public static void Init(object activity)
        {
            if (activity == null)
            {
                throw new ArgumentNullException(nameof(activity));
            }
        }
    }

    /// <summary>The popups open now (top last) and every page ever pushed, for tests.</summary>
    public static class PopupStandIn
    {
        internal static readonly List<PopupPage> Open = new List<PopupPage>();

        public static IReadOnlyList<PopupPage> Stack => Open;

        public static readonly List<PopupPage> Pushed = new List<PopupPage>();

        /// <summary>Forgets all popups without raising Disappearing.</summary>
        public static void Reset()
        {
            Open.Clear();
            Pushed.Clear();
        }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        /// <summary>Whether a tap beside the popup closes it (no such tap happens headless).</summary>
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (PopupStandIn.Open.Contains(page))
            {
                throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before pushing it again.");
            }
            page.Parent = Application.Current;
            PopupStandIn.Open.Add(page);
            PopupStandIn.Pushed.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (PopupStandIn.Open.Count == 0)
            {
                throw new InvalidOperationException("No page in PopupStack.");
            }
            Remove(PopupStandIn.Open[PopupStandIn.Open.Count - 1]);
            return Task.CompletedTask;
        }

        public Task PopAllAsync(bool animate = true)
        {
            if (PopupStandIn.Open.Count == 0)
            {
                throw new InvalidOperationException("No page in PopupStack.");
            }
            var pages = PopupStandIn.Open.ToArray();
            for (int i = pages.Length - 1; i >= 0; i--)
            {
                Remove(pages[i]);
            }
            return Task.CompletedTask;
        }

        private static void Remove(PopupPage page)
        {
            PopupStandIn.Open.Remove(page);
            page.SendDisappearing();
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    // Only imported (ColorPickerView.xaml.cs, ForgotPasswordView.xaml.cs, OrderNotesPage.AdViewTemplate.cs);
    // no extension method is called, so the namespace stays empty of members.
    public static class NavigationExtension
    {
    }
}
