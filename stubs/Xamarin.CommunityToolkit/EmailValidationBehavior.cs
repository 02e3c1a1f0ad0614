// Stand-in for Xamarin.CommunityToolkit.Behaviors.EmailValidationBehavior (not served here): checks an entry's text as an e-mail address.
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors
{
    /// <summary>
    /// Only Trim is defined here, while the toolkit's flags also hold other trimming and whitespace
    /// options.
    /// </summary>
    [Flags]
    public enum TextDecorationFlags
    {
        Trim = 1
    }

    /// <summary>
    /// Validates when attached and whenever the text changes; while the text is not valid the entry wears InvalidStyle.
    /// </summary>
    public class EmailValidationBehavior : Behavior<InputView>
    {
        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s.]+(\.[^@\s.]+)*\.[^@\s.]{2,}$", RegexOptions.CultureInvariant);

        public static readonly BindableProperty DecorationFlagsProperty =
            BindableProperty.Create(nameof(DecorationFlags), typeof(TextDecorationFlags), typeof(EmailValidationBehavior), default(TextDecorationFlags),
                propertyChanged: (b, o, n) => ((EmailValidationBehavior)b).Validate());

        public static readonly BindableProperty InvalidStyleProperty =
            BindableProperty.Create(nameof(InvalidStyle), typeof(Style), typeof(EmailValidationBehavior), null,
                propertyChanged: (b, o, n) => ((EmailValidationBehavior)b).Validate());

        public static readonly BindableProperty IsValidProperty =
            BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(EmailValidationBehavior), true);

        public static readonly BindableProperty IsNotValidProperty =
            BindableProperty.Create(nameof(IsNotValid), typeof(bool), typeof(EmailValidationBehavior), false);

        private InputView view;
        private Style normalStyle;
        private bool styled;

        public TextDecorationFlags DecorationFlags
        {
            get => (TextDecorationFlags)GetValue(DecorationFlagsProperty);
            set => SetValue(DecorationFlagsProperty, value);
        }

        public Style InvalidStyle
        {
            get => (Style)GetValue(InvalidStyleProperty);
            set => SetValue(InvalidStyleProperty, value);
        }

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            private set => SetValue(IsValidProperty, value);
        }

        public bool IsNotValid
        {
            get => (bool)GetValue(IsNotValidProperty);
            private set => SetValue(IsNotValidProperty, value);
        }

        protected override void OnAttachedTo(InputView bindable)
        {
            base.OnAttachedTo(bindable);
            view = bindable;
            normalStyle = bindable.Style;
            bindable.PropertyChanged += OnViewPropertyChanged;
            Validate();
        }

        protected override void OnDetachingFrom(InputView bindable)
        {
            bindable.PropertyChanged -= OnViewPropertyChanged;
            if (styled)
            {
                bindable.Style = normalStyle;
                styled = false;
            }

            view = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == InputView.TextProperty.PropertyName)
            {
                Validate();
            }
        }

        private void Validate()
        {
            if (view == null)
            {
                return;
            }

            var text = view.Text ?? string.Empty;
            if ((DecorationFlags & TextDecorationFlags.Trim) != 0)
            {
                text = text.Trim();
            }

            var valid = EmailRegex.IsMatch(text);
            IsValid = valid;
            IsNotValid = !valid;

            if (!valid && InvalidStyle != null)
            {
                if (!styled)
                {
                    normalStyle = view.Style;
                    styled = true;
                }

                view.Style = InvalidStyle;
            }
            else if (styled)
            {
                styled = false;
                view.Style = normalStyle;
            }
        }
    }
}
