// Stand-in for Syncfusion.SfPicker.XForms (not served here): opening the picker asks SyncfusionStandIn.PickerChoices for the person's pick.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
    public enum PickerMode
    {
        Default,
        Dialog
    }

    public class SfPicker : View
    {
        public DataTemplate ItemTemplate { get; set; }

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfPicker));

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfPicker), defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPicker), false, BindingMode.TwoWay, propertyChanged: OnIsOpenChanged);

        public PickerMode PickerMode { get; set; }

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        /// <summary>
        /// The opened picker takes the person's pick (null: cancel) and closes again.
        /// </summary>
        private static void OnIsOpenChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bool)newValue)
            {
                return;
            }
            var picker = (SfPicker)bindable;
            // The library shows the list and waits for the person, while this stub never waits: it
            // takes the queued pick, closes at once, and throws when no pick is queued.
            if (SyncfusionStandIn.PickerChoices.Count == 0)
            {
                throw new InvalidOperationException("An SfPicker opened but SyncfusionStandIn.PickerChoices holds no pick.");
            }
            var choice = SyncfusionStandIn.PickerChoices.Dequeue();
            if (choice != null)
            {
                var items = (picker.ItemsSource as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>();
                if (!items.Contains(choice))
                {
                    throw new InvalidOperationException("The queued pick is not one of the picker's items.");
                }
                picker.SelectedItem = choice;
            }
            picker.IsOpen = false;
        }
    }
}
