// Stand-in for Syncfusion.ListView.XForms.SfListView (not served here): a view holding items, selection and swipe state; it draws nothing.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum SelectionMode
    {
        None,
        Single,
        Multiple
    }

    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    public enum AutoFitMode
    {
        None,
        DynamicHeight
    }

    [System.Flags]
    public enum DragStartMode
    {
        OnHold = 1,
        OnDragIndicator = 2
    }

    public class SfListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView));

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnSelectedItemChanged);

        public static readonly BindableProperty TapCommandProperty =
            BindableProperty.Create(nameof(TapCommand), typeof(System.Windows.Input.ICommand), typeof(SfListView));

        public static readonly BindableProperty HoldCommandProperty =
            BindableProperty.Create(nameof(HoldCommand), typeof(System.Windows.Input.ICommand), typeof(SfListView));

        public static readonly BindableProperty SwipeOffsetProperty =
            BindableProperty.Create(nameof(SwipeOffset), typeof(double), typeof(SfListView), 100d);

        private bool syncingSelection;
        private LayoutBase layoutManager = new LinearLayout();
        private object swipedItem;
        private double swipedBy;

        public SfListView()
        {
            SelectedItems.CollectionChanged += OnSelectedItemsChanged;
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate { get; set; }

        public DataTemplate LeftSwipeTemplate { get; set; }

        public DataTemplate RightSwipeTemplate { get; set; }

        public DataTemplate GroupHeaderTemplate { get; set; }

        /// <summary>Grouping of the items; the groups are not computed, as nothing is drawn.</summary>
        public Syncfusion.DataSource.DataSource DataSource { get; set; } = new Syncfusion.DataSource.DataSource();

        /// <summary>Run with an ItemTappedEventArgs when an item is tapped.</summary>
        public System.Windows.Input.ICommand TapCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }

        /// <summary>Run with an ItemHoldingEventArgs when an item is long-pressed.</summary>
        public System.Windows.Input.ICommand HoldCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(HoldCommandProperty);
            set => SetValue(HoldCommandProperty, value);
        }

        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;

        public Color SelectionBackgroundColor { get; set; }

        public Orientation Orientation { get; set; }

        public Thickness ItemSpacing { get; set; }

        public AutoFitMode AutoFitMode { get; set; }

        public DragStartMode DragStartMode { get; set; }

        public DragDropController DragDropController { get; set; }

        public bool AllowSwiping { get; set; }

        public double SwipeOffset
        {
            get => (double)GetValue(SwipeOffsetProperty);
            set => SetValue(SwipeOffsetProperty, value);
        }

        /// <summary>The layout shares the list's binding context, so its properties can be bound.</summary>
        public LayoutBase LayoutManager
        {
            get => layoutManager;
            set
            {
                layoutManager = value;
                SetInheritedBindingContext(value, BindingContext);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            SetInheritedBindingContext(layoutManager, BindingContext);
        }

        /// <summary>The first selected item; setting it selects it (and, unless in Multiple mode, only it).</summary>
        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>The selected items, in the order they were selected; SelectedItem follows its first one.</summary>
        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        /// <summary>Position of SelectedItem in ItemsSource, or -1.</summary>
        public int SelectedIndex
        {
            get
            {
                var item = SelectedItem;
                if (item == null || ItemsSource == null)
                {
                    return -1;
                }
                var index = 0;
                foreach (var candidate in ItemsSource)
                {
                    if (Equals(candidate, item))
                    {
                        return index;
                    }
                    index++;
                }
                return -1;
            }
        }

        /// <summary>Opens the item's row by the offset (0 closes it); only one row is open at a time.</summary>
        public void SwipeItem(object itemData, double swipeOffset)
        {
            if (!AllowSwiping || !Contains(itemData))
            {
                return;
            }
            swipedItem = swipeOffset == 0 ? null : itemData;
            swipedBy = swipedItem == null ? 0 : swipeOffset;
        }

        /// <summary>Closes the open row, if any.</summary>
        public void ResetSwipe(bool animate = true)
        {
            swipedItem = null;
            swipedBy = 0;
        }

        /// <summary>Brings the item into view: without a screen there is nothing to move.</summary>
        public void ScrollTo(object item)
        {
        }

        private bool Contains(object item)
        {
            if (ItemsSource != null)
            {
                foreach (var candidate in ItemsSource)
                {
                    if (Equals(candidate, item))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (SfListView)bindable;
            if (list.syncingSelection)
            {
                return;
            }
            list.syncingSelection = true;
            try
            {
                if (newValue == null || list.SelectionMode != SelectionMode.Multiple)
                {
                    list.SelectedItems.Clear();
                }
                if (newValue != null && !list.SelectedItems.Contains(newValue))
                {
                    list.SelectedItems.Add(newValue);
                }
            }
            finally
            {
                list.syncingSelection = false;
            }
        }

        private void OnSelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (syncingSelection)
            {
                return;
            }
            syncingSelection = true;
            try
            {
                SelectedItem = SelectedItems.Count > 0 ? SelectedItems[0] : null;
            }
            finally
            {
                syncingSelection = false;
            }
        }
    }

    public class DragDropController
    {
        /// <summary>Whether a drop moves the item in ItemsSource too.</summary>
        public bool UpdateSource { get; set; }
    }

    /// <summary>The handle a drag starts from, inside an item template.</summary>
    public class DragIndicatorView : ContentView
    {
        public SfListView ListView { get; set; }
    }

    public abstract class LayoutBase : BindableObject
    {
    }

    /// <summary>Items in SpanCount columns.</summary>
    public class GridLayout : LayoutBase
    {
        public static readonly BindableProperty SpanCountProperty =
            BindableProperty.Create(nameof(SpanCount), typeof(int), typeof(GridLayout), 2);

        public int SpanCount
        {
            get => (int)GetValue(SpanCountProperty);
            set => SetValue(SpanCountProperty, value);
        }
    }

    public class LinearLayout : LayoutBase
    {
        /// <summary>Brings the row into view: without a screen there is nothing to move.</summary>
        public void ScrollToRowIndex(int rowIndex, bool disableAnimation)
        {
        }
    }

    public class ItemTappedEventArgs : System.EventArgs
    {
        public object ItemData { get; set; }
    }

    public class ItemHoldingEventArgs : System.EventArgs
    {
        public object ItemData { get; set; }
    }
}

namespace Syncfusion.DataSource
{
    public class DataSource
    {
        public System.Collections.ObjectModel.ObservableCollection<GroupDescriptor> GroupDescriptors { get; } = new System.Collections.ObjectModel.ObservableCollection<GroupDescriptor>();
    }

    /// <summary>Groups the items by the value of one property.</summary>
    public class GroupDescriptor
    {
        public string PropertyName { get; set; }
    }
}

namespace Syncfusion.DataSource.Extensions
{
    /// <summary>A group of items sharing a key.</summary>
    public class GroupResult
    {
        public object Key { get; set; }
    }
}
