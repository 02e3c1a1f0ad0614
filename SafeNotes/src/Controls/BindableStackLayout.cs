using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace SafeNotes.Controls
{
    /// <summary>
    /// A StackLayout that builds one child per item of ItemsSource from ItemDataTemplate (a
    /// DataTemplateSelector is asked per item), showing at most MaxItems of them. Each child gets
    /// its item as BindingContext. The children are rebuilt whenever the source, the template or
    /// MaxItems changes, and when an INotifyCollectionChanged source reports a change.
    /// </summary>
    public class BindableStackLayout : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(BindableStackLayout), null, propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty ItemDataTemplateProperty = BindableProperty.Create(
            nameof(ItemDataTemplate), typeof(DataTemplate), typeof(BindableStackLayout), null, propertyChanged: OnLayoutInputChanged);

        public static readonly BindableProperty MaxItemsProperty = BindableProperty.Create(
            nameof(MaxItems), typeof(int), typeof(BindableStackLayout), int.MaxValue, propertyChanged: OnLayoutInputChanged);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemDataTemplate
        {
            get => (DataTemplate)GetValue(ItemDataTemplateProperty);
            set => SetValue(ItemDataTemplateProperty, value);
        }

        public int MaxItems
        {
            get => (int)GetValue(MaxItemsProperty);
            set => SetValue(MaxItemsProperty, value);
        }

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var layout = (BindableStackLayout)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= layout.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += layout.OnCollectionChanged;
            layout.Populate();
        }

        private static void OnLayoutInputChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((BindableStackLayout)bindable).Populate();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A collection filled on a worker thread still rebuilds the children on the UI thread.
            if (Device.IsInvokeRequired)
                Device.BeginInvokeOnMainThread(Populate);
            else
                Populate();
        }

        private void Populate()
        {
            Children.Clear();
            if (ItemsSource == null || ItemDataTemplate == null)
                return;

            int count = 0;
            foreach (var item in ItemsSource)
            {
                if (count >= MaxItems)
                    break;

                var template = ItemDataTemplate is DataTemplateSelector selector
                    ? selector.SelectTemplate(item, this)
                    : ItemDataTemplate;
                var content = template?.CreateContent();
                var view = content is ViewCell cell ? cell.View : content as View;
                if (view == null)
                    continue;

                view.BindingContext = item;
                Children.Add(view);
                count++;
            }
        }
    }
}
