// Stand-in for Xamarin.Forms' Android platform window (no device here): lays out the shown pages on the phone screen and raises Appearing/Disappearing as they come and go.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Android
{
    internal class HeadlessNavigation : INavigation
    {
        private const double ToolbarHeight = 56;
        private readonly List<Page> _modals = new List<Page>();
        private List<Page> _shown = new List<Page>();
        private Page _mainPage;

        public IReadOnlyList<Page> ModalStack => _modals.ToList();

        public IReadOnlyList<Page> NavigationStack => new List<Page>();

        // A new MainPage replaces the whole window, modal pages included.
        public void ShowMainPage(Page page)
        {
            if (page != _mainPage)
            {
                _mainPage = page;
                _modals.Clear();
                Refresh();
            }
        }

        public Task PushModalAsync(Page modal)
        {
            return PushModalAsync(modal, true);
        }

        public Task PushModalAsync(Page modal, bool animated)
        {
            // The animated flag is ignored: the modal is shown at once and the returned task is
            // already complete, whereas the Android platform can animate the push when animated is
            // true.
            _modals.Add(modal);
            Refresh();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync()
        {
            return PopModalAsync(true);
        }

        public Task<Page> PopModalAsync(bool animated)
        {
            if (_modals.Count == 0)
            {
                throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            }
            // As with the push, no animation runs, and the popped page comes back in an already
            // completed task.
            var modal = _modals[_modals.Count - 1];
            _modals.RemoveAt(_modals.Count - 1);
            Refresh();
            return Task.FromResult(modal);
        }

        public Task PushAsync(Page page)
        {
            return PushAsync(page, true);
        }

        public Task PushAsync(Page page, bool animated)
        {
            throw NotGlobal(nameof(PushAsync));
        }

        public Task<Page> PopAsync()
        {
            return PopAsync(true);
        }

        public Task<Page> PopAsync(bool animated)
        {
            throw NotGlobal(nameof(PopAsync));
        }

        public Task PopToRootAsync()
        {
            return PopToRootAsync(true);
        }

        public Task PopToRootAsync(bool animated)
        {
            throw NotGlobal(nameof(PopToRootAsync));
        }

        public void InsertPageBefore(Page page, Page before)
        {
            throw NotGlobal(nameof(InsertPageBefore));
        }

        public void RemovePage(Page page)
        {
            throw NotGlobal(nameof(RemovePage));
        }

        private static Exception NotGlobal(string method)
        {
            return new InvalidOperationException(method + " is not supported globally on Android, please use a NavigationPage.");
        }

        // The top page (last modal, else MainPage) and the pages it shows are laid out; those that left disappear, new ones appear.
        private void Refresh()
        {
            var now = new List<Page>();
            var top = _modals.Count > 0 ? _modals[_modals.Count - 1] : _mainPage;
            if (top != null)
            {
                var screen = Device.Info.ScaledScreenSize;
                Collect(top, new Rectangle(0, 0, screen.Width, screen.Height), now);
            }
            var gone = _shown.Where(p => !now.Contains(p)).ToList();
            var added = now.Where(p => !_shown.Contains(p)).ToList();
            _shown = now;
            foreach (var page in gone)
            {
                page.PropertyChanged -= OnShownPageChanged;
                page.DescendantAdded -= OnDescendantAdded;
                page.SendDisappearing();
            }
            foreach (var page in added)
            {
                page.PropertyChanged += OnShownPageChanged;
                page.DescendantAdded += OnDescendantAdded;
                page.SendAppearing();
            }
        }

        private static void Collect(Page page, Rectangle bounds, List<Page> shown)
        {
            if (page == null)
            {
                return;
            }
            EnablePlatform(page);
            page.Layout(bounds);
            shown.Add(page);
            // Child pages are placed inside their parent page: the flyout as a drawer, a navigation page's page below its toolbar.
            var area = new Rectangle(0, 0, bounds.Width, bounds.Height);
            if (page is FlyoutPage flyoutPage)
            {
                Collect(flyoutPage.Flyout, new Rectangle(0, 0, Math.Min(area.Width - ToolbarHeight, 320), area.Height), shown);
                Collect(flyoutPage.Detail, area, shown);
            }
            else if (page is NavigationPage navigationPage && navigationPage.CurrentPage != null)
            {
                var bar = NavigationPage.GetHasNavigationBar(navigationPage.CurrentPage) ? ToolbarHeight : 0;
                navigationPage.ContainerArea = new Rectangle(0, bar, area.Width, area.Height - bar);
                Collect(navigationPage.CurrentPage, navigationPage.ContainerArea, shown);
            }
            else if (page is IPageContainer<Page> container)
            {
                Collect(container.CurrentPage, area, shown);
            }
        }

        // What a renderer does for each element it shows: without it Xamarin.Forms measures and lays out nothing.
        private static void EnablePlatform(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                EnablePlatform(child);
            }
        }

        private static void OnDescendantAdded(object sender, ElementEventArgs e)
        {
            EnablePlatform(e.Element);
        }

        private void OnShownPageChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentPage" || e.PropertyName == nameof(FlyoutPage.Detail) || e.PropertyName == nameof(FlyoutPage.Flyout))
            {
                Refresh();
            }
        }
    }
}
