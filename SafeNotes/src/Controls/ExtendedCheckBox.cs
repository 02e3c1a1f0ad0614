/*
 * A CheckBox that runs a bindable Command, passing CommandParameter, whenever its checked state
 * changes. Both properties are attached bindable properties, with wrapper setters that skip equal
 * values. Assigning Command is what hooks the CheckedChanged handler, so Command must be set (or
 * bound) for the check box to run anything.
 */
using System;
using Xamarin.Forms;

namespace SafeNotes.Controls
{
    public class ExtendedCheckBox : CheckBox
    {
        /// <summary>
        /// Its change callback, HandleChanged, subscribes the check box to its own CheckedChanged
        /// event; CommandParameterProperty has no callback and so never subscribes.
        /// </summary>
        public static BindableProperty CommandProperty = BindableProperty.CreateAttached(
            "Command", typeof(Command), typeof(Nullable), null, BindingMode.OneWay, null, HandleChanged);

        public static BindableProperty CommandParameterProperty = BindableProperty.CreateAttached(
            "CommandParameter", typeof(object), typeof(Nullable), null, BindingMode.OneWay);

        public Command Command
        {
            get => (Command) GetValue(CommandProperty);
            set
            {
                if (Equals(Command, value)) return;
                SetValue(CommandProperty, value);
                OnPropertyChanged(nameof(Command));
            }
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set
            {
                if (Equals(CommandParameter, value)) return;
                SetValue(CommandParameterProperty, value);
                OnPropertyChanged(nameof(CommandParameter));
            }
        }

        private static void HandleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is ExtendedCheckBox extendedCheckBox)) return;

            // Removing the handler before adding it keeps a single subscription, so changing
            // Command several times still runs it only once per toggle.
            extendedCheckBox.CheckedChanged -= CheckBoxOnCheckedChanged;
            extendedCheckBox.CheckedChanged += CheckBoxOnCheckedChanged;
        }

        private static void CheckBoxOnCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Runs on both checking and unchecking; a null Command does nothing.
            if (sender is ExtendedCheckBox extendedCheckBox)
                extendedCheckBox.Command?.Execute(extendedCheckBox.CommandParameter);
        }

        ~ExtendedCheckBox()
        {
            CheckedChanged -= CheckBoxOnCheckedChanged;
        }
    }
}
