/*
 * Bindable color choice: Name holds a hex string, IsSelected and IsCustom track picker state, and
 * InverseColor derives a contrasting color from Name. The three constructors cover a plain named
 * color, a custom color that falls back to the last saved custom color, and an auto entry that
 * assigns no Name.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SafeNotes.Helpers;
using static SafeNotes.Helpers.Logic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.Models
{
    [Localizable(false)]
    [Preserve(AllMembers = true)]
    public class MyColor : INotifyPropertyChanged
    {
        private string name;
        private bool _isSelected;
        private bool _isCustom;

        public string Name
        {
            get => name;
            set
            {
                if (string.Equals(name, value, StringComparison.Ordinal))
                {
                    return;
                }

                name = value;
                // InverseColor is computed from Name, so it is announced before Name itself.
                OnPropertyChanged(nameof(InverseColor));
                OnPropertyChanged(nameof(Name));
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public bool IsCustom
        {
            get => _isCustom;
            set
            {
                if (_isCustom == value)
                {
                    return;
                }

                _isCustom = value;
                OnPropertyChanged(nameof(IsCustom));
            }
        }

        /// <summary>
        /// ForText and IsAuto are set only by the constructors and raise no change events.
        /// </summary>
        public bool ForText { get; }
        public bool IsAuto { get; }

        public MyColor(string name)
        {
            Name = name;
        }

        public MyColor(bool isCustom, bool forText, string customColor = null)
        {
            IsCustom = isCustom;
            ForText = forText;
            // A null or empty customColor falls back to Settings.LatestCustomColor.
            Name = !string.IsNullOrEmpty(customColor) ? customColor : Settings.LatestCustomColor;
        }

        /// <summary>
        /// IsCustom and ForText are forced to true whatever value isAuto has.
        /// </summary>
        public MyColor(bool isAuto)
        {
            IsCustom = true;
            ForText = true;
            IsAuto = isAuto;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = default)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Parses Name as hex and hands the result to Logic.GetContrast with true; nothing is
        /// cached, so it is recomputed on every read.
        /// </summary>
        public Color InverseColor => SafeNotes.Helpers.Logic.GetContrast(Color.FromHex(Name.ToString()), true);
    }
}
